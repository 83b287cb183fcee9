/*
 * Renders the whole build-output document as one control: the root element's XML text,
 * HTML-encoded and wrapped in a paragraph that keeps its whitespace and line breaks.
 */
#region Using directives

using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Web.UI;

#endregion

namespace Types
{
    public class XmlTransformation : TransformationBase
    {
        public override List<System.Web.UI.Control> Transform(XDocument buildOutput, bool isFirst)
        {
            StringBuilder sb = new StringBuilder();

            AppendNodes(buildOutput.Root, sb);

            LiteralControl lit = new LiteralControl(sb.ToString());

            return new List<Control>() { lit };
        }

        private void AppendNodes(XElement element, StringBuilder sb)
        {
            // SaveOptions.None keeps the indentation, which the pre-wrap style displays, and
            // HtmlEncode shows the tags as text.
            string content = element.ToString(SaveOptions.None);

            sb.AppendLine("<p style=\"white-space: pre-wrap\">");
            sb.AppendLine(System.Web.HttpContext.Current.Server.HtmlEncode(content));
            sb.AppendLine("</p>");
        }
    }
}
