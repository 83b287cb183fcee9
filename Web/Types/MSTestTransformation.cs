/*
 * Renders each MSTest section of the build log as literal controls. Each block shows the run's
 * outcome, its total, failed and passed counters, and its run time in seconds. When the outcome is
 * not Completed, it adds a numbered list of failed tests with message and stack trace. Transform
 * hands each section's TestRun child to TransformMSTest in document order, along with a separator
 * flag that is false only for the first block when isFirst is true. TransformMSTest catches its
 * own exceptions, so a malformed run yields no controls while other runs still render, including a
 * section that has no TestRun child.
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
    public class MSTestTransformation : TransformationBase
    {
        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try
            {
                // Build and MSTest are matched without a namespace, unlike every element inside an
                // MSTest section.
                XElement[] allMSTests = buildOutput.Root.Element("Build").Elements("MSTest").ToArray();

                if (allMSTests == null || allMSTests.Count() == 0)
                {
                    return new List<Control>();
                }

                List<Control> controls = new List<Control>();

                foreach (XElement msTest in allMSTests)
                {
                    // Elements under MSTest use the TeamTest 2006 namespace; without ns the
                    // lookups return null.
                    controls.AddRange(TransformMSTest(msTest.Element(ns + "TestRun"),!isFirst));
                    // The flag is cleared even when this section rendered nothing, so a failed
                    // first run still leaves the next block with a separator.
                    isFirst = false;
                }

                return controls; 
            }
            catch
            {
                return new List<Control>();
            }
        }

        /// <summary>
        /// Only element names are qualified with this namespace; attribute names such as outcome
        /// and total are read unqualified.
        /// </summary>
        static XNamespace ns = "http://microsoft.com/schemas/VisualStudio/TeamTest/2006";

        private List<Control> TransformMSTest(XElement testRun, bool addSeparator)
        {
            try 
            {
                XElement resultSummary = testRun.Element(ns + "ResultSummary");

                List<Control> controls = new List<Control>();

                if (addSeparator)
                {
                    controls.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
                }
                controls.Add(new LiteralControl(string.Format("<h2>{0}</h2>",Resources.Resource.mstestResults)));
                // Any outcome other than Completed is shown as an error and triggers the failure
                // list.
                controls.Add(new LiteralControl(string.Format("<h3 style='margin-top: 6px;'>{0}: {1}</h3>",
                    Resources.Resource.result, resultSummary.Attribute("outcome").Value == "Completed" ? Resources.Resource.success : Resources.Resource.Error)));

                XElement counters = resultSummary.Element(ns + "Counters");
                
                // Counter values are shown as raw attribute text, HTML-encoded but never parsed,
                // so any string there is displayed as is.
                controls.Add(new LiteralControl(string.Format("<h4>{0}: {1}</h4>", Resources.Resource.testsRun, System.Web.HttpContext.Current.Server.HtmlEncode(counters.Attribute("total").Value))));
                controls.Add(new LiteralControl(string.Format("<h4>{0}: {1}</h4>", Resources.Resource.failures, System.Web.HttpContext.Current.Server.HtmlEncode(counters.Attribute("failed").Value))));
                controls.Add(new LiteralControl(string.Format("<h4>{0}: {1}</h4>", Resources.Resource.passed, System.Web.HttpContext.Current.Server.HtmlEncode(counters.Attribute("passed").Value))));

                XElement times = testRun.Element(ns + "Times");
                // Run time is derived from start and finish, e.g. 10:00:00 to 10:01:30 gives 90
                // seconds.
                DateTime start = DateTime.Parse(times.Attribute("start").Value);
                DateTime stop = DateTime.Parse(times.Attribute("finish").Value);
                // DateTime.Parse and the formatting of the double TotalSeconds both follow the
                // current culture, so 1.5 seconds may print as 1.5 or 1,5.
                controls.Add(new LiteralControl(string.Format("<h4>{0}: {1} {2}</h4>", Resources.Resource.time, (stop-start).TotalSeconds,Resources.Resource.seconds)));

                //write result
                if (resultSummary.Attribute("outcome").Value != "Completed")
                {
                    controls.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
                    controls.Add(new LiteralControl(string.Format("<h3>{0}</h3>", Resources.Resource.failures)));
                    // Only results whose outcome is exactly Failed are listed. A UnitTestResult
                    // with no outcome attribute throws during the loop, and the catch drops this
                    // run's whole output.
                    IEnumerable<XElement> failures = testRun.Element(ns + "Results").Elements(ns + "UnitTestResult").Where(e => e.Attribute("outcome").Value == "Failed");
                    int i = 1;
                    foreach (XElement failure in failures)
                    {
                        controls.Add(new LiteralControl(string.Format("<h4>{0}. {1}<br /></h4>", i++, System.Web.HttpContext.Current.Server.HtmlEncode(failure.Attribute("testName").Value))));
                        // Failed results without ErrorInfo are still numbered and named but have
                        // no message or stack trace.
                        if (failure.Element(ns + "Output").Element(ns + "ErrorInfo") != null)
                        {
                            // Once ErrorInfo exists, both Message and StackTrace must exist too;
                            // otherwise this run's output is discarded by the catch.
                            controls.Add(new LiteralControl(System.Web.HttpContext.Current.Server.HtmlEncode(failure.Element(ns + "Output").Element(ns + "ErrorInfo").Element(ns + "Message").Value)));
                            controls.Add(new LiteralControl("<br />"));
                            controls.Add(new LiteralControl(System.Web.HttpContext.Current.Server.HtmlEncode(failure.Element(ns + "Output").Element(ns + "ErrorInfo").Element(ns + "StackTrace").Value)));
                            controls.Add(new LiteralControl("<br />"));
                        }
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
