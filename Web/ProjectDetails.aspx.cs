/*
 * Shows one continuous-integration project, chosen by the "projectid" query-string value, and
 * handles the actions a signed-in user can take on it. On the first GET, Page_Load loads the
 * project, up to ten integration-history rows, its build server and its notes, and then fills
 * labels, links, repeaters and multiviews. Each click handler reads the same cached ProjectId and
 * then either calls the CI server through CISystemClient or saves a change through the DAL. It
 * then redirects back to this URL, so a browser refresh does not post the action again. Every
 * handler refuses to write when BasePage.DemoOnly is set.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Types;
using String = System.String;
using System.Collections.Generic;

using System.Configuration.Provider;
using System.Web.Profile;

public partial class ProjectDetails : BasePage
{
    /// <summary>
    /// int.MinValue marks "not parsed yet", so the query string is read at most once for each page
    /// instance, which is once per request.
    /// </summary>
    private int projectId = int.MinValue;
    private int ProjectId
    {
        get
        {
            if (projectId != int.MinValue)
                return projectId;
            // A missing or non-numeric value becomes 0, which Page_Load treats as not found. For
            // example, "42" gives 42 and "abc" gives 0.
            string prId = Request.QueryString["projectid"];
            if (prId == null)
                projectId = 0;
            else
            {
                try
                {
                    projectId = int.Parse(prId);
                }
                catch
                {
                    projectId = 0;
                }
            }
            return projectId;
        }
    }

    /// <summary>
    /// Page_Load runs only on the initial GET. On postbacks the controls keep their state from view
    /// state and only the click handlers act.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!User.Identity.IsAuthenticated)
        {
            // The one-argument Redirect ends the response by throwing ThreadAbortException, so the
            // code below does not run for anonymous users.
            Response.Redirect("~/ProjectList.aspx");
        }

        if (!Page.IsPostBack)
        {
            // This also catches negative ids such as "-5", which parse successfully but are not
            // valid ids.
            if (ProjectId <= 0)
            {
                Response.Redirect("~/PageNotFound.aspx");
            }

            CI.DAL.Project p = CI.DAL.Project.GetProject(ProjectId, null);

            if (p == null)
                Response.Redirect("~/PageNotFound.aspx");


            // The first ten history rows are fetched once and used twice: row 0 supplies the
            // revision, lock and tag, and the whole list feeds the history repeater.
            List<CI.DAL.IntegrationHistory> ih = CI.DAL.IntegrationHistory.GetList(p, 0, 10, null);

            // With no history rows, the revision and tag are empty and the lock image stays
            // hidden.
            string rev = ih.Count == 0 ? String.Empty : ih[0].Revision;
            bool isLocked = ih.Count == 0 ? false : ih[0].IsLocked;
            string tag = ih.Count == 0 ? String.Empty : ih[0].Tag;

            IntegrationDisabledAlertLabel.Visible = !p.IntegrationEnabled;

            ProjectName.Text = HttpUtility.HtmlEncode(p.Name);
            // The business-name panel appears only when that name differs from the project name.
            if (p.BussinessName != p.Name)
            {
                BussinessName.Text = HttpUtility.HtmlEncode(p.BussinessName);
            }
            else
            {
                Panel3.Visible = false;
            }
            // IsMain and IsBranch together select one of four localized type labels. For example,
            // main plus branch gives "projectTypeMainBranch", and neither gives
            // "projectTypeSecondary".
            if (p.IsMain == true)
            {
                if (p.IsBranch == true)
                    ProjectType.Text = (string)GetLocalResourceObject("projectTypeMainBranch");
                else
                    ProjectType.Text = (string)GetLocalResourceObject("projectTypeMain");
            }
            else if (p.IsBranch == true)
                ProjectType.Text = (string)GetLocalResourceObject("projectTypeSecondaryBranch");
            else
                ProjectType.Text = (string)GetLocalResourceObject("projectTypeSecondary");

            // Each link's markup URL is kept, and projectid=<id> is appended to it.
            FeedHyperLink.NavigateUrl = Types.Url.AddToQueryString(FeedHyperLink.NavigateUrl, String.Format("projectid={0}", p.ProjectId));

            // Each label's markup text is the format template, with the value going into {0}. This
            // is safe because it runs only once, on the non-postback load.
            Version.Text = String.Format(Version.Text, p.Version);
            Revision.Text = String.Format(Revision.Text, rev);
            IntegrationStatus.Text = String.Format(IntegrationStatus.Text, Types.IntegrationStatus.Display(p.IntegrationStatus));
            IntegrationType1.Text = String.Format(IntegrationType1.Text, Types.IntegrationType.Display(p.IntegrationType, p.IntegrationValue));
            LastIntegration.Text = String.Format(LastIntegration.Text, Types.Time.Display(p.TimeOfLastIntegration));
            // When integration is disabled, the next-integration slot shows the localized
            // "integrationDisabled" text instead of a time.
            if (p.IntegrationEnabled)
            {
                NextIntegration.Text = String.Format(NextIntegration.Text, Types.Time.Display(p.TimeOfNextIntegration));
            }
            else
            {
                NextIntegration.Text = String.Format(NextIntegration.Text, (string)GetLocalResourceObject("integrationDisabled"));
            }
            LockedImage.Visible = isLocked;
            // A non-empty tag such as "v1" is shown as "(v1)".
            if (!String.IsNullOrEmpty(tag))
            {
                TagLiteral.Text = String.Format("({0})", tag);
            }

            // With no artifacts share configured, the whole artifacts panel is hidden.
            CI.DAL.BuildServer server = CI.DAL.BuildServer.Get(p.BuildServerId, null);
            if (String.IsNullOrEmpty(server.ArtifactsSharePath))
            {
                Panel11.Visible = false;
            }
            else
            {
                string path = Path.Combine(server.ArtifactsSharePath, String.Format("{0}_ID{1}", p.Name, p.ProjectId));
                ProjectArtifactsHyperLink.Text = HttpUtility.HtmlEncode(path);
                ProjectArtifactsHyperLink.NavigateUrl = new Uri(path).ToString();
            }

            BranchesRepeater.DataSource = p.BranchList;
            BranchesRepeater.DataBind();

            SubprojectsRepeater.DataSource = p.SubProjectList;
            SubprojectsRepeater.DataBind();

            IntegrationHistoryRepeater.DataSource = ih;
            IntegrationHistoryRepeater.DataBind();

            List<CI.DAL.Note> notes = CI.DAL.Note.GetList(p, null);
            NotesRepeater.DataSource = notes;
            NotesRepeater.DataBind();

            IntegrationHistoryHyperLink.NavigateUrl = Types.Url.AddToQueryString(IntegrationHistoryHyperLink.NavigateUrl, String.Format("projectid={0}", p.ProjectId));
            EditProjectHyperLink.NavigateUrl = Types.Url.AddToQueryString(EditProjectHyperLink.NavigateUrl, String.Format("projectid={0}", p.ProjectId));
            CreateBranchHyperLink.NavigateUrl = Types.Url.AddToQueryString(CreateBranchHyperLink.NavigateUrl, String.Format("projectid={0}", p.ProjectId));
            DependenciesHyperLink.NavigateUrl = Types.Url.AddToQueryString(DependenciesHyperLink.NavigateUrl, String.Format("projectid={0}", p.ProjectId));

            // The status string is parsed to the enum. BuildQueued shows the pending view, and
            // every other status shows the finished view.
            CI.DAL.IntegrationStatus s = CI.Enum<CI.DAL.IntegrationStatus>.Parse(p.IntegrationStatus);
            if (s == CI.DAL.IntegrationStatus.BuildQueued)
            {
                MultiView2.SetActiveView(PendingView);
            }
            else
            {
                MultiView2.SetActiveView(FinishedView);
            }

            // The enabled view and the disabled view hold different action buttons.
            if (p.IntegrationEnabled)
                MultiView1.SetActiveView(IntegrationEnabledView);
            else
                MultiView1.SetActiveView(IntegrationDisabledView);
        }
    }

    /// <summary>
    /// Asks the CI server for a Normal integration of this project. Redirect with false plus
    /// CompleteRequest skips the rest of the pipeline without a ThreadAbortException, so that
    /// exception never reaches the catch block.
    /// </summary>
    protected void ForceIntegrateLinkButton_Click(object sender, EventArgs e)
    {
        try
        {
            if (BasePage.DemoOnly)
                throw new ApplicationException("can not save data in demoversion");

            CISystemClient.CISystemServerCall(new CISystemClient.Operations((client) => client.Integrate(this.ProjectId, CI.ForceType.Normal)));
            Response.Redirect(Request.Url.ToString(), false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
        catch (Exception ex)
        {
            // Any failure, including the demo-mode refusal, is put in Session for
            // ProcessingError.aspx to display.
            Session["exception"] = ex;
            Response.Redirect("~/ProcessingError.aspx", false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }

    /// <summary>
    /// Same flow as the normal integrate handler, but with ForceType.Force.
    /// </summary>
    protected void ForceAllIntegrateLinkButton_Click(object sender, EventArgs e)
    {
        try
        {
            if (BasePage.DemoOnly)
                throw new ApplicationException("can not save data in demoversion");

            CISystemClient.CISystemServerCall(new CISystemClient.Operations((client) => client.Integrate(this.ProjectId, CI.ForceType.Force)));
            Response.Redirect(Request.Url.ToString(), false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
        catch (Exception ex)
        {
            Session["exception"] = ex;
            Response.Redirect("~/ProcessingError.aspx", false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }

    /// <summary>
    /// Asks the CI server to abort this project's running integration, with the same redirect and
    /// error handling.
    /// </summary>
    protected void AbortLinkButton_Click(object sender, EventArgs e)
    {
        try
        {
            if (BasePage.DemoOnly)
                throw new ApplicationException("can not save data in demoversion");

            CISystemClient.CISystemServerCall(new CISystemClient.Operations((client) => client.AbortIntegration(this.ProjectId)));
            Response.Redirect(Request.Url.ToString(), false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
        catch (Exception ex)
        {
            Session["exception"] = ex;
            Response.Redirect("~/ProcessingError.aspx", false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }

    /// <summary>
    /// Sets IntegrateWithChange on the stored project and saves it. In demo mode the change exists
    /// only in memory, because the exception is thrown before SaveChanges. That exception is put in
    /// Session and rethrown, not handled here.
    /// </summary>
    protected void IntegrateWithChangeLinkButton_Click(object sender, EventArgs e)
    {
        CI.DAL.Project p = CI.DAL.Project.GetProject(this.ProjectId, null);
        p.IntegrateWithChange = true;
        if (BasePage.DemoOnly)
        {
            Exception ex = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = ex;
            throw ex;
        }
        CI.DAL.Project.SaveChanges(p, null);

        // Tells the CI system to reload settings after the save, so the saved flag takes effect.
        CISystemClient.ReloadSettings();
        Response.Redirect(Request.Url.ToString(), false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    /// <summary>
    /// Turns integration on for this project, using the same steps as the integrate-with-change
    /// handler.
    /// </summary>
    protected void EnableIntegrationLinkButton_Click(object sender, EventArgs e)
    {
        CI.DAL.Project p = CI.DAL.Project.GetProject(this.ProjectId, null);
        p.IntegrationEnabled = true;
        if (BasePage.DemoOnly)
        {
            Exception ex = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = ex;
            throw ex;
        }
        CI.DAL.Project.SaveChanges(p, null);

        CISystemClient.ReloadSettings();
        Response.Redirect(Request.Url.ToString(), false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    /// <summary>
    /// Turns integration off for this project, using the same steps as the enable handler.
    /// </summary>
    protected void DisableIntegrationLinkButton_Click(object sender, EventArgs e)
    {
        CI.DAL.Project p = CI.DAL.Project.GetProject(this.ProjectId, null);
        p.IntegrationEnabled = false;
        if (BasePage.DemoOnly)
        {
            Exception ex = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = ex;
            throw ex;
        }
        CI.DAL.Project.SaveChanges(p, null);

        CISystemClient.ReloadSettings();
        Response.Redirect(Request.Url.ToString(), false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    protected void AddNoteButton_Click(object sender, EventArgs e)
    {
        // Page.IsValid is false when the note's validators fail, and then nothing is saved.
        if (!Page.IsValid)
            return;

        CI.DAL.Note n = new CI.DAL.Note();
        n.ProjectId = this.ProjectId;
        // The author is the signed-in user's name, not a value taken from the form.
        n.UserName = Page.User.Identity.Name;
        n.Text = NewNoteTextBox.Text;
        if (BasePage.DemoOnly)
        {
            Exception ex = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = ex;
            throw ex;
        }
        CI.DAL.Note.Add(n, null);

        Response.Redirect(Request.Url.ToString(), false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    /// <summary>
    /// Only the "Delete" command is handled. CommandArgument holds the note id as a string, which
    /// is parsed and used to load the note before deleting it.
    /// </summary>
    protected void NoteLinkButton_Command(object sender, CommandEventArgs e)
    {
        if (e.CommandName == "Delete")
        {
            int id = int.Parse((string)e.CommandArgument);
            CI.DAL.Note n = CI.DAL.Note.Get(id, null);
            if (BasePage.DemoOnly)
            {
                Exception ex = new ApplicationException("can not save data in demoversion");
                Page.Session["exception"] = ex;
                throw ex;
            }
            CI.DAL.Note.Delete(n, null);
            Response.Redirect(Request.Url.ToString(), false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }
}
