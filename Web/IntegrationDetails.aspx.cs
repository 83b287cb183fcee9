/*
 * Shows one integration history record. Page_Load reads the history id from the query string and
 * loads the record, its project and its build server. It fills label templates, picks a lock or
 * deleted view, and renders the build output XML through transformation objects into a
 * placeholder. The showxml and showlog query flags select a single raw rendering instead of the
 * full transformation chain. The click handlers reload the same record by HistoryId and either
 * change its lock state or tag and save it, or ask the CI server to delete artifacts; each then
 * redirects to the page's own URL so the new state is shown.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using CI.DAL;
using Types;
using System.IO;

public partial class IntegrationDetails : BasePage
{
    /// <summary>
    /// Sentinel meaning the id has not yet been read from the query string; HistoryId replaces it
    /// with the parsed id or 0.
    /// </summary>
    private int historyId = int.MinValue;
    private bool showLog;
    /// <summary>
    /// Marks that showLog has already been read, so the query string is parsed at most once per
    /// request.
    /// </summary>
    private bool showLogParsed;
    private bool showXml;
    private bool showXmlParsed;

    /// <summary>
    /// A missing or non-numeric historyid yields 0 (for example ?historyid=abc gives 0), and later
    /// calls in the same request reuse the cached value.
    /// </summary>
    private int HistoryId
    {
        get
        {
            if (historyId == int.MinValue)
            {
                string historyIdString = Request.QueryString["historyid"];
                if (historyIdString == null)
                {
                    historyId = 0;
                }
                else
                {
                    try
                    {
                        historyId = int.Parse(historyIdString);
                    }
                    catch
                    {
                        historyId = 0;
                    }
                }
            }

            return historyId;
        }
    }

    /// <summary>
    /// True only when showlog parses as a boolean true, which bool.Parse accepts in any letter
    /// case; absent or unparseable values such as "1" leave it false.
    /// </summary>
    private bool ShowLog
    {
        get
        {
            if (showLogParsed)
            {
                return showLog;
            }

            showLogParsed = true;

            string showLogString = Request.QueryString["showlog"];
            if (showLogString != null)
            {
                try
                {
                    showLog = bool.Parse(showLogString);
                }
                catch
                {
                }
            }

            return showLog;
        }
    }

    /// <summary>
    /// Uses the same parsing and caching rules as ShowLog, for the showxml flag.
    /// </summary>
    private bool ShowXml
    {
        get
        {
            if (showXmlParsed)
            {
                return showXml;
            }

            showXmlParsed = true;

            string showXmlString = Request.QueryString["showxml"];
            if (showXmlString != null)
            {
                try
                {
                    showXml = bool.Parse(showXmlString);
                }
                catch
                {
                }
            }

            return showXml;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Response.Redirect with one argument ends the response, so anonymous users never reach
        // the record lookups below.
        if (!User.Identity.IsAuthenticated)
            Response.Redirect("~/ProjectList.aspx");

        if (!Page.IsPostBack)
        {
            // Appends the current id to the link targets declared in markup, so the log pages open
            // for the same record.
            BuildLogHyperLink.NavigateUrl = Url.AddToQueryString(BuildLogHyperLink.NavigateUrl, string.Format("historyid={0}", HistoryId));
            BuildLogXmlHyperLink.NavigateUrl = Url.AddToQueryString(BuildLogXmlHyperLink.NavigateUrl, string.Format("historyid={0}", HistoryId));

            CI.DAL.IntegrationHistory result = CI.DAL.IntegrationHistory.GetResult(HistoryId);
            Project project = Project.GetProject(result.ProjectId);
            // The project name is HTML-encoded before it becomes the link text; the link's
            // NavigateUrl is a format template whose {0} receives the project id.
            ProjectDetailsHyperLink.Text = HttpUtility.HtmlEncode(project.Name);
            ProjectDetailsHyperLink.NavigateUrl = string.Format(ProjectDetailsHyperLink.NavigateUrl, project.ProjectId);

            // Label texts hold format placeholders; when a tag is set the status is shown as
            // "status - tag", otherwise the status alone.
            if (string.IsNullOrEmpty(result.Tag))
            {
                IntegrationStatus.Text = string.Format(IntegrationStatus.Text,
                                                       Types.IntegrationStatus.Display(result.IntegrationStatus));
            }
            else
            {
                IntegrationStatus.Text = string.Format(IntegrationStatus.Text,
                                                       string.Format("{0} - {1}", Types.IntegrationStatus.Display(result.IntegrationStatus), HttpUtility.HtmlEncode(result.Tag)));
            }

            Version.Text = string.Format(Version.Text, HttpUtility.HtmlEncode(result.Version));

            // Start and end times are subtracted as seconds; for example, start 1000 and end 1090
            // give a TimeSpan shown as 00:01:30.
            Duration.Text = string.Format(Duration.Text,
                                          Time.Display(result.StartTime), 
                                          Time.Display(result.EndTime),
                                          TimeSpan.FromSeconds(result.EndTime - result.StartTime));

            // An empty user name is shown as the localized "system" resource text instead of a
            // user.
            StartedBy.Text = !string.IsNullOrEmpty(result.UserName) ?
                             string.Format(StartedBy.Text, HttpUtility.HtmlEncode(result.UserName)) :
                             string.Format(StartedBy.Text, (string)GetLocalResourceObject("system"));

            VersionControlUrl.Text = string.Format(VersionControlUrl.Text, HttpUtility.HtmlEncode(result.VersionControlUrl));
            Revision.Text = string.Format(Revision.Text, HttpUtility.HtmlEncode(result.Revision));
            LockedImage.Visible = result.IsLocked;
            DeletedImage.Visible = result.IsDeleted;

            TagTextBox.Text = result.Tag;
            // The artifacts link appears only for successful runs on a build server with an
            // artifacts share; otherwise Panel11 is hidden.
            if (CI.Enum<CI.DAL.IntegrationStatus>.Parse(result.IntegrationStatus) == CI.DAL.IntegrationStatus.Success)
            {
                BuildServer buildServer = BuildServer.Get(project.BuildServerId);
                if (!string.IsNullOrEmpty(buildServer.ArtifactsSharePath))
                {
                    // The path layout is share\Name_ID{id}\version; for example, share \\srv\drop,
                    // project Web with id 7 and version 1.0.3 give \\srv\drop\Web_ID7\1.0.3.
                    string artifactsPath = Path.Combine(buildServer.ArtifactsSharePath, string.Format("{0}_ID{1}", project.Name, project.ProjectId));
                    artifactsPath = Path.Combine(artifactsPath, result.Version);
                    ProjectArtifactsHyperLink.Text = HttpUtility.HtmlEncode(artifactsPath);
                    ProjectArtifactsHyperLink.NavigateUrl = new Uri(artifactsPath).ToString();//convert local path to URI/fileUrl
                }
                else
                {
                    Panel11.Visible = false;
                }
            }
            else
            {
                Panel11.Visible = false;
            }
            
            // Deleted or unsuccessful runs get DeletedView whatever their lock state; all other
            // runs get LockedView or UnlockedView according to IsLocked.
            if (result.IsDeleted || CI.Enum<CI.DAL.IntegrationStatus>.Parse(result.IntegrationStatus) != CI.DAL.IntegrationStatus.Success)
            {
                MultiView1.SetActiveView(DeletedView);
            }
            else
            {
                if (result.IsLocked)
                {
                    MultiView1.SetActiveView(LockedView);
                }
                else
                {
                    MultiView1.SetActiveView(UnlockedView);
                }
            }

            // PlaceHolder2 is shown under exactly the condition that avoids DeletedView above.
            PlaceHolder2.Visible = !result.IsDeleted && CI.Enum<CI.DAL.IntegrationStatus>.Parse(result.IntegrationStatus) == CI.DAL.IntegrationStatus.Success;

            DependenciesHyperLink.NavigateUrl = Url.AddToQueryString(DependenciesHyperLink.NavigateUrl, string.Format("projectid={0}&historyId={1}", project.ProjectId, HistoryId));

            // XDocument.Parse throws if BuildOutput is not well-formed XML, and every rendering
            // mode below depends on this document.
            XDocument xDocument = XDocument.Parse(result.BuildOutput);
            
            // XML mode takes precedence when both flags are true; either raw mode returns early,
            // so the dependency repeater is not bound in those modes.
            if (ShowXml)
            {
                new XmlTransformation().Transform(xDocument, true).ForEach(c => PlaceHolder1.Controls.Add(c));
                return;
            }
            else if (ShowLog)
            {
                new DefaultTransformation().Transform(xDocument, true).ForEach(c => PlaceHolder1.Controls.Add(c));
                return;
            }
            else
            {
                List<TransformationBase> transformations = TransformationBase.GetTransformations();
                // Only the first transformation that produces controls renders a heading; every
                // later one is told not to.
                bool renderHeading = true;

                foreach (TransformationBase transformation in transformations)
                {
                    List<Control> results = transformation.Transform(xDocument, renderHeading);
                    results.ForEach(c => PlaceHolder1.Controls.Add(c));
                    if (results.Count > 0)
                    {
                        renderHeading = false;
                    }
                }
            }

            List<CI.DAL.IntegrationHistory.DependencyResult> dependencyList = CI.DAL.IntegrationHistory.GetDependencyList(result);
            SubProjectsRepeater.DataSource = dependencyList;
            SubProjectsRepeater.DataBind();
        }
    }

    /// <summary>
    /// Loads a fresh copy of the record because Page_Load does nothing on postback, so no loaded
    /// data is available here.
    /// </summary>
    protected void LockLinkButton_Click(object sender, EventArgs e)
    {
        CI.DAL.IntegrationHistory result = CI.DAL.IntegrationHistory.GetResult(HistoryId);
        result.IsLocked = true;

        // When DemoOnly is set nothing is saved; the exception is stored in session under
        // "exception" and then rethrown.
        if (DemoOnly)
        {
            Exception ex = new ApplicationException("can not save data in demoversion");
            this.Page.Session["exception"] = ex;
            throw ex;
        }
        else
        {
            CI.DAL.IntegrationHistory.SaveChanges(result);
            // Redirecting with endResponse false and then calling CompleteRequest skips the rest
            // of the pipeline; reloading the page's own URL runs a fresh Page_Load that shows the
            // saved state.
            Response.Redirect(Request.Url.ToString(), false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }

    /// <summary>
    /// Mirrors LockLinkButton_Click but clears IsLocked.
    /// </summary>
    protected void UnlockLinkButton_Click(object sender, EventArgs e)
    {
        CI.DAL.IntegrationHistory result = CI.DAL.IntegrationHistory.GetResult(HistoryId);
        result.IsLocked = false;

        if (DemoOnly)
        {
            Exception ex = new ApplicationException("can not save data in demoversion");
            this.Page.Session["exception"] = ex;
            throw ex;
        }
        else
        {
            CI.DAL.IntegrationHistory.SaveChanges(result);
            Response.Redirect(Request.Url.ToString(), false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }

    /// <summary>
    /// Saves the tag text box as entered; an empty box stores an empty tag, which Page_Load then
    /// treats as no tag.
    /// </summary>
    protected void TagButton_Click(object sender, EventArgs e)
    {
        CI.DAL.IntegrationHistory result = CI.DAL.IntegrationHistory.GetResult(HistoryId);
        result.Tag = TagTextBox.Text;
        
        if (DemoOnly)
        {
            Exception ex = new ApplicationException("can not save data in demoversion");
            this.Page.Session["exception"] = ex;
            throw ex;
        }
        else
        {
            CI.DAL.IntegrationHistory.SaveChanges(result);
            Response.Redirect(Request.Url.ToString(), false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }

    /// <summary>
    /// Unlike the other handlers, this one catches errors, including the DemoOnly refusal: the
    /// exception goes into session and the user is sent to ProcessingError.aspx.
    /// </summary>
    protected void DeleteButton_Click(object sender, EventArgs e)
    {
        try
        {
            if (DemoOnly)
            {
                throw new ApplicationException("can not save data in demoversion");
            }

            // Artifact deletion is delegated to the CI server through CISystemClient, using the
            // current history id.
            Types.CISystemClient.CISystemServerCall(client => client.DeleteArtifacts(HistoryId));
            Response.Redirect(Request.Url.ToString(), false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
        catch (Exception ex)
        {
            this.Session["exception"] = ex;
            Response.Redirect("~/ProcessingError.aspx", false);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }
}
