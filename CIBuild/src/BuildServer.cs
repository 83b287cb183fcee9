/*
 * Runs a build server as a Windows service: remote callers queue projects over WCF, and each
 * queued project passes through three stages driven by one-shot timers. The stages are a source
 * check, a wait for sub-project artifacts, and the build itself. A BuildTask moves from
 * sourceCheckQueue to waitingList to buildQueue, and it can leave at any stage with a final
 * status; buildTasks keeps it until its result has been uploaded. Every queue and list change
 * takes queuesSyncRoot, and each stage's timer is restarted only at the end of its handler.
 * Finished results are read from BuildResultsDB and sent to the CI system service on background
 * threads, dependencies first, and are deleted locally once sent.
 */
using System;
using System.Configuration.Install;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Xml.Linq;
using CI.Build.CISystem;
using CI.DAL;
using log4net;
using Verifide.ServiceUtils;

namespace CI.Build
{
	/// <summary>
	/// Process-wide singleton that owns the build pipeline; both the Windows service and the WCF
	/// endpoint reach it through Instance.
	/// </summary>
	public class BuildServer
	{
		#region Singleton

		private static BuildServer instance;
		private static object syncRoot = new Object();

		public static BuildServer Instance
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once the instance exists,
				// and the inner test stops two threads that both saw null from each creating an
				// instance.
				if (instance == null)
				{
					lock (syncRoot)
					{
						if (instance == null)
							instance = new BuildServer();
					}
				}

				return instance;
			}
		}

		#endregion

		/// <summary>
		/// Logger named after this assembly, shared by the class.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().Module.Assembly.GetName().Name);

		/// <summary>
		/// Callback run against a CI system proxy by CISystemServerCall; the proxy may be replaced
		/// after a failed call, so a callback should not keep it.
		/// </summary>
		public delegate void Operations(CISystemClient client);

		/// <summary>
		/// Created on first use by CISystemServerCallInternal and set back to null after any failed
		/// call; one field per binding.
		/// </summary>
		private CISystemClient client;
		private CISystemClient streamingClient;

		/// <summary>
		/// The three stage timers fire once per Start and are restarted by their own handler; only
		/// saveResultsTimer repeats by itself.
		/// </summary>
		private System.Timers.Timer sourceCheckTimer = new System.Timers.Timer();
		private System.Timers.Timer waitingTimer = new System.Timers.Timer();
		private System.Timers.Timer buildTimer = new System.Timers.Timer();
		private System.Timers.Timer saveResultsTimer = new System.Timers.Timer();

		/// <summary>
		/// Holds each task from QueueProject until its result is uploaded or a new request for the
		/// same project replaces it; the three collections below hold a task only while it is in
		/// that stage.
		/// </summary>
		public List<BuildTask> buildTasks = new List<BuildTask>();
		private Queue<BuildTask> sourceCheckQueue = new Queue<BuildTask>();
		private List<BuildTask> waitingList = new List<BuildTask>();
		private Queue<BuildTask> buildQueue = new Queue<BuildTask>();
		/// <summary>
		/// Guards buildTasks and the three stage collections; SetBuildResult also takes it when it
		/// removes an uploaded task.
		/// </summary>
		public readonly object queuesSyncRoot = new Object();
		
		#region properties

		/// <summary>
		/// Set from the project on each WCF QueueProject call and sent with every uploaded result;
		/// it is zero until the first project is queued.
		/// </summary>
		public int ServerId
		{
			get;
			set;
		}

		/// <summary>
		/// These volatile flags are written by timer threads and read elsewhere without a lock;
		/// each is true only while its handler is working on a task.
		/// </summary>
		private volatile bool sourceCheckInProgress = false;
		public bool SourceCheckInProgress
		{
			get { return sourceCheckInProgress; }
		}

		private volatile bool waitingInProgress = false;
		public bool WaitingInProgress
		{
			get { return waitingInProgress; }
		}

		private volatile bool buildInProgress = false;
		public bool BuildInProgress
		{
			get { return buildInProgress; }
		}

		/// <summary>
		/// Set by Stop; a handler checks it on entry and before restarting its timer, so a handler
		/// already running finishes its task but does not restart its timer.
		/// </summary>
		private volatile bool stopping = false;

		#endregion

		public void Start()
		{
			if (log.IsInfoEnabled) log.Info("BuildServer starting");

			stopping = false;

			sourceCheckTimer.Interval = 500;
			// AutoReset false makes the timer fire once; the handler restarts it at its end, so
			// the next tick is counted from the end of the previous run and runs do not overlap.
			sourceCheckTimer.AutoReset = false;
			sourceCheckTimer.Elapsed += new ElapsedEventHandler(sourceCheckTimer_Elapsed);
			sourceCheckTimer.Start();

			waitingTimer.Interval = 1000;
			waitingTimer.AutoReset = false;
			waitingTimer.Elapsed += new ElapsedEventHandler(waitingTimer_Elapsed);
			waitingTimer.Start();

			buildTimer.Interval = 500;
			buildTimer.AutoReset = false;
			buildTimer.Elapsed += new ElapsedEventHandler(buildTimer_Elapsed);
			buildTimer.Start();

			saveResultsTimer.Interval = 10000;		// save results every 10 seconds
			saveResultsTimer.AutoReset = true;
			// Uploads whatever is still stored in BuildResultsDB, which also retries results whose
			// earlier upload threw, because a result is deleted only after a successful call.
			saveResultsTimer.Elapsed += (s, e) => SetBuildResults();
			saveResultsTimer.Start();

			if (log.IsInfoEnabled) log.Info("BuildServer started");

			License.LicenseManager.GetLicense();
		}

		/// <summary>
		/// Stops all timers, then calls Abort on every tracked task under the queue lock; it does
		/// not wait for handlers that are already running.
		/// </summary>
		public void Stop()
		{
			if (log.IsInfoEnabled) log.Info("BuildServer stopping");

			stopping = true;

			sourceCheckTimer.Stop();
			waitingTimer.Stop();
			buildTimer.Stop();
			saveResultsTimer.Stop();

			lock (queuesSyncRoot)
			{
				buildTasks.ForEach(bt =>
					{
						bt.Abort();
					});
			}

			if (log.IsInfoEnabled) log.Info("BuildServer stopped");
		}

		/// <summary>
		/// Handles the head of sourceCheckQueue, one task per tick. Peek leaves the task in the
		/// queue during the checkout, so IsBuildInProgress and AbortBuild still see it; the task is
		/// dequeued after its outcome is settled, even after an exception.
		/// </summary>
		private void sourceCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (stopping) return;

			BuildTask bt = null;
			try
			{
				// check latest sources of projects in sourceCheckQueue
				if (sourceCheckQueue.Count > 0)
				{
					sourceCheckInProgress = true;

					lock (queuesSyncRoot)
					{
						bt = sourceCheckQueue.Peek();
					}

					if (log.IsInfoEnabled) log.InfoFormat("Checking source files changes of project {0}", bt.project.Name);

					#region checkout project

					// The two change flags, together with the force type, the stored initial
					// status, and the settings flag, decide below whether the project goes on to
					// the build.
					bool hasChanges = bt.Checkout();

					bool subProjectTreeChanged = bt.CheckSubProjectsVersions();

					// The abort check comes after the checkout, so an abort raised during checkout
					// ends the task here, with status Unknown. Such a task is not passed on.
					if (bt.abort)
					{
						// project has been aborted
						if (log.IsInfoEnabled) log.InfoFormat("Build of project {0} aborted", bt.project.Name);
						bt.currentStatus = IntegrationStatus.Unknown;

						bt.FinishResult();
						SetBuildResults();
					}
					else if (hasChanges || subProjectTreeChanged || bt.forceBuild != ForceType.No || Enum<IntegrationStatus>.Parse(bt.project.InitialStatus) == IntegrationStatus.Unknown || bt.project.SettingsChanged)
					{
						#region waiting for sub-projects

						// Any single condition is enough: changed sources, a changed sub-project
						// tree, any force other than No, an initial status string that parses to
						// Unknown, or changed settings.
						if (log.IsInfoEnabled) log.InfoFormat("Waiting for subprojects artifacts for Project {0}", bt.project.Name);

						// add to the waitingList
						lock (queuesSyncRoot)
						{
							waitingList.Add(bt);
						}

						#endregion
					}
					else
					{
						if (log.IsInfoEnabled) log.InfoFormat("Source files not changed in project {0}, build end", bt.project.Name);

						// With nothing to build, the task ends with the status it started with.
						bt.currentStatus = bt.initialStatus;

						bt.FinishResult();
						SetBuildResults();
					}
					#endregion
				}
			}
			catch (Exception sourceCheckException)
			{
				if (log.IsErrorEnabled) log.Error("Exception caught when processing sourceChangeCheckQueue", sourceCheckException);

				if (bt != null)
				{
					// The exception text is added as CDATA to the output's existing exception
					// element.
					bt.buildOutput.Root.Element("exception").Add(new XCData(sourceCheckException.ToString()));
					// A failed source check keeps the initial status instead of marking the
					// project as errored.
					bt.currentStatus = bt.initialStatus;

					bt.FinishResult();
					SetBuildResults();
				}
			}

			sourceCheckInProgress = false;

			if (bt != null)
			{
				lock (queuesSyncRoot)
				{
					// Removes the task that Peek returned; only this handler dequeues from
					// sourceCheckQueue, and QueueProject only adds at the tail.
					sourceCheckQueue.Dequeue();
				}
			}

			if (!stopping) sourceCheckTimer.Start();
		}

		/// <summary>
		/// Works on a snapshot of waitingList, so other threads can add or remove tasks while it
		/// runs. A task ends when it was aborted or a sub-project failed, moves to buildQueue when
		/// every downloader is Finished, and otherwise stays for the next tick.
		/// </summary>
		private void waitingTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (stopping) return;

			BuildTask bt = null;
			try
			{
				BuildTask[] tmpTasks;
				lock (queuesSyncRoot)
				{
					tmpTasks = waitingList.ToArray();
				}

				foreach (BuildTask task in tmpTasks)
				{
					waitingInProgress = true;

					bt = task;

					if (bt.abort)
					{
						// build has been aborted
						if (log.IsInfoEnabled) log.InfoFormat("Build of project {0} aborted", bt.project.Name);
						bt.currentStatus = IntegrationStatus.Unknown;

						lock (queuesSyncRoot)
						{
							waitingList.Remove(bt);
						}

						bt.FinishResult();
						SetBuildResults();

						continue;
					}

					bool subProjectError = false;

					// Starts any downloader that has not started; one Aborted downloader marks the
					// sub-project step as failed and stops the scan.
					foreach (ArtifactDownloader ad in bt.artifactDownloaders)
					{
						if (ad.State == ArtifactDownloader.StateEnum.NotStarted)
						{
							// copy the artifacts from subproject
							ad.Download();
						}
						else if (ad.State == ArtifactDownloader.StateEnum.Aborted)
						{
							subProjectError = true;
							break;
						}
					}

					if (subProjectError)
					{
						// there was an error while waiting for subproject artifacts
						if (log.IsInfoEnabled) log.InfoFormat("Error when waiting for subprojects copying for project {0}", bt.project.Name);

						// abort other downloaders
						bt.Abort();

						bt.buildResult.EndTime = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);
						// failOnSubProjectError decides whether the run ends as Error; otherwise
						// it ends as Unknown.
						bt.currentStatus = bt.failOnSubProjectError ? IntegrationStatus.Error : IntegrationStatus.Unknown;

						lock (queuesSyncRoot)
						{
							waitingList.Remove(bt);
						}

						bt.FinishResult();
						SetBuildResults();

						continue;
					}

					// With no downloaders the count is 0 == 0, so a task without sub-projects
					// moves to buildQueue on its first tick.
					bool finished = bt.artifactDownloaders
						.Where(ad => ad.State == ArtifactDownloader.StateEnum.Finished)
						.Count() == bt.artifactDownloaders.Count;

					if (finished)
					{
						// copying subproject artifacts done, update waiting and build queues
						lock (queuesSyncRoot)
						{
							waitingList.Remove(bt);

							if (log.IsInfoEnabled) log.InfoFormat("Queuing project {0} for build", bt.project.Name);
							buildQueue.Enqueue(bt);
						}
					}
				}
			}
			catch (Exception waitingException)
			{
				if (log.IsErrorEnabled) log.Error("Exception caught when processing waitingList", waitingException);

				// bt is assigned at the start of each iteration, so it names the task being
				// handled when the exception arose; it is null if the snapshot itself failed.
				if (bt != null)
				{
					bt.buildOutput.Root.Element("exception").Add(new XCData(waitingException.ToString()));
					bt.buildResult.EndTime = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);
					bt.currentStatus = bt.failOnSubProjectError ? IntegrationStatus.Error : IntegrationStatus.Unknown;

					lock (queuesSyncRoot)
					{
						waitingList.Remove(bt);
					}

					bt.FinishResult();
					SetBuildResults();
				}
			}

			waitingInProgress = false;

			if (!stopping) waitingTimer.Start();
		}

		/// <summary>
		/// Builds the head of buildQueue, one task per tick, and leaves it queued during the build
		/// for the same reason as the source check. Whatever the outcome, the task is dequeued, its
		/// result finished, and an upload started.
		/// </summary>
		private void buildTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (stopping) return;

			BuildTask bt = null;
			bool buildSucceeded = false;
			try
			{
				if (buildQueue.Count > 0)
				{
					buildInProgress = true;

					lock (queuesSyncRoot)
					{
						bt = buildQueue.Peek();
					}

					if (log.IsInfoEnabled) log.InfoFormat("Build of project {0} started", bt.project.Name);
					buildSucceeded = bt.Build();
					// The Build result is kept even for an aborted task, so an aborted build that
					// returned false still loses its artifacts below.
					if (bt.abort)
					{
						// build has been aborted
						if (log.IsInfoEnabled) log.InfoFormat("Build of project {0} aborted", bt.project.Name);
					}
					else if (log.IsInfoEnabled)
					{
						if (buildSucceeded)
							log.InfoFormat("Build of project {0} successfuly finished", bt.project.Name);
						else
							log.InfoFormat("Build of project {0} finished with error", bt.project.Name);
					}
				}
			}
			catch (Exception buildException)
			{
				if (log.IsErrorEnabled) log.Error("Exception caught when processing buildQueue", buildException);

				if (bt != null)
				{
					bt.buildOutput.Root.Element("exception").Add(new XCData(buildException.ToString()));
					bt.buildResult.EndTime = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);
					// An exception during the build always ends as Error, unlike the earlier
					// stages, which fall back to the initial status or to Unknown.
					bt.currentStatus = IntegrationStatus.Error;
					if (log.IsInfoEnabled) log.InfoFormat("Build of project {0} finished with exception", bt.project.Name);
				}
			}

			if (bt != null)
			{
				// no artifacts to save
				if (!buildSucceeded)
					try
					{
						// Delete failures are swallowed so the task still leaves the queue and
						// reports its result.
						if (Directory.Exists(bt.ArtifactDir))
							FileSystem.DeleteDirectory(bt.ArtifactDir);
					}
					catch { }
				
				// remove project from build queue
				lock (queuesSyncRoot)
				{
					buildQueue.Dequeue();
				}

				bt.FinishResult();
				SetBuildResults();
			}

			buildInProgress = false;

			if (!stopping) buildTimer.Start();
		}


		/// <summary>
		/// Picks the streaming or default proxy field and passes it by ref, so a proxy created or
		/// discarded inside the call is stored back in that field.
		/// </summary>
		internal void CISystemServerCall(Operations operations, bool streaming)
		{
			if (!streaming)
				CISystemServerCallInternal(operations, ref client, streaming);
			else
				CISystemServerCallInternal(operations, ref streamingClient, streaming);
		}

		/// <summary>
		/// Calls CI system WCF service, recreates proxy object on exception
		/// </summary>
		/// <param name="operations"></param>
		private void CISystemServerCallInternal(Operations operations, ref CISystemClient client, bool streaming)
		{
			// Binding configuration names and endpoint URLs come from application settings; the
			// proxy is reused across calls until one of them fails.
			if (client == null)
			{
				client = new CISystemClient(streaming ? "Streamed_ICISystem" : "Default_ICISystem");
				client.Endpoint.Address = new EndpointAddress(streaming ? Properties.Settings.Default.CISystemServerStreamingUrl : Properties.Settings.Default.CISystemServerUrl);
			}

			try
			{
				operations(client);
			}
			catch
			{
				// A faulted WCF channel cannot be reused, so it is aborted and cleared for the
				// next call to rebuild, and the exception still reaches the caller.
				client.Abort();
				client = null;

				throw;
			}
		}

		private object setBuildResultsSyncRoot = new object();
		/// <summary>
		/// Each call starts a background thread that does not keep the process alive.
		/// setBuildResultsSyncRoot lets only one such thread read and upload results at a time.
		/// </summary>
		private void SetBuildResults()
		{
			// do this in a new thread to avoid deadlocks
			new Thread(() =>
				{
					lock (setBuildResultsSyncRoot)
					{
						// load the file with results
						IntegrationHistory result;
						try
						{
							// A null result is ignored by SetBuildResult.
							result = BuildResultsDB.Instance.Get();

							// set the results to CI system web server
							SetBuildResult(result);
						}
						catch (Exception ex)
						{
							// Errors are only logged here; a result whose upload failed stays
							// stored and is tried again by a later call, such as the 10 second
							// timer.
							if (log.IsErrorEnabled) log.Error("Exception caught when uploading build results", ex);
						}
					}
				})
			{ IsBackground = true }
			.Start();
		}

		/// <summary>
		/// Uploads a result after recursively uploading every stored result that matches each of
		/// its dependencies' project and version, so the CI system receives dependencies before
		/// dependents. An exception in any dependency stops the whole upload.
		/// </summary>
		private void SetBuildResult(IntegrationHistory result)
		{
			if (result == null)
				return;

			if (result.IntegrationDependencies != null)
			{
				// first set the dependencies
				foreach (var dependency in result.IntegrationDependencies)
				{
					var dependencies = BuildResultsDB.Instance.Find(dependency.ProjectId, dependency.Version);
					foreach (var r in dependencies)
						SetBuildResult(r);
				}
			}
			
			// then set the current project
			try
			{
				// Uses the non-streaming proxy and sends this server's ServerId along with the
				// result.
				Instance.CISystemServerCall(client => { client.SetBuildResult(result, ServerId); }, false);

				// remove the project's finished task that made this result from the list
				lock (queuesSyncRoot)
				{
					// Matching the project and start time picks the task that produced this
					// result, and the status test skips a newer run of the same project that is
					// still in progress.
					var bt = buildTasks.Where(t => t.project.ProjectId == result.ProjectId && t.buildResult.StartTime == result.StartTime &&
						t.currentStatus != IntegrationStatus.BuildInProgress && t.currentStatus != IntegrationStatus.Aborting).FirstOrDefault();
					if (bt != null)
						buildTasks.Remove(bt);
				}

				// delete the build result on the build server file system
				BuildResultsDB.Instance.Delete(result);
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled) log.Error(String.Format("Exception caught when uploading build result for projectId {0}", result.ProjectId), ex);
				// Rethrown so that a failed dependency also stops its dependent's upload, leaving
				// both results stored.
				throw;
			}
		}

		/// <summary>
		/// Registers a new run for a project. A run that is still BuildInProgress or Aborting is
		/// refused with an ApplicationException, and an earlier finished task is dropped, so
		/// buildTasks holds at most one task per project.
		/// </summary>
		public void QueueProject(Project project, BuildSettings buildSettings, IntegrationHistory lastIntegration, ForceType forceBuild, string userName, bool abortOnSubProjectError, bool failOnSubProjectError)
		{
			lock (queuesSyncRoot)
			{
				BuildTask bt = buildTasks.Where(b => b.project.ProjectId == project.ProjectId).FirstOrDefault();
				if (bt != null)
				{
					if (bt.currentStatus == IntegrationStatus.BuildInProgress || bt.currentStatus == IntegrationStatus.Aborting)
						throw new ApplicationException(String.Format("Can not queue project {0}, it is already being build", project.Name));
					else
						buildTasks.Remove(bt);
				}

				bt = new BuildTask(project, buildSettings, lastIntegration, forceBuild, userName, abortOnSubProjectError, failOnSubProjectError);
				// Other methods test this status to refuse a second queue request and to allow
				// AbortBuild.
				bt.currentStatus = IntegrationStatus.BuildInProgress;

				// add to sourceCheckQueue
				if (log.IsInfoEnabled) log.InfoFormat("Queuing project {0} for source files check", bt.project.Name);
				buildTasks.Add(bt);
				sourceCheckQueue.Enqueue(bt);
			}
		}

		/// <summary>
		/// Includes finished tasks whose results have not been uploaded yet, because it reads
		/// buildTasks rather than the stage collections.
		/// </summary>
		public int[] GetQueuedProjectList()
		{
			List<int> projectIds = new List<int>();
			lock (queuesSyncRoot)
			{
				foreach (var bt in buildTasks)
				{
					projectIds.Add(bt.project.ProjectId);
				}
			}

			return projectIds.ToArray();
		}

		/// <summary>
		/// Looks only at the three stage collections, so a finished task still waiting for upload
		/// does not count.
		/// </summary>
		public bool IsBuildInProgress()
		{
			bool inProgress = false;
			lock (queuesSyncRoot)
			{
				inProgress = (sourceCheckQueue.Count > 0 || waitingList.Count > 0 || buildQueue.Count > 0);
			}

			return inProgress;
		}

		/// <summary>
		/// Marks the project's running task as Aborting and, if it is still in a stage, calls its
		/// Abort; the stage handlers end the task when they find its abort flag set.
		/// SingleOrDefault throws if more than one task matches.
		/// </summary>
		public void AbortBuild(Project project)
		{
			lock (queuesSyncRoot)
			{
				BuildTask bt = buildTasks.Where(b => b.project.ProjectId == project.ProjectId && (b.currentStatus == IntegrationStatus.BuildInProgress || b.currentStatus == IntegrationStatus.Aborting)).SingleOrDefault();
				if (bt == null)
					return;

				// A task that is already Aborting keeps that status; calling again only repeats
				// Abort.
				if (bt.currentStatus == IntegrationStatus.BuildInProgress)
					bt.currentStatus = IntegrationStatus.Aborting;

				if (sourceCheckQueue.Contains(bt) || waitingList.Contains(bt) || buildQueue.Contains(bt))
				{
					// project is queued, abort it
					bt.Abort();
				}
			}
		}

		/// <summary>
		/// Passes the incoming artifact stream, with its project ID and version, to
		/// ArtifactDownloader's static handler.
		/// </summary>
		public void OnDownloadArtifacts(int projectId, string version, Stream stream)
		{
			ArtifactDownloader.OnDownloadArtifacts(projectId, version, stream);
		}

		/// <summary>
		/// Replaces one version's artifact folder with an empty folder that holds deleted.txt,
		/// recording who asked and when.
		/// </summary>
		public void DeleteArtifacts(Project project, IntegrationHistory integrationResult, string userName)
		{
			if(log.IsInfoEnabled) log.InfoFormat("deleting build artifacts of project {0}, version {1}", project.Name, integrationResult.Version);
			
			string baseArtifactDir = FileSystem.GetBaseArtifactDir(project);
			string artifactDir = Path.Combine(baseArtifactDir, integrationResult.Version);

			// Refuses versions that resolve outside the project's artifact root: with base C:\a\p,
			// version ..\q gives C:\a\q, which does not start with C:\a\p\; an empty version gives
			// C:\a\p itself and is refused too.
			if (!IsInsideDirectory(baseArtifactDir, artifactDir))
				throw new ArgumentException(String.Format("Invalid version {0} of project {1}", integrationResult.Version, project.Name));
			
			FileSystem.DeleteDirectory(artifactDir);

			Directory.CreateDirectory(artifactDir);
			using(StreamWriter writer = new StreamWriter(Path.Combine(artifactDir, "deleted.txt")))
			{
				// An empty userName selects the rules message, whose {0} WriteLine fills with the
				// local time; any other name gives a line formatted in advance.
				writer.WriteLine( ( userName != String.Empty ) ?
					String.Format("deleted at {0}'s request on {1}", userName, DateTime.Now) :
					"deleted accordinng to predefined rules on {0}", DateTime.Now );
			}
		}

		/// <summary>
		/// Both paths are made absolute so .. segments are resolved, and the base gets exactly one
		/// trailing separator, so C:\a\p2 is not treated as inside C:\a\p. The comparison ignores
		/// case.
		/// </summary>
		private static bool IsInsideDirectory(string baseDir, string path)
		{
			string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// Windows service shell that starts the BuildServer singleton and hosts the BuildServerWCF
	/// endpoint.
	/// </summary>
	public class BuildServerService : ServiceBase
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().Module.Assembly.GetName().Name);

		public static string serviceName = "BuildServer";
		public static string serviceDescription = "easyCIS build server"; 
		private ServiceHost serviceHost;
		private System.ComponentModel.IContainer components;
		
		public BuildServerService()
		{
		}

		/// <summary>
		/// The pipeline starts before the host opens, so it is running when requests arrive; any
		/// failure is logged as fatal and rethrown, which fails the service start.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			try
			{
				BuildServer.Instance.Start();

				// Create a ServiceHost for the BuildServerWCF type.
				serviceHost = new ServiceHost(typeof(BuildServerWCF));

				// Open the ServiceHostBase to create listeners and start listening for messages.
				serviceHost.Open();
			}
			catch (Exception ex)
			{
				if (log.IsFatalEnabled) log.Fatal("Failed to start service", ex);
				throw ex;
			}
		}
		/// <summary>
		/// Closes the host so no new calls arrive, stops the pipeline, then also aborts the host.
		/// </summary>
		protected override void OnStop()
		{
			serviceHost.Close();

			BuildServer.Instance.Stop();
			
			serviceHost.Abort();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.ServiceName = "Service1";
		}
	}

	[System.ComponentModel.RunInstaller(true)]
	public class BuildServerServiceInstaller : Installer
	{
		private ServiceProcessInstaller processInstaller;
		private ServiceInstallerEx serviceInstaller;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Installs the service under LocalSystem with automatic start, using the name and
		/// description from BuildServerService.
		/// </summary>
		public BuildServerServiceInstaller()
		{
			InitializeComponent();

			this.processInstaller = new ServiceProcessInstaller();

			//process run under LocalSystem
			this.processInstaller.Account = ServiceAccount.LocalSystem;

			//register service entry
			this.serviceInstaller = new ServiceInstallerEx();
			this.serviceInstaller.StartType = ServiceStartMode.Automatic;
			this.serviceInstaller.ServiceName = BuildServerService.serviceName;
			this.serviceInstaller.Description = BuildServerService.serviceDescription;

			// reset fail count every 4 days
			this.serviceInstaller.FailCountResetTime = (int)TimeSpan.FromDays(4).TotalSeconds;

			// first and second failure - restart the service after 1 minute
			this.serviceInstaller.FailureActions.Add(new FailureAction(RecoverAction.Restart, 1000 * 60));
			this.serviceInstaller.FailureActions.Add(new FailureAction(RecoverAction.Restart, 1000 * 60));

			// third failure - restart after 3 minutes
			this.serviceInstaller.FailureActions.Add(new FailureAction(RecoverAction.Restart, 1000 * 60 * 3));

			this.Installers.Add(this.processInstaller);
			this.Installers.Add(this.serviceInstaller);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}

	/// <summary>
	/// WCF endpoint where every operation logs the call, forwards it to the BuildServer singleton,
	/// and logs and rethrows any exception so that it reaches the caller.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	//ConcurrencyMode.Multiple = incoming calls are allowed concurrently on the single instance of the service objects, 
	//clients need to synchronize access to the service objects.
	public class BuildServerWCF : IBuildServer
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().Module.Assembly.GetName().Name);

		#region IBuildServer Members

		public void QueueProject(Project project, BuildSettings buildSettings, IntegrationHistory lastIntegration, ForceType forceBuild, string userName, bool abortOnSubProjectError, bool failOnSubProjectError)
		{
			if (log.IsInfoEnabled) log.InfoFormat("{0} called", MethodInfo.GetCurrentMethod().Name);

			try
			{
				if (log.IsDebugEnabled) log.DebugFormat("Queueing project: id {0}, name {1}, status {2}, forceType {3}, userName {4}, abortOnErr {5}, failOnErr {6}",
					project.ProjectId, project.Name, project.IntegrationStatus, forceBuild, userName, abortOnSubProjectError, failOnSubProjectError);

				// Overwritten on each call, so ServerId holds the build server ID of the most
				// recently queued project.
				BuildServer.Instance.ServerId = project.BuildServerId;

				BuildServer.Instance.QueueProject(project, buildSettings, lastIntegration, forceBuild, userName, abortOnSubProjectError, failOnSubProjectError);
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled) log.Error(String.Format("Exception caught when calling {0}", MethodInfo.GetCurrentMethod().Name), ex);
				throw;
			}
		}

		public int[] GetQueuedProjectList()
		{
			if (log.IsInfoEnabled) log.InfoFormat("{0} called", MethodInfo.GetCurrentMethod().Name);

			try
			{
				int[] queuedProjects = BuildServer.Instance.GetQueuedProjectList();

				// Logs the IDs as a comma-separated list.
				if (log.IsDebugEnabled) log.DebugFormat("queued projects list: {0}", String.Join(", ", queuedProjects.Select(i => i.ToString()).ToArray()));

				return queuedProjects;
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled) log.Error(String.Format("Exception caught when calling {0}", MethodInfo.GetCurrentMethod().Name), ex);
				throw;
			}
		}

		public bool IsBuildInProgress()
		{
			if (log.IsInfoEnabled) log.InfoFormat("{0} called", MethodInfo.GetCurrentMethod().Name);

			try
			{
				bool inProgress = BuildServer.Instance.IsBuildInProgress();

				if (log.IsDebugEnabled) log.DebugFormat("IsBuildInProgress {0}", inProgress);

				return inProgress;
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled) log.Error(String.Format("Exception caught when calling {0}", MethodInfo.GetCurrentMethod().Name), ex);
				throw;
			}
		}

		public void AbortBuild(Project project)
		{
			if (log.IsInfoEnabled) log.InfoFormat("{0} called", MethodInfo.GetCurrentMethod().Name);

			try
			{
				if (log.IsDebugEnabled) log.DebugFormat("Aborting build of project {0}", project.Name);

				BuildServer.Instance.AbortBuild(project);
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled) log.Error(String.Format("Exception caught when calling {0}", MethodInfo.GetCurrentMethod().Name), ex);
				throw;
			}
		}

		/// <summary>
		/// The abort flag chooses between Prepare and Abort on a new UploadPrepareTask for that
		/// project and version.
		/// </summary>
		public void DownloadArtifacts(Project project, string version, bool abort)
		{
			if (log.IsInfoEnabled) log.InfoFormat("{0} called", MethodInfo.GetCurrentMethod().Name);

			try
			{
				if (log.IsDebugEnabled) log.DebugFormat("Download build artifacts of project {0}, version {1}, abort {2}", project.Name, version, abort);

				if (!abort)
					new UploadPrepareTask(project, version).Prepare();
				else
					new UploadPrepareTask(project, version).Abort();
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled) log.Error(String.Format("Exception caught when calling {0}", MethodInfo.GetCurrentMethod().Name), ex);
				throw;
			}
		}

		/// <summary>
		/// The message's stream is not read here; it is passed on to
		/// BuildServer.OnDownloadArtifacts.
		/// </summary>
		public void OnDownloadArtifactsCompleted(DownloadArtifactsMessage request)
		{
			if (log.IsInfoEnabled) log.InfoFormat("{0} called", MethodInfo.GetCurrentMethod().Name);

			try
			{
				if (log.IsDebugEnabled) log.DebugFormat("Download build artifacts of project id {0} completed", request.projectId);

				BuildServer.Instance.OnDownloadArtifacts(request.projectId, request.version, request.stream);
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled) log.Error(String.Format("Exception caught when calling {0}", MethodInfo.GetCurrentMethod().Name), ex);
				throw;
			}
		}

		/// <summary>
		/// A version that resolves outside the artifact root reaches this method as an
		/// ArgumentException, which is logged and rethrown.
		/// </summary>
		public void DeleteArtifacts(Project project, IntegrationHistory integrationResult, string userName)
		{
			if (log.IsInfoEnabled) log.InfoFormat("{0} called", MethodInfo.GetCurrentMethod().Name);

			try
			{
				if (log.IsDebugEnabled) log.DebugFormat("Delete build artifacts of project {0}, version {1}", project.Name, integrationResult.Version);

				BuildServer.Instance.DeleteArtifacts(project, integrationResult, userName);
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled) log.Error(String.Format("Exception caught when calling {0}", MethodInfo.GetCurrentMethod().Name), ex);
				throw;
			}
		}

		#endregion
	}
}
