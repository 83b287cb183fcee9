/*
 * Turns a build's integration status into localized display text and a status-light image path. It
 * accepts the enum, the status name as a string, or an untyped object whose only accepted form is
 * a string.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using CI.DAL;
using CI;

namespace Types
{
    public class IntegrationStatus
    {
        public IntegrationStatus() { }

        /// <summary>
        /// Only a string is accepted; anything else, null included, shows the None text.
        /// </summary>
        public static string Display(object status)
        {
            if (status == null || !(status is string)) return Resources.Resource.None;

            return Display((string)status);
        }

        /// <summary>
        /// Unknown and any unlisted value both show None.
        /// </summary>
        public static string Display(CI.DAL.IntegrationStatus status)
        {
            switch (status)
            {
                case CI.DAL.IntegrationStatus.Pending:
                    return Resources.Resource.Pending;
                case CI.DAL.IntegrationStatus.Unknown:
                    return Resources.Resource.None;
                case CI.DAL.IntegrationStatus.Success:
                    return Resources.Resource.Successful;
                case CI.DAL.IntegrationStatus.Error:
                    return Resources.Resource.Error;
                case CI.DAL.IntegrationStatus.Aborting:
                    return Resources.Resource.Aborting;
                default:
                    return Resources.Resource.None;
            }
        }

        public static string Display(string integrationStatus)
        {
            // GetString throws for a null name, and the catch turns that case into None.
            try
            {
                // The status string is used directly as the resource key, so "Success" maps to the
                // resource named Success, not to Successful. A name with no resource shows as None.
                return Resources.Resource.ResourceManager.GetString(integrationStatus) ?? Resources.Resource.None;
            }
            catch
            {
                return Resources.Resource.None;
            }
        }

        /// <summary>
        /// Returns an app-relative "~/" path that the caller must resolve. Yellow covers Pending
        /// and Aborting; red covers Error and any non-string input; green covers Unknown, Success
        /// and every other value.
        /// </summary>
        public static string DisplayIcon(object status)
        {
            if (status == null || !(status is string)) return "~/Images/statusRed.png";

            CI.DAL.IntegrationStatus s = Enum<CI.DAL.IntegrationStatus>.Parse((string)status);

            switch (s)
            {
                case CI.DAL.IntegrationStatus.Pending:
                case CI.DAL.IntegrationStatus.Aborting:
                    return "~/Images/statusYellow.png";
                case CI.DAL.IntegrationStatus.Unknown:
                case CI.DAL.IntegrationStatus.Success:
                    return "~/Images/statusGreen.png";
                case CI.DAL.IntegrationStatus.Error:
                    return "~/Images/statusRed.png";
                default:
                    return "~/Images/statusGreen.png";
            }
        }
    }
}
