/*
 * Builds the source-control section of a build page from a Subversion log entry in the build
 * output XML: a heading, the author, the commit time, counts of added, deleted and modified paths,
 * and the commit message. Any missing element or unparsable value makes the section empty instead
 * of failing the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.Web.UI;

namespace Types
{
    public class SubVersionTransformation : TransformationBase
    {
        public SubVersionTransformation() { }

        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try
            {
                // Element returns the first match, so only the first logentry is shown; a missing
                // element earlier in the chain throws and lands in the catch.
                var svnLogEntry = buildOutput.Root.Element("VersionControl")
                    .Element("Modifications")
                    .Element("log")
                    .Element("logentry");
                if (svnLogEntry == null) return new List<Control>();

                // When isFirst is false another section came before, so a separator line is drawn
                // above this one.
                return TransformSubVersionOutput(svnLogEntry, !isFirst);
            }
            catch {
                return new List<Control>();
            }
        }

        private List<Control> TransformSubVersionOutput(XElement logEntry, bool addSeparator)
        {
            List<Control> output = new List<Control>();

            // Paths are counted by their action letter. A path with any other letter falls into
            // none of the three counts, and a path without an action attribute throws.
            int numberAdded = logEntry.Element("paths").Elements("path").Where(p => p.Attribute("action").Value == "A").Count();
            int numberDeleted = logEntry.Element("paths").Elements("path").Where(p => p.Attribute("action").Value == "D").Count();
            int numberModified = logEntry.Element("paths").Elements("path").Where(p => p.Attribute("action").Value == "M").Count();

            // Parsed, and later printed, with the thread's current culture.
            DateTime commitTime = DateTime.Parse(logEntry.Element("date").Value);
            string author = logEntry.Element("author").Value;
            string msg = logEntry.Element("msg").Value;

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
                // The message goes through DisplayMultilineString, so it is encoded and its line
                // breaks are kept.
                output.Add(new LiteralControl(string.Format("<p>{0}</p>", String.DisplayMultilineString(msg))));
            }

            return output;
        }
    }
}
