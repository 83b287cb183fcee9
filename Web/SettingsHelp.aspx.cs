/*
 * On first load, redirects to the same URL with its language folder swapped for the session
 * language, keeping the query string.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;

public partial class SettingsHelp : BasePage
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!Page.IsPostBack)
		{
		    GlobalizationSection globalization = (GlobalizationSection)WebConfigurationManager.
                GetSection("system.web/globalization");

	    	var culture = globalization.UICulture;

			var path = Request.Url.AbsolutePath;
			var tokens = path.Split('/').ToList();
			// The language is the folder just above the page, so "/help/en/SettingsHelp.aspx"
			// gives "en".
			var lang = tokens[tokens.Count - 2];
			
			var sessionLanguage = (string)Session["language"];
			
			if (!String.IsNullOrEmpty(sessionLanguage) && sessionLanguage != lang)
			{
				// switch to UI language from Session
				tokens[tokens.Count - 2] = sessionLanguage;
				
				// Joins the edited segments back onto scheme, host and port to form an absolute
				// URL.
				var redirectUrl = new Uri(new Uri(Request.Url.GetLeftPart(UriPartial.Authority)), String.Join("/", tokens.ToArray())).ToString();
				
				redirectUrl = Types.Url.AddToQueryString(redirectUrl, Request.Url.Query);
				
				Response.Redirect(redirectUrl);
			}
		}
	}
}
