/*
 * Admin-only settings page for a build system. On the first request, the query string picks what
 * the page shows: the global settings list, the settings edit form, the add or edit build-server
 * forms, or a project import wizard. The button handlers validate the form, then persist through
 * the CI.DAL types, call CISystemClient.ReloadSettings and redirect back to the list; in demo mode
 * they throw instead of saving. A build server's two net.tcp endpoints are built from one host
 * name and differ only in port. The import wizard reads an uploaded XML project list in step 2 and
 * keeps it as text in view state; step 3 then creates its projects, sub-projects and branches
 * recursively on the chosen server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CI;
using CI.DAL;
using License;
using AjaxControlToolkit;
using System.Xml.Linq;
using System.Transactions;
using Types;
using String = System.String;
using IntegrationType = CI.DAL.IntegrationType;
using IntegrationStatus = CI.DAL.IntegrationStatus;

public partial class Settings : BasePage, System.Web.SessionState.IRequiresSessionState {
    /// <summary>
    /// Filled with Project.GetSimpleList() at import step 3; as an instance field it lives only for
    /// the current request.
    /// </summary>
    private List<Project> currentProjectList;

    public Settings() {
    }

    /// <summary>
    /// int.MinValue marks the id as not yet read; ServerId replaces it on first access, so the
    /// query string is parsed once per request.
    /// </summary>
    private int serverId = int.MinValue;

    private int ServerId {
        get {
            if (serverId != int.MinValue) {
                return serverId;
            }
            // A missing or unparsable serverid both give 0, which Page_Load treats as the
            // add-server case; for example serverid=abc shows the add form instead of failing.
            string idString = Request.QueryString["serverid"];
            if (idString == null) {
                serverId = 0;
            } else {
                try {
                    serverId = int.Parse(idString);
                } catch {
                    serverId = 0;
                }
            }
            return serverId;
        }
    }

    protected void Page_Load(object sender, EventArgs e) {
        // Response.Redirect with one argument ends the response, so nothing below runs for users
        // outside the Administrators role.
        if (!this.User.IsInRole("Administrators")) {
            Response.Redirect("~/ProjectList.aspx");
        }

        // Views and fields are set only on the first GET; on postbacks the controls keep their
        // state and the button handlers read it. Keys are checked in the order edit, import,
        // serverid, so edit=true wins when several are present.
        if (!Page.IsPostBack) {
            if (Request.QueryString.AllKeys.Contains("edit") && Request.QueryString["edit"] == "true") {
                ActionsMultiView.SetActiveView(EditSettingsActionsView);
                MultiView1.SetActiveView(EditSettingsView);

                var settings = CI.DAL.Settings.GetLast();

                CheckBox1.Checked = settings.AbortOnSubProjectError;
                CheckBox2.Checked = settings.FailOnSubProjectError;

                // DeleteArtifactsOlderThan is in seconds and maps to the index of the smallest
                // period that covers it: 0 is disabled, and 3 days (259200) is above 86400 but not
                // above 604800, so index 2. Anything above 180 days falls to index 6.
                // EditSettingsButton_Click stores each index's upper bound, so a saved value
                // reloads to the same index.
                if (settings.DeleteArtifactsOlderThan == 0) {
                    DropDownList1.SelectedIndex = 0;
                } else if (settings.DeleteArtifactsOlderThan <= TimeSpan.FromDays(1).TotalSeconds) {
                    DropDownList1.SelectedIndex = 1;
                } else if (settings.DeleteArtifactsOlderThan <= TimeSpan.FromDays(7).TotalSeconds) {
                    DropDownList1.SelectedIndex = 2;
                } else if (settings.DeleteArtifactsOlderThan <= TimeSpan.FromDays(30).TotalSeconds) {
                    DropDownList1.SelectedIndex = 3;
                } else if (settings.DeleteArtifactsOlderThan <= TimeSpan.FromDays(90).TotalSeconds) {
                    DropDownList1.SelectedIndex = 4;
                } else if (settings.DeleteArtifactsOlderThan <= TimeSpan.FromDays(180).TotalSeconds) {
                    DropDownList1.SelectedIndex = 5;
                } else {
                    DropDownList1.SelectedIndex = 6;
                }

                TextBox7.Text = settings.Email;
            } else {
                var isImportClicked = Request.QueryString.AllKeys.Contains("import") && Request.QueryString["import"] == "true";
                if (isImportClicked) {
                    var serverList = CI.DAL.BuildServer.GetList();
                    // Import needs a target server, so with no build servers the page shows an
                    // explanation instead of the wizard.
                    if (serverList.Count == 0) {
                        ActionsMultiView.SetActiveView(ImportProjectsActionsView);
                        MultiView1.SetActiveView(CanNotImportView);

                        // Keeps the text before, inside and after the anchor in the literal and
                        // rebuilds the anchor with an href to this page, resolved for the current
                        // application path.
                        var regEx = new System.Text.RegularExpressions.Regex(@"(.*)<a.*>(.*)</a>(.*)");
                        var match = regEx.Match(CanNotImportLiteral.Text);
                        if (match.Success) {
                            CanNotImportLiteral.Text = match.Result(String.Format("$1<a href=\"{0}\">$2</a>$3", ResolveUrl("~/Settings.aspx")));
                        }
                    } else {
                        ActionsMultiView.SetActiveView(ImportProjectsActionsView);
                        MultiView1.SetActiveView(ImportProjectsView);

                        // Each item's value is the server id as text; step 3 parses it back with
                        // int.Parse.
                        serverList.ForEach(server => {
                            DropDownList2.Items.Add(new ListItem(server.Name, server.ServerId.ToString()));
                        });
                    }
                } else {
                    var isServerIdInQueryString = Request.QueryString.AllKeys.Contains("serverid");
                    if (isServerIdInQueryString) {
                        // serverid=0, or a value that fails to parse, opens the empty add form;
                        // any other id loads that server for editing.
                        if (ServerId == 0) {
                            ActionsMultiView.SetActiveView(AddBuildServerActionsView);
                            MultiView1.SetActiveView(AddBuildServerView);
                        } else {
                            ActionsMultiView.SetActiveView(EditBuildServerActionsView);
                            MultiView1.SetActiveView(EditBuildServerView);

                            var buildServer = CI.DAL.BuildServer.Get(ServerId);
                            TextBox3.Text = buildServer.Name;
                            // Only the host is shown, because the add and edit handlers rebuild
                            // both full URLs from a host name.
                            TextBox4.Text = new Uri(buildServer.Url).Host;
                            TextBox6.Text = buildServer.ArtifactsSharePath;
                        }
                    } else {
                        ActionsMultiView.SetActiveView(ListActionsView);
                        MultiView1.SetActiveView(ListView);

                        var settings = CI.DAL.Settings.GetLast();

                        // These literals hold format templates with a {0} slot; the bool becomes
                        // "True" or "False", which is used as a resource key so the shown word is
                        // localized.
                        Literal11.Text = String.Format(Literal11.Text, Resources.Resource.ResourceManager.GetString(settings.AbortOnSubProjectError.ToString()));
                        Literal12.Text = String.Format(Literal12.Text, Resources.Resource.ResourceManager.GetString(settings.FailOnSubProjectError.ToString()));

                        // Same thresholds as the edit branch above, here turned into a localized
                        // period name.
                        var deleteArtifactsOlderThan = String.Empty;
                        if (settings.DeleteArtifactsOlderThan == 0) {
                            deleteArtifactsOlderThan = Resources.Resource.disabled;
                        } else if (settings.DeleteArtifactsOlderThan <= TimeSpan.FromDays(1).TotalSeconds) {
                            deleteArtifactsOlderThan = Resources.Resource.day;
                        } else if (settings.DeleteArtifactsOlderThan <= TimeSpan.FromDays(7).TotalSeconds) {
                            deleteArtifactsOlderThan = Resources.Resource.week;
                        } else if (settings.DeleteArtifactsOlderThan <= TimeSpan.FromDays(30).TotalSeconds) {
                            deleteArtifactsOlderThan = Resources.Resource.month;
                        } else if (settings.DeleteArtifactsOlderThan <= TimeSpan.FromDays(90).TotalSeconds) {
                            deleteArtifactsOlderThan = Resources.Resource.threeMonths;
                        } else if (settings.DeleteArtifactsOlderThan <= TimeSpan.FromDays(180).TotalSeconds) {
                            deleteArtifactsOlderThan = Resources.Resource.sixMonths;
                        } else {
                            deleteArtifactsOlderThan = Resources.Resource.year;
                        }

                        Literal17.Text = String.Format(Literal17.Text, deleteArtifactsOlderThan);
                        // The email is HTML-encoded because the literal inserts it into the markup
                        // as is.
                        Literal22.Text = String.Format(Literal22.Text, HttpUtility.HtmlEncode(settings.Email));

                        var buildServerList = CI.DAL.BuildServer.GetList();
                        Repeater1.DataSource = buildServerList;
                        Repeater1.DataBind();
                    }
                }
            }
        }
    }

    protected void EditSettingsButton_Click(object sender, EventArgs e) {
        if (!Page.IsValid) {
            return;
        }

        var settings = CI.DAL.Settings.GetLast();
        settings.AbortOnSubProjectError = CheckBox1.Checked;
        settings.FailOnSubProjectError = CheckBox2.Checked;
        // Each index stores the upper bound of its period in seconds; for example index 3 stores
        // 30 × 86400 = 2592000. Index 6 stores 365 days, which Page_Load maps back to index 6
        // since it exceeds 180 days.
        switch (DropDownList1.SelectedIndex) {
            case 0:
                settings.DeleteArtifactsOlderThan = 0;
                break;
            case 1:
                settings.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(1).TotalSeconds;
                break;
            case 2:
                settings.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(7).TotalSeconds;
                break;
            case 3:
                settings.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(30).TotalSeconds;
                break;
            case 4:
                settings.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(90).TotalSeconds;
                break;
            case 5:
                settings.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(180).TotalSeconds;
                break;
            case 6:
                settings.DeleteArtifactsOlderThan = (int)TimeSpan.FromDays(365).TotalSeconds;
                break;
        }
        settings.Email = TextBox7.Text;

        // In demo mode the form is read but nothing is saved: the exception is placed in session
        // under "exception" and then thrown, so the request ends there.
        if (BasePage.DemoOnly) {
            Exception exc = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = exc;
            throw exc;
        }

        // The save comes before ReloadSettings, so the reload is requested only once the new
        // values are stored.
        CI.DAL.Settings.Save(settings);
        CISystemClient.ReloadSettings();

        // Redirect with false does not end the response by throwing; CompleteRequest then skips
        // the rest of the pipeline, and the browser follows the redirect to the list view.
        this.Response.Redirect("~/Settings.aspx", false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    private string GetBuildServerUrl(string serverName) {
        return String.Format("net.tcp://{0}:25601/CISystem/BuildServerWCF", serverName);
    }

    /// <summary>
    /// Same address on port 25611; both are stored per server and come from the same host text.
    /// </summary>
    private string GetBuildServerStreamingUrl(string serverName) {
        return String.Format("net.tcp://{0}:25611/CISystem/BuildServerWCF", serverName);
    }

    /// <summary>
    /// Valid only if the built address parses as a Uri, so host text that cannot form a URI is
    /// rejected before AddButton_Click uses it.
    /// </summary>
    protected void TextBox2Validator_ServerValidate(object source, ServerValidateEventArgs args) {
        try {
            new Uri(GetBuildServerUrl(TextBox2.Text));
            args.IsValid = true;
        } catch {
            args.IsValid = false;
        }
    }

    /// <summary>
    /// Counts the servers as they would be after adding one more. Enterprise and EnterpriseUpgrade
    /// allow a single server, so adding fails once any exists; Team allows up to license.count, so
    /// count 3 with 3 existing gives 4 &gt; 3 and fails; other types pass. Any exception, such as
    /// from the license lookup, marks it invalid.
    /// </summary>
    [LicenseProviderAttribute(typeof(License.CombinedLicenseProvider))]
    protected void LicenseValidator1_ServerValidate(object source, ServerValidateEventArgs args) {
        try {
            int serverCount = CI.DAL.BuildServer.GetList().Count + 1;
            License.License license = LicenseManager.GetLicense();
            if ((license.type == LicenseType.Enterprise) || (license.type == LicenseType.EnterpriseUpgrade)) {
                if (serverCount > 1) {
                    args.IsValid = false;
                }
            } else if (license.type == LicenseType.Team) {
                if (serverCount > license.count) {
                    args.IsValid = false;
                }
            } else {
                args.IsValid = true;
            }
        } catch {
            args.IsValid = false;
        }
    }

    protected void AddButton_Click(object sender, EventArgs e) {
        // Returns without saving when any validator on the page failed.
        if (!Page.IsValid) {
            return;
        }

        var server = new BuildServer();
        server.Name = TextBox1.Text;
        // Both endpoints come from the single host entered in TextBox2.
        server.Url = GetBuildServerUrl(TextBox2.Text);
        server.StreamingUrl = GetBuildServerStreamingUrl(TextBox2.Text);
        server.ArtifactsSharePath = TextBox5.Text;
        if (BasePage.DemoOnly) {
            Exception exc = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = exc;
            throw exc;
        }
        CI.DAL.BuildServer.Add(server);

        CISystemClient.ReloadSettings();

        this.Response.Redirect("~/Settings.aspx", false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    protected void TextBox4Validator_ServerValidate(object source, ServerValidateEventArgs args) {
        try {
            new Uri(GetBuildServerUrl(TextBox4.Text));
            args.IsValid = true;
        } catch {
            args.IsValid = false;
        }
    }

    protected void EditButton_Click(object sender, EventArgs e) {
        if (!Page.IsValid) {
            return;
        }

        // A new object carrying the query-string id rather than a loaded record, so every saved
        // field comes from the edit form.
        var server = new BuildServer();
        server.ServerId = ServerId;
        server.Name = TextBox3.Text;
        server.Url = GetBuildServerUrl(TextBox4.Text);
        server.StreamingUrl = GetBuildServerStreamingUrl(TextBox4.Text);
        server.ArtifactsSharePath = TextBox6.Text;
        if (BasePage.DemoOnly) {
            Exception exc = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = exc;
            throw exc;
        }
        CI.DAL.BuildServer.SaveChanges(server);

        CISystemClient.ReloadSettings();

        this.Response.Redirect("~/Settings.aspx", false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    protected void RemoveButton_Click(object sender, EventArgs e) {
        // Removal does not check Page.IsValid; it only needs the server id from the query string.
        var server = CI.DAL.BuildServer.Get(ServerId);
        if (BasePage.DemoOnly) {
            Exception exc = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = exc;
            throw exc;
        }
        CI.DAL.BuildServer.Remove(server);

        CISystemClient.ReloadSettings();

        this.Response.Redirect("~/Settings.aspx", false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    #region Import projects

    /// <summary>
    /// Leaving the first step discards any parsed list, so reaching step 2 again re-reads the newly
    /// uploaded file.
    /// </summary>
    protected void ImportProjectsWizardStep1_OnDeactivate(object sender, EventArgs e) {
        this.ViewState["projectList"] = null;
    }

    protected void ImportProjectsWizardStep2_OnActivate(object sender, EventArgs e) {
        // Once a list is parsed, later activations keep it instead of re-reading, since the
        // uploaded file is present only on the postback that sent it.
        if (this.ViewState["projectList"] != null) {
            return;
        }

        if (FileUpload1.HasFile) {
            XDocument doc;
            using (StreamReader reader = new StreamReader(FileUpload1.FileContent)) {
                var xmlSettings = new System.Xml.XmlReaderSettings();
                // DTDs are prohibited and no resolver is set, so parsing the upload does not
                // process DTDs or resolve external resources.
                xmlSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                xmlSettings.XmlResolver = null;
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(reader, xmlSettings)) {
                    doc = XDocument.Load(xmlReader);
                }
                // The document is kept as text in view state so that step 3, on a later postback,
                // can parse it again.
                this.ViewState["projectList"] = doc.ToString();
            }

            var sb = new StringBuilder();
            // Only the root's direct project children are listed here; AddProject walks their
            // branches.
            foreach (XElement element in doc.Root.Elements("project")) {
                AddProject(element, sb);
            }
            ProjectListLabel.Text = sb.ToString();
        }
    }

    private void AddProject(XElement project, StringBuilder sb) {
        // Each project needs name and branches elements, or Element returns null and the walk
        // throws. Names are HTML-encoded because the label renders raw markup, one name per line.
        sb.AppendFormat("{0}<br />", HttpUtility.HtmlEncode(project.Element("name").Value));
        foreach (XElement subProject in project.Element("branches").Elements("project")) {
            AddProject(subProject, sb);
        }
    }

    protected void ImportProjectsWizardStep3_OnActivate(object sender, EventArgs e) {
        // Relies on step 2 having stored a list; a null here makes Parse throw.
        var doc = XDocument.Parse((string)this.ViewState["projectList"]);
        this.ViewState["projectList"] = null;            //need to clear view state to prevent garbage at hidden field (it can exceed 65536 chars)

        // All imported projects are assigned to the server chosen in the dropdown filled by
        // Page_Load.
        int selectedServerId = int.Parse(DropDownList2.SelectedValue);

        currentProjectList = Project.GetSimpleList();

        // The demo check comes before any project is written, so a demo import stores nothing.
        if (BasePage.DemoOnly) {
            Exception exc = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = exc;
            throw exc;
        }
        // Top-level projects in document order; importingProjects makes a project reached again as
        // a sub-project or branch get created only once.
        foreach (XElement element in doc.Root.Elements("project")) {
            ImportProject(element, null, selectedServerId);
        }
        CISystemClient.ReloadSettings();
    }

    /// <summary>
    /// Per-request map from the XML id to the created project. A null value means that project's
    /// import has started but not finished; meeting that id again means a cycle.
    /// </summary>
    Dictionary<int, Project> importingProjects = new Dictionary<int, Project>();
    private Project ImportProject(XElement projectElement, Project parent, int buildServerId) {
        // Every project element needs a numeric id attribute; otherwise the lookup or int.Parse
        // throws and the import stops.
        int projectId = int.Parse(projectElement.Attribute("id").Value);
        //selecting project from importingProjects list
        if (importingProjects.ContainsKey(projectId)) {
            if (importingProjects[projectId] == null) {
                throw new ApplicationException("Circular dependency detected. Import stopped");
            }

            return importingProjects[projectId];
        }
        // Marks the project as in progress before its sub-projects are followed; if A lists B and
        // B lists A, importing B reaches A's null entry and stops with the circular-dependency
        // error.
        importingProjects.Add(projectId, null);

        // A branch element that is reached directly, for example through a sub-project reference,
        // has not been given its parent. Its enclosing project is imported instead, which imports
        // the branch with its branch link.
        if (parent == null && projectElement.Parent != null && projectElement.Parent.Name == "branches") {
            // The in-progress mark is removed first so the enclosing project's import can handle
            // this id with its parent; after that call the map holds the branch's project.
            importingProjects.Remove(projectId);
            ImportProject(projectElement.Parent.Parent, null, buildServerId);
            return importingProjects[projectId];
        }

        var buildSettings = new BuildSettings();
        var subProjects = new List<Project>();

        // Sub-projects are imported before this project, so their ProjectIds exist for
        // SetSubProjects and for the directory map.
        foreach (XElement subProject in projectElement.Element("subProjects").Elements("project")) {
            var candidates = projectElement.Document.Root.Descendants("project");
            // References under subProjects carry only an id and a directory. The full definition
            // is the element with the same id whose parent is projectList (a top-level project) or
            // branches (a branch). That filter excludes other reference elements. A reference with
            // no matching definition is skipped.
            var subProjectElement = candidates.Where(p => p.Attribute("id").Value == subProject.Attribute("id").Value && (p.Parent.Name == "branches" || p.Parent.Name == "projectList")).FirstOrDefault();
            if (subProjectElement != null) {
                var p = ImportProject(subProjectElement, null, buildServerId);
                subProjects.Add(p);
                // Directories are keyed by the sub-project's new ProjectId and taken from the
                // reference's own directory element.
                buildSettings.SubProjectsDirectories.Add(p.ProjectId, subProject.Element("directory").Value);
            }
        }


        var project = new Project();
        project.Name = projectElement.Element("name").Value;
        project.BussinessName = projectElement.Element("bussinessName").Value;
        project.IsMain = Boolean.Parse(projectElement.Element("isMain").Value);
        project.Version = projectElement.Element("currentVersion").Value;
        project.VersionPrototype = CI.VersionNumberPrototype.Parse(projectElement.Element("buildSettings").Element("versionPrototype").Value);
        project.IntegrationType = Enum<IntegrationType>.Parse(projectElement.Element("buildSettings").Element("integrationType").Value);
        project.IntegrationValue = int.Parse(projectElement.Element("buildSettings").Element("integrationRate").Value);
        project.IntegrationStatus = IntegrationStatus.None.ToString();
        project.BuildServerId = buildServerId;
        project.IntegrationEnabled = true;
        // Only calls that pass a parent, that is the branch loop below, mark the project as a
        // branch.
        if (parent != null) {
            project.IsBranch = true;
        }

        buildSettings.VersionControlType = Enum<VersionControlType>.Parse(projectElement.Element("buildSettings").Element("versionControl").Element("type").Value);
        buildSettings.VersionControlUrl = projectElement.Element("buildSettings").Element("versionControl").Element("url").Value;
        buildSettings.VersionControlUserName = projectElement.Element("buildSettings").Element("versionControl").Element("userName").Value;
        buildSettings.VersionControlPassword = projectElement.Element("buildSettings").Element("versionControl").Element("password").Value;

        var buildTasks = new List<BuildTask>();
        foreach (XElement buildTask in projectElement.Element("buildSettings").Element("buildTasks").Elements("task")) {
            var task = new BuildTask();
            task.TaskType = Enum<BuildTaskTypeEnum>.Parse(buildTask.Element("type").Value);
            // The settings text is parsed according to the task type, so the type is read first.
            task.TypeSettings = CI.DAL.TaskSettings.TaskSettings.Parse(task.TaskType, buildTask.Element("settings").Value);
            buildTasks.Add(task);
        }
        buildSettings.BuildTasks = buildTasks.ToArray();

        using (CIContext cn = new CIContext()) {
            // Adding the project, its sub-project links, its build settings and its branch link
            // share one transaction; if any step throws, Complete is not reached and disposal
            // rolls them all back. ProjectId is read only after Project.Add, so the settings refer
            // to the project just added.
            using (System.Transactions.TransactionScope scope = new TransactionScope()) {
                Project.Add(project, cn.Connection);
                Project.SetSubProjects(project, subProjects.ToArray(), cn.Connection);
                buildSettings.ProjectId = project.ProjectId;
                BuildSettings.Save(buildSettings, cn.Connection);
                if (project.IsBranch) {
                    Project.AddBranch(parent, project, cn.Connection);
                }
                scope.Complete();
            }
        }

        //import branches
        foreach (XElement branch in projectElement.Element("branches").Elements("project")) {
            // Branches are imported after this project's transaction completes, each with this
            // project as parent and each in its own transaction.
            ImportProject(branch, project, buildServerId);
        }

        // The entry is filled only after the branches finish, so a branch that lists its own
        // parent as a sub-project still sees null and is reported as circular; later references
        // reuse the finished project.
        importingProjects[projectId] = project;

        return project;
    }
    #endregion
}
