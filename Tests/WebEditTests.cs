extern alias web;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Web.UI.WebControls;
using CI;
using CI.DAL;
using CI.DAL.TaskSettings;
using Xunit;
using ProjectEdit = web::ProjectEdit;

namespace Tests
{
	/// <summary>
	/// The project page's rules (create, branch) and the texts and names its controls store, called
	/// as the page calls them.
	/// </summary>
	[Collection("Database")]
	public class WebEditTests
	{
		private static object Call(object target, string method, params object[] arguments)
		{
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
		}

		/// <summary>
		/// The page without its constructor: a Page made outside a web application turns this
		/// process's configuration to the web's, and the data layer loses its connection string.
		/// </summary>
		private static ProjectEdit NewPage()
		{
			return (ProjectEdit)FormatterServices.GetUninitializedObject(typeof(ProjectEdit));
		}

		private static bool Valid(ProjectEdit page, string handler)
		{
			var args = new ServerValidateEventArgs(string.Empty, true);
			Call(page, handler, null, args);
			return args.IsValid;
		}

		/// <summary>
		/// The version-number control as the page reads it: the part chosen in each of its four lists.
		/// </summary>
		private static web::VersionNumberPrototype Prototype(params VersionNumberType[] parts)
		{
			var control = new web::VersionNumberPrototype();
			for (int i = 0; i < 4; i++)
			{
				var list = new DropDownList();
				foreach (string item in new[] { "Fixed", "Branch", "Build", "Revision", "Build in tree" })
					list.Items.Add(item);
				// The lists hold the part types 1 to 4, then 0.
				list.SelectedIndex = ((int)parts[i] + 4) % 5;
				Checkout.Set(control, "DropDownList" + (i + 1), list);
			}
			return control;
		}

		private static Project NewProject(string name)
		{
			var server = new BuildServer { Name = name, Url = "net.tcp://127.0.0.1:25601/", StreamingUrl = "net.tcp://127.0.0.1:25611/" };
			BuildServer.Add(server);
			var project = new Project {
				Name = name, BussinessName = name, Version = "1.0.0.0", VersionPrototype = VersionNumberPrototype.Default, IsMain = true,
				IntegrationType = IntegrationType.Continuous, IntegrationValue = 5, IntegrationStatus = "Unknown", InitialStatus = "Unknown",
				BuildServerId = server.ServerId, IntegrationEnabled = true, DeleteArtifactsOlderThan = -1 };
			Project.Add(project, null);
			BuildSettings.Save(new BuildSettings { ProjectId = project.ProjectId, VersionControlType = VersionControlType.None, BuildTasks = new BuildTask[0] }, null);
			return project;
		}

		private static void SetSubProject(Project project, Project subProject, string directory)
		{
			Project.SetSubProjects(project, new[] { subProject }, null);
			BuildSettings settings = BuildSettings.GetLast(project.ProjectId);
			settings.SubProjectsDirectories.Add(subProject.ProjectId, directory);
			BuildSettings.Save(settings, null);
		}

		[Fact]
		public void NewProjectRefusesARevisionBeforeAnotherPartAndAVersionOfOtherParts()
		{
			var page = NewPage();
			var version = new TextBox();
			Checkout.Set(page, "TextBox3", version);

			Checkout.Set(page, "VersionNumberPrototype1", Prototype(VersionNumberType.Fixed, VersionNumberType.Dynamic, VersionNumberType.Build, VersionNumberType.Dynamic));
			Assert.False(Valid(page, "VersionNumberPrototype1Validator_ServerValidate"));

			Checkout.Set(page, "VersionNumberPrototype1", Prototype(VersionNumberType.Fixed, VersionNumberType.Build, VersionNumberType.Dynamic, VersionNumberType.Dynamic));
			Assert.True(Valid(page, "VersionNumberPrototype1Validator_ServerValidate"));
			// One number for each part before the revision.
			version.Text = "1.0.0";
			Assert.False(Valid(page, "TextBox3Validator_ServerValidate"));
			version.Text = "1.0";
			Assert.True(Valid(page, "TextBox3Validator_ServerValidate"));
		}

		/// <summary>
		/// Each field's validator checks that field, in the group of the button that sends it, so an
		/// empty name or postfix stops the page.
		/// </summary>
		[Theory]
		[InlineData("TextBox1Validator", "TextBox1", "AddButton")]
		[InlineData("TextBox3Validator", "TextBox3", "AddButton")]
		[InlineData("VersionNumberPrototype1Validator", null, "AddButton")]
		[InlineData("TextBox6Validator", "TextBox6", "EditButton")]
		[InlineData("VersionNumberPrototype2Validator", null, "EditButton")]
		[InlineData("TextBox7Validator", "TextBox7", "BranchButton")]
		[InlineData("TreeView1Validator", null, "BranchButton")]
		public void FieldValidatorsAreInTheGroupOfTheirButton(string validator, string field, string button)
		{
			string markup = File.ReadAllText(Path.Combine(Checkout.WebFolder, "ProjectEdit.aspx"));
			Func<string, string> tag = id => Regex.Match(markup, "<[^<>]* ID=\"" + id + "\"[^<>]*>").Value;
			Func<string, string, string> attribute = (t, name) => Regex.Match(t, " " + name + "=\"([^\"]*)\"").Groups[1].Value;

			Assert.Equal(field ?? string.Empty, attribute(tag(validator), "ControlToValidate"));
			Assert.NotEqual(string.Empty, attribute(tag(button), "ValidationGroup"));
			Assert.Equal(attribute(tag(button), "ValidationGroup"), attribute(tag(validator), "ValidationGroup"));
		}

		[Fact]
		public void BranchRefusesASubProjectWhoseProjectIsNotBranched()
		{
			var page = NewPage();
			var tree = new TreeView();
			var lib = new TreeNode("lib", "2") { Checked = false };
			lib.ChildNodes.Add(new TreeNode("base", "1") { Checked = true });
			tree.Nodes.Add(lib);
			Checkout.Set(page, "TreeView1", tree);

			Assert.False(Valid(page, "TreeView1Validator_ServerValidate"));
			lib.Checked = true;
			Assert.True(Valid(page, "TreeView1Validator_ServerValidate"));
		}

		/// <summary>
		/// The page's tree of sub-projects: the checked ones are branched with the project, the others
		/// are used as they are, and the branch checks its sub-projects out to the same directories.
		/// </summary>
		[Fact]
		public void BranchTakesTheCheckedSubProjectsAlong()
		{
			Project library = NewProject("we-base");
			Project module = NewProject("we-lib");
			Project app = NewProject("we-app");
			SetSubProject(module, library, "base");
			SetSubProject(app, module, "lib");
			var page = NewPage();
			Project project = Project.GetProject(app.ProjectId);
			var tree = new TreeView();
			foreach (TreeNode node in (TreeNode[])Call(page, "GetSubprojectsAsNodes", project))
				tree.Nodes.Add(node);
			tree.Nodes[0].ChildNodes[0].Checked = false;

			Project branch;
			using (var context = new CIContext())
			using (var transaction = new TransactionScope())
			{
				branch = (Project)Call(page, "BranchProject", project, new Dictionary<Project, Project>(), tree.Nodes, "-1", context);
				transaction.Complete();
			}

			Project read = Project.GetProject(branch.ProjectId);
			Assert.Equal(new object[] { "we-app-1", true }, new object[] { read.Name, read.IsBranch });
			Project moduleBranch = Assert.Single(read.SubProjectList);
			Assert.Equal(new object[] { "we-lib-1", true }, new object[] { moduleBranch.Name, moduleBranch.IsBranch });
			Assert.Equal(library.ProjectId, Assert.Single(moduleBranch.SubProjectList).ProjectId);
			Assert.Equal("lib", BuildSettings.GetLast(branch.ProjectId).SubProjectsDirectories[moduleBranch.ProjectId]);
			Assert.Equal("base", BuildSettings.GetLast(moduleBranch.ProjectId).SubProjectsDirectories[library.ProjectId]);
			Assert.Contains(Project.GetProject(app.ProjectId).BranchList, b => b.ProjectId == branch.ProjectId);
		}

		/// <summary>
		/// The custom-task and web-site controls' names are the build server's: the settings are
		/// stored under the names it reads.
		/// </summary>
		[Fact]
		public void ControlsNamesOfToolsAndDeployTypesAreStoredAsTheBuildServerReadsThem()
		{
			string custom = new CustomSettings { buildTool = CustomSettings.BuildToolEnum.Shell }.ToString();
			Assert.Contains("<buildTool>MSBuild</buildTool>", custom);
			Assert.Equal(CustomSettings.BuildToolEnum.MSBuild, CustomSettings.Parse(custom).buildTool);
			Assert.Contains("<buildTool>NAnt</buildTool>", new CustomSettings { buildTool = CustomSettings.BuildToolEnum.DOS }.ToString());

			string site = new AspNet2_0Settings { deployType = AspNet2_0Settings.DeployTypeEnum.deployNetTermSrv }.ToString();
			Assert.Contains("<deployType>Updatable</deployType>", site);
			Assert.Equal(AspNet2_0Settings.DeployTypeEnum.Updatable, AspNet2_0Settings.Parse(site).deployType);
		}

		/// <summary>
		/// A pane that the accordion rebuilt after Up, Down or Remove can get another pane's active
		/// view back from Mono's control state: on a postback the posted task type chooses the view.
		/// </summary>
		[Fact]
		public void TaskSettingsShowTheViewOfTheirPostedTypeOnAPostback()
		{
			var control = (web::TaskSettings)FormatterServices.GetUninitializedObject(typeof(web::TaskSettings));
			var list = new DropDownList();
			var views = new MultiView();
			foreach (string view in new[] { "VS2003View", "VS2005View", "VS2008View", "AspNet2_0View", "StaticDataView", "CustomView", "NUnitView", "MSTestView" })
			{
				list.Items.Add(view);
				var item = new View();
				views.Views.Add(item);
				Checkout.Set(control, view, item);
			}
			Checkout.Set(control, "ProjectTypeDropDownList", list);
			Checkout.Set(control, "ProjectTypeMultiView", views);
			var page = (System.Web.UI.Page)FormatterServices.GetUninitializedObject(typeof(System.Web.UI.Page));
			Checkout.Set(page, "isPostBack", true);
			Checkout.Set(control, "_page", page);
			Call(control, "TrackViewState");
			((System.Web.UI.StateBag)typeof(System.Web.UI.Control).GetProperty("ViewState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control))["initialized"] = "true";
			list.SelectedIndex = (int)BuildTaskTypeEnum.NUnit;
			views.ActiveViewIndex = (int)BuildTaskTypeEnum.CopyDirectory;

			Call(control, "Page_Load", null, EventArgs.Empty);

			Assert.Equal((int)BuildTaskTypeEnum.NUnit, views.ActiveViewIndex);
		}

		/// <summary>
		/// A custom task's inline build script is markup: the project page takes it as posted.
		/// </summary>
		[Fact]
		public void ProjectPageTakesMarkupInItsFields()
		{
			Assert.Contains("ValidateRequest=\"false\"", File.ReadLines(Path.Combine(Checkout.WebFolder, "ProjectEdit.aspx")).First());
			var runtime = System.Xml.Linq.XDocument.Load(Path.Combine(Checkout.WebFolder, "web.config")).Root.Element("system.web").Element("httpRuntime");
			Assert.Equal("2.0", (string)runtime.Attribute("requestValidationMode"));
		}

		/// <summary>
		/// An extender's script looks its target up when it runs, so it stands after the target.
		/// </summary>
		[Fact]
		public void ExtendersStandAfterTheirTargets()
		{
			foreach (string file in Directory.GetFiles(Checkout.WebFolder, "*.as?x").Concat(Directory.GetFiles(Checkout.WebFolder, "*.master")))
			{
				string markup = File.ReadAllText(file);
				foreach (Match extender in Regex.Matches(markup, "<ajaxToolkit:\\w+Extender [^>]*TargetControlID=\"(\\w+)\""))
					Assert.True(markup.IndexOf("ID=\"" + extender.Groups[1].Value + "\"") < extender.Index, Path.GetFileName(file) + ": " + extender.Value);
			}
		}

		/// <summary>
		/// A control as its markup gives it: a new control in each of its fields, the site's own
		/// without their constructors and filled the same way.
		/// </summary>
		private static T Filled<T>(T control) where T : System.Web.UI.Control
		{
			foreach (FieldInfo field in control.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => typeof(System.Web.UI.Control).IsAssignableFrom(f.FieldType)))
				field.SetValue(control, typeof(System.Web.UI.TemplateControl).IsAssignableFrom(field.FieldType)
					? Filled((System.Web.UI.Control)FormatterServices.GetUninitializedObject(field.FieldType)) : Activator.CreateInstance(field.FieldType));
			return control;
		}

		/// <summary>
		/// A settings control as its markup and first load leave it.
		/// </summary>
		private static T Initialized<T>(T control) where T : System.Web.UI.Control
		{
			((System.Web.UI.StateBag)typeof(System.Web.UI.Control).GetProperty("ViewState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Filled(control)))["initialized"] = "true";
			return control;
		}

		/// <summary>
		/// A control without its constructor, as NewPage makes the page.
		/// </summary>
		private static T New<T>()
		{
			return (T)FormatterServices.GetUninitializedObject(typeof(T));
		}

		/// <summary>
		/// What a password box writes into the page: its value attribute (its text it does not show).
		/// </summary>
		private static string Shown(TextBox box)
		{
			return box.Attributes["value"] + box.Text;
		}

		/// <summary>
		/// The edit page shows the project's name in its delete question as text.
		/// </summary>
		[Fact]
		public void EditPageShowsTheProjectsNameAsText()
		{
			Project project = NewProject("we-<b>edit</b>");
			ProjectEdit page = Filled(NewPage());
			foreach (string view in new[] { "NewActionsView", "EditActionsView" })
				((MultiView)typeof(ProjectEdit).GetField("MultiView1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page)).Views.Add((View)typeof(ProjectEdit).GetField(view, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page));
			foreach (string view in new[] { "CanNotAddView", "NewView", "BranchView", "EditView" })
				((MultiView)typeof(ProjectEdit).GetField("MultiView2", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page)).Views.Add((View)typeof(ProjectEdit).GetField(view, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page));
			var question = new Literal { Text = "Delete the project {0}?" };
			Checkout.Set(page, "DeleteProjectWarningLiteral", question);
			Checkout.Set(page, "projectId", project.ProjectId);
			Checkout.Set(page, "_page", page);
			var context = Checkout.KeepingConfiguration(() => new System.Web.HttpContext(new System.Web.HttpRequest("ProjectEdit.aspx", "http://localhost/ProjectEdit.aspx", string.Empty), new System.Web.HttpResponse(TextWriter.Null)) {
				User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity("admin"), new[] { "Developers" }) });
			Checkout.Set(page, "_context", context);
			Checkout.Set(page, "_request", context.Request);

			Call(page, "Page_Load", null, EventArgs.Empty);

			Assert.Equal("Delete the project we-&lt;b&gt;edit&lt;/b&gt;?", question.Text);
		}

		/// <summary>
		/// A copy task's stored password stays out of the page: the password box is empty, the view
		/// state that keeps it is encrypted, and an empty box keeps it while a typed one replaces it.
		/// </summary>
		[Fact]
		public void CopyTaskPasswordStaysOutOfThePage()
		{
			var control = Initialized(New<web::StaticDataSettings>());
			var password = (TextBox)typeof(web::StaticDataSettings).GetField("TextBox4", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);

			control.Settings = new StaticDataSettings { workSubDir = "src", artifactSubDir = "out", userName = "builder", password = "copy-pass" };

			Assert.DoesNotContain("copy-pass", Shown(password));
			Assert.Equal("copy-pass", control.Settings.password);
			password.Text = "typed";
			Assert.Equal("typed", control.Settings.password);
			var pages = System.Xml.Linq.XDocument.Load(Path.Combine(Checkout.WebFolder, "web.config")).Root.Element("system.web").Element("pages");
			Assert.Equal("Always", (string)pages.Attribute("viewStateEncryptionMode"));
		}

		/// <summary>
		/// The version control's stored password stays out of the page, for each kind of server.
		/// </summary>
		[Theory]
		[InlineData(VersionControlType.TFS_New, "TextBox3")]
		[InlineData(VersionControlType.SourceSafe, "TextBox7")]
		public void VersionControlPasswordStaysOutOfThePage(VersionControlType type, string box)
		{
			var control = Initialized(New<web::Controls_VersionControlSettings>());
			var views = (MultiView)typeof(web::Controls_VersionControlSettings).GetField("MultiView1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
			foreach (string view in new[] { "UrlView", "ServerItemView", "EmptyView" })
				views.Views.Add((View)typeof(web::Controls_VersionControlSettings).GetField(view, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control));
			var list = (DropDownList)typeof(web::Controls_VersionControlSettings).GetField("DropDownList1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
			for (int i = 0; i < 4; i++)
				list.Items.Add(i.ToString());
			var password = (TextBox)typeof(web::Controls_VersionControlSettings).GetField(box, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);

			control.Settings = new BuildSettings { VersionControlType = type, VersionControlUrl = "$/src", VersionControlUserName = "u", VersionControlPassword = "vc-pass" };

			Assert.DoesNotContain("vc-pass", Shown(password));
			Assert.Equal("vc-pass", control.Settings.VersionControlPassword);
		}

		/// <summary>
		/// Settings given to a web-site task again check only the new build and deploy types.
		/// </summary>
		[Fact]
		public void WebSiteTaskTakesTheTypesOfItsLastSettings()
		{
			var control = Initialized(New<web::AspNet2_0Settings>());

			control.Settings = new AspNet2_0Settings { debug = true, deployType = AspNet2_0Settings.DeployTypeEnum.deployExe };
			control.Settings = new AspNet2_0Settings { debug = false, deployType = AspNet2_0Settings.DeployTypeEnum.deployLibrary };

			Assert.False(control.Settings.debug);
			Assert.Equal(AspNet2_0Settings.DeployTypeEnum.deployLibrary, control.Settings.deployType);
		}

		/// <summary>
		/// The solution name's format check is in the group of the page's button, like its required check.
		/// </summary>
		[Theory]
		[InlineData(typeof(web::VS2003Settings))]
		[InlineData(typeof(web::VS2005Settings))]
		[InlineData(typeof(web::VS2008Settings))]
		public void SolutionNameFormatCheckIsInTheGroup(Type type)
		{
			var control = Initialized((System.Web.UI.Control)FormatterServices.GetUninitializedObject(type));

			type.GetProperty("ValidationGroup").SetValue(control, "EditProject");

			Assert.Equal("EditProject", ((BaseValidator)type.GetField("TextBox2Validator1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control)).ValidationGroup);
		}

		/// <summary>
		/// Tasks that the page gives the list on a postback, before the list loads, are the panes shown.
		/// </summary>
		[Fact]
		public void TasksGivenOnAPostbackAreShown()
		{
			var control = New<web::BuildTasks>();
			var accordion = new AjaxControlToolkit.Accordion();
			Checkout.Set(control, "Accordion1", accordion);
			var page = (System.Web.UI.Page)FormatterServices.GetUninitializedObject(typeof(System.Web.UI.Page));
			Checkout.Set(page, "isPostBack", true);
			Checkout.Set(control, "_page", page);

			control.Tasks = new List<BuildTask> { new BuildTask { TaskType = BuildTaskTypeEnum.NUnit }, new BuildTask { TaskType = BuildTaskTypeEnum.MSTest } };
			Call(control, "Page_Load", null, EventArgs.Empty);

			Assert.Equal(2, accordion.Panes.Count);
		}

		[Fact]
		public void EveryTaskSettingsTextIsInTheSite()
		{
			foreach (PropertyInfo text in typeof(web::Resources.TaskSettings).GetProperties(BindingFlags.Static | BindingFlags.Public).Where(p => p.PropertyType == typeof(string)))
				Assert.False(string.IsNullOrEmpty((string)text.GetValue(null, null)), text.Name);
		}
	}
}
