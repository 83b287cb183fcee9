/*
 * Exposes the current context's profile and application state as dynamic objects, hiding the
 * page's typed Profile and Application members.
 */
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls ;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class BasePage : System.Web.UI.Page
{
	
	
	public new dynamic Profile
	{
		get
		{
			return Context.Profile;
		}
	}

	public new dynamic Application
	{
		get
		{
			return Context.Application;
		}
	}

}
