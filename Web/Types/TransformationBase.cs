#region Using directives

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Xml.Linq;
using System.Web.UI;

#endregion

namespace Types
{
    /// <summary>
    /// Base for one way of turning a build's XML log into page controls; concrete types are listed
    /// by full name in the "Transformations" app setting.
    /// </summary>
    public abstract class TransformationBase
    {
        private static List<TransformationBase> transformations;

        public abstract List<Control> Transform(XDocument buildOutput, bool isFirst);

        /// <summary>
        /// The list is built once and cached in a static field, so later edits to the setting are
        /// not seen until the application restarts. It is cached only when complete; concurrent
        /// first calls may each build one.
        /// </summary>
        public static List<TransformationBase> GetTransformations()
        {
            if (transformations != null)
            {
                return transformations;
            }

            List<TransformationBase> list = new List<TransformationBase>();

            string[] transformationNames = System.Web.Configuration.WebConfigurationManager.AppSettings["Transformations"].Split(',');

            foreach (string transformationName in transformationNames)
            {
                // Names are looked up only in this assembly and trimmed, so "Types.A, Types.B"
                // with spaces works; unknown names or types not derived from this base are skipped
                // silently.
                Type type = typeof(TransformationBase).Assembly.GetType(transformationName.Trim(), false);
                if (type != null && type.IsSubclassOf(typeof(TransformationBase)))
                {
                    list.Add((TransformationBase)Activator.CreateInstance(type));
                }
            }

            transformations = list;
            return transformations;
        }
    }
}
