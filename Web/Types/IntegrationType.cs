/*
 * Turns a boxed integration type and its integer setting into a localized display string, falling
 * back to the no-integration text when either argument is null or of the wrong type.
 */
#region Using directives

using System;

#endregion

using Resources;

namespace Types
{
    /// <summary>
    /// Enables us to format data
    /// </summary>
    public class IntegrationType
    {

        public static string Display(object integrationType,object integrationValue)
        {
            // The value must be a boxed int exactly, so a long or a string also yields the
            // no-integration text.
            if (integrationType == null || !(integrationType is CI.DAL.IntegrationType) || integrationValue == null || !(integrationValue is int))
            {
                return Resource.NoneIntegrationType;
            }

            CI.DAL.IntegrationType type = (CI.DAL.IntegrationType)integrationType;
            int value = (int)integrationValue;

            switch (type)
            {
                case CI.DAL.IntegrationType.Continuous:
                    return string.Format(Resource.ContinuousIntegrationType, value);
                case CI.DAL.IntegrationType.Nightly:
                    return string.Format(Resource.NightlyIntegrationType,value);
                case CI.DAL.IntegrationType.Periodically:
                    // Only the periodic case reads the value as seconds, formatting a TimeSpan;
                    // for example 5400 becomes 01:30:00 in the output.
                    return string.Format(Resource.PeriodicalyIntegrationType,TimeSpan.FromSeconds(value));
                case CI.DAL.IntegrationType.Manually:
                    return Resource.ManuallyIntegrationType;
                default:
                    return Resource.NoneIntegrationType;
            }
        }

    }
}
