/*
 * Renders each NUnit element under Build as a summary of its test-results child. The summary holds
 * a heading, the results name, a verdict taken from the top test-suite, the run, failure and
 * not-run totals and the elapsed time. For a failed suite it adds a numbered list of failing cases
 * with their messages and stack traces. Transform passes each element to TransformNUnitOutput,
 * which adds a separator before every block after the first. Each element is all or nothing: a
 * missing element or attribute, or a success value bool.Parse rejects, drops only that element's
 * output, while the others still render.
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
    public class NUnitTransformation : TransformationBase
    {
        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try
            {
                List<XElement> allNunits = buildOutput.Root.Element("Build").Elements("NUnit").ToList();

                if (allNunits == null || allNunits.Count() == 0)
                {
                    return new List<Control>();
                }

                List<Control> controls = new List<Control>();

                foreach (XElement nunit in allNunits)
                {
                    controls.AddRange(TransformNUnitOutput(nunit, !isFirst));
                    isFirst = false;
                }

                return controls;
            }
            catch
            {
                return new List<Control>();
            }
        }
        
        private List<Control> TransformNUnitOutput(XElement nunitSection, bool addSeparator)
        {
            try
            {
                XElement testResults = nunitSection.Element("test-results");
                // An element without test-results gives no output, yet Transform still clears
                // isFirst, so the next block gets a separator.
                if (testResults == null)
                {
                    return new List<Control>();
                }

                List<Control> controls = new List<Control>();

                if (addSeparator)
                {
                    controls.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
                }
                controls.Add(new LiteralControl("<h2>" + Resources.Resource.NUnitTestResults + "</h2>"));
                // The name is written with no surrounding markup or break, directly before the
                // result heading.
                controls.Add(new LiteralControl(System.Web.HttpContext.Current.Server.HtmlEncode(testResults.Attribute("name").Value)));
                // The verdict reads only the first test-suite child, and bool.Parse ignores case,
                // so "false" shows the Error text.
                controls.Add(new LiteralControl(string.Format("<h3 style='margin-top: 6px;'>{0}: {1}</h3>",
                    Resources.Resource.result, bool.Parse(testResults.Element("test-suite").Attribute("success").Value) ? Resources.Resource.success : Resources.Resource.Error)));
                controls.Add(new LiteralControl(string.Format("<h4>{0}: {1}</h4>", Resources.Resource.testsRun, System.Web.HttpContext.Current.Server.HtmlEncode(testResults.Attribute("total").Value))));
                controls.Add(new LiteralControl(string.Format("<h4>{0}: {1}</h4>", Resources.Resource.failures, System.Web.HttpContext.Current.Server.HtmlEncode(testResults.Attribute("failures").Value))));
                controls.Add(new LiteralControl(string.Format("<h4>{0}: {1}</h4>", Resources.Resource.notRun, System.Web.HttpContext.Current.Server.HtmlEncode(testResults.Attribute("not-run").Value))));
                // The time is shown as given in the attribute, followed by the seconds label, with
                // no conversion.
                controls.Add(new LiteralControl(string.Format("<h4>{0}: {1} {2}</h4>", Resources.Resource.time, System.Web.HttpContext.Current.Server.HtmlEncode(testResults.Element("test-suite").Attribute("time").Value), Resources.Resource.seconds)));

                //write failures
                if (!bool.Parse(testResults.Element("test-suite").Attribute("success").Value))
                {
                    controls.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
                    controls.Add(new LiteralControl("<h3>" + Resources.Resource.failures + "</h3>"));
                    // Compares to bool.ToString(), which is "False" with a capital F, so a
                    // lowercase "false" would not be matched. A case that did not run has no
                    // success attribute and is no failure.
                    IEnumerable<XElement> failures = testResults.Descendants("test-case").Where(e => (string)e.Attribute("success") == false.ToString());
                    // Numbering starts at 1 and follows document order, so three failing cases are
                    // listed as 1., 2. and 3.
                    int i = 1;
                    foreach (XElement failure in failures)
                    {
                        controls.Add(new LiteralControl(string.Format("{0}. {1}<br />", i++, System.Web.HttpContext.Current.Server.HtmlEncode(failure.Attribute("name").Value))));
                        // A failing case without failure/message or stack-trace throws here, which
                        // discards this element's whole output, including the summary already
                        // built.
                        controls.Add(new LiteralControl(System.Web.HttpContext.Current.Server.HtmlEncode(failure.Element("failure").Element("message").Value)));
                        controls.Add(new LiteralControl("<br />"));
                        controls.Add(new LiteralControl(System.Web.HttpContext.Current.Server.HtmlEncode(failure.Element("failure").Element("stack-trace").Value)));
                        controls.Add(new LiteralControl("<br />"));
                    }
                }

                return controls;
            }
            catch
            {
                return new List<Control>();
            }
        }
    }
}
