/*
 * Appends or removes query-string items in URL strings by plain text splitting.
 */
using System.Linq;

namespace Types
{
    public class Url
    {
        public static string AddToQueryString(string url, string queryValue)
        {
            string extra = string.Empty;
            // Adds "?" when there is no query yet, and "&" unless one is already trailing; for
            // example, "a?x=1" with "y=2" gives "a?x=1&y=2".
            if (!url.Contains('?'))
            {
                extra = "?";
            }
            else if (!url.EndsWith("&"))
            {
                extra = "&";
            }

            return string.Format("{0}{1}{2}", url, extra, queryValue);
        }

        public static string RemoveFromQueryString(string url, string key)
        {
            string[] parts = url.Split('?');
            // A URL with no "?" or with more than one is returned unchanged.
            if (parts.Length != 2) return url;

            string[] queries = parts[1].Split('&');
            // Drops items equal to "key" or starting with "key=", case-sensitively. For example,
            // "p.aspx?lang=de&id=3" becomes "p.aspx?id=3", and if no items remain the "?" goes
            // too.
            var filtered = queries.Where(q => !(q == key || q.StartsWith(key + "=")));
            if (filtered.Count() != 0)
            {
                return string.Format("{0}?{1}", parts[0], string.Join("&", filtered.ToArray()));
            }

            return parts[0];
        }
    }
}
