/*
 * Renders every devenv element under the Build element of a build-output document as web controls:
 * a heading, then each text line HTML-encoded and followed by a line break. Transform walks the
 * elements in document order and passes each to TransformDevEnvOutput. Every block after the first
 * gets a separator, and the first gets one too when isFirst is false. Any exception during the
 * walk makes Transform return an empty list.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Web.UI;
using System.IO;
using System.Linq;

#endregion

namespace Types
{
    public class DevenvTransformation : TransformationBase
    {
        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try
            {
                XElement[] allDevenvs = buildOutput.Root.Element("Build").Elements("devenv").ToArray();

                // With no devenv elements, no heading or separator is produced at all.
                if (allDevenvs == null || allDevenvs.Count() == 0)
                {
                    return new List<Control>();
                }

                List<Control> controls = new List<Control>();

                foreach (XElement devenv in allDevenvs)
                {
                    controls.AddRange(TransformDevEnvOutput(devenv,!isFirst));
                    // Clearing the flag after the first block means that with isFirst true and
                    // three devenv elements, only the second and third get a separator.
                    isFirst = false;
                }

                return controls;
            }
            catch
            {
                return new List<Control>();
            }
        }

        private List<Control> TransformDevEnvOutput(XElement devenv, bool addSeparator)
        {
            List<string> lines = new List<string>();
            // ReadLine splits on \n, \r\n and \r alike, and Value joins the text of all descendant
            // nodes of the element.
            using (StringReader sr = new StringReader(devenv.Value))
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    lines.Add(line);
                }
            }

            List<Control> controls = new List<Control>();

            if (addSeparator)
            {
                controls.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
            }
            controls.Add(new LiteralControl("<h2>" + Resources.Resource.buildOutput + "</h2>"));
            lines.ForEach(line => controls.Add(new LiteralControl(System.Web.HttpContext.Current.Server.HtmlEncode(line) + "<br />")));

            return controls;
        }
    }
}
