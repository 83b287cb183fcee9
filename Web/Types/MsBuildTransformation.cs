/*
 * Renders the msbuild blocks of a build output document as page controls. Transform takes each
 * msbuild element under the root's Build element in document order and joins the controls that
 * TransformMsBuild builds for it. TransformMsBuild filters the block's lines, then adds an
 * optional separator, a localized heading and the kept lines. Any exception, such as a missing
 * Build element, gives an empty list instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.Web.UI;

namespace Types
{
    /// <summary>
    /// Renders each msbuild block of the build output, one section per block.
    /// </summary>
    public class MsBuildTransformation : TransformationBase
    {
        public MsBuildTransformation() { }

        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try
            {
                var msbuildEntries = buildOutput.Root.Element("Build")
                    .Elements("msbuild")
                    .ToArray();
                if (msbuildEntries == null || msbuildEntries.Count() == 0) return new List<Control>();

                List<Control> ret = new List<Control>();
                foreach (var entry in msbuildEntries)
                {
                    ret.AddRange(TransformMsBuild(entry, !isFirst));
                    // Only the first block can skip its separator; every later block gets one.
                    isFirst = false;
                }

                return ret;
            }
            catch
            {
                return new List<Control>();
            }
        }

        private List<Control> TransformMsBuild(XElement msbuild, bool addSeparator)
        {
            XElement[] lines = msbuild.Elements("line").ToArray();

            List<string> shownLines = new List<string>();
            // Counts unindented lines. Each unindented line is kept, but an indented line is kept
            // only after at least two unindented lines have been seen. For example, "A", " x",
            // "B", " y" keeps A, B and " y", because " x" arrives while the count is still 1.
            int numberTarget = 0;
            foreach (XElement line in lines)
            {
                string lineValue = line.Value;

                // look for space in front of the line
                if (!lineValue.StartsWith(" "))
                {
                    shownLines.Add(lineValue);
                    numberTarget++;
                }
                else if(numberTarget >= 2)
                {
                    shownLines.Add(lineValue);
                }
            }

            List<Control> output = new List<Control>();

            if (addSeparator)
            {
                output.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
            }

            // Each block gets its own heading, so two blocks show the heading twice.
            output.Add(new LiteralControl(string.Format("{0}{1}{2}", "<h2>", Resources.Resource.buildOutput, "</h2>")));
            // Every kept line is HTML-encoded before the break is appended.
            shownLines.ForEach(line => output.Add(new LiteralControl(HttpContext.Current.Server.HtmlEncode(line)+"<br />" )));

            return output;
        }
    }
}
