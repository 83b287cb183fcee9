/*
 * Builds the source-control section for a Windows share source from the item elements under
 * VersionControl/Modifications. It shows only counts of added, deleted and modified items, with no
 * author, time or message lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.Web.UI;

namespace Types
{
    public class WindowsShareTransformation : TransformationBase
    {
        public WindowsShareTransformation() { }

        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try
            {
                // No item elements gives an empty array and no section; missing parent elements
                // throw and are caught below.
                var modifiedItems = buildOutput.Root.Element("VersionControl")
                    .Element("Modifications")
                    .Elements("item")
                    .ToArray();
                if (modifiedItems == null || modifiedItems.Count() == 0) return new List<Control>();

                return TransformWindowsShareOutput(modifiedItems, !isFirst);
            }
            catch
            {
                return new List<Control>();
            }
        }

        private List<Control> TransformWindowsShareOutput(XElement[] modifications, bool addSeparator)
        {
            List<Control> output = new List<Control>();

            // An item is classed by how its text ends, so "src\a.cs added" counts as added; text
            // ending any other way is in no count.
            int numberAdded = modifications.Where(m => m.Value.EndsWith(" added")).Count();
            int numberDeleted = modifications.Where(m => m.Value.EndsWith(" deleted")).Count();
            int numberModified = modifications.Where(m => m.Value.EndsWith(" modified")).Count();

            // The separator is drawn only when an earlier section precedes this one.
            if (addSeparator)
            {
                output.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
            }

            output.Add(new LiteralControl(string.Format("{0}{1}{2}", "<h2>", Resources.Resource.sourceControlModifications, "</h2>")));
            output.Add(new LiteralControl(string.Format("{0}{1}: {2}{3}", "<h4>", Resources.Resource.itemsAdded, numberAdded, "</h4>")));
            output.Add(new LiteralControl(string.Format("{0}{1}: {2}{3}", "<h4>", Resources.Resource.itemsDeleted, numberDeleted, "</h4>")));
            output.Add(new LiteralControl(string.Format("{0}{1}: {2}{3}", "<h4>", Resources.Resource.itemsModified, numberModified, "</h4>")));

            return output;
        }
    }
}
