/*
 * Chooses the culture each page request runs in, and serves a method that client script can call
 * to render the CI system status as an image tag. Pages deriving from this class get
 * InitializeCulture, which ASP.NET runs early in the page lifecycle, before Init and Load, so the
 * chosen language already governs resource lookups when controls load. The choice is kept both in
 * the "language" session entry and in a "language" cookie that lasts one year. The static status
 * method runs outside any page instance, so it takes the culture name as an argument and reads the
 * cached DemoOnly setting instead of page state.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Threading;
using System.Globalization;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using CISystem;

public partial class BasePage : System.Web.UI.Page
{
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        this.Load += new System.EventHandler(this.Page_Load);
    }

    private void Page_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Language order: a "lang" query value that names a culture wins, then the cookie, then the
    /// session, then the configured UI culture.
    /// </summary>
    protected override void InitializeCulture()
    {
        // The lang value must match a known culture name exactly apart from case; any other value
        // is ignored here and the stored choice is used instead.
        if (!string.IsNullOrEmpty(this.Page.Request.QueryString["lang"]) &&
            Array.Exists(CultureInfo.GetCultures(CultureTypes.AllCultures), c => string.Equals(c.Name, this.Page.Request.QueryString["lang"], StringComparison.OrdinalIgnoreCase)))
        {
            string lang = this.Page.Request.QueryString["lang"];
            Session["language"] = lang;

            HttpCookie cookie = new HttpCookie("language");
            cookie.Value = lang;
            cookie.Expires = DateTime.Now.AddYears(1);
            this.Response.Cookies.Add(cookie);

            // Redirect to the same URL without lang, so later requests are driven by the stored
            // choice and not by the query string; the cookie added above goes out with this
            // redirect response.
            this.Page.Response.Redirect(Types.Url.RemoveFromQueryString(this.Page.Request.Url.ToString(), "lang"));
        }

        string language = "en-GB";
        if (this.Page.Request.Cookies["language"] == null)
        {
            if (Session["language"] == null)
            {
                System.Web.Configuration.GlobalizationSection section = (GlobalizationSection)WebConfigurationManager.GetSection("system.web/globalization");
                language = section.UICulture;
            }
            else
            {
                language = (string)Session["language"];
            }
        }
        else
        {
            HttpCookie cookie = this.Page.Request.Cookies["language"];
            language = cookie.Value;
        }

        // Writing the result back keeps the session filled even when the value came from the
        // cookie or from config; for example, a cookie of "de-DE" also sets the session entry.
        Session["language"] = language;
        this.Page.UICulture = language;
        this.Page.Culture = language;
        // An unknown culture name in a cookie that this page did not write throws here.
        System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(language);
        System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(language);
        base.InitializeCulture();
    }

    /// <summary>
    /// Callable from client script as a page method; contextKey carries the caller's culture name
    /// and is applied to the thread first, so the tooltip's resource texts come out in that
    /// language.
    /// </summary>
    [ScriptMethod]
    [WebMethod]
    public static string GetCISystemStatusIcon(string contextKey)
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(contextKey);
        Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(contextKey);

        CISystemStatus status = null;

        if (DemoOnly)
        {
            status = new CISystemStatus
            {
                Status = CISystemStatus.CISystemStatusEnum.NotAvailable
            };
        }
        else
        {
            status = Types.CISystemClient.GetStatus();
        }

        string icon = null;

        // Working and Failing share one tooltip, the ciSystemStatus resource filled with the
        // working and total server counts (for example 2 and 3), and differ only in the image. Any
        // other status, including the demo NotAvailable, shows the not-available text and image.
        if (status.Status == CISystemStatus.CISystemStatusEnum.Working)
        {
            icon = string.Format(
                "<img title='{0}' src='{1}' style='height:16px;width:16px;border-width:0px;' />",
                string.Format(Resources.Resource.ciSystemStatus, status.WorkingBuildServers, status.BuildServers),
                VirtualPathUtility.ToAbsolute("~/Images/server.png")
            );
        }
        else if (status.Status == CISystemStatus.CISystemStatusEnum.Failing)
        {
            icon = string.Format(
                "<img title='{0}' src='{1}' style='height:16px;width:16px;border-width:0px;' />",
                string.Format(Resources.Resource.ciSystemStatus, status.WorkingBuildServers, status.BuildServers),
                VirtualPathUtility.ToAbsolute("~/Images/server_working.png")
            );
        }
        else
        {
            icon = string.Format(
                "<img title='{0}' src='{1}' style='height:16px;width:16px;border-width:0px;' />",
                Resources.Resource.ciSystemNotAvailable,
                VirtualPathUtility.ToAbsolute("~/Images/server_notavailable.png")
            );
        }

        return icon;
    }

    /// <summary>
    /// Cache behind DemoOnly; demoOnlyParsed records that the app setting has already been read.
    /// </summary>
    private static bool demoOnly;
    private static bool demoOnlyParsed;

    /// <summary>
    /// Reads the DemoOnly app setting once per application domain and reuses the result. A missing
    /// key, or a value bool.Parse rejects such as "yes", gives false; "True" and "false" parse in
    /// any letter case.
    /// </summary>
    public static bool DemoOnly
    {
        get
        {
            if (demoOnlyParsed) return demoOnly;

            demoOnlyParsed = true;
            var demoOnlyVariable = WebConfigurationManager.AppSettings["DemoOnly"];
            if (demoOnlyVariable == null) demoOnly = false;
            else
            {
                try
                {
                    demoOnly = bool.Parse(demoOnlyVariable);
                }
                catch
                {
                    demoOnly = false;
                }
            }

            return demoOnly;
        }
    }
}
