/*
 * Shows a project's dependencies page. It requires a signed-in user and a positive projectid,
 * loads the project to display its HTML-encoded name, and adds projectid, an optional historyId
 * and a role-based businessNames flag to both the image and the link URLs. The ProjectId and
 * HistoryId properties each read the query string once and cache the result.
 */
using System;
using System.Web.UI;
using System.Web.SessionState;
using Types;
using CI.DAL;

public partial class ProjectDependencies : BasePage, IRequiresSessionState
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if(!User.Identity.IsAuthenticated)
			Response.Redirect("~/ProjectList.aspx");

		if(!Page.IsPostBack)
		{
			// A missing or unparsable projectid gives 0, so it is redirected here too.
			if(ProjectId <= 0)
				Response.Redirect("~/PageNotFound.aspx");
			
			Project project = Project.GetFlatProject(ProjectId, null);
				
			// Literal1's markup text is used as a format string, and {0} becomes the encoded name.
			Literal1.Text = string.Format(Literal1.Text, System.Web.HttpUtility.HtmlEncode(project.Name));
            Image1.ImageUrl = Url.AddToQueryString(Image1.ImageUrl, string.Format("projectid={0}", ProjectId));
            HyperLink1.NavigateUrl = Url.AddToQueryString(HyperLink1.NavigateUrl, string.Format("projectid={0}", ProjectId));

			if(HistoryId > 0)
			{
                Image1.ImageUrl = Url.AddToQueryString(Image1.ImageUrl, string.Format("historyId={0}", HistoryId));
                HyperLink1.NavigateUrl = Url.AddToQueryString(HyperLink1.NavigateUrl, string.Format("historyId={0}", HistoryId));
			}

			// Users who are Testers but not Developers stop here, so businessNames is added only
			// for Managers who hold neither of those roles.
			if(!Page.User.IsInRole("Developers"))
			{
				if(Page.User.IsInRole("Testers"))
					return;

				if(Page.User.IsInRole("Managers"))
				{
                    Image1.ImageUrl = Url.AddToQueryString(Image1.ImageUrl, "businessNames=true");
                    HyperLink1.NavigateUrl = Url.AddToQueryString(HyperLink1.NavigateUrl, "businessNames=true");
				}
			}		
		}
	}

	/// <summary>
	/// The int.MinValue value means the query string has not been read yet. A value of 0 means
	/// historyId is absent or invalid, for example "abc".
	/// </summary>
	int historyId = int.MinValue;
	int HistoryId
	{
		get
		{
			if(historyId != int.MinValue)
				return historyId;

			string id = Request.QueryString["historyId"];

			if(id == null)
				historyId = 0;
			else
			{
				try
				{
					historyId = int.Parse(id);
				}
				catch
				{ 
					historyId = 0; 
				}
			}

			return historyId;
		}
	}
	
	int projectId = int.MinValue;
    int ProjectId
	{
		get
		{
            if (projectId != int.MinValue)
                return projectId;

			string id = Request.QueryString["projectid"];
			
			if(id == null)
				projectId = 0;
			else
			{
				try
				{
					projectId = int.Parse(id);
				}
				catch
				{ 
					projectId = 0; 
				}
			}
			
			return projectId;
		}
	}
}
