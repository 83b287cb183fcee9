using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Threading;
using System.Web.Security;
using System.Xml;
using System.Xml.Linq;
using CI;
using CI.CISystem;
using CI.CISystem.BuildServer;
using CI.DAL;

namespace Tests
{
	/// <summary>
	/// The CI service as an install leaves it: the built service copied to a folder of its own,
	/// its config set by the configuration helper (-cisystem) and pointed at a database of its
	/// own made by the schema tool, users in its sign-in file, started under mono-service.
	/// </summary>
	public class CIServiceFixture : IDisposable
	{
		public const string Catalog = "CISystemServiceTests";
		public const string BuildServerUrl = "net.tcp://127.0.0.1:25601/CISystem/BuildServerWCF";

		public readonly string Folder;
		public string ConnectionString { get; private set; }
		public readonly FakeBuildServer BuildServer = new FakeBuildServer();
		public int BuildServerId { get; private set; }

		/// <summary>
		/// The scheduler's passes that found no build server answering: each logs its failed poll.
		/// </summary>
		public int UnansweredPasses
		{
			get { return service.Output.Split('\n').Count(line => line.Contains("Exception caught when updating projects statuses")); }
		}

		private readonly MonoService service;

		public CIServiceFixture()
		{
			if (MonoService.Listening(25600))
				throw new InvalidOperationException("Another program listens on the CI service's port 25600.");
			string root = Checkout.Root;
			// Tests/bin/<configuration>/<framework>/: the other programs are built the same way.
			string build = Path.Combine("bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48");

			Folder = Path.Combine(Path.GetTempPath(), "CIServiceTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			try
			{
				service = Start(root, build);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		private MonoService Start(string root, string build)
		{
			foreach (string file in Directory.GetFiles(Path.Combine(root, "CICISystem", build)))
				if (!file.EndsWith(".lock") && !file.EndsWith("CISystem.hash") && !file.EndsWith("users.xml"))
					File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
			string config = Path.Combine(Folder, "CICISystem.exe.config");

			Run("mono", Quote(Path.Combine(root, "CIConfigurationHelper", build, "CIConfigurationHelper.exe")) + " -cisystem -f:" + Quote(config) + " -p1:127.0.0.1 -p2:ci -p3:ci -p5:True");
			ConnectionString = SetCatalog(config);

			using (var db = new CIContext(ConnectionString))
				if (db.DatabaseExists())
					db.DeleteDatabase();
			// The schema tool makes the database the service's config names.
			foreach (string file in new[] { "SchemaTool.exe", "DatabaseSchema.dll" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Folder, file));
			File.Copy(config, Path.Combine(Folder, "SchemaTool.exe.config"));
			string created = Run("mono", Quote(Path.Combine(Folder, "SchemaTool.exe")));
			if (created.Trim() != "Database created")
				throw new InvalidOperationException(created);

			var membership = new SignIn.XmlMembershipProvider();
			membership.Initialize("SignIn", new NameValueCollection { { "userFile", Path.Combine(Folder, "users.xml") }, { "minRequiredPasswordLength", "5" }, { "minRequiredNonalphanumericCharacters", "0" } });
			foreach (string user in new[] { "admin", "other" })
			{
				MembershipCreateStatus status;
				membership.CreateUser(user, user, user + "@localhost", null, null, true, null, out status);
			}

			var server = new CI.DAL.BuildServer { Name = "fake", Url = BuildServerUrl, StreamingUrl = "net.tcp://127.0.0.1:25611/CISystem/BuildServerWCF", ArtifactsSharePath = Folder };
			Db(conn => CI.DAL.BuildServer.Add(server, conn));
			BuildServerId = server.ServerId;

			MonoService started = MonoService.Start(Folder);
			if (!started.WaitForPort(25600, 60))
			{
				started.Stop();
				throw new InvalidOperationException("The CI service did not open its endpoint:\n" + started.Output);
			}
			return started;
		}

		/// <summary>
		/// Points the service's connection string at the tests' catalog and returns it.
		/// </summary>
		private static string SetCatalog(string config)
		{
			XDocument doc = XDocument.Load(config);
			XAttribute connectionString = doc.Root.Element("connectionStrings").Elements("add")
				.Single(a => (string)a.Attribute("name") == CIContext.ConnectionStringName).Attribute("connectionString");
			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString.Value };
			builder["Initial Catalog"] = Catalog;
			connectionString.Value = builder.ConnectionString;
			doc.Save(config);
			return builder.ConnectionString;
		}

		public static string Quote(string path)
		{
			return "\"" + path + "\"";
		}

		/// <summary>
		/// Runs a program to its end and returns what it printed.
		/// </summary>
		public static string Run(string program, string arguments)
		{
			var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
			using (Process process = Process.Start(info))
			{
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException(program + " " + arguments + ":\n" + output);
				return output;
			}
		}

		/// <summary>
		/// Runs data-layer work on the service's database.
		/// </summary>
		public T Db<T>(Func<IDbConnection, T> work)
		{
			using (DbConnection conn = SqlServer.SqlServerFactory.Instance.CreateConnection())
			{
				conn.ConnectionString = ConnectionString;
				return work(conn);
			}
		}

		public void Db(Action<IDbConnection> work)
		{
			Db<object>(conn => { work(conn); return null; });
		}

		/// <summary>
		/// Writes the project and its last build settings; the service knows it after ReloadSettings.
		/// </summary>
		public Project AddProject(string name, Action<Project> set = null)
		{
			var project = new Project {
				Name = name, BussinessName = name, IsMain = true, Version = "1.0.0.0", VersionPrototype = VersionNumberPrototype.Default,
				IntegrationType = IntegrationType.Unscheduled, IntegrationValue = 10, IntegrationStatus = "Unknown", InitialStatus = "Unknown",
				BuildServerId = BuildServerId, IntegrationEnabled = true, DeleteArtifactsOlderThan = -1 };
			if (set != null)
				set(project);
			Db(conn => {
				Project.Add(project, conn);
				BuildSettings.Save(new BuildSettings { ProjectId = project.ProjectId, VersionControlType = VersionControlType.Subversion, VersionControlUrl = "file:///repo", BuildTasks = new BuildTask[0] }, conn);
			});
			return project;
		}

		public IntegrationHistory AddResult(Project project, string version, int startTime, string status = "Success")
		{
			var result = new IntegrationHistory { ProjectId = project.ProjectId, StartTime = startTime, EndTime = startTime + 60, IntegrationStatus = status, Version = version, Revision = "7", BuildOutput = "built", UserName = "admin", Tag = "", IntegrationDependencies = new IntegrationDependency[0] };
			Db(conn => IntegrationHistory.Add(result, conn));
			return result;
		}

		public Project Read(int projectId)
		{
			return Db(conn => Project.GetFlatProject(projectId, conn));
		}

		public string Log
		{
			get
			{
				using (var stream = new FileStream(Path.Combine(Folder, "logs", "CISystem.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (var reader = new StreamReader(stream))
					return reader.ReadToEnd();
			}
		}

		public void Dispose()
		{
			if (service != null)
				service.Stop();
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// The CI service run in the foreground under mono-service, with what it prints.
	/// </summary>
	public class MonoService
	{
		private readonly Process process;
		private readonly StringBuilder output = new StringBuilder();

		private MonoService(string folder)
		{
			var info = new ProcessStartInfo("mono-service", "--debug -d:" + CIServiceFixture.Quote(folder) + " -l:" + CIServiceFixture.Quote(Path.Combine(folder, "CISystem.lock")) + " CICISystem.exe") {
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, WorkingDirectory = folder };
			process = Process.Start(info);
			process.StandardInput.Close();
			process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
			process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		public static MonoService Start(string folder)
		{
			return new MonoService(folder);
		}

		public string Output
		{
			get { lock (output) return output.ToString(); }
		}

		public int ExitCode
		{
			get { return process.ExitCode; }
		}

		public bool WaitForExit(int seconds)
		{
			if (!process.WaitForExit(seconds * 1000))
				return false;
			process.WaitForExit();
			return true;
		}

		public static bool Listening(int port)
		{
			try
			{
				using (var client = new TcpClient())
					client.Connect("127.0.0.1", port);
				ServiceClient.LetTheServiceCloseTheConnection();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		/// <summary>
		/// Waits until the port takes connections; false if the service ended or the time ran out.
		/// </summary>
		public bool WaitForPort(int port, int seconds)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < end && !process.HasExited)
			{
				if (Listening(port))
					return true;
				Thread.Sleep(200);
			}
			return false;
		}

		/// <summary>
		/// Ends the service as its lock file's reader would: SIGTERM, which stops it.
		/// </summary>
		public void Stop()
		{
			if (!process.HasExited)
			{
				try { CIServiceFixture.Run("kill", process.Id.ToString()); } catch (InvalidOperationException) { }
				if (!WaitForExit(20))
					process.Kill();
			}
		}
	}

	/// <summary>
	/// A client of the service's contract, with the headers it reads: userName and password, or
	/// the session that ValidateUser handed out.
	/// </summary>
	public static class ServiceClient
	{
		public static string Address = "net.tcp://127.0.0.1:25600/CISystem/CISystemWCF";

		/// <summary>
		/// The service's binding: net.tcp, text, no security (App.config "Default").
		/// </summary>
		public static Binding Binding()
		{
			return new CustomBinding(
				new TextMessageEncodingBindingElement { ReaderQuotas = XmlDictionaryReaderQuotas.Max },
				new TcpTransportBindingElement { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue });
		}

		public static T Call<T>(Func<ICISystem, T> call, string userName = "admin", string password = "admin", string session = null)
		{
			var factory = new ChannelFactory<ICISystem>(Binding(), new EndpointAddress(Address));
			ICISystem channel = factory.CreateChannel();
			try
			{
				T result;
				using (new OperationContextScope((IContextChannel)channel))
				{
					if (userName != null)
					{
						OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("userName", "CI", userName));
						OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("password", "CI", password));
					}
					if (session != null)
						OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("session", "CI", session));
					result = call(channel);
				}
				((IClientChannel)channel).Close();
				factory.Close();
				return result;
			}
			catch
			{
				((IClientChannel)channel).Abort();
				factory.Abort();
				throw;
			}
			finally
			{
				LetTheServiceCloseTheConnection();
			}
		}

		/// <summary>
		/// Mono's net.tcp listener can lose a connection that comes in while it still closes an earlier
		/// one: that client then waits for an answer that never comes, or is reset. The tests give the
		/// service this moment after each connection they end, before they open the next.
		/// </summary>
		public static void LetTheServiceCloseTheConnection()
		{
			Thread.Sleep(250);
		}

		public static void Call(Action<ICISystem> call, string userName = "admin", string password = "admin", string session = null)
		{
			Call<object>(c => { call(c); return null; }, userName, password, session);
		}

		/// <summary>
		/// Opens a host of the tests' own. Its Mono net.tcp listener keeps the channels it accepted,
		/// to turn away a client that comes again from the same address; a channel that is closing
		/// makes that check throw, and the client just accepted is lost (see
		/// LetTheServiceCloseTheConnection). The tests' hosts keep no such list. A channel that the
		/// listener accepts while the host closes is dropped unclosed, and its client waits for an
		/// answer with no end: the tests' hosts abort it.
		/// </summary>
		public static ServiceHost Open(ServiceHost host)
		{
			host.Open();
			foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
			{
				FieldInfo accepted = dispatcher.Listener.GetType().GetField("accepted_channels", BindingFlags.Instance | BindingFlags.NonPublic);
				if (accepted != null && accepted.FieldType == typeof(SynchronizedCollection<IDuplexSessionChannel>))
					accepted.SetValue(dispatcher.Listener, new NoChannelsKept(host));
			}
			return host;
		}

		private class NoChannelsKept : SynchronizedCollection<IDuplexSessionChannel>
		{
			private readonly ServiceHost host;
			private readonly List<IDuplexSessionChannel> open = new List<IDuplexSessionChannel>();

			public NoChannelsKept(ServiceHost host)
			{
				this.host = host;
				host.Closed += delegate { AbortOpen(); };
			}

			protected override void InsertItem(int index, IDuplexSessionChannel item)
			{
				lock (open) open.Add(item);
				item.Closed += delegate { lock (open) open.Remove(item); };
				if (host.State != CommunicationState.Opened)
					item.Abort();
			}

			private void AbortOpen()
			{
				IDuplexSessionChannel[] left;
				lock (open) left = open.ToArray();
				foreach (IDuplexSessionChannel channel in left)
					channel.Abort();
			}
		}
	}

	/// <summary>
	/// One call the service made on the build server.
	/// </summary>
	public class BuildServerCall
	{
		public string Operation;
		public int ProjectId;
		public ForceType Force;
		public string UserName;
		public string Version;
		public BuildSettings BuildSettings;
		public IntegrationHistory Result;
	}

	/// <summary>
	/// A build server as the service sees it through its contract: it keeps the projects queued
	/// on it until they are aborted, and records what it was asked.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class FakeBuildServer : IBuildServer
	{
		private readonly List<BuildServerCall> calls = new List<BuildServerCall>();
		private readonly List<int> queued = new List<int>();
		public volatile bool BuildInProgress;

		public BuildServerCall[] Calls
		{
			get { lock (calls) return calls.ToArray(); }
		}

		public void Dequeue(int projectId)
		{
			lock (calls) queued.Remove(projectId);
		}

		private void Record(BuildServerCall call)
		{
			lock (calls) calls.Add(call);
		}

		public void QueueProject(Project project, BuildSettings buildSettings, IntegrationHistory lastIntegration, ForceType forceBuild, string userName, bool abortOnSubProjectError, bool failOnSubProjectError)
		{
			lock (calls) queued.Add(project.ProjectId);
			Record(new BuildServerCall { Operation = "QueueProject", ProjectId = project.ProjectId, Force = forceBuild, UserName = userName, BuildSettings = buildSettings, Result = lastIntegration });
		}

		/// <summary>
		/// How often the service asked for the queue: once at the start of each scheduler pass.
		/// </summary>
		public int Polls;

		public int[] GetQueuedProjectList()
		{
			Interlocked.Increment(ref Polls);
			lock (calls) return queued.ToArray();
		}

		public bool IsBuildInProgress()
		{
			return BuildInProgress;
		}

		public void AbortBuild(Project project)
		{
			Dequeue(project.ProjectId);
			Record(new BuildServerCall { Operation = "AbortBuild", ProjectId = project.ProjectId });
		}

		public void DownloadArtifacts(Project project, string version, bool abort)
		{
			Record(new BuildServerCall { Operation = "DownloadArtifacts", ProjectId = project.ProjectId, Version = version });
		}

		public void OnDownloadArtifactsCompleted(CI.CISystem.BuildServer.DownloadArtifactsMessage request)
		{
		}

		public void DeleteArtifacts(Project project, IntegrationHistory integrationResult, string userName)
		{
			Record(new BuildServerCall { Operation = "DeleteArtifacts", ProjectId = project.ProjectId, UserName = userName, Result = integrationResult });
		}

		/// <summary>
		/// Listens at the url until disposed.
		/// </summary>
		public IDisposable Open(string url = CIServiceFixture.BuildServerUrl)
		{
			var host = new ServiceHost(this);
			host.AddServiceEndpoint(typeof(IBuildServer), ServiceClient.Binding(), url);
			return ServiceClient.Open(host);
		}
	}
}
