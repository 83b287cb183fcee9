/*
 * Shows the project list, choosing a tree or a grid layout from the "view" query value and the
 * user's roles, and offers buttons that turn CI integration on or off. On first load, Page_Load
 * builds the tree with the recursive GetControls. In all other cases it binds one of three grids
 * through GetProjectListForDisplay, and projectListGridView_rowDataBound styles each row. The
 * integration buttons save the settings, make the CI client reload them and redirect to the same
 * URL, so the next load shows the other button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CI.DAL;
using Types;
using String = System.String;
using System.Web.Services;
using System.Web.Script.Services;
using System.Web.Script.Serialization;
using System.Threading;
using System.Globalization;
using System.Web.SessionState;

public partial class ProjectList : BasePage, System.Web.SessionState.IRequiresSessionState
{
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!Page.IsPostBack)
		{
			if (Request.QueryString.AllKeys.Contains("view")
				&& Request.QueryString["view"] == "tree")
			{
				if (this.Page.User.IsInRole("Developers")
					|| this.Page.User.IsInRole("Managers"))
				{
					this.ProjectView.SetActiveView(TreeView);
					var projectTree = CI.DAL.Project.GetTree()
							.OrderBy(p => !p.IsMain)
							.ThenBy(p => p.Name)
							.ToList();

					// Passing root=true makes the top-level projects h4 headings, while their
					// branches get arrow-prefixed items.
					this.GetControls(projectTree, true).ForEach(control =>
						{
							this.Panel2.Controls.Add(control);
						});
					// Turning Timer1 off stops its ticks from refreshing UpdatePanel1 while the
					// tree is shown.
					this.Timer1.Enabled = false;
				}
			}
			// For each pair, exactly one of the Enable/Disable buttons is visible. The
			// disabled-integration alert is hidden for anonymous users.
			CI.DAL.Settings settings = CI.DAL.Settings.GetLast();
			this.EnableIntegrationLinkButton1.Visible = !settings.IntegrationEnabled;
			this.EnableIntegrationLinkButton2.Visible = !settings.IntegrationEnabled;
			this.DisableIntegrationLinkButton1.Visible = settings.IntegrationEnabled;
			this.DisableIntegrationLinkButton2.Visible = settings.IntegrationEnabled;
			this.IntegrationDisabledAlertLabel.Visible = !settings.IntegrationEnabled;
			if (!this.Page.User.Identity.IsAuthenticated)
			{
				this.IntegrationDisabledAlertLabel.Visible = false;
			}
		}
		// This check runs on every request, postbacks included. Developers and Managers in tree
		// view return here, so no grid is bound for them.
		if (Request.QueryString.AllKeys.Contains("view")
				&& Request.QueryString["view"] == "tree")
		{
			if (this.Page.User.IsInRole("Developers"))
			{
				return;
			}
			if (this.Page.User.IsInRole("Managers"))
			{
				return;
			}
		}
		List<CI.DAL.Project> projectList = CI.DAL.Project.GetSimpleList();
		// Developers and Testers share one grid. Managers see only main projects unless show=all
		// is given. Everyone else gets the anonymous grid.
		if (this.Page.User.IsInRole("Developers") ||
			this.Page.User.IsInRole("Testers"))
		{
			this.ActionsView.SetActiveView(this.DevelopersActionsView);
			this.ProjectView.SetActiveView(this.DevelopersView);
			this.developersGridView.DataSource = this.GetProjectListForDisplay(projectList, false, true);
			this.developersGridView.DataBind();
			// The label's markup text serves as the format string, and the total project count
			// fills its {0} placeholder.
			this.ProjectsCount1.Text = string.Format(this.ProjectsCount1.Text, projectList.Count);
		}
		else if (this.Page.User.IsInRole("Managers"))
		{
			this.ActionsView.SetActiveView(this.ManagersActionsView);
			this.ProjectView.SetActiveView(this.ManagersView);
			bool onlyMainProjects = (!Request.QueryString.AllKeys.Contains("show") || Request.QueryString["show"] != "all");
			this.managersGridView.DataSource = this.GetProjectListForDisplay(projectList, onlyMainProjects, true);
			this.managersGridView.DataBind();
			// The first argument is the main-project count and the second is the total. For
			// example, 3 main projects out of 10 give {0}=3 and {1}=10.
			this.ProjectsCount2.Text = string.Format(this.ProjectsCount2.Text, projectList.Where(p => p.IsMain).Count(), projectList.Count);
		}
		else
		{
			this.ActionsView.SetActiveView(this.AnonymousActionsView);
			this.ProjectView.SetActiveView(this.AnnonymousView);
			this.annonymousGridView.DataSource = this.GetProjectListForDisplay(projectList, false, true);
			this.annonymousGridView.DataBind();
			this.ProjectsCount3.Text = string.Format(this.ProjectsCount3.Text, projectList.Count);
		}
	}

	/// <summary>
	/// Returns a flat sequence of controls that together render nested ul/li markup. Each branch
	/// list is sorted by name and recursed into inside its parent's li, before that li is closed.
	/// </summary>
	private List<Control> GetControls(List<CI.DAL.Project> projectList, bool root)
	{
		List<Control> htmlList = new List<Control>();
		htmlList.Add(new LiteralControl("<ul class='simpleList' style='margin-left: 20px;'>"));
		foreach (CI.DAL.Project project in projectList)
		{
			if (root == true)
			{
				htmlList.Add(new LiteralControl("<li style='margin-bottom: 10px;'><h4>"));
			}
			else
			{
				htmlList.Add(new LiteralControl("<li>"));
				htmlList.Add(new Image() { ImageUrl = "~/Images/arrow.png", Width = 12, Height = 8 });
			}

			// The name is HTML-encoded before it becomes the link text, and the link points to the
			// details page by project id.
			htmlList.Add(new HyperLink() { Text = HttpUtility.HtmlEncode(project.Name), NavigateUrl = string.Format("~/ProjectDetails.aspx?projectid={0}", project.ProjectId) });
			if (root == true)
			{
				htmlList.Add(new LiteralControl("</h4>"));
			}

			if (project.BranchList.Count > 0)
			{
				htmlList.AddRange(this.GetControls(project.BranchList.OrderBy(p => p.Name).ToList(), false));
			}

			htmlList.Add(new LiteralControl("</li>"));
		}
		htmlList.Add(new LiteralControl("</ul>"));

		return htmlList;
	}

	protected void Timer1_Tick(object sender, EventArgs e)
	{
		this.UpdatePanel1.Update();
	}

	/// <summary>
	/// Gets the CI system status string.
	/// </summary>
	/// <param name="contextKey">string</param>
	/// <returns>string</returns>
	[WebMethod]
	[ScriptMethod]
	public static string GetCISystemStatusText(string contextKey)
	{
		// contextKey must be a culture name, because GetCultureInfo throws for a name it does not
		// recognize.
		Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(contextKey);
		Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(contextKey);
		if (BasePage.DemoOnly)
		{
			return Resources.Resource.ciSystemNotAvailable;
		}
		CISystem.CISystemStatus status = CISystemClient.GetStatus();
		if (status.Status == CISystem.CISystemStatus.CISystemStatusEnum.NotAvailable)
		{
			return Resources.Resource.ciSystemNotAvailable;
		}
		else
		{
			// The resource format receives the working server count first and the total server
			// count second.
			return string.Format(Resources.Resource.ciSystemStatus, status.WorkingBuildServers, status.BuildServers);
		}
	}

	protected void projectListGridView_rowDataBound(object sender, GridViewRowEventArgs e)
	{
		if (e.Row.RowType == DataControlRowType.DataRow)
		{
			// The branches are checked in order, so a private project is marked private even if it
			// is also main. A non-main branch gets no class.
			CI.DAL.Project p = e.Row.DataItem as CI.DAL.Project;
			if (!String.IsNullOrEmpty(p.PrivateForUser))
			{
				e.Row.CssClass = "privateProject";
			}
			else if (p.IsMain && !p.IsBranch)
			{
				e.Row.CssClass = "mainProject";
			}
			else if (p.IsMain && p.IsBranch)
			{
				e.Row.CssClass = "mainProjectBranch";
			}
			else if (!p.IsBranch)
			{
				e.Row.CssClass = "secondaryProject";
			}
		}
	}

	private CI.DAL.Project[] GetProjectListForDisplay(List<CI.DAL.Project> projectList, bool onlyMainProjects, bool branches)
	{
		List<CI.DAL.Project> displayList = new List<CI.DAL.Project>();
		if (this.Page.User.Identity.IsAuthenticated)
		{
			var privateProjectList = projectList.Where(p => p.PrivateForUser == this.Page.User.Identity.Name).OrderBy(p => p.Name);
			displayList.AddRange(privateProjectList);
		}
		// == binds tighter than ^, and && tighter than ||, so this condition reduces to p.IsMain
		// and branches does not change the result. The list shows public main projects by name,
		// after the current user's own private ones.
		var publicProjectList = projectList.Where(p => (p.IsMain || p.IsMain && branches ^ p.IsBranch == false) && String.IsNullOrEmpty(p.PrivateForUser)).OrderBy(p => p.Name);
		displayList.AddRange(publicProjectList);
		if (onlyMainProjects == false)
		{
			// By the same precedence this reduces to p.IsMain == false. The result is public
			// non-main projects, sorted by name. Private projects of other users are never listed.
			var notMainProjectList = projectList.Where(p => (p.IsMain == false || (p.IsMain == false && branches ^ p.IsBranch == false)) && String.IsNullOrEmpty(p.PrivateForUser)).OrderBy(p => p.Name);
			displayList.AddRange(notMainProjectList);
		}

		return displayList.ToArray();
	}

	protected void EnableIntegrationLinkButton_Click(object sender, EventArgs e)
	{
		// An invalid page or an anonymous user returns silently, without changing anything.
		if (!this.Page.IsValid)
		{
			return;
		}
		if (!this.User.Identity.IsAuthenticated)
		{
			return;
		}
		CI.DAL.Settings settings = CI.DAL.Settings.GetLast();
		settings.IntegrationEnabled = true;
		// In demo mode the flag was changed only in memory. The exception is stored in Session and
		// thrown before anything is saved.
		if (BasePage.DemoOnly)
		{
			Exception ex = new ApplicationException("can not save data in demoversion");
			Session["exception"] = ex;
			throw ex;
		}
		// After saving, the CI client reloads its settings. The redirect passes false so the
		// response is not ended, and CompleteRequest skips the rest of the pipeline.
		CI.DAL.Settings.Save(settings);
		CISystemClient.ReloadSettings();
		Response.Redirect(Request.Url.ToString(), false);
		HttpContext.Current.ApplicationInstance.CompleteRequest();
	}

	protected void DisableIntegrationLinkButton_Click(object sender, EventArgs e)
	{
		if (!this.Page.IsValid)
		{
			return;
		}
		if (!this.User.Identity.IsAuthenticated)
		{
			return;
		}
		// This mirrors EnableIntegrationLinkButton_Click, except that it sets the flag to false.
		CI.DAL.Settings settings = CI.DAL.Settings.GetLast();
		settings.IntegrationEnabled = false;
		if (BasePage.DemoOnly)
		{
			Exception ex = new ApplicationException("can not save data in demoversion");
			Session["exception"] = ex;
			throw ex;
		}
		CI.DAL.Settings.Save(settings);
		CISystemClient.ReloadSettings();
		Response.Redirect(Request.Url.ToString(), false);
		HttpContext.Current.ApplicationInstance.CompleteRequest();
	}
}
