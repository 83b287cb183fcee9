/*
 * Serves one page that creates a project, edits an existing one, branches a project together with
 * a chosen part of its subproject tree, or deletes it, picking the mode from the branch and
 * projectid query values. On the first load Page_Load chooses the active views of MultiView1 and
 * MultiView2 and fills the matching form from the stored project, the build servers and the latest
 * build settings. Later postbacks reach the button handlers, which act only after the page
 * validators have passed. Each save rebuilds a Project and a BuildSettings object from the
 * controls, writes them in one TransactionScope over a CIContext connection, calls
 * Types.CISystemClient.ReloadSettings and redirects to the project details page. ProjectId is
 * parsed once from the query string and then kept in view state, and when DemoOnly is set every
 * save path stores an exception in session and throws it before writing.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq.Expressions;
using System.Web.Profile;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Transactions;
using AjaxControlToolkit;
using CI;
using CI.DAL;
using CI.Shared;
using System.Net.Mail;

public class ProjectEdit : global::BasePage {
	/// <summary>
	/// Input controls ending in 1, together with TextBox1 to TextBox3, CheckBox1, CheckBox2 and
	/// DropDownList6, feed AddButton_Click; those ending in 2, with TextBox4 to TextBox6 and
	/// DropDownList5, feed EditButton_Click; TextBox7 and TreeView1 feed BranchButton_Click.
	/// </summary>
	protected global::System.Web.UI.WebControls.Literal Literal1;
	protected global::System.Web.UI.WebControls.View NewActionsView;
	protected global::System.Web.UI.WebControls.LinkButton LinkButton1;
	/// <summary>
	/// Its markup text is used as a format string: Page_Load replaces its {0} placeholder with the
	/// HTML-encoded project name before the delete confirmation is shown.
	/// </summary>
	protected global::System.Web.UI.WebControls.Literal DeleteProjectWarningLiteral;
	protected global::System.Web.UI.WebControls.Literal Literal20;
	protected global::System.Web.UI.WebControls.Literal Literal3;
	protected global::System.Web.UI.WebControls.Button deleteButton;
	protected global::System.Web.UI.WebControls.Button cancelButton;
	protected global::System.Web.UI.WebControls.Panel Panel3;
	protected global::AjaxControlToolkit.ModalPopupExtender ModalPopupExtender1;
	protected global::System.Web.UI.WebControls.View EditActionsView;
	protected global::System.Web.UI.WebControls.MultiView MultiView1;
	protected global::System.Web.UI.WebControls.HyperLink HelpHyperLink;
	protected global::System.Web.UI.WebControls.Panel Panel2;
	/// <summary>
	/// Page_Load rewrites the anchor inside this text so that it points at the settings page,
	/// resolved against the application root.
	/// </summary>
	protected global::System.Web.UI.WebControls.Literal CanNotAddLiteral;
	protected global::System.Web.UI.WebControls.View CanNotAddView;
	protected global::System.Web.UI.WebControls.Literal Literal4;
	protected global::System.Web.UI.WebControls.Literal Literal6;
	protected global::System.Web.UI.WebControls.TextBox TextBox1;
	protected global::System.Web.UI.WebControls.RequiredFieldValidator TextBox1Validator;
	protected global::System.Web.UI.WebControls.Label Label3;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender3;
	protected global::System.Web.UI.WebControls.Literal Literal2;
	protected global::System.Web.UI.WebControls.TextBox TextBox2;
	protected global::System.Web.UI.WebControls.Literal Literal8;
	protected global::System.Web.UI.WebControls.TextBox TextBox3;
	protected global::System.Web.UI.WebControls.CustomValidator TextBox3Validator;
	protected global::System.Web.UI.WebControls.Label Label4;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender4;
	protected global::System.Web.UI.WebControls.Literal Literal11;
	protected global::VersionNumberPrototype VersionNumberPrototype1;
	protected global::System.Web.UI.WebControls.CustomValidator VersionNumberPrototype1Validator;
	protected global::System.Web.UI.WebControls.Literal Literal13;
	protected global::IntegrationTypeSelect IntegrationTypeSelect1;
	protected global::System.Web.UI.WebControls.Label Label2;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender2;
	protected global::System.Web.UI.WebControls.Literal Literal34;
	protected global::DependentProjects DependentProjects1;
	protected global::System.Web.UI.WebControls.Label Label18;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender18;
	protected global::System.Web.UI.WebControls.Literal Literal36;
	protected global::System.Web.UI.WebControls.CheckBox CheckBox2;
	protected global::System.Web.UI.WebControls.Label Label1;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender1;
	protected global::System.Web.UI.WebControls.Literal Literal15;
	protected global::System.Web.UI.WebControls.CheckBox CheckBox1;
	protected global::System.Web.UI.WebControls.Label Label10;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender10;
	protected global::System.Web.UI.WebControls.Literal Literal16;
	/// <summary>
	/// Build servers for a new project; each item's value is the ServerId as text, which
	/// AddButton_Click turns back into an int with Int32.Parse.
	/// </summary>
	protected global::System.Web.UI.WebControls.DropDownList DropDownList1;
	protected global::System.Web.UI.WebControls.Label Label20;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender20;
	protected global::System.Web.UI.WebControls.Literal Literal38;
	/// <summary>
	/// Artifact retention for a new project, read by index only: 0 stores -1, 1 stores 0, and 2 to
	/// 7 store 1, 7, 30, 90, 180 or 365 days in seconds.
	/// </summary>
	protected global::System.Web.UI.WebControls.DropDownList DropDownList6;
	protected global::System.Web.UI.WebControls.Literal Literal18;
	protected global::Controls_VersionControlSettings VersionControlSettings1;
	protected global::System.Web.UI.WebControls.Label Label13;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender13;
	protected global::System.Web.UI.WebControls.Literal Literal28;
	protected global::ProjectsDirectories ProjectsDirectories1;
	protected global::System.Web.UI.WebControls.Literal Literal30;
	protected global::BuildTasks BuildTasks1;
	protected global::System.Web.UI.WebControls.Button AddButton;
	protected global::System.Web.UI.WebControls.Panel Panel4;
	protected global::System.Web.UI.WebControls.View NewView;
	protected global::System.Web.UI.WebControls.Label Label8;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender8;
	protected global::System.Web.UI.WebControls.Literal Literal32;
	protected global::System.Web.UI.WebControls.TextBox TextBox7;
	protected global::System.Web.UI.WebControls.RequiredFieldValidator TextBox7Validator;
	protected global::System.Web.UI.WebControls.Label Label9;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender9;
	protected global::System.Web.UI.WebControls.Literal Literal33;
	/// <summary>
	/// Subproject tree for branching; each node's Value holds a ProjectId as text, and a checked
	/// node means that subproject is branched too.
	/// </summary>
	protected global::System.Web.UI.WebControls.TreeView TreeView1;
	protected global::System.Web.UI.WebControls.CustomValidator TreeView1Validator;
	protected global::System.Web.UI.WebControls.Button BranchButton;
	protected global::System.Web.UI.WebControls.Panel Panel5;
	protected global::System.Web.UI.WebControls.View BranchView;
	protected global::System.Web.UI.WebControls.Literal Literal5;
	protected global::System.Web.UI.WebControls.Literal Literal7;
	protected global::System.Web.UI.WebControls.TextBox TextBox4;
	protected global::System.Web.UI.WebControls.Label Label5;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender5;
	protected global::System.Web.UI.WebControls.Literal Literal10;
	protected global::System.Web.UI.WebControls.TextBox TextBox5;
	protected global::System.Web.UI.WebControls.Literal Literal9;
	protected global::System.Web.UI.WebControls.TextBox TextBox6;
	protected global::System.Web.UI.WebControls.CustomValidator TextBox6Validator;
	protected global::System.Web.UI.WebControls.Label Label6;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender6;
	protected global::System.Web.UI.WebControls.Literal Literal12;
	protected global::VersionNumberPrototype VersionNumberPrototype2;
	protected global::System.Web.UI.WebControls.CustomValidator VersionNumberPrototype2Validator;
	protected global::System.Web.UI.WebControls.Literal Literal14;
	protected global::IntegrationTypeSelect IntegrationTypeSelect2;
	protected global::System.Web.UI.WebControls.Label Label7;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender7;
	protected global::System.Web.UI.WebControls.Literal Literal35;
	protected global::DependentProjects DependentProjects2;
	protected global::System.Web.UI.WebControls.Label Label11;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender11;
	protected global::System.Web.UI.WebControls.Literal Literal17;
	protected global::System.Web.UI.WebControls.DropDownList DropDownList2;
	protected global::System.Web.UI.WebControls.Label Label19;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender19;
	protected global::System.Web.UI.WebControls.Literal Literal37;
	/// <summary>
	/// Artifact retention for an edited project, using the same index meaning as DropDownList6;
	/// Page_Load selects an index from the stored number of seconds.
	/// </summary>
	protected global::System.Web.UI.WebControls.DropDownList DropDownList5;
	protected global::System.Web.UI.WebControls.Literal Literal19;
	protected global::Controls_VersionControlSettings VersionControlSettings2;
	protected global::System.Web.UI.WebControls.Label Label12;
	protected global::AjaxControlToolkit.HoverMenuExtender HoverMenuExtender12;
	protected global::System.Web.UI.WebControls.Literal Literal29;
	protected global::ProjectsDirectories ProjectsDirectories2;
	protected global::System.Web.UI.WebControls.Literal Literal31;
	protected global::BuildTasks BuildTasks2;
	protected global::System.Web.UI.WebControls.Button EditButton;
	protected global::System.Web.UI.WebControls.Panel Panel6;
	protected global::System.Web.UI.WebControls.View EditView;
	protected global::System.Web.UI.WebControls.MultiView MultiView2;
	protected global::System.Web.UI.WebControls.Panel Panel1;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Response.Redirect with one argument ends the response, so nothing below runs for an
        // anonymous user.
        if (!User.Identity.IsAuthenticated)
        {
            Response.Redirect("~/ProjectList.aspx");
        }
        // Controls are filled only on the first request; on a postback their values come back from
        // view state and form data, and filling them again would overwrite what the user entered.
        if (!Page.IsPostBack)
        {
            if (Request.QueryString.AllKeys.Contains("branch") && Request.QueryString["branch"] == "true")
            {
                // ProjectId is 0 when the projectid query value is missing or not a number, so
                // branching has nothing to start from.
                if (ProjectId == 0)
                {
                    Response.Redirect("~/PageNotFound.aspx");
                    return;
                }
                MultiView1.SetActiveView(NewActionsView);
                MultiView2.SetActiveView(BranchView);
                var project = Project.GetProject(ProjectId);
                if (project == null)
                {
                    Response.Redirect("~/PageNotFound.aspx");
                    return;
                }
                // Every node starts checked, so by default the whole subproject tree is branched
                // along with the project.
                TreeNode[] nodes = GetSubprojectsAsNodes(project);
                foreach (TreeNode node in nodes)
                {
                    TreeView1.Nodes.Add(node);
                }
            }
            else
            {
                // The server list is loaded for both the new and the edit form, each of which
                // shows it in its own drop-down.
                var servers = BuildServer.GetList();
                if (ProjectId == 0)
                {
                    // Without any build server a new project cannot be given one, so the form is
                    // replaced by CanNotAddView.
                    if (servers.Count == 0)
                    {
                        MultiView1.SetActiveView(NewActionsView);
                        MultiView2.SetActiveView(CanNotAddView);
                        // The three groups capture the text before the anchor, the link text and
                        // the text after it; Result rebuilds the string with a fresh href, so "Add
                        // a <a href='x'>server</a> first" becomes the same sentence linking to
                        // Settings.aspx. If the text holds no anchor it is left as it is.
                        var regex = new Regex(@"(.*)<a.*>(.*)</a>(.*)");
                        var match = regex.Match(CanNotAddLiteral.Text);
                        if (match.Success)
                        {
                            CanNotAddLiteral.Text = match.Result(string.Format("$1<a href=\"{0}\">$2</a>$3", ResolveUrl("~/Settings.aspx")));
                        }
                        
                    }
                    else
                    {
                        MultiView1.SetActiveView(NewActionsView);
                        MultiView2.SetActiveView(NewView);
                        // New projects start with CheckBox1 set, which AddButton_Click stores as
                        // IsMain.
                        CheckBox1.Checked = true;

                        VersionNumberPrototype1.Prototype = CI.VersionNumberPrototype.Default;

                        servers.ForEach(server =>
                        {
                            DropDownList1.Items.Add(new ListItem(server.Name, server.ServerId.ToString()));
                        });
                    }
                }
                else
                {
                    // Edit mode: a nonzero ProjectId opens the edit form, filled from the stored
                    // project.
                    MultiView1.SetActiveView(EditActionsView);
                    MultiView2.SetActiveView(EditView);

                    var project = Project.GetProject(ProjectId);
                    if (project == null)
                    {
                        Response.Redirect("~/PageNotFound.aspx");
                        return;
                    }
            
                    // The name is HTML-encoded because a Literal writes its text into the page as
                    // is.
                    DeleteProjectWarningLiteral.Text = string.Format(DeleteProjectWarningLiteral.Text, HttpUtility.HtmlEncode(project.Name));

                    // TextBox4 only displays the name; EditButton_Click never reads it back, so
                    // the name cannot be changed on this form.
                    TextBox4.Text = project.Name;
                    TextBox5.Text = project.BussinessName;
                    TextBox6.Text = project.Version;
            
                    VersionNumberPrototype2.Prototype = project.VersionPrototype;

                    IntegrationTypeSelect2.IntegrationType = project.IntegrationType;
                    IntegrationTypeSelect2.IntegrationValue = project.IntegrationValue;

                    DependentProjects2.ProjectId = project.ProjectId;
                    DependentProjects2.Items = project.SubProjectList.Select(p =>
                        new DependentProjects.DependentProject
                        {
                            ProjectId = p.ProjectId,
                            Name = p.Name
                        }).ToArray();

                    servers.ForEach(server =>
                    {
                        DropDownList2.Items.Add(new ListItem(server.Name, server.ServerId.ToString()));
                    });
                    // The value must be the ServerId of one of the servers just listed for the
                    // stored server to appear selected.
                    DropDownList2.SelectedValue = project.BuildServerId.ToString();
            
                    // Maps stored seconds to the nearest option at or above them: -1 gives index
                    // 0, 0 gives 1, then the 1, 7, 30, 90 and 180 day limits give 2 to 6 and
                    // anything larger gives 7. For example 3 days, 259200 seconds, is over 86400
                    // but within 604800, so index 3 is chosen and a later save stores 7 days.
                    if (project.DeleteArtifactsOlderThan==-1)
                    {
                        DropDownList5.SelectedIndex = 0;
                    }
                    else if (project.DeleteArtifactsOlderThan==0)
                    {
                        DropDownList5.SelectedIndex = 1;
                    }
                    else if (project.DeleteArtifactsOlderThan <= TimeSpan.FromDays(1).TotalSeconds)
                    {
                        DropDownList5.SelectedIndex = 2;
                    }
                    else if (project.DeleteArtifactsOlderThan <= TimeSpan.FromDays(7).TotalSeconds)
                    {
                        DropDownList5.SelectedIndex = 3;
                    }
                    else if (project.DeleteArtifactsOlderThan <= TimeSpan.FromDays(30).TotalSeconds)
                    {
                        DropDownList5.SelectedIndex = 4;
                    }
                    else if (project.DeleteArtifactsOlderThan <= TimeSpan.FromDays(90).TotalSeconds)
                    {
                        DropDownList5.SelectedIndex = 5;
                    }
                    else if (project.DeleteArtifactsOlderThan <= TimeSpan.FromDays(180).TotalSeconds)
                    {
                        DropDownList5.SelectedIndex = 6;
                    }
                    else
                    {
                        DropDownList5.SelectedIndex = 7;
                    }
            
                    // The latest stored settings feed the version control, directory and build
                    // task controls.
                    var settings = BuildSettings.GetLast(ProjectId);
                    VersionControlSettings2.Settings = settings;

                    // The join starts from the current subproject list, so directories stored for
                    // projects that are no longer subprojects are not shown and are dropped on the
                    // next save.
                    var subProjectsWithDirectory = project.SubProjectList.Join(settings.SubProjectsDirectories,
                        p => p.ProjectId,
                        d => d.Key,
                        (p, d) => new ProjectsDirectories.ProjectDirectory
                        {
                            ProjectId = p.ProjectId,
                            Name = p.Name,
                            Directory = d.Value
                        });

                    // Subprojects without a stored directory are listed with an empty one so that
                    // every subproject has a row.
                    var subProjectsWithoutDirectory = project.SubProjectList.Where(
                        p => !settings.SubProjectsDirectories.Keys.Contains(p.ProjectId)).Select(
                        p => new ProjectsDirectories.ProjectDirectory
                             {
                                 ProjectId = p.ProjectId,
                                 Name = p.Name,
                                 Directory = string.Empty
                             });

                    // Both groups are merged and sorted by name, matching the order
                    // DependentProjects2_DependentProjectsChanged produces.
                    ProjectsDirectories2.Items = new List<ProjectsDirectories.ProjectDirectory>(
                        subProjectsWithDirectory.Concat(subProjectsWithoutDirectory).OrderBy(
                         pd => pd.Name));

                    BuildTasks2.Tasks = settings.BuildTasks.ToList();
                }
            }
        }
    }

    /// <summary>
    /// Builds one checked tree node per subproject, recursing into each subproject's own list; a
    /// project reached through two parents gets a node under each, and a null list yields no nodes.
    /// </summary>
    private TreeNode[] GetSubprojectsAsNodes(Project p)
    {
        if (p.SubProjectList == null) return new TreeNode[] { };
        // Node text is HTML-encoded because TreeView renders it as markup; the value keeps the
        // ProjectId that BranchNodes parses back.
        var nodes =
            p.SubProjectList.Select(
                sp => new TreeNode(HttpUtility.HtmlEncode(sp.Name), sp.ProjectId.ToString()) { Checked = true }).ToArray();
        // Select keeps the list order, so nodes[i] belongs to SubProjectList[i] and receives that
        // subproject's children.
        for (int i = 0; i < p.SubProjectList.Count; i++)
        {
            var childsubProjects = GetSubprojectsAsNodes(p.SubProjectList[i]);
            foreach (var childsubProject in childsubProjects)
            {
                nodes[i].ChildNodes.Add(childsubProject);
            }
        }
        return nodes;
    }
	
	/// <summary>
	/// Creates a project from the new-project form, together with its subprojects and first build
	/// settings.
	/// </summary>
	protected void AddButton_Click(object sender, global::System.EventArgs e) {
        // The validators, including the custom ones below, have run before this click handler, so
        // an invalid form is simply shown again with its messages.
        if (!Page.IsValid)
        {
            return;
        }

        var project = new Project();
        project.Name = TextBox1.Text;
        // An empty business name falls back to the project name.
        project.BussinessName = TextBox2.Text.Length == 0 ? project.Name : TextBox2.Text;
        // The prototype builds the version from the typed numbers; TextBox3Validator has already
        // checked that their count matches the prototype.
        project.Version = VersionNumberPrototype1.Prototype.NewVersion(TextBox3.Text, string.Empty, true);
        project.VersionPrototype = VersionNumberPrototype1.Prototype;
        project.IntegrationType = IntegrationTypeSelect1.IntegrationType;
        project.IntegrationValue = IntegrationTypeSelect1.IntegrationValue;
        // A new project starts with status Unknown, stored as the enum name.
        project.IntegrationStatus = IntegrationStatus.Unknown.ToString();
        project.BuildServerId = Int32.Parse(DropDownList1.SelectedValue);
        project.IntegrationEnabled = true;
        project.IsMain = CheckBox1.Checked;
        project.IsBranch = false;
        if (CheckBox2.Checked)
        {
            // When CheckBox2 is ticked the project is tied to the current user's name; otherwise
            // PrivateForUser keeps its default.
            project.PrivateForUser = User.Identity.Name;
        }
        // An index outside 0 to 7 leaves DeleteArtifactsOlderThan at the value a new Project has;
        // for example index 4 stores 30 days, 2592000 seconds.
        switch (DropDownList6.SelectedIndex)
        {
            case 0:
                project.DeleteArtifactsOlderThan = -1;
                break;
            case 1:
                project.DeleteArtifactsOlderThan = 0;
                break;
            case 2:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(1).TotalSeconds;
                break;
            case 3:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(7).TotalSeconds;
                break;
            case 4:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(30).TotalSeconds;
                break;
            case 5:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(90).TotalSeconds;
                break;
            case 6:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(180).TotalSeconds;
                break;
            case 7:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(365).TotalSeconds;
                break;
        }
        // Only the ids are carried, since SetSubProjects receives subprojects as Project objects
        // holding just a ProjectId.
        var subProjects = DependentProjects1.Items.ToArray().Select(dp => new Project {ProjectId = dp.ProjectId}).ToArray();
        var projectSettings = new BuildSettings();
        projectSettings.BuildTasks = BuildTasks1.Tasks.ToArray();

        // Directories are keyed by subproject id, one entry per row of ProjectsDirectories1.
        ProjectsDirectories1.Items.ToList().ForEach(pd =>
        {
            projectSettings.SubProjectsDirectories.Add(pd.ProjectId, pd.Directory);
        });
        var vcsettings = VersionControlSettings1.Settings;
        projectSettings.VersionControlType = vcsettings.VersionControlType;
        projectSettings.VersionControlUrl = vcsettings.VersionControlUrl;
        projectSettings.VersionControlUserName = vcsettings.VersionControlUserName;
        projectSettings.VersionControlPassword = vcsettings.VersionControlPassword;

        // The demo check comes after the objects are built but before any write, and the stored
        // exception is left in session for whatever page shows it.
        if (DemoOnly)
        {
            Exception exception = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = exception;
            throw exception;
        }


        // All three writes share one connection and one transaction scope; if any of them throws,
        // the scope is disposed without Complete and none of them is kept.
        using (var context = new CIContext())
        using (var transaction = new TransactionScope())
        {
            Project.Add(project, context.Connection);
            Project.SetSubProjects(project, subProjects, context.Connection);
            // The settings take project.ProjectId only after Project.Add has run, and the redirect
            // below uses the same id.
            projectSettings.ProjectId = project.ProjectId;
            BuildSettings.Save(projectSettings, context.Connection);
            transaction.Complete();
        }
        // Reloading follows the commit so that the reload sees the new project.
        Types.CISystemClient.ReloadSettings();
        // Passing false and then calling CompleteRequest ends the request without the thread abort
        // that Response.Redirect with one argument causes.
        Response.Redirect(string.Format("~/ProjectDetails.aspx?projectid={0}", project.ProjectId), false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
	}
	
	/// <summary>
	/// Counts the prototype's leading parts before the first Dynamic one and requires the typed
	/// version to have exactly that many dot-separated parts. For types (A, B, Dynamic) the count
	/// is 2, so "1.4" passes and "1.4.0" fails; an empty box splits into one empty part and so
	/// counts as one part.
	/// </summary>
	protected void TextBox3Validator_ServerValidate(object source, global::System.Web.UI.WebControls.ServerValidateEventArgs args) {
        CI.VersionNumberPrototype proto;
        int protoLength = 0;
        proto = VersionNumberPrototype1.Prototype;
        foreach (VersionNumberType type in proto.numberTypes)
        {
            if (type == VersionNumberType.Dynamic) break;
            protoLength++;
        }
        string[] version = TextBox3.Text.Split('.');
        if (version.Length == protoLength)
        {
            args.IsValid = true;
            return;
        }
        args.IsValid = false;
    }
	
	/// <summary>
	/// Valid only when no other part type follows a Dynamic one, so Dynamic parts must all sit at
	/// the end: (A, Dynamic, B) fails, (A, B, Dynamic, Dynamic) passes. This keeps
	/// TextBox3Validator's count of leading parts equal to the parts the user types.
	/// </summary>
	protected void VersionNumberPrototype1Validator_ServerValidate(object source, global::System.Web.UI.WebControls.ServerValidateEventArgs args) {
        CI.VersionNumberPrototype proto;
        bool needDynamic;
        proto = VersionNumberPrototype1.Prototype;
        needDynamic = false;
        args.IsValid = true;
        foreach (VersionNumberType type in proto.numberTypes)
        {
            if (type == VersionNumberType.Dynamic)
            {
                needDynamic = true;
                continue;
            }
            if (needDynamic)
            {
                args.IsValid = false;
                return;
            }
        }
        return;
    }

    /// <summary>
    /// Rebuilds the directory rows of the new-project form after the dependent list changes: rows
    /// for projects still listed keep their directory, newly listed projects get an empty row, and
    /// rows for removed projects disappear.
    /// </summary>
    protected void DependentProjects1_DependentProjectsChanged(object source, EventArgs args)
    {
        // The join keeps the existing ProjectDirectory objects, so a directory already typed
        // survives the change.
        var subProjectsWithDirectory = from dp in DependentProjects1.Items
                             join pd in ProjectsDirectories1.Items on dp.ProjectId equals pd.ProjectId
                             select pd;

        // The Contains test uses a probe that holds only ProjectId, so it finds an existing row
        // only if ProjectDirectory equality compares by ProjectId.
        var subProjectsWithoutDirectory = from dp in DependentProjects1.Items
                           where !ProjectsDirectories1.Items.Contains(new ProjectsDirectories.ProjectDirectory() { ProjectId = dp.ProjectId })
                           select
                               new ProjectsDirectories.ProjectDirectory
                               {
                                   ProjectId = dp.ProjectId,
                                   Name = dp.Name,
                                   Directory = string.Empty
                               };

        ProjectsDirectories1.Items = new List<ProjectsDirectories.ProjectDirectory>(subProjectsWithDirectory.Concat(subProjectsWithoutDirectory).OrderBy(pd => pd.Name));
    }
	
	/// <summary>
	/// Saves the edit form onto the stored project, replaces the subproject list only when its ids
	/// changed, stores new build settings and marks SettingsChanged when the settings differ from
	/// the last stored ones.
	/// </summary>
	protected void EditButton_Click(object sender, global::System.EventArgs e) {
        if (!Page.IsValid)
        {
            return;
        }

        // The project is reloaded and only the editable fields are overwritten, so the name,
        // status and other stored values stay as they are.
        var project = Project.GetProject(ProjectId);
        project.BussinessName = TextBox5.Text.Length == 0 ? project.Name : TextBox5.Text;
        project.Version = VersionNumberPrototype2.Prototype.NewVersion(TextBox6.Text, string.Empty, true);
        project.VersionPrototype = VersionNumberPrototype2.Prototype;
        project.IntegrationType = IntegrationTypeSelect2.IntegrationType;
        project.IntegrationValue = IntegrationTypeSelect2.IntegrationValue;
        
        project.BuildServerId = Int32.Parse(DropDownList2.SelectedValue);

        switch (DropDownList5.SelectedIndex)
        {
            case 0:
                project.DeleteArtifactsOlderThan = -1;
                break;
            case 1:
                project.DeleteArtifactsOlderThan = 0;
                break;
            case 2:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(1).TotalSeconds;
                break;
            case 3:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(7).TotalSeconds;
                break;
            case 4:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(30).TotalSeconds;
                break;
            case 5:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(90).TotalSeconds;
                break;
            case 6:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(180).TotalSeconds;
                break;
            case 7:
                project.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(365).TotalSeconds;
                break;
        }

        // The two id lists differ when their symmetric difference is not empty: stored {3, 5}
        // against listed {5, 7} gives {7} plus {3}, count 2, so the list is replaced; the same ids
        // in another order give count 0.
        var dependentProjects = DependentProjects2.Items.Select(dp => dp.ProjectId).ToList();
        var subProjectsIds = project.SubProjectList.Select(p => p.ProjectId).ToArray();

        var subProjectsChanged =
            dependentProjects.Except(subProjectsIds).Union(subProjectsIds.Except(dependentProjects)).Count() != 0;
        // subProjects stays null unless the ids changed, and it is only read inside the same
        // condition further down.
        List<Project> subProjects = null;

        if (subProjectsChanged)
        {
            subProjects = new List<Project>();
            dependentProjects.ForEach(id =>
                                          {
                                              subProjects.Add(new Project {ProjectId = id});
                                          });
        }

        // The last stored settings are the baseline for the change checks below; the new settings
        // always start empty and are filled only from the controls.
        var oldProjectSettings = BuildSettings.GetLast(ProjectId);
        var projectSettings = new BuildSettings { ProjectId = ProjectId };
        projectSettings.BuildTasks = BuildTasks2.Tasks.ToArray();
        ProjectsDirectories2.Items.ToList().ForEach(pd =>
                                                        {
                                                            projectSettings.SubProjectsDirectories.Add(pd.ProjectId, pd.Directory);
                                                        });
        var vcsettings = VersionControlSettings2.Settings;
        projectSettings.VersionControlType = vcsettings.VersionControlType;
        projectSettings.VersionControlUrl = vcsettings.VersionControlUrl;
        projectSettings.VersionControlUserName = vcsettings.VersionControlUserName;
        projectSettings.VersionControlPassword = vcsettings.VersionControlPassword;

        // SettingsChanged is only ever set to true here; if the loaded project already carries
        // true, the detailed comparisons are skipped.
        if (projectSettings.BuildTasks.Count()!=oldProjectSettings.BuildTasks.Count())
        {
            project.SettingsChanged = true;
        }

        if (!project.SettingsChanged)
        {

            // This loop runs only when both task lists have the same length, so indexing the old
            // list at i stays in range; tasks are compared in order, by type and by the text form
            // of their settings.
            for (int i = 0; i < projectSettings.BuildTasks.Count(); i++)
            {
                if (projectSettings.BuildTasks[i].TaskType != oldProjectSettings.BuildTasks[i].TaskType)
                {
                    project.SettingsChanged = true;
                }
                if (projectSettings.BuildTasks[i].TypeSettings.ToString() != oldProjectSettings.BuildTasks[i].TypeSettings.ToString())
                {
                    project.SettingsChanged = true;
                }
                if (project.SettingsChanged) break;
            }
        }

        // Directory maps of different size differ; with equal size every new key must exist in the
        // old map with the same directory text.
        if (projectSettings.SubProjectsDirectories.Count() != oldProjectSettings.SubProjectsDirectories.Count())
        {
            project.SettingsChanged = true;
        }

        if (!project.SettingsChanged)
        {
            foreach (int projectId in projectSettings.SubProjectsDirectories.Keys)
            {
                if (!oldProjectSettings.SubProjectsDirectories.Keys.Contains(projectId))
                {
                    project.SettingsChanged = true;
                    break;
                }
                if (projectSettings.SubProjectsDirectories[projectId] !=
                    oldProjectSettings.SubProjectsDirectories[projectId])
                {
                    project.SettingsChanged = true;
                    break;
                }
            }
        }

        // The four version control fields are compared one by one, and a change in any of them,
        // the password included, sets the flag.
        if (projectSettings.VersionControlType != oldProjectSettings.VersionControlType)
        {
            project.SettingsChanged = true;
        }
        if (projectSettings.VersionControlUrl != oldProjectSettings.VersionControlUrl)
        {
            project.SettingsChanged = true;
        }
        if (projectSettings.VersionControlUserName != oldProjectSettings.VersionControlUserName)
        {
            project.SettingsChanged = true;
        }
        if (projectSettings.VersionControlPassword != oldProjectSettings.VersionControlPassword)
        {
            project.SettingsChanged = true;
        }


        if (DemoOnly)
        {
            Exception exception = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = exception;
            throw exception;
        }

        using (var context = new CIContext())
        {
            using(var transaction = new TransactionScope())
            {
                // The project row is saved first, the subproject links only when they changed,
                // then the new settings, all inside one transaction.
                Project.SaveChanges(project, context.Connection);
                if (subProjectsChanged)
                {
                    Project.SetSubProjects(project, subProjects.ToArray(), context.Connection);
                }
                BuildSettings.Save(projectSettings, context.Connection);
                transaction.Complete();
            }
        }
        Types.CISystemClient.ReloadSettings();
        Response.Redirect(string.Format("~/ProjectDetails.aspx?projectid={0}", project.ProjectId), false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
	}
	
	/// <summary>
	/// Same rule as TextBox3Validator, applied to the edit form's version and prototype.
	/// </summary>
	protected void TextBox6Validator_ServerValidate(object source, global::System.Web.UI.WebControls.ServerValidateEventArgs args) {
        CI.VersionNumberPrototype proto;
        int protoLength = 0;
        proto = VersionNumberPrototype2.Prototype;
        foreach (VersionNumberType type in proto.numberTypes)
        {
            if (type == VersionNumberType.Dynamic) break;
            protoLength++;
        }
        string[] version = TextBox6.Text.Split('.');
        if (version.Length == protoLength)
        {
            args.IsValid = true;
            return;
        }
        args.IsValid = false;
    }
	
	/// <summary>
	/// Same rule as VersionNumberPrototype1Validator, applied to the edit form's prototype.
	/// </summary>
	protected void VersionNumberPrototype2Validator_ServerValidate(object source, global::System.Web.UI.WebControls.ServerValidateEventArgs args) {
        CI.VersionNumberPrototype proto;
        bool needDynamic;
        proto = VersionNumberPrototype2.Prototype;
        needDynamic = false;
        args.IsValid = true;
        foreach (VersionNumberType type in proto.numberTypes)
        {
            if (type == VersionNumberType.Dynamic)
            {
                needDynamic = true;
                continue;
            }
            if (needDynamic)
            {
                args.IsValid = false;
                return;
            }
        }
        return;
    }

    /// <summary>
    /// Same merge as DependentProjects1_DependentProjectsChanged, for the edit form's dependent and
    /// directory lists.
    /// </summary>
    protected void DependentProjects2_DependentProjectsChanged(object source, EventArgs args)
    {
        var subProjectsWithDirectory = from dp in DependentProjects2.Items
                             join pd in ProjectsDirectories2.Items on dp.ProjectId equals pd.ProjectId
                             select pd;

        var subProjectsWithoutDirectory = from dp in DependentProjects2.Items
                           where !ProjectsDirectories2.Items.Contains(new ProjectsDirectories.ProjectDirectory() { ProjectId = dp.ProjectId })
                           select
                               new ProjectsDirectories.ProjectDirectory
                                   {
                                       ProjectId = dp.ProjectId,
                                       Name = dp.Name,
                                       Directory = string.Empty
                                   };

        ProjectsDirectories2.Items = new List<ProjectsDirectories.ProjectDirectory>(subProjectsWithDirectory.Concat(subProjectsWithoutDirectory).OrderBy(pd => pd.Name));
    }
	
	/// <summary>
	/// Branches the current project and each checked subproject under the typed postfix, then opens
	/// the details page of the new top-level branch.
	/// </summary>
	protected void BranchButton_Click(object sender, global::System.EventArgs e) {
        if (!Page.IsValid)
        {
            return;
        }

        var postfix = TextBox7.Text;

        Project project = Project.GetProject(ProjectId);
        Project branchedProject = null;
        if (DemoOnly)
        {
            Exception exception = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = exception;
            throw exception;
        }
        using (var context = new CIContext())
        using (var transaction = new TransactionScope())
        {
            // The dictionary is shared by the whole recursion and maps each visited subproject to
            // its branch, or to itself when left unchecked, so a subproject reached through
            // several parents is handled once; keys are compared with Project's equality.
            var branchesDictionary = new Dictionary<Project, Project>();
            branchedProject = BranchProject(project, branchesDictionary, TreeView1.Nodes, postfix, context);
            transaction.Complete();
        }
        Types.CISystemClient.ReloadSettings();
        Response.Redirect(string.Format("~/ProjectDetails.aspx?projectid={0}", branchedProject.ProjectId), false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
	}
    
    /// <summary>
    /// Creates a branch of one project, branches its checked children first, links the branch to
    /// the resulting subprojects and then rekeys the directories in the branch's settings. For
    /// example, if subproject 12 had directory "lib" and became branch 40, the branch's settings
    /// end up with 40 mapped to "lib".
    /// </summary>
    private Project BranchProject(Project project, Dictionary<Project, Project> branchesDictionary, TreeNodeCollection childNodes, string postfix, CIContext context)
    {
        var branchedProject = Project.CreateBranch(project, postfix, context.Connection);
        var subProjects = BranchNodes(childNodes, branchesDictionary, project, postfix, context);
        Project.SetSubProjects(branchedProject, subProjects.ToArray(), context.Connection);
        // The settings are those the store returns for the new branch, read on the same connection
        // so that rows written earlier in the open transaction are visible.
        var branchedProjectSettings = BuildSettings.GetLast(branchedProject.ProjectId, context.Connection);
        var newSubprojectsDirectories = new Dictionary<int, string>();
        // Every key in the shared dictionary is tried, but only ids already present in the
        // branch's directory map are carried over, under the id they map to; an unchecked
        // subproject maps to itself and keeps its own id.
        foreach (var subProject in branchesDictionary.Keys)
        {
            if (branchedProjectSettings.SubProjectsDirectories.ContainsKey(subProject.ProjectId))
            {
                var directory = branchedProjectSettings.SubProjectsDirectories[subProject.ProjectId];
                newSubprojectsDirectories[branchesDictionary[subProject].ProjectId] = directory;
            }
        }
        branchedProjectSettings.SubProjectsDirectories = newSubprojectsDirectories;
        BuildSettings.Save(branchedProjectSettings, context.Connection);
        return branchedProject;
    }

    /// <summary>
    /// Turns one level of tree nodes into the subproject list for a branch: already-visited
    /// subprojects reuse their mapping, checked ones are branched recursively with the node's
    /// children, and unchecked ones are kept as they are and recorded as mapping to themselves.
    /// </summary>
    private List<Project> BranchNodes(TreeNodeCollection nodes, Dictionary<Project, Project> branchesDictionary, Project project, string postfix, CIContext context)
    {
        var result = new List<Project>();
        foreach (TreeNode node in nodes)
        {
            // The node value is the subproject id written by GetSubprojectsAsNodes, looked up
            // among the subprojects of the project being branched.
            var subProject = project.SubProjectList.Where(sp=> sp.ProjectId==Int32.Parse(node.Value)).FirstOrDefault();
            if (branchesDictionary.ContainsKey(subProject))
            {
                result.Add(branchesDictionary[subProject]);
            }
            else
            {
                if (node.Checked)
                {
                    var branchedSubProject = BranchProject(subProject, branchesDictionary, node.ChildNodes, postfix, context);
                    branchesDictionary.Add(subProject, branchedSubProject);
                    result.Add(branchedSubProject);
                }
                else
                {
                    // The children of an unchecked node are not visited, which is why
                    // TreeView1Validator rejects a checked node under an unchecked one.
                    branchesDictionary.Add(subProject, subProject);
                    result.Add(branchesDictionary[subProject]);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns false if, anywhere below the given node, a checked child sits under an unchecked
    /// parent. For A unchecked with child B checked the result is false; A checked with B unchecked
    /// and B's child C checked is also false, because the rule applies at every level.
    /// </summary>
    private bool ValidateChildren(TreeNode node)
    {
        foreach (TreeNode childnode in node.ChildNodes)
        {
            if (!node.Checked && childnode.Checked)
            {
                return false;
            }
            if (!ValidateChildren(childnode))
            {
                return false;
            }
        }
        return true;
    }
	
	/// <summary>
	/// IsValid starts as true and stays true for an empty tree; the first top-level node that fails
	/// ends the check.
	/// </summary>
	protected void TreeView1Validator_ServerValidate(object source, global::System.Web.UI.WebControls.ServerValidateEventArgs args) {
        foreach (TreeNode node in TreeView1.Nodes)
        {
            args.IsValid = ValidateChildren(node);
            if(!args.IsValid) return;
        }
    }

    /// <summary>
    /// Removes the current project after the demo check, reloads the settings and returns to the
    /// project list.
    /// </summary>
    protected void deleteButton_Click(object sender, EventArgs e)
    {
        if (DemoOnly)
        {
            Exception exception = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = exception;
            throw exception;
        }
        Project.Remove(ProjectId);
        Types.CISystemClient.ReloadSettings();
        Response.Redirect("~/ProjectList.aspx", false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }
    
    #region "Properites"

    /// <summary>
    /// Int32.MinValue marks "not read yet", so the value is worked out at most once per request.
    /// </summary>
    private int projectId = Int32.MinValue;
    private int ProjectId
    {
        get
        {
            if (projectId != Int32.MinValue) return projectId;
            try
            {
                // View state wins over the query string, so postbacks keep the id read on the
                // first request.
                var fromViewState = ViewState["projectid"];
                if (fromViewState != null)
                {
                    projectId = (int)fromViewState;
                }
                else
                {
                    var fromRequest = Request.QueryString["projectid"];
                    // A missing value makes Parse throw on null and text such as "abc" throws a
                    // format error; both end in the catch below, so "?projectid=42" gives 42 while
                    // a missing or bad value gives 0.
                    projectId = Int32.Parse(fromRequest);
                    ViewState["projectid"] = projectId;
                }
            }
            catch
            {
                // 0 is cached only in the field and not in view state, and callers treat it as "no
                // project".
                projectId = 0;
            }
            return projectId;
        }
    }

    #endregion
}
