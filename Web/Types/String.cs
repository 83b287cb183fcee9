/*
 * Formats multi-line text for HTML, and shows the Never text when there is no string.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using CI.DAL;
using CI;

namespace Types
{
    public class String
    {
        public String() { }

        public static string DisplayMultilineString(object obj)
        {
            if (obj == null || !(obj is string)) return Resources.Resource.Never;

            return DisplayMultilineString((string)obj);
        }

        /// <summary>
        /// Encoding comes before the split so the inserted &lt;br /&gt; tags stay markup. For
        /// example, "a\r\nb" becomes "a&lt;br /&gt;\nb"; "\r\n" is tried before "\n", so no stray
        /// "\r" is left.
        /// </summary>
        public static string DisplayMultilineString(string str)
        {
            str = HttpContext.Current.Server.HtmlEncode(str);
            string[] lines = str.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            return string.Join("<br />\n", lines);
        }
    }
}
