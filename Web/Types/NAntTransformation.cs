/*
 * Renders each nant element under Build as web controls: a heading, the error lines and then the
 * warning lines, each HTML-encoded, followed by warning and error counts. Transform hands each
 * element's buildresults child to TransformNAnt, which adds a separator before every block but the
 * first, and before the first too when isFirst starts false. Errors come from Error-level
 * messages, from Info messages mentioning errors, and from a build failure message. Any exception
 * during the walk, including a nant element without buildresults, makes Transform return an empty
 * list.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Web.UI;
#endregion

namespace Types
{
    public class NAntTransformation : TransformationBase
    {
        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try
            {
                XElement[] allNants = buildOutput.Root.Element("Build").Elements("nant").ToArray();

                if (allNants == null || allNants.Count() == 0)
                {
                    return new List<Control>();
                }

                List<Control> controls = new List<Control>();

                foreach(XElement nant in allNants)
                {
                    controls.AddRange(TransformNAnt(nant.Element("buildresults"), !isFirst));
                    isFirst = false;
                }

                return controls; 
            }
            catch
            {
                return new List<Control>();
            }

        }

        
        private List<Control> TransformNAnt(XElement buildResults, bool addSeparator)
        {
            // Descendants searches the whole subtree, so messages nested at any depth count, and
            // the query is evaluated again by each ToList below.
            IEnumerable<XElement> messages = buildResults.Descendants("message");

            // Level matching is case-sensitive: only a level of exactly "Warning" is collected
            // here.
            List<string> warnings = messages.Where(m => m.Attribute("level") != null && m.Attribute("level").Value == "Warning").Select(m => m.Value).ToList();
            // Info messages that contain the lowercase word "error" are counted as errors too,
            // except a count of none such as "0 error(s)".
            List<string> errors = messages.Where(m => m.Attribute("level") != null && (m.Attribute("level").Value == "Error" || (m.Attribute("level").Value == "Info" && m.Value.Contains("error") && !Regex.IsMatch(m.Value, @"\b0 error")))).Select(m => m.Value).ToList();

            // parse error message
            string errorMessage = null;

            // If the failure, builderror or message element is absent, Element returns null and
            // the next access throws; the empty catch leaves errorMessage null, so nothing is
            // added.
            try
            {
                errorMessage = buildResults.Element("failure").Element("builderror").Element("message").Value;
            }
            catch
            {
                // no error message
            }

            // The failure message goes after the message-level errors, so it is listed last and
            // included in the error count.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                errors.Add(errorMessage);
            }

            // transform to html
            List<Control> controls = new List<Control>();

            if (addSeparator)
            {
                controls.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
            }
            controls.Add(new LiteralControl("<h2>" + Resources.Resource.buildOutput + "</h2>"));
            // Errors are written before warnings, and the counts printed below are the sizes of
            // these same two lists.
            errors.ForEach(l => controls.Add(new LiteralControl(System.Web.HttpContext.Current.Server.HtmlEncode(l) + "<br />")));
            warnings.ForEach(l => controls.Add(new LiteralControl(System.Web.HttpContext.Current.Server.HtmlEncode(l) + "<br />")));
            controls.Add(new LiteralControl(string.Format(Resources.Resource.warnings, warnings.Count())));
            controls.Add(new LiteralControl("<br />"));
            controls.Add(new LiteralControl(string.Format(Resources.Resource.errors, errors.Count())));

            return controls;
        }
    }
}
