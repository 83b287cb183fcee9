/*
 * Drives the site's pages and handlers in this process against the shared test database. Each test
 * builds a page through NewPage, gives it the controls and request its handlers read with
 * Checkout.Set and Request, runs a private handler through Call, then checks the controls, the
 * response or the stored rows. Tests that change shared rows either use names with a fresh Guid
 * prefix or put the rows back in a finally block. Validators are run through page.Validate()
 * before any click handler, as the page lifecycle would.
 */
extern alias web;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using CI;
using CI.DAL;
using CI.Shared;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The build history, build details' neighbours (dependency diagram, feed), settings, users and
	/// account pages, run in this process on the test database: each page's handlers with the
	/// controls its markup gives it.
	/// </summary>
	[Collection("Database")]
	public class WebPagesTests
	{
		private static T NewPage<T>() where T : new()
		{
			// Construction runs inside Checkout.KeepingConfiguration, so the page's constructor
			// cannot leave this process with the site's configuration in place of its own.
			return Checkout.KeepingConfiguration(() => new T());
		}

		private static T Get<T>(object page, string field)
		{
			// Only fields declared on the runtime type itself are found; a missing name makes
			// GetField return null, and the cast then fails with a NullReferenceException.
			return (T)page.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
		}

		private static void Call(object page, string method, params object[] args)
		{
			try
			{
				page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, args);
			}
			catch (TargetInvocationException e)
			{
				// Unwrapping lets Assert.Throws<HttpException> and
				// Assert.Throws<ApplicationException> below see the handler's own exception
				// instead of reflection's wrapper.
				throw e.InnerException;
			}
		}

		/// <summary>
		/// A request to the site's page or handler by a signed-in user, with its response written to
		/// the given writer.
		/// </summary>
		private static HttpContext Request(string page, string query, TextWriter output = null)
		{
			// The query is passed as the request's query string, and a response without a writer
			// is discarded into TextWriter.Null.
			var context = new HttpContext(new HttpRequest(page, "http://localhost/" + page, query), new HttpResponse(output ?? TextWriter.Null));
			// Both roles are given so that pages limited to administrators or developers let the
			// request through.
			context.User = new GenericPrincipal(new GenericIdentity("admin"), new[] { "Administrators", "Developers" });
			return context;
		}

		/// <summary>
		/// Gives the page the request as ASP.NET does (not through HttpContext.Current, which would
		/// turn this process's configuration into a web site's).
		/// </summary>
		private static void Request(Page page, string query)
		{
			// The virtual file name follows the page type, so web::IntegrationHistory is requested
			// as "IntegrationHistory.aspx".
			HttpContext context = Request(page.GetType().Name + ".aspx", query);
			Checkout.Set(page, "_context", context);
			Checkout.Set(page, "_request", context.Request);
		}

		private static BuildServer NewServer()
		{
			// Every call adds another server row, so each project from NewProject gets a server of
			// its own.
			var server = new BuildServer { Name = "web-pages", Url = "net.tcp://127.0.0.1:25601/", StreamingUrl = "net.tcp://127.0.0.1:25611/" };
			BuildServer.Add(server);
			return server;
		}

		private static Project NewProject(string name, int builds)
		{
			var project = new Project {
				Name = name, BussinessName = name + " business", Version = "1.0.0.0", VersionPrototype = VersionNumberPrototype.Default,
				IntegrationType = IntegrationType.Manually, IntegrationStatus = "Unknown", InitialStatus = "Unknown",
				BuildServerId = NewServer().ServerId, IntegrationEnabled = true, DeleteArtifactsOlderThan = -1 };
			Project.Add(project, null);
			int start = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow) - builds * 100;
			for (int i = 1; i <= builds; i++)
				IntegrationHistory.Add(new IntegrationHistory { ProjectId = project.ProjectId, StartTime = start + i * 100, EndTime = start + i * 100 + 50,
					IntegrationStatus = "Success", Version = "1.0.0." + i, Revision = i.ToString(), BuildOutput = "<r />", UserName = "", Tag = "",
					IntegrationDependencies = new IntegrationDependency[0] });
			return project;
		}

		private static web::IntegrationHistory HistoryPage(Project project, int pageId)
		{
			var page = NewPage<web::IntegrationHistory>();
			// The page is built without its markup, so every control Page_Load touches is supplied
			// here, with texts and URLs for it to format and extend.
			Checkout.Set(page, "projectCaption", new Literal { Text = "{0}" });
			Checkout.Set(page, "resultsCaption", new Literal { Text = "{0}" });
			Checkout.Set(page, "previousHyperLink", new HyperLink { NavigateUrl = "~/IntegrationHistory.aspx" });
			Checkout.Set(page, "nextHyperLink", new HyperLink { NavigateUrl = "~/IntegrationHistory.aspx" });
			Checkout.Set(page, "IntegrationHistoryRepeater", new Repeater());
			Checkout.Set(page, "pagingRepeater", new Repeater());
			Request(page, string.Format("projectid={0}&pageid={1}", project.ProjectId, pageId));
			// Page_Load runs with the page as sender, as an event wired from the markup would
			// raise it.
			Call(page, "Page_Load", page, EventArgs.Empty);
			return page;
		}

		[Fact]
		public void HistoryShowsTwentyBuildsAPageAndThePageBeyondTheLastAsTheLast()
		{
			// Twenty-one builds fill one page of twenty and leave one for a second page.
			Project project = NewProject("paged", 21);

			web::IntegrationHistory first = HistoryPage(project, 1);
			Assert.Equal(20, Get<Repeater>(first, "IntegrationHistoryRepeater").Items.Count);
			Assert.Equal(2, Get<Repeater>(first, "pagingRepeater").Items.Count);
			Assert.False(Get<HyperLink>(first, "previousHyperLink").Visible);
			Assert.EndsWith("pageid=2", Get<HyperLink>(first, "nextHyperLink").NavigateUrl);

			// Page 99 lies beyond the last; the page shows the second page, holding build 21
			// alone, with a link back to page 1 and none forward.
			web::IntegrationHistory beyond = HistoryPage(project, 99);
			Assert.Single(Get<Repeater>(beyond, "IntegrationHistoryRepeater").Items.Cast<RepeaterItem>());
			Assert.EndsWith("pageid=1", Get<HyperLink>(beyond, "previousHyperLink").NavigateUrl);
			Assert.False(Get<HyperLink>(beyond, "nextHyperLink").Visible);
		}

		[Fact]
		public void FeedListsTheProjectsBuildsNewestFirstAndNoUnknownProject()
		{
			Project project = NewProject("fed", 3);
			var output = new StringWriter();

			// The feed is written to the StringWriter, so the response body can be parsed as XML
			// below.
			new web::ProjectFeed().ProcessRequest(Request("Feed.ashx", "projectid=" + project.ProjectId, output));

			XElement channel = XDocument.Parse(output.ToString()).Root.Element("channel");
			Assert.Equal("fed", (string)channel.Element("title"));
			// The stored status "Success" is shown as "Successful", and the order follows the
			// start times laid down by NewProject.
			Assert.Equal(new[] { "fed 1.0.0.3: Successful", "fed 1.0.0.2: Successful", "fed 1.0.0.1: Successful" }, channel.Elements("item").Select(i => (string)i.Element("title")));
			int newest = IntegrationHistory.GetLast(project.ProjectId).HistoryId;
			// The item link is built from the request's host, here localhost.
			Assert.Equal("http://localhost/IntegrationDetails.aspx?historyid=" + newest, (string)channel.Element("item").Element("link"));

			// No project has a negative id, so this asks for an unknown project.
			HttpContext unknown = Request("Feed.ashx", "projectid=-5");
			new web::ProjectFeed().ProcessRequest(unknown);
			Assert.Equal(404, unknown.Response.StatusCode);
		}

		[Fact]
		public void DiagramDrawsTheCurrentTreeWithoutAHistoryIdAndNothingForAnUnknownBuild()
		{
			Project project = NewProject("drawn", 1);

			HttpContext tree = Request("DependencyDiagram.ashx", "projectid=" + project.ProjectId);
			new web::DependencyDiagram().ProcessRequest(tree);
			Assert.Equal("image/png", tree.Response.ContentType);
			Assert.Equal(200, tree.Response.StatusCode);

			// The history id 999999 is taken to match no stored build, which must end in a 404 and
			// no image.
			HttpContext unknown = Request("DependencyDiagram.ashx", "projectid=" + project.ProjectId + "&historyId=999999");
			new web::DependencyDiagram().ProcessRequest(unknown);
			Assert.Equal(404, unknown.Response.StatusCode);
		}

		/// <summary>
		/// Format slots: {0} prefixes every project name, {1} fills the library's sub-projects, {2}
		/// its branches, and {3} the sub-projects of the branch app-1. References to projects are
		/// by the id attribute: the application uses id 1 in directory "lib", and its branch is
		/// defined inside its branches element.
		/// </summary>
		private const string ImportFile =
			@"<projectList>
				<project id='1'><name>{0}-lib</name><bussinessName>Library</bussinessName><isMain>false</isMain><currentVersion>1.0.0.0</currentVersion>
					<buildSettings><versionPrototype>1234</versionPrototype><integrationType>Manually</integrationType><integrationRate>0</integrationRate>
						<versionControl><type>Subversion</type><url>file:///lib</url><userName /><password /></versionControl>
						<buildTasks><task><type>NUnit</type><settings /></task></buildTasks></buildSettings>
					<subProjects>{1}</subProjects><branches>{2}</branches></project>
				<project id='2'><name>{0}-app</name><bussinessName>Application</bussinessName><isMain>true</isMain><currentVersion>2.0.0.0</currentVersion>
					<buildSettings><versionPrototype>1234</versionPrototype><integrationType>Manually</integrationType><integrationRate>0</integrationRate>
						<versionControl><type>Subversion</type><url>file:///app</url><userName /><password /></versionControl>
						<buildTasks /></buildSettings>
					<subProjects><project id='1'><directory>lib</directory></project></subProjects>
					<branches>
						<project id='3'><name>{0}-app-1</name><bussinessName>Application 1</bussinessName><isMain>true</isMain><currentVersion>1.0.0.0</currentVersion>
							<buildSettings><versionPrototype>1234</versionPrototype><integrationType>Manually</integrationType><integrationRate>0</integrationRate>
								<versionControl><type>Subversion</type><url>file:///app-1</url><userName /><password /></versionControl>
								<buildTasks /></buildSettings>
							<subProjects>{3}</subProjects><branches /></project>
					</branches></project>
			</projectList>";

		private static void Import(string file)
		{
			var page = NewPage<web::Settings>();
			var servers = new DropDownList();
			// The single server choice carries the new server's id as its value, for the import
			// step to place the projects on.
			servers.Items.Add(new ListItem("server", NewServer().ServerId.ToString()));
			Checkout.Set(page, "DropDownList2", servers);
			((StateBag)typeof(Control).GetProperty("ViewState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page))["projectList"] = file;
			Call(page, "ImportProjectsWizardStep3_OnActivate", page, EventArgs.Empty);
		}

		[Fact]
		public void ImportedProjectsKeepTheirSubProjectsDirectoriesAndBranches()
		{
			// A fresh prefix keeps the names apart from earlier runs on the same database, so
			// Single below finds exactly one project.
			string name = "imp" + Guid.NewGuid().ToString("N").Substring(0, 6);

			Import(string.Format(ImportFile, name, string.Empty, string.Empty, string.Empty));

			List<Project> tree = Project.GetTree();
			Project app = tree.Single(p => p.Name == name + "-app");
			Assert.Equal(new[] { name + "-lib" }, app.SubProjectList.Select(p => p.Name));
			Assert.Equal(new[] { name + "-app-1" }, app.BranchList.Select(p => p.Name));
			Assert.True(app.BranchList[0].IsBranch);
			Assert.Equal("lib", BuildSettings.GetLast(app.ProjectId, null).SubProjectsDirectories[app.SubProjectList[0].ProjectId]);
			Assert.Equal(BuildTaskTypeEnum.NUnit, BuildSettings.GetLast(app.SubProjectList[0].ProjectId, null).BuildTasks.Single().TaskType);
		}

		/// <summary>
		/// A branch's definition stands under its project's branches element; a sub-project reference
		/// to it (the branch app-1 uses the branch lib-1) finds it there.
		/// </summary>
		[Fact]
		public void ImportedBranchKeepsABranchAsItsSubProject()
		{
			string name = "imb" + Guid.NewGuid().ToString("N").Substring(0, 6);
			string libBranch = string.Format(@"<project id='4'><name>{0}-lib-1</name><bussinessName>Library 1</bussinessName><isMain>false</isMain><currentVersion>1.0.0.0</currentVersion>
					<buildSettings><versionPrototype>1234</versionPrototype><integrationType>Manually</integrationType><integrationRate>0</integrationRate>
						<versionControl><type>Subversion</type><url>file:///lib-1</url><userName /><password /></versionControl>
						<buildTasks /></buildSettings>
					<subProjects /><branches /></project>", name);

			// The library branch (id 4) goes into the library's branches slot, and app-1's
			// sub-projects slot refers to it by that id.
			Import(string.Format(ImportFile, name, string.Empty, libBranch, "<project id='4'><directory>lib</directory></project>"));

			Project appBranch = Project.GetTree().Single(p => p.Name == name + "-app").BranchList.Single();
			Assert.Equal(new[] { name + "-lib-1" }, appBranch.SubProjectList.Select(p => p.Name));
			Assert.Equal("lib", BuildSettings.GetLast(appBranch.ProjectId, null).SubProjectsDirectories[appBranch.SubProjectList[0].ProjectId]);
		}

		[Fact]
		public void ImportStopsAtASubProjectThatLeadsBackToItself()
		{
			string name = "cyc" + Guid.NewGuid().ToString("N").Substring(0, 6);

			// Giving the library the application (id 2) as a sub-project closes the loop
			// application → library → application.
			var e = Assert.Throws<ApplicationException>(() => Import(string.Format(ImportFile, name, "<project id='2'><directory>app</directory></project>", string.Empty, string.Empty)));

			Assert.Contains("Circular dependency", e.Message);
			// No project with the prefix is stored, so a failed import leaves nothing of the file
			// behind.
			Assert.DoesNotContain(Project.GetSimpleList(), p => p.Name.StartsWith(name));
		}

		/// <summary>
		/// The trial licence allows one build server: the settings page's licence validator takes the
		/// first and refuses a second.
		/// </summary>
		[Fact]
		public void TrialLicenceAllowsOneBuildServer()
		{
			// The other servers in the test database are put aside, and back afterwards.
			List<int> others = Database.Call(db => {
				// All live servers are marked deleted and their ids kept, so the validator sees
				// none at first.
				var servers = db.BuildServers.Where(s => !s.IsDeleted).ToList();
				servers.ForEach(s => s.IsDeleted = true);
				db.SubmitChanges();
				return servers.Select(s => s.ServerId).ToList();
			});
			BuildServer added = null;
			try
			{
				var page = NewPage<web::Settings>();
				var first = new ServerValidateEventArgs(string.Empty, true);
				// With no live server, adding the first one is allowed.
				Call(page, "LicenseValidator1_ServerValidate", null, first);
				Assert.True(first.IsValid);

				// Once one live server exists, the validator must refuse another.
				added = NewServer();
				var second = new ServerValidateEventArgs(string.Empty, true);
				Call(page, "LicenseValidator1_ServerValidate", null, second);
				Assert.False(second.IsValid);
			}
			finally
			{
				// The added server is removed before the others come back, so the database ends
				// with the servers it had.
				if (added != null)
					BuildServer.Remove(added);
				Database.Call(db => {
					db.BuildServers.Where(s => others.Contains(s.ServerId)).ToList().ForEach(s => s.IsDeleted = false);
					db.SubmitChanges();
				});
			}
		}

		/// <summary>
		/// Saving the settings changes the four fields of the form and leaves integration as the
		/// project list's switch set it.
		/// </summary>
		[Fact]
		public void SavedSettingsKeepIntegrationOn()
		{
			// The baseline has AbortOnSubProjectError and IntegrationEnabled on, so a false after
			// the save proves the checkbox was read and a true proves integration was left alone.
			CI.DAL.Settings.Save(new CI.DAL.Settings { AbortOnSubProjectError = true, FailOnSubProjectError = true, IntegrationEnabled = true, Email = string.Empty });
			var page = NewPage<web::Settings>();
			Checkout.Set(page, "CheckBox1", new CheckBox { Checked = false });
			Checkout.Set(page, "CheckBox2", new CheckBox { Checked = true });
			var age = new DropDownList();
			for (int i = 0; i < 7; i++)
				age.Items.Add(i.ToString());
			age.SelectedIndex = 2;
			Checkout.Set(page, "DropDownList1", age);
			Checkout.Set(page, "TextBox7", new TextBox { Text = "ci@localhost" });
			// Page.IsValid throws when read before any validation has run; with no validators
			// registered the page counts as valid.
			page.Validate();
			Request(page, string.Empty);

			// After the save the page ends the request through the running site, which is not here.
			Assert.Throws<HttpException>(() => Call(page, "EditSettingsButton_Click", null, EventArgs.Empty));

			CI.DAL.Settings saved = CI.DAL.Settings.GetLast();
			Assert.True(saved.IntegrationEnabled);
			Assert.False(saved.AbortOnSubProjectError);
			Assert.Equal((int)TimeSpan.FromDays(7).TotalSeconds, saved.DeleteArtifactsOlderThan);
			Assert.Equal("ci@localhost", saved.Email);
		}

		/// <summary>
		/// The language switch of a first visit, as the page's culture step runs it: the cookie the
		/// visitor keeps afterwards.
		/// </summary>
		private static HttpCookie SwitchLanguage(string lang)
		{
			// InitializeCulture is the page's culture step; it is called directly below rather
			// than through a request pipeline.
			var page = NewPage<web::BasePage>();
			HttpContext context = Request("ProjectList.aspx", "lang=" + lang);
			// The context gets an in-process session container, as a request to the site would
			// carry one.
			SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("visit", new SessionStateItemCollection(),
				new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			Checkout.Set(page, "_context", context);
			Checkout.Set(page, "_request", context.Request);
			Checkout.Set(page, "_response", context.Response);
			// The thread's cultures are saved and restored, so a switched culture does not carry
			// over into later tests on this thread.
			System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
			try
			{
				Call(page, "InitializeCulture");
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
				Thread.CurrentThread.CurrentUICulture = uiCulture;
			}
			// Null means the step wrote no language cookie at all.
			return context.Response.Cookies.AllKeys.Contains("language") ? context.Response.Cookies["language"] : null;
		}

		/// <summary>
		/// A culture name is kept for later visits; a value that names no culture is not, since every
		/// later page would fail on it.
		/// </summary>
		[Fact]
		public void LanguageSwitchKeepsOnlyACultureName()
		{
			Assert.Equal("en-US", SwitchLanguage("en-US").Value);
			Assert.Null(SwitchLanguage("no-such-language"));
		}

		[Theory]
		[InlineData("build1.example.org", true)]
		[InlineData("127.0.0.1", true)]
		[InlineData("bad host", false)]
		public void BuildServerNameMustMakeAnAddress(string name, bool valid)
		{
			var page = NewPage<web::Settings>();
			Checkout.Set(page, "TextBox2", new TextBox { Text = name });
			// The value is also passed in the arguments, since a server validator normally reads
			// it from there.
			var args = new ServerValidateEventArgs(name, true);

			Call(page, "TextBox2Validator_ServerValidate", null, args);

			Assert.Equal(valid, args.IsValid);
		}

		[Fact]
		public void MismatchedNewPasswordsShowTheirErrorAndChangeNothing()
		{
			var page = NewPage<web::MyAccount>();
			Checkout.Set(page, "OldPasswordTextBox", new TextBox { Text = "admin" });
			Checkout.Set(page, "NewPasswordTextBox1", new TextBox { Text = "secret1" });
			Checkout.Set(page, "NewPasswordTextBox2", new TextBox { Text = "secret2" });
			// ChangeErrorLiteral starts visible, so a hidden one afterwards shows the handler
			// turned it off.
			Checkout.Set(page, "ChangeErrorLiteral", new Literal());
			Checkout.Set(page, "DoesntMatchErrorLiteral", new Literal { Visible = false });
			Checkout.Set(page, "ModalPopupExtender3", new AjaxControlToolkit.ModalPopupExtender());
			// Validate runs first because the click handler reads IsValid, which throws before
			// validation.
			page.Validate();

			// Reaching the membership provider (none is configured here) would throw.
			Call(page, "ChangeButton_Click", null, EventArgs.Empty);

			Assert.True(Get<Literal>(page, "DoesntMatchErrorLiteral").Visible);
			Assert.False(Get<Literal>(page, "ChangeErrorLiteral").Visible);
		}

		/// <summary>
		/// A user needs a role: with none ticked the roles validator fails and the user is not saved
		/// (reaching the membership provider, none here, would throw).
		/// </summary>
		[Fact]
		public void UserWithoutARoleIsNotSaved()
		{
			var page = NewPage<web::Users>();
			// All four role boxes are left unticked.
			foreach (string box in new[] { "AdmininstratorCheckBox", "ManagerCheckBox", "DeveloperCheckBox", "TesterCheckBox" })
				Checkout.Set(page, box, new CheckBox());
			// The page has no markup, so the roles check is wired to a validator by hand and run
			// by Validate.
			var validator = new CustomValidator();
			validator.ServerValidate += (source, args) => Call(page, "RolesValidator_ServerValidate", source, args);
			page.Validators.Add(validator);
			page.Validate();

			Assert.False(page.IsValid);
			// The call must return without an exception: reaching the membership provider would
			// throw, so the handler stops before it on an invalid page.
			Call(page, "EditUserButton_Click", null, EventArgs.Empty);
		}

		/// <summary>
		/// A password reset on the page, and shown there, is one that the login form's request
		/// validation accepts: no "&lt;" before a letter, "!", "/" or "?", nor "&amp;#".
		/// </summary>
		[Fact]
		public void ResetPasswordsPassTheLoginFormsRequestValidation()
		{
			// A temporary user file per run keeps the provider's store apart from any other.
			string file = Path.Combine(Path.GetTempPath(), "users-" + Guid.NewGuid().ToString("N") + ".xml");
			var provider = new SignIn.XmlMembershipProvider();
			// A minimum length of five and no required symbols let the user below be created with
			// the password "reset".
			provider.Initialize("SignIn", new NameValueCollection { { "userFile", file }, { "minRequiredPasswordLength", "5" }, { "minRequiredNonalphanumericCharacters", "0" } });
			MembershipCreateStatus status;
			provider.CreateUser("reset", "reset", null, null, null, true, null, out status);
			// Membership finds no provider in this process, and its start puts the web site's
			// configuration system in place of this process's: the site's provider is handed to it.
			var providers = new MembershipProviderCollection { provider };
			FieldInfo[] fields = { typeof(Membership).GetField("providers", BindingFlags.Static | BindingFlags.NonPublic), typeof(Membership).GetField("provider", BindingFlags.Static | BindingFlags.NonPublic) };
			// The current values are read under KeepingConfiguration, since touching Membership
			// may start it and swap the configuration system.
			object[] own = Checkout.KeepingConfiguration(() => fields.Select(f => f.GetValue(null)).ToArray());
			fields[0].SetValue(null, providers);
			fields[1].SetValue(null, provider);
			try
			{
				var page = NewPage<web::Users>();
				Request(page, "userName=reset");
				Checkout.Set(page, "CheckBox1", new CheckBox());
				Checkout.Set(page, "CheckBox2", new CheckBox { Checked = true });
				Checkout.Set(page, "NewPasswordCaption", new Literal());
				Checkout.Set(page, "NewPasswordLiteral", new Literal());
				// Reset passwords differ from call to call, so three hundred resets give many
				// chances to hit a refused sequence.
				for (int i = 0; i < 300; i++)
				{
					Call(page, "ResetButton_Click", null, EventArgs.Empty);

					string password = Get<Literal>(page, "NewPasswordLiteral").Text;
					Assert.DoesNotMatch("<[A-Za-z!/?]|&#", password);
					// The shown password must also sign in, so the page shows what the provider
					// stored.
					Assert.True(provider.ValidateUser("reset", password));
				}
			}
			finally
			{
				// Membership's own provider fields are put back and the temporary user file
				// removed, even when an assertion fails.
				fields[0].SetValue(null, own[0]);
				fields[1].SetValue(null, own[1]);
				File.Delete(file);
			}
		}
	}
}
