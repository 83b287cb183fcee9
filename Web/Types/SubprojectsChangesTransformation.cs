/*
 * Lists the dependent projects that changed, taken from the project elements under
 * SubProjectsModifications, as a heading followed by one projectChanged line per project name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.Web.UI;

namespace Types
{
    public class SubprojectsChangesTransformation : TransformationBase
    {
        public SubprojectsChangesTransformation() { }

        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try
            {
                var changedProjectsEntries = buildOutput.Root.Element("SubProjectsModifications")
                    .Elements("project")
                    .ToArray();
                // ToArray never yields null, so only the empty check matters; no projects means no
                // section at all.
                if (changedProjectsEntries == null || changedProjectsEntries.Count() == 0)
                    return new List<Control>();

                return TransformSubprojectsChangesOutput(changedProjectsEntries, !isFirst);
            }
            catch
            {
                return new List<Control>();
            }
        }

        private List<Control> TransformSubprojectsChangesOutput(XElement[] modifications, bool addSeparator)
        {
            List<Control> output = new List<Control>();

            if (addSeparator)
            {
                output.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
            }
            output.Add(new LiteralControl(string.Format("{0}{1}{2}", "<h2>", Resources.Resource.changedDependentProjects, "</h2>")));
            foreach (XElement entry in modifications)
            {
                // Each name is encoded and placed into the projectChanged resource template. A
                // project with no name element throws, and the catch in Transform then drops the
                // whole section.
                output.Add(new LiteralControl(
                    string.Format(Resources.Resource.projectChanged, HttpContext.Current.Server.HtmlEncode(entry.Element("name").Value))));
            }

            return output;
        }
    }
}
