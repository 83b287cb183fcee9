/*
 * Builds the source-control section from a TFS change entry in the build output XML, with the same
 * layout as the Subversion section: heading, committer, commit time, item counts and note.
 * Failures while reading the XML yield an empty section instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.Web.UI;

namespace Types
{
    public class TFSTransformation : TransformationBase
    {
        public TFSTransformation() { }

        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try { 
            // Only the first tfsc element is used; a missing VersionControl or Modifications
            // element throws and is caught below.
            var tfscEntry = buildOutput.Root.Element("VersionControl")
                .Element("Modifications")
                .Element("tfsc");
            if (tfscEntry == null) return new List<Control>();

            return TransformTFSCOutput(tfscEntry, !isFirst);
            }
            catch {
                return new List<Control>();
            }
        }

        private List<Control> TransformTFSCOutput(XElement tfscEntry, bool addSeparator)
        {
            List<Control> output = new List<Control>();

            // Type names must match exactly, letter case included.
            int numberAdded = tfscEntry.Element("items").Elements("item").Where(i => i.Element("type").Value == "Add").Count();
            int numberDeleted = tfscEntry.Element("items").Elements("item").Where(i => i.Element("type").Value == "Delete").Count();
            // Modified is whatever is left over, so every type other than Add and Delete counts
            // here; for example, 5 items with 2 Add and 1 Delete give 2 modified.
            int numberModified = tfscEntry.Element("items").Elements("item").Count() - numberAdded - numberDeleted;

            // The date is parsed with the invariant culture, so it reads the same whatever
            // language the page runs in; it is still printed in the current culture.
            DateTime commitTime = DateTime.Parse(tfscEntry.Element("date").Value, CultureInfo.InvariantCulture);
            string author = tfscEntry.Element("commitedBy").Value;
            string msg = tfscEntry.Element("note").Value;

            // A separator precedes the section unless it is the first one on the page.
            if (addSeparator)
            {
                output.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
            }

            output.Add(new LiteralControl(string.Format("{0}{1}{2}", "<h2>", Resources.Resource.sourceControlModifications, "</h2>")));
            output.Add(new LiteralControl(string.Format("{0}: {1}<br />", Resources.Resource.author, HttpContext.Current.Server.HtmlEncode(author))));
            output.Add(new LiteralControl(string.Format("{0}: {1}", Resources.Resource.commitedAt, commitTime.ToString())));
            output.Add(new LiteralControl(string.Format("{0}{1}: {2}{3}", "<h4>", Resources.Resource.itemsAdded, numberAdded, "</h4>")));
            output.Add(new LiteralControl(string.Format("{0}{1}: {2}{3}", "<h4>", Resources.Resource.itemsDeleted, numberDeleted, "</h4>")));
            output.Add(new LiteralControl(string.Format("{0}{1}: {2}{3}", "<h4>", Resources.Resource.itemsModified, numberModified, "</h4>")));

            if (!string.IsNullOrEmpty(msg))
            {
                output.Add(new LiteralControl(string.Format("{0}:<br>", Resources.Resource.message)));
                output.Add(new LiteralControl(string.Format("<p>{0}</p>", String.DisplayMultilineString(msg))));
            }

            return output;
        }
    }
}
