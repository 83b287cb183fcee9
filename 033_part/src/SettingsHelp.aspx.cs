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
		// Only the first request redirects, not postbacks.
		if (!Page.IsPostBack)
		{
		    GlobalizationSection globalization = (GlobalizationSection)WebConfigurationManager.
                GetSection("system.web/globalization");

	    	var culture = globalization.UICulture;

			var help = Request.Url.AbsolutePath;
			var tokens = help.Split('/').ToList();
			// The language folder is the segment just before the page name, so
			// "/cms/en/SettingsHelp.aspx" gives "en".
			var lang = tokens[tokens.Count - 2];
			
			var l = (string)Session["language"];
			
			if (!String.IsNullOrEmpty(l) && l != lang)
			{
				// switch to UI language from Session
				tokens[tokens.Count - 2] = l;
				
				var rurl = new Uri(new Uri(Request.Url.GetLeftPart(UriPartial.Authority)), String.Join("/", tokens.ToArray())).ToString();
				
				// The rebuilt URL has only the path, so the original query string is added back
				// here.
				rurl = Types.Url.AddToQueryString(rurl, Request.Url.Query);
				
				Response.Redirect(rurl);
			}
		}
	}
}
