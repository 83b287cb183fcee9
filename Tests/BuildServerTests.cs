/*
 * Integration tests that run the build server's engine in this process against a CI-service
 * endpoint hosted here. BuildServerFixture lays tool files out under a fresh temp folder, points
 * the registry store, PATH and windir at them, opens CISystemSide on a free loopback port and
 * starts BuildServer.Instance. xunit builds it once for the "Build server" collection, so all
 * tests share that engine, CISystemSide and Root. Each test makes its repository or folder, queues
 * a project through BuildServerWCF and polls CISystemSide.Results for that project id, then checks
 * status, version, build output XML and artifacts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using CI;
using CI.DAL;
using CI.DAL.TaskSettings;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The CI service's side of the build server's calls (CIBuild's ICISystem client contract), hosted
	/// in the test process on 127.0.0.1: it keeps the results it is sent and answers the artifact
	/// requests as the test sets.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class CISystemSide : CI.Build.CISystem.ICISystem
	{
		/// <summary>
		/// Holds the results of every test, since one CISystemSide serves the whole collection;
		/// readers filter by ProjectId. WCF may call in on several threads at once
		/// (ConcurrencyMode.Multiple), so each access locks the list.
		/// </summary>
		public readonly List<IntegrationHistory> Results = new List<IntegrationHistory>();
		public readonly List<string> DownloadRequests = new List<string>();
		/// <summary>
		/// The artifacts the build server sent (project id, version, "zip" or "empty").
		/// </summary>
		public readonly List<string> Uploads = new List<string>();
		/// <summary>
		/// Returned for whatever project id is asked, so a test with sub-projects sets it before
		/// queuing; it stays as the last test left it.
		/// </summary>
		public string LatestVersion;
		/// <summary>
		/// Called for a download request (project id, version), as the CI service relays the zip.
		/// </summary>
		public Action<int, string> Relay;

		/// <summary>
		/// The result is kept as sent; callbackServerId is not looked at.
		/// </summary>
		public void SetBuildResult(IntegrationHistory result, int callbackServerId)
		{
			lock (Results)
				Results.Add(result);
		}

		/// <summary>
		/// The tests expect the version returned here to be the one the build then asks for through
		/// DownloadArtifacts and records as its dependency.
		/// </summary>
		public string GetLatestAvailableVersion(int projectId, int callbackServerId)
		{
			return LatestVersion;
		}

		/// <summary>
		/// Each request is recorded first. For a get with Relay set, Relay runs on the thread pool,
		/// so this call returns before the artifacts are passed back to the build server; an abort
		/// is only recorded.
		/// </summary>
		public void DownloadArtifacts(int projectId, string version, bool abort, int callbackServerId)
		{
			lock (DownloadRequests)
				DownloadRequests.Add(string.Format("{0} {1} {2}", projectId, version, abort ? "abort" : "get"));
			if (!abort && Relay != null)
				ThreadPool.QueueUserWorkItem(s => Relay(projectId, version));
		}

		public void OnDownloadArtifactsCompleted(CI.Build.CISystem.DownloadArtifactsMessage request)
		{
			using (var zip = new MemoryStream())
			{
				request.stream.CopyTo(zip);
				lock (Uploads)
					Uploads.Add(string.Format("{0} {1} {2}", request.projectId, request.version, zip.Length > 0 ? "zip" : "empty"));
			}
		}

		/// <summary>
		/// Calls these tests never expect from the build server; each throws NotSupportedException,
		/// so such a call fails instead of passing unnoticed.
		/// </summary>
		public Project[] GetProjectList(bool onlyMain) { throw new NotSupportedException(); }
		public Project[] GetSubProjectList(int projectId) { throw new NotSupportedException(); }
		public Project GetProject(int projectId, bool flat) { throw new NotSupportedException(); }
		public CI.Build.CISystem.CISystemStatus GetStatus() { throw new NotSupportedException(); }
		public void Integrate(int projectId, ForceType force) { throw new NotSupportedException(); }
		public void AbortIntegration(int projectId) { throw new NotSupportedException(); }
		public void ReloadSettings() { throw new NotSupportedException(); }
		public void DeleteArtifacts(int integrationHistoryId) { throw new NotSupportedException(); }
		public string ValidateUser() { throw new NotSupportedException(); }
		public void InvalidateSession() { throw new NotSupportedException(); }
	}

	/// <summary>
	/// The build server's engine started in this process, its settings pointed at a folder of its
	/// own, the outside programs laid out as CIBuild/start.sh lays them out (Debian's svn and
	/// nunit-console, Mono's xbuild and the stand-ins in stubs/BuildTools), and the CI service's
	/// side on a free port of 127.0.0.1.
	/// </summary>
	public class BuildServerFixture : IDisposable
	{
		/// <summary>
		/// A new folder under the temp path for each fixture, named with a 32-digit GUID without
		/// dashes; it holds the tools, work folder, artifacts and repositories, and Dispose deletes
		/// it.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "BuildServerTests-" + Guid.NewGuid().ToString("N"));
		public readonly CISystemSide CISystem = new CISystemSide();
		/// <summary>
		/// Set once in the constructor; StartCISystem reopens the host at this same address after
		/// StopCISystem.
		/// </summary>
		public readonly string Url;
		private ServiceHost host;

		/// <summary>
		/// The order matters: the tool files and environment come first, then the CI-service side
		/// is opened, then the settings are written, and only then is the engine started, so it
		/// starts with the test folders and address rather than the defaults.
		/// </summary>
		public BuildServerFixture()
		{
			string repo = Checkout.Root;
			string stubs = Path.Combine(repo, "stubs", "BuildTools");
			// The configuration folder of this test build is reused for BuildTools.exe; e.g. a
			// base directory of Tests/bin/Debug/net48/ has the parent Debug, giving
			// stubs/BuildTools/bin/Debug/net48/BuildTools.exe.
			string buildTools = Path.Combine(stubs, "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "BuildTools.exe");

			// Tool takes the source first and then the parts of the target path, so each call
			// copies one file to tools/... under the name the build server looks for.
			string tools = Path.Combine(Root, "tools");
			// Both framework folders under tools/windows get the same MSBuild.sh, since windir is
			// pointed at tools/windows below.
			Tool(Path.Combine(stubs, "MSBuild.sh"), tools, "windows", "Microsoft.NET", "Framework", "v3.5", "MSBuild.exe");
			Tool(Path.Combine(stubs, "MSBuild.sh"), tools, "windows", "Microsoft.NET", "Framework", "v2.0.50727", "MSBuild.exe");
			Tool(Path.Combine(stubs, "nunit-console.sh"), tools, "NUnit", "bin", "nunit-console.exe");
			// xcopy.exe and tfsc.exe go into tools/path, which is put at the front of PATH below.
			Tool(Path.Combine(stubs, "xcopy.sh"), tools, "path", "xcopy.exe");
			Tool(buildTools, tools, "path", "tfsc.exe");
			// NAntInstallationDir is set to tools/NAnt, so the build server finds the tool at
			// bin/NAnt.exe beneath it.
			Tool(buildTools, tools, "NAnt", "bin", "NAnt.exe");
			Tool(buildTools, tools, "VisualStudio", "devenv.exe");
			// Four registry keys are made: visualstudio/8.0 and visualstudio/9.0, each under
			// software/microsoft and under software/wow6432node/microsoft. A lookup such as
			// MSTestBuilder.MSTestExe, which adds Wow6432Node only in a 64-bit process, thus finds
			// InstallDir either way.
			foreach (string key in new[] { "microsoft", "wow6432node/microsoft" }.SelectMany(n => new[] { "8.0", "9.0" }.Select(v => Path.Combine(tools, "registry", "LocalMachine", "software", n, "visualstudio", v))))
			{
				Directory.CreateDirectory(key);
				// InstallDir names tools/VisualStudio with a trailing slash, so
				// Path.Combine(InstallDir, "MSTest.exe") or the devenv.exe lookup resolves inside
				// that folder.
				File.WriteAllText(Path.Combine(key, "values.xml"), string.Format("<values><value name=\"InstallDir\" type=\"string\">{0}/</value></values>", Path.Combine(tools, "VisualStudio")));
			}
			// Each key above is a folder with a values.xml, in the layout of the file-based
			// registry store that MONO_REGISTRY_PATH points at.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(tools, "registry"));
			// Mono reads that path at the registry's first use, which the site's sign-in (its machine
			// key) may have made in this process already: it is read again.
			typeof(Microsoft.Win32.RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler").GetField("machine_store", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			// svn.exe in tools/path is a link to /usr/bin/svn, so a call by that name runs the
			// system's svn. Root is new, so the link cannot already exist and ln does not fail.
			Run("ln", string.Format("-s /usr/bin/svn \"{0}\"", Path.Combine(tools, "path", "svn.exe")));
			// Prepended with ':' as on Unix, so tools/path is searched before the rest; the
			// variable is process-wide and programs the build server starts inherit it.
			Environment.SetEnvironmentVariable("PATH", Path.Combine(tools, "path") + ":" + Environment.GetEnvironmentVariable("PATH"));
			// windir points at tools/windows, so a path built from windir reaches the MSBuild
			// copies made above.
			Environment.SetEnvironmentVariable("windir", Path.Combine(tools, "windows"));

			int port;
			// Listening on port 0 makes the system pick a free port, which is read back and
			// released for the host to open.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Url = string.Format("net.tcp://127.0.0.1:{0}/CISystem/CISystemWCF", port);
			// Opened before the engine starts, so the CI-service side is already listening when
			// the build server first calls it.
			StartCISystem();

			Setting("WorkingDir", Path.Combine(Root, "work"));
			Setting("ArtifactDir", Path.Combine(Root, "artifacts"));
			Setting("NUnitInstallationDir", Path.Combine(tools, "NUnit"));
			Setting("NAntInstallationDir", Path.Combine(tools, "NAnt"));
			Setting("CISystemServerUrl", Url);
			// Both addresses are the same, so streamed and ordinary calls reach the one endpoint
			// of CISystemSide.
			Setting("CISystemServerStreamingUrl", Url);

			// The engine is a singleton; Dispose stops it at the end of the collection.
			CI.Build.BuildServer.Instance.Start();
		}

		/// <summary>
		/// A closed ServiceHost cannot be opened again, so each start makes a new host. It wraps
		/// the same CISystemSide instance, so Results, DownloadRequests and Uploads survive a stop
		/// and start.
		/// </summary>
		public void StartCISystem()
		{
			host = new ServiceHost(CISystem);
			host.AddServiceEndpoint(typeof(CI.Build.CISystem.ICISystem), ServiceClient.Binding(), Url);
			ServiceClient.Open(host);
		}

		/// <summary>
		/// Until StartCISystem runs again, calls from the build server to Url fail; the tests use
		/// this to take the CI service down.
		/// </summary>
		public void StopCISystem()
		{
			host.Close();
		}

		/// <summary>
		/// Settings is internal to the build server's assembly and its properties have no setters,
		/// so the value is set by reflection through the string indexer of the Default instance,
		/// the same instance the build server reads. The value is set in memory only; nothing is
		/// saved.
		/// </summary>
		private static void Setting(string name, string value)
		{
			Type settings = typeof(CI.Build.BuildServer).Assembly.GetType("CI.Build.Properties.Settings");
			object instance = settings.GetProperty("Default").GetValue(null, null);
			settings.GetProperty("Item", new[] { typeof(string) }).SetValue(instance, value, new object[] { name });
		}

		/// <summary>
		/// File.Copy throws if the target exists, which cannot happen in the new Root; chmod +x
		/// lets the copied scripts and program be started.
		/// </summary>
		private static void Tool(string source, params string[] path)
		{
			string target = Path.Combine(path);
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(source, target);
			Run("chmod", string.Format("+x \"{0}\"", target));
		}

		/// <summary>
		/// Standard output is read to its end, then standard error, and both are returned together.
		/// A nonzero exit code throws InvalidOperationException with the command and its output, so
		/// a failing setup step stops the test at once.
		/// </summary>
		public static string Run(string fileName, string arguments, string workingDirectory = null)
		{
			ProcessStartInfo info = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			if (workingDirectory != null)
				info.WorkingDirectory = workingDirectory;
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException(fileName + " " + arguments + ": " + output);
				return output;
			}
		}

		/// <summary>
		/// The engine is stopped first, so it makes no more calls to the host being closed. A host
		/// that fails to close is aborted, and the temp folder is deleted with errors ignored.
		/// </summary>
		public void Dispose()
		{
			CI.Build.BuildServer.Instance.Stop();
			try { host.Close(); } catch { host.Abort(); }
			try { Directory.Delete(Root, true); } catch { }
		}
	}

	/// <summary>
	/// xunit creates one BuildServerFixture for every test class in this collection, runs those
	/// tests one after another and disposes the fixture after the last.
	/// </summary>
	[CollectionDefinition("Build server")]
	public class BuildServerCollection : ICollectionFixture<BuildServerFixture>
	{
	}

	[Collection("Build server")]
	public class BuildServerTests
	{
		/// <summary>
		/// Static and raised with Interlocked.Increment, so the first project gets 901 and no two
		/// projects in this process share an id, which keeps results apart in the shared
		/// CISystemSide.
		/// </summary>
		private static int lastProjectId = 900;
		private readonly BuildServerFixture fixture;
		/// <summary>
		/// The service object is called directly, not through a channel; xunit makes a new test
		/// class instance, and so a new one, for each test.
		/// </summary>
		private readonly CI.Build.BuildServerWCF service = new CI.Build.BuildServerWCF();

		public BuildServerTests(BuildServerFixture fixture)
		{
			this.fixture = fixture;
		}

		private static Project NewProject(string name, params Project[] subProjects)
		{
			return new Project
			{
				ProjectId = Interlocked.Increment(ref lastProjectId),
				Name = name,
				Version = "1.0.0.0",
				VersionPrototype = VersionNumberPrototype.Default,
				IntegrationStatus = "BuildQueued",
				InitialStatus = "None",
				BuildServerId = 1,
				SubProjectList = subProjects.ToList(),
				BranchList = new List<Project>()
			};
		}

		/// <summary>
		/// A null subProjectsDirectories becomes an empty dictionary, so callers without
		/// sub-projects pass null; user name and password are blank.
		/// </summary>
		private static BuildSettings Settings(VersionControlType type, string url, Dictionary<int, string> subProjectsDirectories, params CI.DAL.BuildTask[] tasks)
		{
			return new BuildSettings { VersionControlType = type, VersionControlUrl = url, VersionControlUserName = string.Empty, VersionControlPassword = string.Empty, BuildTasks = tasks, SubProjectsDirectories = subProjectsDirectories ?? new Dictionary<int, string>() };
		}

		private static CI.DAL.BuildTask Task(BuildTaskTypeEnum type, TaskSettings settings)
		{
			return new CI.DAL.BuildTask { TaskType = type, TypeSettings = settings };
		}

		/// <summary>
		/// A Subversion repository made with svnadmin, holding the given files; returns its URL.
		/// </summary>
		private string Repository(string name, Dictionary<string, string> files)
		{
			// The repository goes to Root/svn/name and its files to Root/import/name. Root is
			// shared, so each call needs a name of its own or svnadmin create fails and Run
			// throws.
			string repository = Path.Combine(fixture.Root, "svn", name);
			string import = Path.Combine(fixture.Root, "import", name);
			Directory.CreateDirectory(Path.GetDirectoryName(repository));
			BuildServerFixture.Run("svnadmin", string.Format("create \"{0}\"", repository));
			foreach (var file in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(import, file.Key)));
				// Keys may hold '/' as in "app/a.txt"; the folders are made first.
				File.WriteAllText(Path.Combine(import, file.Key), file.Value);
			}
			string url = new Uri(repository).AbsoluteUri;
			// The whole tree goes in as one commit, so the new repository's first and only
			// revision is "1".
			BuildServerFixture.Run("svn", string.Format("import -q -m import \"{0}\" {1}", import, url));
			return url;
		}

		private IntegrationHistory Queue(Project project, BuildSettings settings, ForceType force, IntegrationHistory last = null)
		{
			// The count is taken before queuing, so a result that arrives quickly is still told
			// apart from earlier ones.
			int before = Results(project).Length;
			service.QueueProject(project, settings, last, force, "tester", true, true);
			return WaitForResult(project, before);
		}

		/// <summary>
		/// A snapshot taken under the lock, so later results of other threads do not change it
		/// while a test reads it.
		/// </summary>
		private IntegrationHistory[] Results(Project project)
		{
			lock (fixture.CISystem.Results)
				return fixture.CISystem.Results.Where(r => r.ProjectId == project.ProjectId).ToArray();
		}

		/// <summary>
		/// Polls every 100 ms for up to 60 seconds and returns the newest result once the count
		/// passes before; e.g. with before 2, the third result of the project is returned.
		/// Otherwise TimeoutException names the project.
		/// </summary>
		private IntegrationHistory WaitForResult(Project project, int before)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.Elapsed < TimeSpan.FromSeconds(60))
			{
				IntegrationHistory[] results = Results(project);
				if (results.Length > before)
					return results.Last();
				Thread.Sleep(100);
			}
			throw new TimeoutException("No result for project " + project.Name);
		}

		/// <summary>
		/// Polls every 50 ms; after 30 seconds without the condition it throws TimeoutException.
		/// </summary>
		private static void WaitFor(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed > TimeSpan.FromSeconds(30))
					throw new TimeoutException();
				Thread.Sleep(50);
			}
		}

		private string ArtifactDir(Project project, string version)
		{
			return Path.Combine(fixture.Root, "artifacts", string.Format("{0}_ID{1}", project.Name, project.ProjectId), version);
		}

		/// <summary>
		/// Makes bin and the folder $(CISystemArtifactDir), compiles Greeter.dll and then
		/// GreeterTests.dll against it, copies nunit.framework.dll next to the tests so the NUnit
		/// task can load them, and copies Greeter.dll into the artifact folder. The tests expect
		/// the build to set CISystemArtifactDir to the version's ArtifactDir.
		/// </summary>
		private const string GreeterProject =
			"<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" DefaultTargets=\"Build\">" +
			"<Target Name=\"Build\">" +
			"<MakeDir Directories=\"bin;$(CISystemArtifactDir)\" />" +
			"<Csc Sources=\"Greeter.cs\" TargetType=\"library\" OutputAssembly=\"bin/Greeter.dll\" />" +
			"<Csc Sources=\"GreeterTests.cs\" TargetType=\"library\" References=\"bin/Greeter.dll;/usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll\" OutputAssembly=\"bin/GreeterTests.dll\" />" +
			"<Copy SourceFiles=\"/usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll\" DestinationFolder=\"bin\" />" +
			"<Copy SourceFiles=\"bin/Greeter.dll\" DestinationFolder=\"$(CISystemArtifactDir)\" />" +
			"</Target></Project>";

		private static readonly CI.DAL.BuildTask msBuild = Task(BuildTaskTypeEnum.Custom, new CustomSettings { buildTool = CustomSettings.BuildToolEnum.MSBuild, targetFileName = "greeter.proj" });
		/// <summary>
		/// Runs the tests that GreeterProject compiles to bin/GreeterTests.dll; used only after
		/// msBuild.
		/// </summary>
		private static readonly CI.DAL.BuildTask nUnit = Task(BuildTaskTypeEnum.NUnit, new NUnitSettings { targetFileName = "bin/GreeterTests.dll" });

		[Fact]
		public void ForcedIntegrationChecksOutBuildsTestsAndKeepsTheArtifacts()
		{
			string url = Repository("greeter", new Dictionary<string, string> {
				{ "greeter.proj", GreeterProject },
				{ "Greeter.cs", "public class Greeter { public static string Greet(string n) { return \"Hello, \" + n; } }" },
				{ "GreeterTests.cs", "using NUnit.Framework; [TestFixture] public class GreeterTests { [Test] public void Greets() { Assert.AreEqual(\"Hello, Bob\", Greeter.Greet(\"Bob\")); } }" } });
			Project project = NewProject("Greeter");
			BuildSettings settings = Settings(VersionControlType.Subversion, url, null, msBuild, nUnit);

			// ForceType.Manual builds even though the project has no earlier result.
			IntegrationHistory result = Queue(project, settings, ForceType.Manual);

			Assert.Equal("Success", result.IntegrationStatus);
			// The repository was made with a single import commit, so revision "1" is the only
			// one.
			Assert.Equal("1", result.Revision);
			Assert.Equal("1.0.1.1", result.Version);
			Assert.Equal(url, result.VersionControlUrl);
			XElement output = XElement.Parse(result.BuildOutput);
			// Modifications holds the svn log as XML; its single logentry is that import commit.
			Assert.Equal("1", (string)output.Element("VersionControl").Element("Modifications").Element("log").Element("logentry").Attribute("revision"));
			Assert.Contains(output.Element("Build").Element("msbuild").Elements("line"), l => l.Value.Contains("Build succeeded"));
			// The NUnit element holds the NUnit results file, whose text contains "test-results".
			Assert.Contains("test-results", output.Element("Build").Element("NUnit").Value);
			Assert.True(File.Exists(Path.Combine(ArtifactDir(project, "1.0.1.1"), "Greeter.dll")));

			// The next scheduled integration finds nothing new: no build, only the status is reported.
			project.Version = result.Version;
			// The version and status of this result are fed back into the project, as the CI
			// service would, before the next scheduled check.
			project.InitialStatus = result.IntegrationStatus;
			// ForceType.None builds only when something changed; nothing did.
			IntegrationHistory again = Queue(project, settings, ForceType.None);
			// A result with EndTime 0 is expected when no build ran.
			Assert.Equal(0, again.EndTime);
			Assert.Equal("NotRunning", again.IntegrationStatus);
		}

		/// <summary>
		/// The project is a folder of the repository, and the newest revision changed another
		/// folder: the project's own commit is built once, and listed.
		/// </summary>
		[Fact]
		public void SubversionFolderIsBuiltForItsCommitUnderANewerOneElsewhere()
		{
			string url = Repository("folders", new Dictionary<string, string> { { "app/a.txt", "a" }, { "other/o.txt", "o" } });
			Project project = NewProject("Folder");
			// Only the app folder of the repository is the project.
			BuildSettings settings = Settings(VersionControlType.Subversion, url + "/app", null,
				Task(BuildTaskTypeEnum.StaticData, new StaticDataSettings { workSubDir = "a.txt", artifactSubDir = "doc" }));
			Assert.Equal("Success", Queue(project, settings, ForceType.Manual).IntegrationStatus);
			string wc = Path.Combine(fixture.Root, "wc-folders");
			// The whole repository is checked out so both folders can be changed.
			BuildServerFixture.Run("svn", string.Format("checkout -q {0} \"{1}\"", url, wc));
			File.WriteAllText(Path.Combine(wc, "app", "a.txt"), "a2");
			// This commit to app makes revision 2.
			BuildServerFixture.Run("svn", "commit -q -m edit", wc);
			File.WriteAllText(Path.Combine(wc, "other", "o.txt"), "o2");
			// This commit to other makes revision 3, newer than the project's own change.
			BuildServerFixture.Run("svn", "commit -q -m edit", wc);

			IntegrationHistory changed = Queue(project, settings, ForceType.None);

			Assert.Equal("Success", changed.IntegrationStatus);
			// Revision is the repository's newest, 3, while the log lists only revision 2, the
			// change made inside app.
			Assert.Equal("3", changed.Revision);
			Assert.Equal("2", (string)XElement.Parse(changed.BuildOutput).Element("VersionControl").Element("Modifications").Element("log").Element("logentry").Attribute("revision"));
			// With revision 2 built, a further check finds nothing new.
			Assert.Equal("NotRunning", Queue(project, settings, ForceType.None).IntegrationStatus);
		}

		[Fact]
		public void SubversionWorkingCopyKeepsItsExternalAndIsUpdated()
		{
			string url = Repository("externals", new Dictionary<string, string> { { "app/a.txt", "a" }, { "lib/l.txt", "l" } });
			string wc = Path.Combine(fixture.Root, "wc-externals");
			BuildServerFixture.Run("svn", string.Format("checkout -q {0}/app \"{1}\"", url, wc));
			// svn:externals on app pulls lib in as the subfolder ext; the commit makes revision 2.
			BuildServerFixture.Run("svn", string.Format("propset -q svn:externals \"ext {0}/lib\" .", url), wc);
			BuildServerFixture.Run("svn", "commit -q -m edit", wc);
			Project project = NewProject("Externals");
			BuildSettings settings = Settings(VersionControlType.Subversion, url + "/app", null,
				Task(BuildTaskTypeEnum.StaticData, new StaticDataSettings { workSubDir = "ext", artifactSubDir = "lib" }));
			// The first build makes the working copy that the later check must update.
			Assert.Equal("Success", Queue(project, settings, ForceType.Manual).IntegrationStatus);
			File.WriteAllText(Path.Combine(wc, "a.txt"), "a2");
			// Changing a.txt makes revision 3, so the next check has a change to update to.
			BuildServerFixture.Run("svn", "commit -q -m edit", wc);

			IntegrationHistory changed = Queue(project, settings, ForceType.None);

			Assert.Equal("Success", changed.IntegrationStatus);
			// lib's l.txt still reached the artifacts through ext, so the update kept the
			// external.
			Assert.Equal("l", File.ReadAllText(Path.Combine(ArtifactDir(project, changed.Version), "lib", "l.txt")));
		}

		[Fact]
		public void FailingCompileEndsInAnExceptionWithTheCompilerErrors()
		{
			string url = Repository("broken", new Dictionary<string, string> {
				{ "greeter.proj", GreeterProject },
				{ "Greeter.cs", "public class Greeter { public static string Greet(string n) { return n } }" },
				{ "GreeterTests.cs", string.Empty } });
			Project project = NewProject("Broken");

			IntegrationHistory result = Queue(project, Settings(VersionControlType.Subversion, url, null, msBuild, nUnit), ForceType.Manual);

			Assert.Equal("Exception", result.IntegrationStatus);
			XElement output = XElement.Parse(result.BuildOutput);
			// The compiler's error code is expected among the lines of the msbuild element.
			Assert.Contains(output.Element("Build").Element("msbuild").Elements("line"), l => l.Value.Contains("error CS1525"));
			// No NUnit element means the test task did not run after the failed build.
			Assert.Null(output.Element("Build").Element("NUnit"));
			// No artifact folder is kept for the failed version.
			Assert.False(Directory.Exists(ArtifactDir(project, result.Version)));
		}

		/// <summary>
		/// A build server started with one of the build's variables in its environment: the build
		/// tool gets the build's own value.
		/// </summary>
		[Fact]
		public void BuildToolGetsTheBuildsVersionOverAnInheritedOne()
		{
			// The target writes $(CISystemVersion) into version.txt; MSBuild also takes
			// environment variables as properties, so an inherited CISystemVersion would be seen
			// if the build gave none.
			string url = Repository("version", new Dictionary<string, string> {
				{ "greeter.proj", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" DefaultTargets=\"Build\"><Target Name=\"Build\">" +
					"<MakeDir Directories=\"$(CISystemArtifactDir)\" /><WriteLinesToFile File=\"$(CISystemArtifactDir)/version.txt\" Lines=\"$(CISystemVersion)\" /></Target></Project>" } });
			Project project = NewProject("Version");

			// Set in this process, so programs the build server starts inherit it unless the build
			// sets its own value.
			Environment.SetEnvironmentVariable("CISystemVersion", "0.0.0.0");
			try
			{
				IntegrationHistory result = Queue(project, Settings(VersionControlType.Subversion, url, null, msBuild), ForceType.Manual);

				Assert.Equal("Success", result.IntegrationStatus);
				Assert.Equal("1.0.1.1", File.ReadAllText(Path.Combine(ArtifactDir(project, "1.0.1.1"), "version.txt")).Trim());
			}
			finally
			{
				// The environment is process-wide, so the variable is removed again even when the
				// test fails.
				Environment.SetEnvironmentVariable("CISystemVersion", null);
			}
		}

		[Fact]
		public void MSBuildTaskBuildsAProjectWhoseNameHasASpace()
		{
			string url = Repository("spaced", new Dictionary<string, string> {
				{ "greeter.proj", GreeterProject },
				{ "Greeter.cs", "public class Greeter { }" },
				{ "GreeterTests.cs", string.Empty } });
			// The artifact folder, Two Words_IDid, has a space, so $(CISystemArtifactDir) must
			// reach MSBuild as one value.
			Project project = NewProject("Two Words");

			IntegrationHistory result = Queue(project, Settings(VersionControlType.Subversion, url, null, msBuild), ForceType.Manual);

			Assert.Equal("Success", result.IntegrationStatus);
			// The build output is shown as the failure message when the file is missing.
			Assert.True(File.Exists(Path.Combine(ArtifactDir(project, result.Version), "Greeter.dll")), result.BuildOutput);
		}

		[Fact]
		public void BuildWaitsForAndUnpacksTheSubProjectArtifacts()
		{
			Project library = NewProject("Library");
			// Library is the only sub-project of Application.
			Project application = NewProject("Application", library);
			string package = Path.Combine(fixture.Root, "library-artifacts");
			Directory.CreateDirectory(package);
			File.WriteAllText(Path.Combine(package, "Library.txt"), "built library");
			string zip = Path.Combine(fixture.Root, "library.zip");
			// The zip is made once from a folder holding Library.txt, with a new unsignalled
			// handle passed to ZipDirectory.
			CI.Build.FileSystem.ZipDirectory(package, zip, new EventWaitHandle(false, EventResetMode.AutoReset));
			// The build asks for this version of the library.
			fixture.CISystem.LatestVersion = "2.0.0.7";
			// Each get is answered by streaming the zip into
			// ArtifactDownloader.OnDownloadArtifacts with the project id and version the build
			// asked for.
			fixture.CISystem.Relay = (projectId, version) => {
				using (Stream stream = File.OpenRead(zip))
					CI.Build.ArtifactDownloader.OnDownloadArtifacts(projectId, version, stream);
			};
			// No version control; the library's artifacts are to be unpacked into the deps work
			// folder, which the StaticData task copies to lib in the artifacts.
			BuildSettings settings = Settings(VersionControlType.None, string.Empty, new Dictionary<int, string> { { library.ProjectId, "deps" } },
				Task(BuildTaskTypeEnum.StaticData, new StaticDataSettings { workSubDir = "deps", artifactSubDir = "lib" }));

			try
			{
				IntegrationHistory result = Queue(application, settings, ForceType.Manual);

				Assert.Equal("Success", result.IntegrationStatus);
				Assert.Contains(string.Format("{0} 2.0.0.7 get", library.ProjectId), fixture.CISystem.DownloadRequests);
				// Exactly one dependency: the library at the version LatestVersion gave.
				IntegrationDependency dependency = Assert.Single(result.IntegrationDependencies);
				Assert.Equal(library.ProjectId, dependency.ProjectId);
				Assert.Equal("2.0.0.7", dependency.Version);
				// SubProjectsModifications lists the library by name.
				Assert.Equal("Library", XElement.Parse(result.BuildOutput).Element("SubProjectsModifications").Element("project").Element("name").Value);
				Assert.Equal("built library", File.ReadAllText(Path.Combine(ArtifactDir(application, result.Version), "lib", "Library.txt")));
			}
			finally
			{
				// Relay is shared through the fixture, so it is cleared even when the test fails.
				fixture.CISystem.Relay = null;
			}
		}

		/// <summary>
		/// The artifacts of each new version of a sub-project are zipped and sent, also after those
		/// of an earlier version were.
		/// </summary>
		[Fact]
		public void ArtifactsOfEachNewVersionAreZippedAndSent()
		{
			Project library = NewProject("Sent");
			// The second version checks that a version already sent does not stop a later one from
			// being sent.
			foreach (string version in new[] { "1.0.1.1", "1.0.2.2" })
			{
				Directory.CreateDirectory(ArtifactDir(library, version));
				File.WriteAllText(Path.Combine(ArtifactDir(library, version), "lib.txt"), version);

				// A get for the version; the build server is expected to zip that folder and
				// stream it to OnDownloadArtifactsCompleted, which records "id version zip".
				service.DownloadArtifacts(library, version, false);

				string sent = string.Format("{0} {1} zip", library.ProjectId, version);
				WaitFor(() => { lock (fixture.CISystem.Uploads) return fixture.CISystem.Uploads.Contains(sent); });
			}
		}

		[Fact]
		public void AbortReachesAWaitingBuildAndItsStatusIsRestored()
		{
			Project library = NewProject("Pending");
			Project application = NewProject("Waiting", library);
			// Relay is null here, so the requested artifacts never arrive and the build stays
			// waiting for the library.
			fixture.CISystem.LatestVersion = "3.0.0.1";
			BuildSettings settings = Settings(VersionControlType.None, string.Empty, new Dictionary<int, string> { { library.ProjectId, "deps" } },
				Task(BuildTaskTypeEnum.StaticData, new StaticDataSettings { workSubDir = "deps", artifactSubDir = "lib" }));
			int before = Results(application).Length;

			// QueueProject is called directly, since no result is due until the abort.
			service.QueueProject(application, settings, null, ForceType.Manual, "tester", true, true);
			WaitFor(() => fixture.CISystem.DownloadRequests.Contains(string.Format("{0} 3.0.0.1 get", library.ProjectId)));

			// While waiting, the project is listed as queued and a build counts as in progress.
			Assert.Contains(application.ProjectId, service.GetQueuedProjectList());
			Assert.True(service.IsBuildInProgress());
			// A project being built is not queued a second time.
			Assert.Throws<ApplicationException>(() => service.QueueProject(application, settings, null, ForceType.Manual, "tester", true, true));

			service.AbortBuild(application);

			IntegrationHistory result = WaitForResult(application, before);
			// The aborted build reports a result with EndTime 0.
			Assert.Equal(0, result.EndTime);
			// The abort is passed on as a request for the same library version.
			Assert.Contains(string.Format("{0} 3.0.0.1 abort", library.ProjectId), fixture.CISystem.DownloadRequests);
			// The project leaves the queue some time after its result, so this is polled.
			WaitFor(() => !service.GetQueuedProjectList().Contains(application.ProjectId));
		}

		[Fact]
		public void AbortStopsARunningBuildAndKeepsNoArtifacts()
		{
			string url = Repository("slow", new Dictionary<string, string> {
				{ "greeter.proj", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" DefaultTargets=\"Build\"><Target Name=\"Build\">" +
					"<MakeDir Directories=\"$(CISystemArtifactDir)\" /><WriteLinesToFile File=\"$(CISystemArtifactDir)/partial.txt\" Lines=\"started\" />" +
					"<Exec Command=\"sleep 20\" /></Target></Project>" } });
			Project project = NewProject("Slow");
			int before = Results(project).Length;

			service.QueueProject(project, Settings(VersionControlType.Subversion, url, null, msBuild), null, ForceType.Manual, "tester", true, true);
			string partial = Path.Combine(ArtifactDir(project, "1.0.1.1"), "partial.txt");
			WaitFor(() => File.Exists(partial));
			service.AbortBuild(project);

			IntegrationHistory result = WaitForResult(project, before);
			// An aborted running build reports NotRunning, with the abort message in the exception
			// element.
			Assert.Equal("NotRunning", result.IntegrationStatus);
			Assert.Contains("Project build was aborted", XElement.Parse(result.BuildOutput).Element("exception").Value);
			// The abort removes the version's artifacts, including the file written before it.
			Assert.False(Directory.Exists(ArtifactDir(project, "1.0.1.1")));
		}

		[Fact]
		public void DeleteArtifactsLeavesOnlyTheNoteOfWhoDeletedThem()
		{
			Project project = NewProject("Kept");
			string version = ArtifactDir(project, "1.2.3.4");
			// The version folder holds a file in a subfolder, so deletion must reach below the top
			// level.
			Directory.CreateDirectory(Path.Combine(version, "bin"));
			File.WriteAllText(Path.Combine(version, "bin", "App.exe"), "app");

			service.DeleteArtifacts(project, new IntegrationHistory { ProjectId = project.ProjectId, Version = "1.2.3.4" }, "admin");

			// Everything is removed but deleted.txt, which names who asked.
			Assert.Equal(new[] { Path.Combine(version, "deleted.txt") }, Directory.GetFileSystemEntries(version));
			Assert.StartsWith("deleted at admin's request on ", File.ReadAllText(Path.Combine(version, "deleted.txt")));
		}

		[Fact]
		public void DeleteArtifactsRefusesAVersionOutsideTheProject()
		{
			Project project = NewProject("Guarded");
			Project other = NewProject("Other");
			string otherVersion = ArtifactDir(other, "1.0.0.0");
			Directory.CreateDirectory(otherVersion);
			// The project's own folder exists too, so only the version path differs.
			Directory.CreateDirectory(ArtifactDir(project, "1.0.0.0"));

			string version = Path.Combine("..", string.Format("{0}_ID{1}", other.Name, other.ProjectId), "1.0.0.0");
			// The version must be refused with ArgumentException and Other's folder left in place.
			Assert.Throws<ArgumentException>(() => service.DeleteArtifacts(project, new IntegrationHistory { ProjectId = project.ProjectId, Version = version }, "admin"));
			Assert.True(Directory.Exists(otherVersion));
		}

		[Fact]
		public void ResultKeptWhileTheCIServiceIsDownIsSentWhenItIsBack()
		{
			string url = Repository("offline", new Dictionary<string, string> { { "readme.txt", "text" } });
			Project project = NewProject("Offline");
			BuildSettings settings = Settings(VersionControlType.Subversion, url, null,
				Task(BuildTaskTypeEnum.StaticData, new StaticDataSettings { workSubDir = "readme.txt", artifactSubDir = "doc" }));
			// The build server keeps results it could not send in the results folder of its work
			// folder.
			string results = Path.Combine(fixture.Root, "work", "results");
			int before = Results(project).Length;

			fixture.StopCISystem();
			try
			{
				service.QueueProject(project, settings, null, ForceType.Manual, "tester", true, true);
				WaitFor(() => Directory.Exists(results) && Directory.GetFiles(results, project.ProjectId + "_1.0.1.1_*").Length == 1);
				Thread.Sleep(500);
				// While its result is unsent, the project stays listed as queued.
				Assert.Contains(project.ProjectId, service.GetQueuedProjectList());
			}
			finally
			{
				// Restarted even on failure, since later tests need the CI-service side.
				fixture.StartCISystem();
			}

			// What the ten-second timer does: upload the stored results.
			typeof(CI.Build.BuildServer).GetMethod("SetBuildResults", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(CI.Build.BuildServer.Instance, null);

			// The stored result reaches the service and is removed from the folder, and the
			// project leaves the queue.
			IntegrationHistory result = WaitForResult(project, before);
			Assert.Equal("Success", result.IntegrationStatus);
			WaitFor(() => Directory.GetFiles(results, project.ProjectId + "_*").Length == 0);
			Assert.DoesNotContain(project.ProjectId, service.GetQueuedProjectList());
		}

		/// <summary>
		/// A result kept while the CI service was down is sent after the project was queued again:
		/// the new request stays listed and can be aborted.
		/// </summary>
		[Fact]
		public void ResultSentLateLeavesTheProjectsNewRequestListed()
		{
			Project library = NewProject("LateLibrary");
			Project project = NewProject("Requeued", library);
			fixture.CISystem.LatestVersion = "4.0.0.1";
			// No build tasks; the build only waits for the library.
			BuildSettings settings = Settings(VersionControlType.None, string.Empty, new Dictionary<int, string> { { library.ProjectId, "deps" } });
			string results = Path.Combine(fixture.Root, "work", "results");
			int before = Results(project).Length;

			fixture.StopCISystem();
			try
			{
				service.QueueProject(project, settings, null, ForceType.Manual, "tester", true, true);
				// One result of the project is kept while the service is down.
				WaitFor(() => Directory.Exists(results) && Directory.GetFiles(results, project.ProjectId + "_*").Length == 1);
			}
			finally
			{
				fixture.StartCISystem();
			}
			service.QueueProject(project, settings, null, ForceType.Manual, "tester", true, true);
			WaitFor(() => fixture.CISystem.DownloadRequests.Contains(string.Format("{0} 4.0.0.1 get", library.ProjectId)));

			typeof(CI.Build.BuildServer).GetMethod("SetBuildResults", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(CI.Build.BuildServer.Instance, null);
			// The stored result is sent and its file removed.
			WaitFor(() => Directory.GetFiles(results, project.ProjectId + "_*").Length == 0);

			// Only that stored result has reached the service.
			Assert.Equal(before + 1, Results(project).Length);
			// Sending the late result did not drop the new request.
			Assert.Contains(project.ProjectId, service.GetQueuedProjectList());
			// The waiting build is aborted so it does not hold the shared engine; its result is
			// the second one.
			service.AbortBuild(project);
			WaitForResult(project, before + 1);
			WaitFor(() => !service.GetQueuedProjectList().Contains(project.ProjectId));
		}

		[Fact]
		public void StoredResultsAreFoundByTheirWholeVersion()
		{
			var db = new CI.Build.BuildResultsDB();
			string folder = Path.Combine(fixture.Root, "results-found");
			Directory.CreateDirectory(folder);
			// resultsDir is set by reflection to a folder of this test, so the build server's
			// stored results are not seen.
			typeof(CI.Build.BuildResultsDB).GetField("resultsDir", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(db, folder);
			foreach (string version in new[] { "1.0.1.1", "1.0.1.10" })
				db.Add(new IntegrationHistory { ProjectId = 7, Version = version, StartTime = 1000, IntegrationStatus = "Success" });

			IntegrationHistory found = Assert.Single(db.Find(7, "1.0.1.1"));
			Assert.Equal("1.0.1.1", found.Version);
		}

		[Fact]
		public void WindowsShareCheckoutCopiesLargeFilesWithXcopy()
		{
			string share = Path.Combine(fixture.Root, "share");
			Directory.CreateDirectory(Path.Combine(share, "data"));
			using (FileStream big = File.Create(Path.Combine(share, "data", "big.bin")))
				big.SetLength(10 * 1000 * 1000);
			File.WriteAllText(Path.Combine(share, "readme.txt"), "text");
			Project project = NewProject("Share");

			// The share is given as a file URI of the folder.
			IntegrationHistory result = Queue(project, Settings(VersionControlType.WindowsShare, new Uri(share).AbsoluteUri, null,
				Task(BuildTaskTypeEnum.StaticData, new StaticDataSettings { workSubDir = "data", artifactSubDir = "copy" })), ForceType.Manual);

			Assert.Equal("Success", result.IntegrationStatus);
			Assert.Equal(10 * 1000 * 1000, new FileInfo(Path.Combine(ArtifactDir(project, result.Version), "copy", "big.bin")).Length);
			// Modifications lists big.bin as added.
			Assert.Contains(XElement.Parse(result.BuildOutput).Element("VersionControl").Element("Modifications").Elements("item"), i => i.Value.EndsWith("big.bin added"));
		}

		[Fact]
		public void WildcardCopiesOnlyTheNamesItMatchesWhole()
		{
			// a.dll.config begins with a.dll, so a pattern that did not have to match the whole
			// name would take it too.
			string url = Repository("masked", new Dictionary<string, string> { { "bin/a.dll", "a" }, { "bin/a.dll.config", "<configuration />" } });
			Project project = NewProject("Masked");

			IntegrationHistory result = Queue(project, Settings(VersionControlType.Subversion, url, null,
				Task(BuildTaskTypeEnum.StaticData, new StaticDataSettings { workSubDir = "bin/*.dll", artifactSubDir = "lib" })), ForceType.Manual);

			Assert.Equal("Success", result.IntegrationStatus);
			// Only a.dll is copied into lib.
			Assert.Equal(new[] { "a.dll" }, Directory.GetFiles(Path.Combine(ArtifactDir(project, result.Version), "lib")).Select(Path.GetFileName));
		}

		[Fact]
		public void NAntRunsTheTasksOutsideTheTargetsFirst()
		{
			string share = Path.Combine(fixture.Root, "share-nant");
			Directory.CreateDirectory(share);
			File.WriteAllText(Path.Combine(share, "readme.txt"), "text");
			Project project = NewProject("NAnt");

			IntegrationHistory result = Queue(project, Settings(VersionControlType.WindowsShare, new Uri(share).AbsoluteUri, null,
				Task(BuildTaskTypeEnum.Custom, new CustomSettings { buildTool = CustomSettings.BuildToolEnum.NAnt,
					buildScript = "<project name=\"p\" default=\"b\"><property name=\"out\" value=\"bin\" /><target name=\"b\"><echo message=\"into ${out}\" /></target></project>" })), ForceType.Manual);

			Assert.Equal("Success", result.IntegrationStatus);
			Assert.Contains("into bin", result.BuildOutput);
		}

		[Fact]
		public void NAntThatCannotLoadItsBuildFileFailsWithItsMessage()
		{
			// The build file stops inside its target, so NAnt cannot load it.
			string url = Repository("nant-malformed", new Dictionary<string, string> { { "default.build", "<project name=\"p\" default=\"b\"><target name=\"b\">" } });
			Project project = NewProject("NAntMalformed");

			IntegrationHistory result = Queue(project, Settings(VersionControlType.Subversion, url, null,
				Task(BuildTaskTypeEnum.Custom, new CustomSettings { buildTool = CustomSettings.BuildToolEnum.NAnt, targetFileName = "default.build" })), ForceType.Manual);

			Assert.Equal("Exception", result.IntegrationStatus);
			// NAnt's own "BUILD FAILED" text is kept in the nant element.
			Assert.Contains("BUILD FAILED", XElement.Parse(result.BuildOutput).Element("Build").Element("nant").Value);
		}

		[Fact]
		public void FileDeletedFromAShareIsReportedByOneBuildOnly()
		{
			string share = Path.Combine(fixture.Root, "share-deleted");
			Directory.CreateDirectory(share);
			File.WriteAllText(Path.Combine(share, "kept.txt"), "kept");
			File.WriteAllText(Path.Combine(share, "gone.txt"), "gone");
			Project project = NewProject("ShareDeleted");
			BuildSettings settings = Settings(VersionControlType.WindowsShare, new Uri(share).AbsoluteUri, null,
				Task(BuildTaskTypeEnum.StaticData, new StaticDataSettings { workSubDir = ".", artifactSubDir = "copy" }));
			Assert.Equal("Success", Queue(project, settings, ForceType.Manual).IntegrationStatus);
			// Deleting gone.txt is the only change for the next check.
			File.Delete(Path.Combine(share, "gone.txt"));

			IntegrationHistory deleted = Queue(project, settings, ForceType.None);

			Assert.Equal("Success", deleted.IntegrationStatus);
			// The deletion is listed as "gone.txt deleted".
			Assert.Contains(XElement.Parse(deleted.BuildOutput).Element("VersionControl").Element("Modifications").Elements("item"), i => i.Value.EndsWith("gone.txt deleted"));
			// The next check finds nothing changed: no build.
			Assert.Equal("NotRunning", Queue(project, settings, ForceType.None).IntegrationStatus);
		}

		/// <summary>
		/// A solution as Visual Studio writes it: the project's path and its OutputPath with
		/// backslashes.
		/// </summary>
		[Fact]
		public void VisualStudio2008TaskCopiesTheOutputOfASolutionWithBackslashPaths()
		{
			// The same GUID is used in the solution and in the project file, so the solution's
			// configuration lines name that project.
			const string guid = "{5A1D0B8E-3C2F-4E6A-9B7D-1F0E2C3D4B5A}";
			string url = Repository("vs2008", new Dictionary<string, string> {
				{ "All.sln", "Microsoft Visual Studio Solution File, Format Version 10.00\r\n# Visual Studio 2008\r\n" +
					"Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Lib\", \"Lib\\Lib.csproj\", \"" + guid + "\"\r\nEndProject\r\n" +
					"Global\r\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\r\n\t\tDebug|Any CPU = Debug|Any CPU\r\n\tEndGlobalSection\r\n" +
					"\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\r\n\t\t" + guid + ".Debug|Any CPU.ActiveCfg = Debug|Any CPU\r\n\t\t" + guid + ".Debug|Any CPU.Build.0 = Debug|Any CPU\r\n\tEndGlobalSection\r\nEndGlobal\r\n" },
				{ "Lib/Lib.csproj", "<Project ToolsVersion=\"3.5\" DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" +
					"<PropertyGroup><Configuration Condition=\" '$(Configuration)' == '' \">Debug</Configuration><Platform Condition=\" '$(Platform)' == '' \">AnyCPU</Platform>" +
					"<ProjectGuid>" + guid + "</ProjectGuid><OutputType>Library</OutputType><AssemblyName>Lib</AssemblyName></PropertyGroup>" +
					"<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' \"><OutputPath>bin\\Debug\\</OutputPath></PropertyGroup>" +
					"<ItemGroup><Compile Include=\"Lib.cs\" /></ItemGroup><Import Project=\"$(MSBuildBinPath)\\Microsoft.CSharp.targets\" /></Project>" },
				{ "Lib/Lib.cs", "public class Lib { }" } });
			Project project = NewProject("VS2008");

			IntegrationHistory result = Queue(project, Settings(VersionControlType.Subversion, url, null,
				Task(BuildTaskTypeEnum.VS2008, new VS2008Settings { solutionName = "All.sln", projectName = "Lib", buildType = "Debug", artifactSubDir = "lib" })), ForceType.Manual);

			Assert.Equal("Success", result.IntegrationStatus);
			// The output of bin\Debug\ must be found and copied to lib, though the paths use
			// backslashes.
			Assert.True(File.Exists(Path.Combine(ArtifactDir(project, result.Version), "lib", "Lib.dll")), result.BuildOutput);
		}

		private static CI.DAL.BuildTask VisualStudioTask(BuildTaskTypeEnum type, string solutionName, string projectName, string buildType, string artifactSubDir)
		{
			// VS2005 gets VS2005Settings, any other type VS2008Settings; both are filled through
			// VisualStudioSettings.
			VisualStudioSettings settings = type == BuildTaskTypeEnum.VS2005 ? (VisualStudioSettings)new VS2005Settings() : new VS2008Settings();
			settings.solutionName = solutionName;
			settings.projectName = projectName;
			settings.buildType = buildType;
			settings.artifactSubDir = artifactSubDir;
			return Task(type, settings);
		}

		/// <summary>
		/// The solution builds its projects for x86 only, and the project has no AnyCPU platform.
		/// </summary>
		[Theory]
		[InlineData(BuildTaskTypeEnum.VS2005)]
		[InlineData(BuildTaskTypeEnum.VS2008)]
		public void VisualStudioTaskCopiesTheOutputOfAProjectForX86Only(BuildTaskTypeEnum type)
		{
			const string guid = "{5A1D0B8E-3C2F-4E6A-9B7D-1F0E2C3D4B5A}";
			// The type is in the repository name, so the two cases of the theory do not share a
			// repository in the shared Root.
			string url = Repository("x86-" + type, new Dictionary<string, string> {
				{ "All.sln", "Microsoft Visual Studio Solution File, Format Version 10.00\r\n" +
					"Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Lib\", \"Lib\\Lib.csproj\", \"" + guid + "\"\r\nEndProject\r\n" +
					"Global\r\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\r\n\t\tDebug|x86 = Debug|x86\r\n\tEndGlobalSection\r\n" +
					"\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\r\n\t\t" + guid + ".Debug|x86.ActiveCfg = Debug|x86\r\n\t\t" + guid + ".Debug|x86.Build.0 = Debug|x86\r\n\tEndGlobalSection\r\nEndGlobal\r\n" },
				{ "Lib/Lib.csproj", "<Project ToolsVersion=\"3.5\" DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" +
					"<PropertyGroup><Configuration Condition=\" '$(Configuration)' == '' \">Debug</Configuration><Platform Condition=\" '$(Platform)' == '' \">x86</Platform>" +
					"<ProjectGuid>" + guid + "</ProjectGuid><OutputType>Library</OutputType><AssemblyName>Lib</AssemblyName></PropertyGroup>" +
					"<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Debug|x86' \"><OutputPath>bin\\x86\\Debug\\</OutputPath><PlatformTarget>x86</PlatformTarget></PropertyGroup>" +
					"<ItemGroup><Compile Include=\"Lib.cs\" /></ItemGroup><Import Project=\"$(MSBuildBinPath)\\Microsoft.CSharp.targets\" /></Project>" },
				{ "Lib/Lib.cs", "public class Lib { }" } });
			// The type is in the project name too, which gives each case its own artifact folder.
			Project project = NewProject("X86" + type);

			IntegrationHistory result = Queue(project, Settings(VersionControlType.Subversion, url, null, VisualStudioTask(type, "All.sln", "Lib", "Debug", "lib")), ForceType.Manual);

			Assert.Equal("Success", result.IntegrationStatus);
			// The output of bin\x86\Debug\ is expected in lib.
			Assert.True(File.Exists(Path.Combine(ArtifactDir(project, result.Version), "lib", "Lib.dll")), result.BuildOutput);
		}

		/// <summary>
		/// A setup project goes through the IDE, which knows it by its name in the solution.
		/// </summary>
		[Theory]
		[InlineData(BuildTaskTypeEnum.VS2005)]
		[InlineData(BuildTaskTypeEnum.VS2008)]
		public void VisualStudioTaskBuildsASetupProjectWithADotInItsName(BuildTaskTypeEnum type)
		{
			string url = Repository("setup-" + type, new Dictionary<string, string> {
				{ "Setup.sln", "Microsoft Visual Studio Solution File, Format Version 10.00\r\n" +
					"Project(\"{54435603-DBB4-11D2-8724-00A0C9A8B90C}\") = \"My.Setup\", \"My.Setup\\My.Setup.vdproj\", \"{7B2E1C9F-4D3A-4F6B-8C8E-2A1F3D4E5C6B}\"\r\nEndProject\r\n" },
				{ "My.Setup/My.Setup.vdproj", "\"DeployProject\"\r\n{\r\n\"Configurations\"\r\n{\r\n\"Release\"\r\n{\r\n\"OutputFilename\" = \"8:Release\\\\My.Setup.msi\"\r\n}\r\n}\r\n" +
					"\"File\"\r\n{\r\n\"{1FB2D0AE-D3B9-43D4-B9DD-F88EC61E35DE}:_1\"\r\n{\r\n\"SourcePath\" = \"8:..\\\\readme.txt\"\r\n}\r\n}\r\n}\r\n" },
				{ "readme.txt", "read me" } });
			Project project = NewProject("Setup" + type);

			IntegrationHistory result = Queue(project, Settings(VersionControlType.Subversion, url, null, VisualStudioTask(type, "Setup.sln", "My.Setup", "Release", "setup")), ForceType.Manual);

			Assert.Equal("Success", result.IntegrationStatus);
			// The msi is expected in the setup folder of the artifacts.
			Assert.True(File.Exists(Path.Combine(ArtifactDir(project, result.Version), "setup", "My.Setup.msi")), result.BuildOutput);
		}

		[Fact]
		public void TfsCheckoutGetsTheItemIntoANewWorkFolder()
		{
			string server = Path.Combine(fixture.Root, "tfs");
			Directory.CreateDirectory(Path.Combine(server, "Team", "src"));
			File.WriteAllText(Path.Combine(server, "Team", "src", "T.cs"), "class T { }");
			Project project = NewProject("Tfs");

			// The server is a folder given as a file URI, and $/Team is the item fetched.
			IntegrationHistory result = Queue(project, Settings(VersionControlType.TFS, new Uri(server).AbsoluteUri + "/$/Team", null,
				Task(BuildTaskTypeEnum.StaticData, new StaticDataSettings { workSubDir = "src", artifactSubDir = "src" })), ForceType.Manual);

			Assert.Equal("Success", result.IntegrationStatus);
			// The tfsc element holds the changeset: its id becomes Revision and its items list the
			// files.
			XElement tfsc = XElement.Parse(result.BuildOutput).Element("VersionControl").Element("Modifications").Element("tfsc");
			Assert.Equal(tfsc.Element("id").Value, result.Revision);
			// A first get lists T.cs as added.
			Assert.Equal("Add", tfsc.Element("items").Element("item").Element("type").Value);
			Assert.True(File.Exists(Path.Combine(ArtifactDir(project, result.Version), "src", "T.cs")));
		}

		/// <summary>
		/// A get of the root item $/ with nothing changed lists no edited file and keeps the
		/// changeset: the server's own workspace records are no part of it. A deletion moves the
		/// changeset on, so one build lists it and the next check finds nothing.
		/// </summary>
		[Fact]
		public void TfsChangesetOfTheRootMovesOnWithADeletionOnly()
		{
			string server = Path.Combine(fixture.Root, "tfs-changes");
			Directory.CreateDirectory(server);
			File.WriteAllText(Path.Combine(server, "T.cs"), "class T { }");
			File.WriteAllText(Path.Combine(server, "U.cs"), "class U { }");
			Project project = NewProject("TfsChanges");
			BuildSettings settings = Settings(VersionControlType.TFS, new Uri(server).AbsoluteUri + "/$/", null);
			// Turns a result's tfsc items into "type name" strings, e.g. "Add $/T.cs".
			Func<IntegrationHistory, IEnumerable<string>> changes = r => XElement.Parse(r.BuildOutput).Element("VersionControl").Element("Modifications").Element("tfsc")
				.Element("items").Elements("item").Select(i => i.Element("type").Value + " " + i.Element("name").Value);
			IntegrationHistory first = Queue(project, settings, ForceType.Manual);
			// The first get lists both files as added; they are sorted because their order is not
			// fixed.
			Assert.Equal(new[] { "Add $/T.cs", "Add $/U.cs" }, changes(first).OrderBy(c => c));

			// A forced get with the first result as the last one finds nothing changed: the same
			// changeset and no items.
			IntegrationHistory again = Queue(project, settings, ForceType.Manual, first);
			Assert.Equal(first.Revision, again.Revision);
			Assert.Empty(changes(again));

			// The changeset id counts seconds.
			Thread.Sleep(1100);
			// Deleting U.cs is the only change, made after the pause so it falls in a later
			// second.
			File.Delete(Path.Combine(server, "U.cs"));
			IntegrationHistory deleted = Queue(project, settings, ForceType.None, again);
			Assert.Equal("Success", deleted.IntegrationStatus);
			// Only the deletion is listed.
			Assert.Equal(new[] { "Delete $/U.cs" }, changes(deleted));
			// After that build, a further check finds nothing new.
			Assert.Equal("NotRunning", Queue(project, settings, ForceType.None, deleted).IntegrationStatus);
		}
	}
}
