using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;
using CI;
using CI.DAL;
using CI.Tray;
using Xunit;
using TrayClient = CI.Tray.CISystemClient;

namespace Tests
{
	/// <summary>
	/// The tray's service wrapper (CISystemClient) with the tray's stored settings, against the CI
	/// service that CIServiceFixture starts. (The service can't be hosted in this process: its
	/// sign-in, ASP.NET Membership, doesn't read the tests' config under Mono's test runner.)
	/// </summary>
	[Collection("CI service")]
	public class TrayTests : IClassFixture<CIServiceFixture>
	{
		/// <summary>
		/// The tests' projects, written once to the service's database and read by the service in
		/// one ReloadSettings: a main project with a branch, a project that is not main, one to
		/// force, and a main project with a sub-project.
		/// </summary>
		private class Projects
		{
			public Project Main, Branch, Side, Forced, Parent, Child;
		}

		private static CIServiceFixture seeded;
		private static Projects projects;
		private readonly CIServiceFixture service;

		public TrayTests(CIServiceFixture service)
		{
			this.service = service;
			WpfTypes.Install();
			Seed();
		}

		private void Seed()
		{
			SetTraySetting("url", ServiceClient.Address);
			SetTraySetting("userName", "admin");
			SetTraySetting("password", "admin");

			lock (typeof(TrayTests))
			{
				if (seeded == service)
					return;
				var p = new Projects();
				p.Main = AddProject("tray-main", true);
				p.Branch = service.Db(conn => Project.CreateBranch(p.Main, "-b1", conn));
				p.Side = AddProject("tray-side", false);
				p.Forced = AddProject("tray-force", false);
				p.Parent = AddProject("tray-parent", true);
				p.Child = AddProject("tray-child", false);
				service.Db(conn => Project.SetSubProjects(p.Parent, new[] { p.Child }, conn));
				TrayClient.CISystemServerCall(client => client.ReloadSettings());
				// The service's first build server client is made here, under the lock its 5-second
				// sweep takes: Mono's WCF looks client endpoints up in a cache that two first
				// lookups at once can break.
				TrayClient.CISystemServerCall(client => client.GetStatus());
				projects = p;
				seeded = service;
			}
		}

		private Project AddProject(string name, bool isMain)
		{
			return service.AddProject(name, p => { p.IsMain = isMain; p.IntegrationStatus = p.InitialStatus = "Success"; });
		}

		/// <summary>
		/// The tray's Properties.Settings (internal to the tray), as its Settings dialog stores them.
		/// </summary>
		private static void SetTraySetting(string name, string value)
		{
			var settings = (ApplicationSettingsBase)typeof(TrayClient).Assembly.GetType("CI.Tray.Properties.Settings").GetProperty("Default").GetValue(null);
			settings[name] = value;
		}

		private static Project[] GetProjectList(bool onlyMain)
		{
			Project[] list = null;
			TrayClient.CISystemServerCall(client => list = client.GetProjectList(onlyMain));
			return list;
		}

		private static string StatusOf(Project project)
		{
			return GetProjectList(false).Single(p => p.ProjectId == project.ProjectId).IntegrationStatus;
		}

		[Fact]
		public void PollsTheProjectTreeAndTheMainProjectsWithTheStoredCredentials()
		{
			Project[] all = GetProjectList(false);
			Assert.Equal(new[] { projects.Branch.ProjectId }, all.Single(p => p.ProjectId == projects.Main.ProjectId).BranchList.Select(b => b.ProjectId));
			Assert.Contains(all, p => p.ProjectId == projects.Side.ProjectId);

			Project[] onlyMain = GetProjectList(true);
			Assert.Contains(onlyMain, p => p.ProjectId == projects.Main.ProjectId);
			Assert.DoesNotContain(onlyMain, p => p.ProjectId == projects.Side.ProjectId);
		}

		[Fact]
		public void ForceIntegrateQueuesTheProjectOnItsBuildServer()
		{
			using (service.BuildServer.Open())
				TrayClient.CISystemServerCall(client => client.Integrate(projects.Forced.ProjectId, ForceType.Forced));

			BuildServerCall call = service.BuildServer.Calls.Single(c => c.ProjectId == projects.Forced.ProjectId);
			Assert.Equal("QueueProject", call.Operation);
			Assert.Equal(ForceType.Forced, call.Force);
			Assert.Equal("admin", call.UserName);
		}

		[Fact]
		public void ForceAllQueuesTheSubProjectsAndAbortTakesThemOutOfTheQueue()
		{
			using (service.BuildServer.Open())
			{
				// The build server lists both from the start: the service's 5-second sweep resets a
				// queued project that no build server lists, also while the service is still queuing it.
				service.BuildServer.QueueProject(projects.Parent, null, null, ForceType.None, "tests", false, false);
				service.BuildServer.QueueProject(projects.Child, null, null, ForceType.None, "tests", false, false);

				TrayClient.CISystemServerCall(client => client.Integrate(projects.Parent.ProjectId, ForceType.ForcedIncludingModificationSet));

				Assert.Contains(service.BuildServer.Calls, c => c.ProjectId == projects.Child.ProjectId && c.Force == ForceType.ForcedIncludingModificationSet && c.UserName == "admin");
				Assert.Equal("BuildQueued", StatusOf(projects.Parent));

				TrayClient.CISystemServerCall(client => client.AbortIntegration(projects.Parent.ProjectId));
				TrayClient.CISystemServerCall(client => client.AbortIntegration(projects.Child.ProjectId));

				Assert.NotEqual("BuildQueued", StatusOf(projects.Parent));
				Assert.Contains(service.BuildServer.Calls, c => c.ProjectId == projects.Child.ProjectId && c.Operation == "AbortBuild");
			}
		}

		[Fact]
		public void NewCredentialsTakeEffectOnDisconnect()
		{
			try
			{
				GetProjectList(true);
				SetTraySetting("password", "wrong");
				GetProjectList(true);

				TrayClient.Disconnect();
				ServiceClient.LetTheServiceCloseTheConnection();

				var fault = Assert.ThrowsAny<FaultException>(() => GetProjectList(true));
				Assert.Equal("Incorrect login", fault.Message);
			}
			finally
			{
				SetTraySetting("password", "admin");
				TrayClient.Disconnect();
				ServiceClient.LetTheServiceCloseTheConnection();
			}
			Assert.NotNull(GetProjectList(true));
		}

		[Fact]
		public void ASessionTheServiceNoLongerKnowsIsRenewed()
		{
			GetProjectList(true);
			// What a restart of the service does to the session the tray holds.
			string session = (string)typeof(TrayClient).GetField("session", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			ServiceClient.Call(client => client.InvalidateSession(), userName: null, session: session);

			Assert.NotNull(GetProjectList(true));
		}
	}

	public class TrayStatusConverterTests
	{
		public TrayStatusConverterTests()
		{
			WpfTypes.Install();
		}

		[Fact]
		public void StatusesShowTheTextOfTheNameTheServiceWrites()
		{
			var converter = new IntegrationStatusConverter();

			Assert.Equal("Pending", converter.Convert("BuildQueued", null, null, null));
			Assert.Equal("Error", converter.Convert("FatalError", null, null, null));
			Assert.Equal("Failed", converter.Convert("Exception", null, null, null));
			Assert.Equal("Unheard", converter.Convert("Unheard", null, null, null));
			Assert.Equal(string.Empty, converter.Convert(null, null, null, null));
		}
	}

	/// <summary>
	/// Mono has no WPF. The tray's classes name four of its types (base types, an interface and the
	/// window state setting's type); they are made here, empty, when the tray's assembly asks for
	/// them, so that its non-WPF classes load (also for Mono's WCF, which reads every loaded
	/// assembly's types to find a configured contract). Nothing of WPF runs. Install runs before a
	/// method that names a tray type is compiled, because Mono keeps a reference it could not
	/// resolve as missing.
	/// </summary>
	internal static class WpfTypes
	{
		private static Assembly assembly;

		public static void Install()
		{
			lock (typeof(WpfTypes))
			{
				if (assembly != null)
					return;

				AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
				ModuleBuilder module = builder.DefineDynamicModule("PresentationFramework");
				EnumBuilder windowState = module.DefineEnum("System.Windows.WindowState", TypeAttributes.Public, typeof(int));
				windowState.DefineLiteral("Normal", 0);
				windowState.DefineLiteral("Minimized", 1);
				windowState.DefineLiteral("Maximized", 2);
				windowState.CreateType();
				module.DefineType("System.Windows.Application", TypeAttributes.Public).CreateType();
				module.DefineType("System.Windows.Window", TypeAttributes.Public).CreateType();
				module.DefineType("System.Windows.Data.IValueConverter", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract).CreateType();
				assembly = builder;

				AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => new AssemblyName(e.Name).Name == "PresentationFramework" ? assembly : null;
			}
		}
	}
}
