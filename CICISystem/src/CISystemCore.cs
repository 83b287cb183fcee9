/*
 * A singleton core that runs a five-second polling loop to schedule project integrations, send
 * them to remote build servers through WCF clients, reconcile project statuses with what the
 * servers report, and record build results. ReloadSettings fills the project tree, an id index and
 * the build server list from the data layer under listsSyncRoot. Each timer tick walks the index
 * and calls Integrate for due projects. It then runs CheckProjectStatuses,
 * CheckIntegratedSubprojects and artifact cleaning, and restarts the timer unless Stop was called.
 * A parent with subprojects waits in integrationList until none of its subprojects is still
 * queued, and is then built itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CI.DAL;
using log4net;
using CI.CISystem.BuildServer;
using System.Timers;
using System.ServiceModel;
using System.Reflection;
using System.IO;
using System.Globalization;
using License;

namespace CI.CISystem
{
	public class CISystemCore
	{
		#region Singleton

		private static CISystemCore instance;
		private static object syncRoot = new object();

		public static CISystemCore Instance
		{
			get
			{
				// The outer check skips the lock once an instance exists; the inner check, under
				// the lock, stops two threads that both saw null from each creating an instance.
				if (instance == null)
				{
					lock(syncRoot) 
					{
						if (instance == null) 
						{
							instance = new CISystemCore();
						}
					}
				}

				return instance;
			}
		}

		#endregion
		
		#region Fields

		/// <summary>
		/// Start sets AutoReset to false and timer_Elapsed restarts the timer at its end, so ticks
		/// never overlap and each starts five seconds after the previous one finished.
		/// </summary>
		private Timer timer = new Timer();
		/// <summary>
		/// Top-level projects only, as returned by Project.GetTree; branches are reached through
		/// each project's BranchList.
		/// </summary>
		private List<Project> projects = new List<Project>();
		/// <summary>
		/// Maps the id of every project, including branches found recursively by IndexProjects, to
		/// the same in-memory instance held in the tree; lookups, the timer loop and status
		/// reconciliation all use this index.
		/// </summary>
		private Dictionary<int, Project> hashedProjects = new Dictionary<int, Project>();

		private List<CI.DAL.BuildServer> buildServers = new List<CI.DAL.BuildServer>();
		private object buildServersSyncRoot = new object();

		/// <summary>
		/// What a parent needs for its own build once its subprojects finish: the force type and
		/// user from the original Integrate call.
		/// </summary>
		struct IntegrationParams
		{
			public ForceType forceType;
			public string userName;
		}

		/// <summary>
		/// Keyed by parent project id; an entry lives from Integrate until the parent is built,
		/// aborted, failed by a subproject error, or no longer indexed.
		/// </summary>
		private Dictionary<int, IntegrationParams> integrationList = new Dictionary<int, IntegrationParams>();

		private object listsSyncRoot = new object();

		/// <summary>
		/// While false, every tick retries ReloadSettings and skips the rest of the tick if that
		/// fails.
		/// </summary>
		private bool settingsLoaded = false;
		/// <summary>
		/// Holds Settings.Default until ReloadSettings replaces it with the stored settings.
		/// </summary>
		private Settings settings = Settings.Default;

		/// <summary>
		/// Read at the end of timer_Elapsed to decide whether to restart the timer.
		/// </summary>
		private bool stopping = false;

		private ArtifactCleaner artifactCleaner = new ArtifactCleaner();

		#endregion

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().Module.Assembly.GetName().Name);

		public CISystemCore()
		{}
		
		#region Properties

		public List<Project> Projects
		{
			get
			{
				// Copies the list under the lock so callers can enumerate it while a reload runs;
				// the Project objects themselves are shared, not copied.
				List<Project> retVal;
				
				lock(listsSyncRoot) 
				{
					retVal = projects.ToList();
				}
				
				return retVal;
			}
		}

		#endregion
		
		#region Control methods

		public void Start()
		{
			stopping = false;

			try 
			{
				// A failure here is only logged; settingsLoaded stays false and the timer retries
				// the load on each tick.
				ReloadSettings();
				settingsLoaded = true;
			} 
			catch(Exception ex) 
			{
				if (log.IsErrorEnabled) 
				{
					log.Error("Exception caught when loading system settings", ex);
				}
			}

			timer.Interval = 5000;
			timer.AutoReset = false;
			timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
			timer.Start();

			if (log.IsInfoEnabled) 
			{
				log.Info("CISystem core started");
			}

			License.License license = LicenseManager.GetLicense();

			try
			{
				// For a trial license, reads CISystem.hash from the entry assembly's folder, XORs
				// each byte with a fixed key, parses the text as an invariant-culture date, and
				// fails if that date is more than 60 days away from now in either direction.
				if (license.type == LicenseType.TRIAL)
				{
					string path = Path.GetDirectoryName(new Uri(Assembly.GetEntryAssembly().GetName().CodeBase).LocalPath);

					using (FileStream fstream = new FileStream(Path.Combine(path, "CISystem.hash"), FileMode.Open))
					{
						using (BinaryReader reader = new BinaryReader(fstream))
						{
							byte[] b = reader.ReadBytes((int)fstream.Length);

							// decrypting
							for (int i = 0; i < b.Length; i++)
							{
								b[i] ^= 0x57;
							}

							string date = Encoding.UTF8.GetString(b.ToArray());
							DateTime exp = DateTime.Parse(date, CultureInfo.InvariantCulture);

							if (Math.Abs((exp - DateTime.Now).TotalDays) > 60)
							{
								throw new ApplicationException();
							}
						}
					}
				}
			}
			catch
			{
				if (log.IsErrorEnabled) 
				{
					log.Error("Your trial period is over. Please purchase the full version now in order to continue using the product.");
				}

				throw new ApplicationException("Your trial period is over. Please purchase the full version now in order to continue using the product.");
			}
		}

		public void Stop()
		{
			// Set before the timer stops so that a tick already running does not restart it at its
			// end.
			stopping = true;
			timer.Stop();
			// Each Start adds the handler, so Stop removes it.
			timer.Elapsed -= new ElapsedEventHandler(timer_Elapsed);

			if (log.IsInfoEnabled) 
			{
				log.Info("CISystem core stopped");
			}
		}

		#endregion
				
		#region Integration methods

		/// <summary>
		/// Covers branches too, since the index holds them; returns null for an unknown id.
		/// </summary>
		public Project GetProject(int projectId)
		{
			Project retVal;
			
			lock(listsSyncRoot) 
			{
				if (hashedProjects.ContainsKey(projectId))
				{
					retVal = hashedProjects[projectId];
				}
				else
				{
					retVal = null;
				}
			}
			
			return retVal;
		}

		/// <summary>
		/// Returns the first server with that id, or null.
		/// </summary>
		public CI.DAL.BuildServer GetBuildServer(int serverId)
		{
			CI.DAL.BuildServer buildServer;
			
			lock(listsSyncRoot) 
			{
				buildServer = buildServers.Where(bs => bs.ServerId == serverId).FirstOrDefault();
			}
			
			return buildServer;
		}

		internal BuildServerClient GetBuildServerClient(string url, bool streaming)
		{
			// The string picks a named client endpoint configuration; the address is then replaced
			// with the given URL. The caller must Close the client or Abort it after a failure.
			BuildServerClient buildServerClient = new BuildServerClient(streaming ? "Streamed_IBuildServer" : "Default_IBuildServer");
            buildServerClient.Endpoint.Address = new EndpointAddress(url);

            return buildServerClient;
		}

		/// <summary>
		/// Returns null when the id is not in the loaded server list; otherwise connects to the
		/// streaming or the plain URL to match the binding.
		/// </summary>
		internal BuildServerClient GetBuildServerClient(int serverId, bool streaming)
		{
			CI.DAL.BuildServer buildServer;

			lock(listsSyncRoot) 
			{
				buildServer = buildServers.Where(bs => bs.ServerId == serverId).FirstOrDefault();
			}
			
			if (buildServer  == null)
			{
				return null;
			}
			
			return GetBuildServerClient(streaming ? buildServer.StreamingUrl : buildServer.Url, streaming);
		}

		/// <summary>
		/// The status starts as NotAvailable, becomes Idle once any server answers, and becomes
		/// Working if any server reports a build. For example, with three servers where one is
		/// busy, one is idle and one fails, the result is Working with WorkingBuildServers 1. With
		/// no servers it stays NotAvailable.
		/// </summary>
		public CISystemStatus GetStatus()
		{
			CISystemStatus status = new CISystemStatus();
			status.BuildServers = buildServers.Count;
			status.Status = CISystemStatus.CISystemStatusEnum.NotAvailable;

			int[] ids = null;

			lock(listsSyncRoot) 
			{
				ids = buildServers.Select(bs => bs.ServerId).ToArray();
			}

			// buildServersSyncRoot serialises all calls to the build servers. This status query
			// waits for any running CheckProjectStatuses pass.
			lock(buildServersSyncRoot)
			{
				foreach (int serverId in ids)
				{
					BuildServerClient client = GetBuildServerClient(serverId, false);

					if (client != null)
					{
						try
						{
							if (client.IsBuildInProgress())
							{
								++status.WorkingBuildServers;
							}
							status.Status = CISystemStatus.CISystemStatusEnum.Idle;
							client.Close();
						}
						catch
						{
                            // Abort rather than Close, since a faulted WCF channel cannot be
                            // closed normally.
                            client.Abort();
						}
					}
				}
			}

			if (status.WorkingBuildServers != 0)
			{
				status.Status = CISystemStatus.CISystemStatusEnum.Working;
			}

			return status;
		}

		/// <summary>
		/// An unforced call is ignored unless the project is flagged to integrate on change, or is
		/// enabled with a schedule other than Unscheduled.
		/// </summary>
		public void Integrate(Project project, ForceType force, string userName)
		{
			if (force == ForceType.None) 
			{
				if ((project.IntegrateWithChange == false) && 
				    (project.IntegrationEnabled == false || project.IntegrationType == IntegrationType.Unscheduled)) 
				{
					return;
				}
			}

			IntegrationStatus status;
			status = Enum<IntegrationStatus>.Parse(project.IntegrationStatus);
			// A project already queued or building is not queued again.
			if ((status == IntegrationStatus.Integrating) || 
				(status == IntegrationStatus.BuildQueued))
			{
				return;
			}

			// Keeps the status from before queuing so that an abort or a subproject failure can
			// restore it.
			project.InitialStatus = project.IntegrationStatus;
			project.IntegrationStatus = IntegrationStatus.BuildQueued.ToString();

			Project.SaveStatus(project);

			// A parent is not sent to a server here. It is recorded in integrationList, and
			// CheckIntegratedSubprojects builds it after its subprojects finish.
			if (project.SubProjectList.Count > 0)
			{
				lock (listsSyncRoot)
				{
					integrationList.Add(project.ProjectId, new IntegrationParams { forceType = force, userName = userName });
				}

				project.SubProjectList.ForEach(sp => { 
					// A manual force carries down to every subproject; any other force becomes
					// None, so each subproject is queued only if its own settings allow.
					Integrate(sp, force == ForceType.Manual ? force : ForceType.None, userName); 
				});
				return;
			}

			Build(project, force, userName);
		}
		
		private void Build(Project project, ForceType force, string userName)
		{
			BuildServerClient buildServerClient;
			// When the server id is not in the loaded list, no client exists and nothing is sent.
			buildServerClient = GetBuildServerClient(project.BuildServerId, false);
			if (buildServerClient != null)
			{
				try 
				{
					// Reloads the project from the database so the build server gets current data;
					// the in-memory indexed instance stays the one the catch below reschedules.
					Project storedProject = Project.GetProject(project.ProjectId);
					BuildSettings buildSettings = BuildSettings.GetLast(project.ProjectId);
					
					IntegrationHistory lastIntegrationResult = null;
					lastIntegrationResult = IntegrationHistory.GetLast(project.ProjectId);
					buildServerClient.QueueProject(storedProject, buildSettings, lastIntegrationResult, force, userName, settings.AbortOnSubProjectError, settings.FailOnSubProjectError);

					if (log.IsInfoEnabled) 
					{
						log.InfoFormat("Started integration of project {0}", project.Name);
					}

					buildServerClient.Close();
				}
				catch(Exception ex)
				{
					if (log.IsErrorEnabled) 
					{
						log.Error(string.Format("Exception caught when starting integration of project {0}", project.Name), ex);
					}
                    buildServerClient.Abort();

					// On failure the next scheduled attempt is set and persisted along with the
					// status.
					SetNextIntegrationTime(project);

					Project.SaveStatus(project);
				}
			}
		}

		public void AbortIntegration(Project project, string userName)
		{
			IntegrationStatus status;
			status = Enum<IntegrationStatus>.Parse(project.IntegrationStatus);
			if ((status == IntegrationStatus.Integrating) || 
				(status == IntegrationStatus.BuildQueued))
			{
				// True when the project is a parent still waiting locally for its subprojects, so
				// no server has it yet.
				bool subProjectAborted = false;
				lock(listsSyncRoot)
				{
					if (integrationList.ContainsKey(project.ProjectId))
					{
						subProjectAborted = true;
						integrationList.Remove(project.ProjectId);
					}
				}

				if (subProjectAborted)
				{
					// Only the parent's entry is removed; subprojects already queued are not
					// aborted by this branch.
					project.IntegrationStatus = settings.FailOnSubProjectError ? IntegrationStatus.FatalError.ToString() : project.InitialStatus;

					SetNextIntegrationTime(project);

					Project.SaveStatus(project);
					return;
				}

				BuildServerClient buildServerClient;
				buildServerClient = GetBuildServerClient(project.BuildServerId, false);
				if (buildServerClient != null)
				{
					try 
					{
						// Only asks the server to stop; this method does not change the project's
						// status.
						buildServerClient.AbortBuild(project);

						if (log.IsInfoEnabled) 
						{
							log.InfoFormat("Aborting integration of project {0}", project.Name);
						}

						buildServerClient.Close();
					}
					catch(Exception ex)
					{
						if (log.IsErrorEnabled) 
						{
							log.Error(string.Format("Exception caught when aborting integration of project {0}", project.Name), ex);
						}
                        buildServerClient.Abort();
					}
				}
			}
		}

		private void CheckIntegratedSubprojects()
		{
			int[] projectIds = null;
			lock(listsSyncRoot)
			{
				// Takes a copy of the keys so that entries can be removed inside the loop.
				projectIds = integrationList.Keys.ToArray();
			}
			foreach (int projectId in projectIds)
			{
				Project project = GetProject(projectId);
				// The entry is dropped when its project is no longer indexed, for example after a
				// reload.
				if (project == null)
				{
					lock(listsSyncRoot)
					{
						integrationList.Remove(projectId);
					}
					continue;
				}

				// checking failed sub projects
				int subProjectErrorCount = project.SubProjectList
					.Where(sp => sp.IntegrationStatus == IntegrationStatus.FatalError.ToString())
					.Count();

				// With AbortOnSubProjectError off, a failed subproject does not stop the parent,
				// which is built once nothing is queued.
				if (subProjectErrorCount != 0 && settings.AbortOnSubProjectError)
				{
					if (log.IsInfoEnabled) 
					{
						log.InfoFormat("Subproject error when integrating project {0}", project.Name);
					}

					project.IntegrationStatus = settings.FailOnSubProjectError ? 
						IntegrationStatus.FatalError.ToString() : 
						project.InitialStatus;

					lock(listsSyncRoot)
					{
						integrationList.Remove(projectId);
					}

					SetNextIntegrationTime(project);
					Project.SaveStatus(project);
					continue;
				}

				int queuedSubProjectCount = project.SubProjectList
					.Where(sp => sp.IntegrationStatus == IntegrationStatus.BuildQueued.ToString())
					.Count();

				// For example, with subproject statuses Success, BuildQueued and Success, the
				// parent waits; on a later tick where none is BuildQueued, it is built with the
				// stored parameters.
				if (queuedSubProjectCount == 0)
				{
					// all subprojects are built, so build this project
					IntegrationParams integrationParams;
					lock(listsSyncRoot)
					{
						integrationParams = integrationList[projectId];
						integrationList.Remove(projectId);
					}

					Build(project, integrationParams.forceType, integrationParams.userName);
				}
			}
		}

		private bool CheckNextIntegrationTime(Project project)
		{
			// Times are Unix seconds in UTC, matching TimeOfNextIntegration.
			int currentTime = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);
			IntegrationType type = project.IntegrationType;
			if (project.IntegrationEnabled == false)
			{
				type = IntegrationType.Unscheduled;
			}
			// Checked after the enabled flag, so integrate-on-change wins even for a disabled
			// project, and it is then treated as interval-scheduled.
			if (project.IntegrateWithChange)
			{
				type = IntegrationType.Interval;
			}

			switch (type)
			{
				case IntegrationType.Unscheduled:
					{
						return false;
					}
				case IntegrationType.Interval:
				case IntegrationType.Hourly:
				case IntegrationType.Daily:
					{
						// A strict comparison: a project is due only once the current second is
						// past the stored time.
						return (currentTime > project.TimeOfNextIntegration);
					}
				default:
					return false;
			}
		}

		private void SetNextIntegrationTime(Project project)
		{
			int currentTime = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);

			if (project.IntegrateWithChange)
			{
				// A change-triggered project runs 120 seconds from now.
				project.TimeOfNextIntegration = currentTime + 120;
				return;
			}

			// A disabled project keeps whatever time it had.
			if (project.IntegrationEnabled == false)
			{
				return;
			}

			if (project.IntegrationType == IntegrationType.Interval)
			{
				// IntegrationValue is in minutes here: a value of 15 at time t gives t + 900.
				project.TimeOfNextIntegration = currentTime + (project.IntegrationValue * 60);
				return;
			}
			if (project.IntegrationType == IntegrationType.Unscheduled)
			{
				// Zero marks no scheduled time.
				project.TimeOfNextIntegration = 0;
				return;
			}
			if (project.IntegrationType == IntegrationType.Daily)
			{
				// For Daily, IntegrationValue is the local hour, 0 to 23. The run is set for the
				// next time that hour begins: today if it is still ahead, else tomorrow. For
				// example, a value of 3 at 10:00 on the 10th gives 03:00 local on the 11th, and at
				// 01:00 it gives 03:00 on the 10th. A value outside 0 to 23 makes the DateTime
				// constructor throw.
				DateTime nextTime = UnixDateTime.SecondsToDateTime(currentTime).ToLocalTime();
				nextTime = nextTime.AddDays(nextTime.Hour < project.IntegrationValue ? 0 : 1);
				nextTime = new DateTime(nextTime.Year, nextTime.Month, nextTime.Day, project.IntegrationValue, 0, 0, DateTimeKind.Local);
				project.TimeOfNextIntegration = UnixDateTime.DateTimeToSeconds(nextTime.ToUniversalTime());
				return;
			}

			// What is left is Hourly (the site's Periodically), whose value is in seconds.
			project.TimeOfNextIntegration = currentTime + project.IntegrationValue;
		}

		/// <summary>
		/// Runs for every project when the index is rebuilt. It only moves a stored time earlier,
		/// never later, so a shortened schedule takes effect while an earlier due time is kept. For
		/// example, with a 10-minute interval and a stored time one hour ahead, the time becomes
		/// now + 600 and is saved. A stored time five minutes ahead stays.
		/// </summary>
		private void ResetNextIntegrationTime(Project project)
		{
			int currentTime = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);
			bool updateDb = false;

			if (project.IntegrateWithChange)
			{
				if (project.TimeOfNextIntegration > (currentTime + 120))
				{
					project.TimeOfNextIntegration = currentTime + 120;
					// Saved at once here, since this branch returns before the shared save at the
					// end.
					Project.SaveStatus(project);
				}
				return;
			}

			if (project.IntegrationEnabled == false)
			{
				return;
			}

			if (project.IntegrationType == IntegrationType.Interval)
			{
				if (project.TimeOfNextIntegration > (currentTime + (project.IntegrationValue * 60)))
				{
					project.TimeOfNextIntegration = currentTime + (project.IntegrationValue * 60);
					updateDb = true;
				}
			}
			else if (project.IntegrationType == IntegrationType.Unscheduled)
			{
				if (project.TimeOfNextIntegration != 0)
				{
					project.TimeOfNextIntegration = 0;
					updateDb = true;
				}
			}
			else if (project.IntegrationType == IntegrationType.Daily)
			{
				// For Daily, only a future time is realigned to the next start of the configured
				// hour, today or tomorrow. A time already past stays, so the project runs on the
				// next tick.
				if (project.TimeOfNextIntegration > currentTime)
				{
					DateTime nextTime = UnixDateTime.SecondsToDateTime(currentTime).ToLocalTime();
					nextTime = nextTime.AddDays(nextTime.Hour < project.IntegrationValue ? 0 : 1);
					nextTime = new DateTime(nextTime.Year, nextTime.Month, nextTime.Day, project.IntegrationValue, 0, 0, DateTimeKind.Local);
					int integrationTime = UnixDateTime.DateTimeToSeconds(nextTime.ToUniversalTime());
					if (project.TimeOfNextIntegration != integrationTime)
					{
						project.TimeOfNextIntegration = integrationTime;
						updateDb = true;
					}
				}
			}
			else 
			{
				// What is left is Hourly (the site's Periodically), whose value is in seconds.
				if (project.TimeOfNextIntegration > (currentTime + project.IntegrationValue))
				{
					project.TimeOfNextIntegration = currentTime + project.IntegrationValue;
					updateDb = true;
				}
			}

			if (updateDb)
			{
				Project.SaveStatus(project);
			}
		}

		private void UpdateProjectStatus(Project project, string integrationStatus, int timeOfLastIntegration, string version)
		{
			bool changed = false;

			// A known status that differs from the current one replaces it; otherwise the status
			// falls back to InitialStatus when the two differ.
			if (Enum<IntegrationStatus>.Parse(integrationStatus) != IntegrationStatus.Unknown &&
				project.IntegrationStatus != integrationStatus)
			{
				project.IntegrationStatus = integrationStatus;
				changed = true;
			}
			else if (project.IntegrationStatus != project.InitialStatus)
			{
				project.IntegrationStatus = project.InitialStatus;
				changed = true;
			}

			IntegrationStatus newStatus = Enum<IntegrationStatus>.Parse(project.IntegrationStatus);
			bool available = newStatus != IntegrationStatus.Integrating && 
				newStatus != IntegrationStatus.BuildQueued;

			if (changed)
			{
				// Once the project is no longer queued or building, the change trigger and
				// SettingsChanged flag are cleared and the next run is scheduled from now.
				if (available)
				{
					project.IntegrateWithChange = false;
				
					project.SettingsChanged = false;

					SetNextIntegrationTime(project);
				}
			}
			
			if (project.TimeOfLastIntegration != timeOfLastIntegration)
			{
				project.TimeOfLastIntegration = timeOfLastIntegration;
				changed = true;
			}

			// The version is merged through VersionPrototype only when the project has settled and
			// a version was reported.
			if (available && !string.IsNullOrEmpty(version) && (project.Version != version))
			{
				project.Version = project.VersionPrototype.SetVersion(project.Version, version);
				changed = true;
			}

			// All changes are persisted in a single save.
			if (changed)
			{
				Project.SaveStatus(project);
			}
		}

		private void CheckProjectStatuses()
		{
			List<int> projectIdList = new List<int>();
			List<int> unansweredServerIds = new List<int>();
			int[] ids = null;
			lock(listsSyncRoot) 
			{
				ids = buildServers.Select(bs => bs.ServerId).ToArray();
			}

			foreach (int serverId in ids)
			{
				try 
				{
					// Polls are serialised with GetStatus and with each other through this lock.
					lock(buildServersSyncRoot) 
					{
						BuildServerClient buildServerClient = GetBuildServerClient(serverId, false);

						if (buildServerClient != null)
						{
							try
							{
								// Collects the ids every server still holds, so projects missing
								// from all the servers that answered can be treated as orphaned below.
								projectIdList.AddRange(buildServerClient.GetQueuedProjectList());
								buildServerClient.Close();
							}
							catch (Exception ex)
							{
								buildServerClient.Abort();
								
								// Rethrown so that the outer catch marks this server as
								// unanswered.
								throw ex;
							}
						}
					}

				}
				catch(Exception ex) 
				{
					// Projects on this server are then left alone by the reset below.
					unansweredServerIds.Add(serverId);

					if (log.IsErrorEnabled) 
					{
						log.Error("Exception caught when updating projects statuses", ex);
					}
				}
			}

			lock(listsSyncRoot) 
			{
				foreach (Project project in hashedProjects.Values)
				{
					// A parent waiting in integrationList is queued locally only, so it must not
					// be reset here even though no server lists it. Nor is a project whose
					// server did not answer this pass: it may still be building there.
					if (!projectIdList.Contains(project.ProjectId) && 
						!integrationList.ContainsKey(project.ProjectId) &&
						!unansweredServerIds.Contains(project.BuildServerId))
					{
						IntegrationStatus currentStatus = Enum<IntegrationStatus>.Parse(project.IntegrationStatus);
						if (currentStatus == IntegrationStatus.Integrating ||
							currentStatus == IntegrationStatus.BuildQueued)
						{
							IntegrationHistory lastIntegration = IntegrationHistory.GetLast(project.ProjectId);
							// Falls back to the last recorded result's status, or FatalError when
							// the project has no history.
							project.IntegrationStatus = lastIntegration != null ? lastIntegration.IntegrationStatus : IntegrationStatus.FatalError.ToString();

							if (log.IsInfoEnabled) 
							{
								log.InfoFormat("Reseting integration status for project {0}", project.Name);
							}

							Project.SaveStatus(project);
						}
					}
				}
			}
		}

		#endregion
		
		#region Settings related methods

		/// <summary>
		/// Recurses into branches so that they are indexed and their schedules reset as well. The
		/// caller must hold listsSyncRoot.
		/// </summary>
		private void IndexProjects(List<Project> projects)
		{
			foreach(Project project in projects)
			{
				hashedProjects.Add(project.ProjectId, project);
				ResetNextIntegrationTime(project);
				IndexProjects(project.BranchList);
			}
		}
		
		public void ReloadSettings()
		{
			lock(listsSyncRoot) 
			{
				// Clears the shared collections before refilling them, so no stale project or
				// server survives a reload.
				DropLists();

				projects = Project.GetTree();
				// Projects takes listsSyncRoot again; Monitor locks are reentrant on the same
				// thread, so this does not block.
				IndexProjects(Projects);

				buildServers = CI.DAL.BuildServer.GetList();

				settings = Settings.GetLast();

				License.License license = LicenseManager.GetLicense();
				// Evaluation and trial licenses allow one build server, and a server license
				// allows license.count servers. Going over the limit drops all projects and
				// servers, leaving the loop with nothing to schedule or poll. The settings
				// themselves are kept.
				if (license.type == LicenseType.EVALUATION || license.type == LicenseType.TRIAL)
				{
					if (buildServers.Count > 1)
					{
						if (log.IsWarnEnabled) 
						{
							log.Warn("License conditions violation detected!");
						}
						DropLists();
					}
				}
				else if (license.type == LicenseType.SERVER)
				{
					if (buildServers.Count > license.count)
					{
						if (log.IsWarnEnabled) 
						{
							log.Warn("License conditions violation detected!");
						}
						DropLists();
					}
				}
				else
				{
					if (log.IsInfoEnabled) 
					{
						log.Info("Settings reloaded");
					}
				}
			}
		}
			
		/// <summary>
		/// Takes no lock itself; ReloadSettings calls it while holding listsSyncRoot.
		/// </summary>
		public void DropLists()
		{
			if (log.IsInfoEnabled) 
			{
				log.Info("Settings dropped");
			}

			projects.Clear();
			hashedProjects.Clear();
			buildServers.Clear();
		}
		
		#endregion

		#region IntegrationHistory related methods

		/// <summary>
		/// An EndTime of zero marks a build that has started but not finished. Only finished
		/// results are stored in history, while both kinds update the project's status.
		/// </summary>
		public void SetBuildResult(IntegrationHistory result)
		{
			if (result == null)
			{
				return;		
			}

			if (result.EndTime != 0)
			{
				if (result.IntegrationDependencies == null)
				{
					result.IntegrationDependencies = new IntegrationDependency[0];
				}
				List<IntegrationDependency> dependencies = new List<IntegrationDependency>();
				// Only dependencies whose project and version have a recorded result are kept,
				// each linked to that result's history id.
				foreach(IntegrationDependency dep in result.IntegrationDependencies)
				{
					IntegrationHistory dependentHistory = IntegrationHistory.GetResult(dep.ProjectId, dep.Version);
					if (dependentHistory != null)
					{
						dep.DependentHistoryId = dependentHistory.HistoryId;
						dependencies.Add(dep);
					}
				}
				result.IntegrationDependencies = dependencies.ToArray();
				IntegrationHistory.Add(result);
			}
	
			lock(listsSyncRoot) 
			{
				// For an unknown project, a finished result is still stored, but no status
				// changes.
				Project currentProject = GetProject(result.ProjectId);
				if (currentProject == null)
				{
					return;
				}
				if (result.EndTime != 0)
				{
					bool isSuccessfulIntegration = Enum<IntegrationStatus>.Parse(result.IntegrationStatus) == IntegrationStatus.Success;
					// The version is passed on only for a successful build, so a failed build
					// never changes the project's version.
					UpdateProjectStatus(currentProject, result.IntegrationStatus, result.StartTime, isSuccessfulIntegration ? result.Version : string.Empty);
				}
				else
				{
					// A build that has just started restores InitialStatus and records its start
					// time as the last integration time.
					UpdateProjectStatus(currentProject, currentProject.InitialStatus, result.StartTime, string.Empty);
				}
			}
		}

		public string GetLatestAvailableVersion(int projectId)
		{
			IntegrationHistory integrationResult = IntegrationHistory.GetLastNotDeleted(projectId);
			return integrationResult.Version;
		}

		#endregion

		#region Artifact methods

		public void DeleteArtifacts(int integrationHistoryId, string userName)
		{
			IntegrationHistory integrationResult = IntegrationHistory.GetResult(integrationHistoryId);

			DeleteArtifacts(integrationResult, userName);
		}

		/// <summary>
		/// The record is marked deleted and unlocked, and saved, before the server is contacted. A
		/// server failure is swallowed, so the record stays marked deleted.
		/// </summary>
		public void DeleteArtifacts(IntegrationHistory integrationResult, string userName)
		{
			Project project = GetProject(integrationResult.ProjectId);

			if (log.IsInfoEnabled) 
			{
				log.InfoFormat("deleting build artifacts of project {0}, version {1}", project.Name, integrationResult.Version);
			}

			integrationResult.IsLocked = false;
			integrationResult.IsDeleted = true;
			IntegrationHistory.SaveChanges(integrationResult);

			BuildServerClient buildServerClient;
			buildServerClient = GetBuildServerClient(project.BuildServerId, false);
			if (buildServerClient != null)
			{
				try 
				{
					// Cleared before the call, so the build output is not sent to the server.
					integrationResult.BuildOutput = string.Empty;
					buildServerClient.DeleteArtifacts(project, integrationResult, userName);
					buildServerClient.Close();
				}
				catch(Exception)
				{
                    buildServerClient.Abort();
				}
			}
		}

		#endregion

		/// <summary>
		/// Each step is caught on its own, so one failure does not skip the steps after it.
		/// </summary>
		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (!settingsLoaded) 
			{
				try 
				{
					ReloadSettings();
					settingsLoaded = true;
				} 
				catch(Exception ex) 
				{
					if (log.IsErrorEnabled) 
					{
						log.Error("Exception caught when loading system settings", ex);
					}
					return;
				}
			}

			// When the global flag is off, no project is scheduled, but statuses are still
			// reconciled and artifacts cleaned.
			if (settings.IntegrationEnabled) 
			{
				try 
				{
					// Iterates a copy taken under the lock, since ReloadSettings on another thread
					// can change the dictionary during this loop.
					Project[] dueProjects;
					lock(listsSyncRoot) 
					{
						dueProjects = hashedProjects.Values.ToArray();
					}
					foreach (Project project in dueProjects) 
					{
						if (CheckNextIntegrationTime(project))
						{
							Integrate(project, ForceType.None, string.Empty);
						}
					}
				} 
				catch(Exception ex) 
				{
					if (log.IsErrorEnabled) 
					{
						log.Error("Exception caught when checking projects integration statuses", ex);
					}
				}
			}

			try 
			{
				CheckProjectStatuses();
			} 
			catch(Exception ex) 
			{
				if (log.IsErrorEnabled) 
				{
					log.Error("Exception caught when updating projects statuses", ex);
				}
			}

			try 
			{
				CheckIntegratedSubprojects();
			} 
			catch(Exception ex) 
			{
				if (log.IsErrorEnabled) 
				{
					log.Error("Exception caught when checking integrated subprojects", ex);
				}
			}

			try 
			{
				artifactCleaner.Clean();
			} 
			catch(Exception ex) 
			{
				if (log.IsErrorEnabled) 
				{
					log.Error("Exception caught when cleaning old build artifacts", ex);
				}
			}

			// Restarts the one-shot timer, so the next tick comes five seconds after this one
			// ends.
			if (!stopping)
			{
				timer.Start();
			}
		}
	}
}
