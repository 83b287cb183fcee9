/*
 * Renders any build output XML as HTML-encoded text lines by walking every element below the root.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using System.Web.UI;

namespace Types
{
    public class DefaultTransformation : TransformationBase
    {
        public DefaultTransformation() { }

        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            StringBuilder sb = new StringBuilder();
            AppendNodes(buildOutput.Root, sb);

            LiteralControl result = new LiteralControl(sb.ToString());
            return new List<Control>() { result };
        }

        /// <summary>
        /// Depth-first: each child first emits its attributes as "name value" pairs on one line,
        /// then, if it is a leaf with content, "name value", and only then its own children. For
        /// example, &lt;Step id="1"&gt;&lt;Time&gt;5&lt;/Time&gt;&lt;/Step&gt; gives "id 1&lt;br
        /// /&gt;" and then "Time 5&lt;br /&gt;"; the root itself is never printed.
        /// </summary>
        private void AppendNodes(XElement element, StringBuilder sb)
        {
            foreach (XElement child in element.Elements())
            {
                if (child.HasAttributes)
                {
                    string[] attributes = child.Attributes().Select(a => string.Format("{0} {1}", a.Name.ToString(), a.Value)).ToArray();
                    sb.AppendLine(HttpContext.Current.Server.HtmlEncode(string.Join(" ", attributes)));
                    sb.Append("<br />");
                }

                if (!child.HasElements && !child.IsEmpty)
                {
                    sb.AppendLine(string.Format("{0} {1}<br />", HttpContext.Current.Server.HtmlEncode(child.Name.LocalName), HttpContext.Current.Server.HtmlEncode(child.Value)));
                }

                AppendNodes(child, sb);
            }
        }
    }
}
