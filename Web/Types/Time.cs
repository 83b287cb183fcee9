/*
 * Shows a stored Unix seconds value as local date text, or the Never text when there is none.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using CI.DAL;
using CI;

namespace Types
{
    public class Time
    {
        public Time() { }

        public static string Display(object obj)
        {
            if (obj == null || !(obj is int)) return Resources.Resource.Never;

            return Display((int)obj);
        }

        public static string Display(int seconds)
        {
            // Zero stands for no time. Other values are converted and passed through ToLocalTime,
            // so they show in the web server's time zone.
            if (seconds == 0) return Resources.Resource.Never;

            DateTime time = UnixDateTime.SecondsToDateTime(seconds);
            return time.ToLocalTime().ToString();
        }
    }
}
