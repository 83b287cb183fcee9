/*
 * Turns each aspnet_compiler section under the log's Build element into a block of literal
 * controls that shows the section's HTML-encoded error and warning lines and their counts.
 * Transform walks the sections in document order and joins the blocks. After the first section it
 * clears isFirst, so at most the first block lacks a separator line. Any exception while reading
 * the sections yields an empty list for all of them.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Web.UI;
using System.Linq;

#endregion

namespace Types
{
    public class AspNet2_0Transformation : TransformationBase
    {        
        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try
            {
                // A log without a root or Build element throws here, and the catch below returns
                // an empty list.
                XElement[] allAspnetCompilers = buildOutput.Root.Element("Build").Elements("aspnet_compiler").ToArray();

                if (allAspnetCompilers == null || allAspnetCompilers.Count() == 0)
                {
                    return new List<Control>();
                }

                List<Control> controls = new List<Control>();

                foreach(XElement aspnetCompiler in allAspnetCompilers)
                {
                    // When the caller passes isFirst as false, every block gets a separator,
                    // including the first, so this output can follow earlier output on the page.
                    controls.AddRange(TransformAspnetCompiler(aspnetCompiler, !isFirst));
                    isFirst = false;
                }

                return controls;
            }
            catch
            {
                return new List<Control>();
            }
        }

        private List<Control> TransformAspnetCompiler(XElement aspnetCompiler, bool addSeparator)
        {
            // parse
            IEnumerable<XElement> compilerLines = aspnetCompiler.Elements("line");
            // Matching is a case-sensitive substring test, so a line containing both "warning" and
            // "error" is listed and counted twice.
            List<XElement> warnings = compilerLines.Where(l => l.Value.Contains("warning")).ToList();
            List<XElement> errors = compilerLines.Where(l => l.Value.Contains("error")).ToList();

            // transform to html
            List<Control> controls = new List<Control>();

            if (addSeparator)
            {
                // The separator's look comes from the separationLine CSS class, which the page
                // must supply.
                controls.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
            }
            controls.Add(new LiteralControl("<h2>" + Resources.Resource.buildOutput + "</h2>"));
            // Errors are listed before warnings, matching the NAnt output order.
            errors.ForEach(l => controls.Add(new LiteralControl(System.Web.HttpContext.Current.Server.HtmlEncode(l.Value) + "<br />")));
            warnings.ForEach(l => controls.Add(new LiteralControl(System.Web.HttpContext.Current.Server.HtmlEncode(l.Value) + "<br />")));
            // The resource strings must hold a {0} placeholder for the count.
            controls.Add(new LiteralControl(string.Format(Resources.Resource.warnings, warnings.Count())));
            // The count lines come in the reverse order of the listed lines: warnings first, then
            // errors.
            controls.Add(new LiteralControl("<br />"));
            controls.Add(new LiteralControl(string.Format(Resources.Resource.errors, errors.Count())));

            return controls;
        }
    }
}
