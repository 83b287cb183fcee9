/*
 * Drives the installed service through its contract while seeding rows straight into its database
 * through the fixture, then calling ReloadSettings so the service picks them up. All tests share
 * one fixture, so one running service, one database and one FakeBuildServer whose recorded calls
 * and queue outlive each test. The fake only answers inside a using block around its Open; outside
 * one, the service's polls find no build server. Tests that change shared state (settings, an
 * extra build server, a project left queued on the fake) put it back at their end or in a finally
 * block. Timing is handled by polling the database or the fake's counters rather than by fixed
 * sleeps alone.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using CI;
using CI.CISystem;
using CI.DAL;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The CI service (CICISystem) as installed and started under mono-service, through its contract.
	/// </summary>
	[Collection("CI service")]
	public class CIServiceTests : IClassFixture<CIServiceFixture>
	{
		/// <summary>
		/// The text the service prints when it refuses to start; checked in both refused services'
		/// output and missing from the fixture service's log.
		/// </summary>
		private const string TrialMessage = "Your trial period is over. Please purchase the full version now in order to continue using the product.";

		/// <summary>
		/// Created once for the whole class by xUnit, so every test sees the same service and the
		/// same FakeBuildServer.Calls list.
		/// </summary>
		private readonly CIServiceFixture service;

		public CIServiceTests(CIServiceFixture service)
		{
			this.service = service;
		}

		/// <summary>
		/// Seconds as UnixDateTime counts them, the unit of StartTime and TimeOfNextIntegration, so
		/// expressions like Now - 100 mean one hundred seconds ago.
		/// </summary>
		private static int Now
		{
			get { return UnixDateTime.DateTimeToSeconds(DateTime.UtcNow); }
		}

		/// <summary>
		/// Appends eight hex digits of a new Guid, e.g. "main-" plus eight characters, so projects
		/// of different tests never share a name in the shared database.
		/// </summary>
		private static string Unique(string name)
		{
			return name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		private static void Reload()
		{
			// Rows written through the fixture stay unseen by the service until this call; it
			// signs in with the default admin credentials.
			ServiceClient.Call(c => c.ReloadSettings());
		}

		/// <summary>
		/// Waits until the condition holds; a wait that runs out shows the end of the service's log.
		/// </summary>
		private void WaitUntil(Func<bool> condition, int seconds = 60)
		{
			// The deadline is taken from UTC, so a local clock shift during the wait does not move
			// it.
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			// The condition is checked before the deadline, so one that already holds returns at
			// once with no sleep.
			while (!condition())
			{
				if (DateTime.UtcNow > end)
				{
					string log = service.Log;
					// Only the last 8000 characters are shown; Math.Max keeps the start at 0 for a
					// shorter log. Assert.Fail throws, which ends the loop.
					Assert.Fail("Waited " + seconds + " s at " + DateTime.Now.ToString("HH:mm:ss") + ". The end of the service's log:\n" + log.Substring(Math.Max(0, log.Length - 8000)));
				}
				Thread.Sleep(250);
			}
		}

		/// <summary>
		/// Waits until the scheduler has begun a pass after now and has had time to end it.
		/// </summary>
		private void WaitForSchedulerPass()
		{
			// The count is taken before waiting, so only a pass that begins after this call
			// satisfies the wait.
			int polls = service.BuildServer.Polls;
			WaitUntil(() => service.BuildServer.Polls > polls);
			// The second is the time allowed for that pass to finish; nothing signals its end.
			Thread.Sleep(1000);
		}

		private static string FaultReason(Action call)
		{
			// ThrowsAny also accepts subclasses such as FaultException<T>; Message carries the
			// reason text the service sent, e.g. "Incorrect login".
			return Assert.ThrowsAny<FaultException>(call).Message;
		}

		/// <summary>
		/// The service's files without the trial marker, in a folder of their own.
		/// </summary>
		private string CopyService(string name)
		{
			// A subfolder of the fixture's folder, so the fixture's Dispose removes it with the
			// rest.
			string folder = Path.Combine(service.Folder, name);
			Directory.CreateDirectory(folder);
			// Directory.GetFiles is not recursive and the filter keeps only .dll, .exe and .config
			// files, so the CISystem.hash marker, users.xml, logs and lock file are left behind.
			foreach (string file in Directory.GetFiles(service.Folder).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")))
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			return folder;
		}

		[Fact]
		public void StartsOnlyWithinTheTrial()
		{
			string noMarker = CopyService("no-marker");
			// A marker the configuration helper does not write.
			string empty = CopyService("empty");
			// A zero-byte file under the marker's name.
			File.WriteAllBytes(Path.Combine(empty, "CISystem.hash"), new byte[0]);

			// Both are started together so their waits overlap; each gets a lock file in its own
			// folder.
			MonoService[] starts = { MonoService.Start(noMarker), MonoService.Start(empty) };
			foreach (MonoService start in starts)
			{
				// The output is the failure message, so a service that kept running shows what it
				// printed.
				Assert.True(start.WaitForExit(60), start.Output);
				Assert.NotEqual(0, start.ExitCode);
				Assert.Contains(TrialMessage, start.Output);
			}

			// The fixture's service, started just after the configuration helper wrote the marker.
			Assert.Contains("CISystem core started", service.Log);
			Assert.DoesNotContain(TrialMessage, service.Log);
			// A null userName sends no credential headers; the status still answers and counts the
			// one build server in the fixture's database.
			Assert.Equal(1, ServiceClient.Call(c => c.GetStatus(), null).BuildServers);
		}

		[Fact]
		public void SecondBuildServerUnderTheTrialEmptiesTheListsWithTheLicenceWarning()
		{
			Project project = service.AddProject(Unique("licence"));
			// Different ports from the fake; nothing ever listens for this server.
			var second = new CI.DAL.BuildServer { Name = "second", Url = "net.tcp://127.0.0.1:25602/CISystem/BuildServerWCF", StreamingUrl = "net.tcp://127.0.0.1:25612/CISystem/BuildServerWCF", ArtifactsSharePath = service.Folder };
			service.Db(conn => CI.DAL.BuildServer.Add(second, conn));
			try
			{
				// After this reload the service knows two build servers.
				Reload();

				// With two build servers under the trial the project list comes back empty even
				// for admin.
				Assert.Empty(ServiceClient.Call(c => c.GetProjectList(false)));
				CISystemStatus status = ServiceClient.Call(c => c.GetStatus(), null);
				Assert.Equal(0, status.BuildServers);
				Assert.Equal(CISystemStatus.CISystemStatusEnum.NotAvailable, status.Status);
				Assert.Contains("License conditions violation detected!", service.Log);
			}
			finally
			{
				// Runs even when an assertion failed, so later tests again see exactly one build
				// server.
				service.Db(conn => CI.DAL.BuildServer.Remove(second, conn));
				Reload();
			}
			// Once restored, this test's project is listed again, showing the empty lists came
			// from the second server.
			Assert.Contains(ServiceClient.Call(c => c.GetProjectList(false)), p => p.ProjectId == project.ProjectId);
		}

		[Fact]
		public void ValidateUserHandsOutASessionThatLaterCallsUseUntilItIsInvalidated()
		{
			// A wrong password faults with the same reason as missing credentials below.
			Assert.Equal("Incorrect login", FaultReason(() => ServiceClient.Call(c => c.ValidateUser(), "admin", "wrong")));
			Assert.Equal("Incorrect login", FaultReason(() => ServiceClient.Call(c => c.GetProjectList(true), null)));

			// Default admin/admin headers; the returned string is the session.
			string session = ServiceClient.Call(c => c.ValidateUser());
			// Throws, failing the test, when the session is not in Guid form.
			Guid.Parse(session);
			// Only the session header is sent, and ValidateUser hands back the same session.
			Assert.Equal(session, ServiceClient.Call(c => c.ValidateUser(), null, null, session));
			ServiceClient.Call(c => c.GetProjectList(true), null, null, session);

			ServiceClient.Call(c => c.InvalidateSession(), null, null, session);

			Assert.Equal("Incorrect login", FaultReason(() => ServiceClient.Call(c => c.GetProjectList(true), null, null, session)));
		}

		[Fact]
		public void GetStatusIsNotAvailableUntilTheBuildServerAnswersThenIdleOrWorking()
		{
			// No fake is open yet, so the one configured server does not answer and the status is
			// NotAvailable.
			CISystemStatus status = ServiceClient.Call(c => c.GetStatus(), null);
			Assert.Equal(CISystemStatus.CISystemStatusEnum.NotAvailable, status.Status);
			Assert.Equal(1, status.BuildServers);

			// Disposing the returned host stops the fake listening again.
			using (service.BuildServer.Open())
			{
				Assert.Equal(CISystemStatus.CISystemStatusEnum.Idle, ServiceClient.Call(c => c.GetStatus(), null).Status);
				// The field is volatile because IsBuildInProgress reads it on a service-call
				// thread.
				service.BuildServer.BuildInProgress = true;
				try
				{
					status = ServiceClient.Call(c => c.GetStatus(), null);
				}
				finally
				{
					// Reset in finally so the shared fake does not report a build to later tests.
					service.BuildServer.BuildInProgress = false;
				}
			}
			// Asserted after the host closed; the status was captured while it was open.
			Assert.Equal(CISystemStatus.CISystemStatusEnum.Working, status.Status);
			Assert.Equal(1, status.WorkingBuildServers);
		}

		[Fact]
		public void ProjectListsShowTheMainOrAllProjectsButNoOtherUsersPrivateOnes()
		{
			Project main = service.AddProject(Unique("main"));
			Project sub = service.AddProject(Unique("sub"), p => p.IsMain = false);
			Project mine = service.AddProject(Unique("private"), p => p.PrivateForUser = "other");
			service.Db(conn => Project.SetSubProjects(main, new[] { sub }, conn));
			// CreateBranch copies the stored main project with the "-b1" suffix and returns the
			// branch.
			Project branch = service.Db(conn => Project.CreateBranch(Project.GetProject(main.ProjectId, conn), "-b1", conn));
			// Before the reload the new main project is not listed, since the service answers from
			// the settings it loaded.
			Assert.DoesNotContain(ServiceClient.Call(c => c.GetProjectList(false)), p => p.ProjectId == main.ProjectId);

			Reload();

			// true asks for main projects only.
			Project[] onlyMain = ServiceClient.Call(c => c.GetProjectList(true));
			Assert.Contains(onlyMain, p => p.ProjectId == main.ProjectId);
			Assert.DoesNotContain(onlyMain, p => p.ProjectId == sub.ProjectId);
			// In the main-only list a project carries no sub projects.
			Assert.Empty(onlyMain.Single(p => p.ProjectId == main.ProjectId).SubProjectList);
			Project[] all = ServiceClient.Call(c => c.GetProjectList(false));
			Assert.Contains(all, p => p.ProjectId == sub.ProjectId);
			// In the full list a main project comes before its sub project.
			Assert.True(Array.FindIndex(all, p => p.ProjectId == main.ProjectId) < Array.FindIndex(all, p => p.ProjectId == sub.ProjectId));
			Assert.DoesNotContain(all, p => p.ProjectId == mine.ProjectId);
			// The private project is listed for its own user, signed in as "other".
			Assert.Contains(ServiceClient.Call(c => c.GetProjectList(false), "other", "other"), p => p.ProjectId == mine.ProjectId);

			// false returns the tree with its sub projects and branches filled in; true returns
			// the project alone.
			Project tree = ServiceClient.Call(c => c.GetProject(main.ProjectId, false));
			Assert.Equal(new[] { sub.ProjectId }, tree.SubProjectList.Select(p => p.ProjectId));
			Assert.Equal(new[] { branch.ProjectId }, tree.BranchList.Select(p => p.ProjectId));
			Project flat = ServiceClient.Call(c => c.GetProject(main.ProjectId, true));
			Assert.Equal(main.Name, flat.Name);
			Assert.Empty(flat.SubProjectList);
			Assert.Empty(flat.BranchList);
			Assert.Equal(new[] { sub.ProjectId }, ServiceClient.Call(c => c.GetSubProjectList(main.ProjectId)).Select(p => p.ProjectId));
		}

		[Fact]
		public void IntegrateQueuesOnTheBuildServerAndAnAbortedProjectIsResetFromItsLastResult()
		{
			Project project = service.AddProject(Unique("integrate"));
			service.AddResult(project, "1.0.0.3", Now - 100, "Error");
			Reload();

			using (service.BuildServer.Open())
			{
				ServiceClient.Call(c => c.Integrate(project.ProjectId, ForceType.Manual));

				// Single also proves the project was queued exactly once.
				BuildServerCall queued = service.BuildServer.Calls.Single(c => c.Operation == "QueueProject" && c.ProjectId == project.ProjectId);
				Assert.Equal(ForceType.Manual, queued.Force);
				Assert.Equal("admin", queued.UserName);
				Assert.Equal("file:///repo", queued.BuildSettings.VersionControlUrl);
				Assert.Equal("1.0.0.3", queued.Result.Version);
				// Queuing leaves the stored InitialStatus as AddProject wrote it.
				Assert.Equal("Unknown", service.Read(project.ProjectId).InitialStatus);

				ServiceClient.Call(c => c.AbortIntegration(project.ProjectId));

				// The fake's AbortBuild also takes the project off its queue.
				Assert.Contains(service.BuildServer.Calls, c => c.Operation == "AbortBuild" && c.ProjectId == project.ProjectId);
				// The build server no longer holds it: the scheduler's pass resets it.
				WaitUntil(() => service.Read(project.ProjectId).IntegrationStatus == "Error");
			}
		}

		[Fact]
		public void IntegrateOnABuildServerThatDoesNotAnswerReschedulesTheProject()
		{
			// Interval 60 and a next time far ahead, so the scheduler does not start it by itself.
			Project project = service.AddProject(Unique("unanswered"), p => { p.IntegrationType = IntegrationType.Interval; p.IntegrationValue = 60; p.TimeOfNextIntegration = Now + 3000; });
			Reload();
			// The call starts just after a scheduler pass, so the pass that resets the project
			// comes after it: both write the project's row.
			int passes = service.UnansweredPasses;
			// A pass counts as unanswered when it logs its failed poll; no fake is open here.
			WaitUntil(() => service.UnansweredPasses > passes);
			// Gives that pass time to end before the Integrate call writes the row.
			Thread.Sleep(1000);

			ServiceClient.Call(c => c.Integrate(project.ProjectId, ForceType.Normal));

			// Rescheduled about 3600 seconds after the call; the 100-second range allows for time
			// passed between the call and the read.
			Assert.InRange(service.Read(project.ProjectId).TimeOfNextIntegration, Now + 3500, Now + 3600);
			// Once the build server answers without it, the scheduler's pass resets the queued
			// project; the new time stays.
			using (service.BuildServer.Open())
				WaitUntil(() => service.Read(project.ProjectId).IntegrationStatus == "FatalError");
			// Same range after the reset, so the reset kept the new time.
			Assert.InRange(service.Read(project.ProjectId).TimeOfNextIntegration, Now + 3500, Now + 3600);
		}

		[Fact]
		public void AProjectQueuedOnABuildServerThatBrieflyDoesNotAnswerStaysQueued()
		{
			Project project = service.AddProject(Unique("unreachable"));
			service.AddResult(project, "1.0.0.3", Now - 100, "Error");
			Reload();

			// The fake answers only for the Integrate call and stops answering when the using
			// block ends.
			using (service.BuildServer.Open())
				ServiceClient.Call(c => c.Integrate(project.ProjectId, ForceType.Manual));
			// The second failed poll begins after the first pass has ended.
			int passes = service.UnansweredPasses;
			// passes + 1 means two failed polls after the snapshot, so at least one whole pass ran
			// while the server was silent.
			WaitUntil(() => service.UnansweredPasses > passes + 1);

			Assert.Equal("BuildQueued", service.Read(project.ProjectId).IntegrationStatus);
			// Removes the project from the shared fake, so its queue no longer lists it when later
			// tests open it.
			service.BuildServer.Dequeue(project.ProjectId);
		}

		/// <summary>
		/// A daily schedule runs at the next start of its hour: a reload before that hour keeps it
		/// today.
		/// </summary>
		[Fact]
		public void DailyScheduleReloadedBeforeItsHourRunsToday()
		{
			// The hour that begins 30 to 90 minutes from now; from 22:30 on, that is tomorrow's.
			DateTime at = DateTime.Now.AddMinutes(90);
			// The next time is set before the chosen hour. E.g. at 14:10, at is 15:40, the value
			// is 15 and the expected time is 15:00 today.
			Project project = service.AddProject(Unique("daily"), p => { p.IntegrationType = IntegrationType.Daily; p.IntegrationValue = at.Hour; p.TimeOfNextIntegration = Now + 60; });
			Reload();

			// The hour is built in local time and turned into UTC seconds, the unit
			// TimeOfNextIntegration is stored in.
			DateTime hour = new DateTime(at.Year, at.Month, at.Day, at.Hour, 0, 0, DateTimeKind.Local);
			Assert.Equal(UnixDateTime.DateTimeToSeconds(hour.ToUniversalTime()), service.Read(project.ProjectId).TimeOfNextIntegration);
		}

		/// <summary>
		/// The site's Periodically (the service's Hourly) counts its value in seconds: a reload pulls
		/// a later time in to now + value, and a due project that could not start waits value seconds.
		/// </summary>
		[Fact]
		public void PeriodicScheduleCountsItsValueInSeconds()
		{
			// The next time is 3000 seconds ahead, later than now + 600, so the reload should pull
			// it in.
			Project waiting = service.AddProject(Unique("periodic"), p => { p.IntegrationType = IntegrationType.Periodically; p.IntegrationValue = 600; p.TimeOfNextIntegration = Now + 3000; });
			// Already due, but no fake is open, so it cannot start.
			Project due = service.AddProject(Unique("periodic-due"), p => { p.IntegrationType = IntegrationType.Periodically; p.IntegrationValue = 600; p.TimeOfNextIntegration = Now - 5; });
			Reload();

			// From Now + 580 up to Now + 600, allowing up to 20 seconds between the reload and
			// this read.
			Assert.InRange(service.Read(waiting.ProjectId).TimeOfNextIntegration, Now + 580, Now + 600);
			WaitUntil(() => service.Read(due.ProjectId).TimeOfNextIntegration > Now);
			// Moved about 600 seconds past the pass that found it due; the lower bound leaves 40
			// seconds for the wait and the read.
			Assert.InRange(service.Read(due.ProjectId).TimeOfNextIntegration, Now + 560, Now + 600);
		}

		[Fact]
		public void ParentWaitsUntilItsSubProjectReportsAndSetBuildResultRecordsTheResult()
		{
			Project parent = service.AddProject(Unique("parent"));
			Project sub = service.AddProject(Unique("child"), p => p.IsMain = false);
			service.Db(conn => Project.SetSubProjects(parent, new[] { sub }, conn));
			Reload();

			using (service.BuildServer.Open())
			{
				ServiceClient.Call(c => c.Integrate(parent.ProjectId, ForceType.Manual));

				// The sub project is queued first, with the parent's force.
				Assert.Contains(service.BuildServer.Calls, c => c.Operation == "QueueProject" && c.ProjectId == sub.ProjectId && c.Force == ForceType.Manual);
				Assert.Equal("BuildQueued", ServiceClient.Call(c => c.GetProject(parent.ProjectId, true)).IntegrationStatus);
				// A whole scheduler pass runs while the sub project is still queued.
				WaitForSchedulerPass();
				// The parent still has no call on the build server.
				Assert.DoesNotContain(service.BuildServer.Calls, c => c.ProjectId == parent.ProjectId);

				// A 10000-character output to check long outputs are stored whole.
				var result = new IntegrationHistory { ProjectId = sub.ProjectId, StartTime = Now - 30, EndTime = Now, IntegrationStatus = "Success", Version = "7.7.3.99", Revision = "99", BuildOutput = new string('x', 10000), UserName = "admin", Tag = "", IntegrationDependencies = new IntegrationDependency[0] };
				// A build server id the service does not know faults, and nothing is stored.
				Assert.Equal("service unavailable", FaultReason(() => ServiceClient.Call(c => c.SetBuildResult(result, service.BuildServerId + 100), null)));
				Assert.Null(service.Db(conn => IntegrationHistory.GetLast(sub.ProjectId, conn)));
				// Sent with no credential headers; the call is accepted on the build server id
				// alone.
				ServiceClient.Call(c => c.SetBuildResult(result, service.BuildServerId), null);
				// Without this the fake would keep reporting the finished sub project as queued.
				service.BuildServer.Dequeue(sub.ProjectId);

				IntegrationHistory stored = service.Db(conn => IntegrationHistory.GetLast(sub.ProjectId, conn));
				Assert.Equal(new object[] { "Success", "7.7.3.99", "99" }, new object[] { stored.IntegrationStatus, stored.Version, stored.Revision });
				// An output longer than the 8192 characters a reader takes by default.
				Assert.Equal(10000, service.Db(conn => IntegrationHistory.GetResult(stored.HistoryId, conn)).BuildOutput.Length);
				Project read = service.Read(sub.ProjectId);
				Assert.Equal("Success", read.IntegrationStatus);
				// Fixed and branch parts stay the project's; build and revision come from the build.
				Assert.Equal("1.0.3", read.Version);
				// The project's last integration time is the result's start, not its end.
				Assert.Equal(result.StartTime, read.TimeOfLastIntegration);

				// The parent is queued only on a pass after the sub project's result was recorded.
				WaitUntil(() => service.BuildServer.Calls.Any(c => c.Operation == "QueueProject" && c.ProjectId == parent.ProjectId));
				BuildServerCall queued = service.BuildServer.Calls.Single(c => c.ProjectId == parent.ProjectId);
				// The parent keeps the force and user of the original Integrate call.
				Assert.Equal(ForceType.Manual, queued.Force);
				Assert.Equal("admin", queued.UserName);
			}
		}

		[Fact]
		public void DeleteArtifactsMarksTheResultDeletedAndTheLatestAvailableVersionGoesBack()
		{
			Project project = service.AddProject(Unique("artifacts"));
			service.AddResult(project, "1.0.1.1", Now - 200);
			IntegrationHistory latest = service.AddResult(project, "1.0.2.2", Now - 100);
			// The newest result is locked before the reload.
			service.Db(conn => { latest.IsLocked = true; IntegrationHistory.SaveChanges(latest, conn); });
			Reload();

			using (service.BuildServer.Open())
			{
				// Called with no credentials; the newest result's version.
				Assert.Equal("1.0.2.2", ServiceClient.Call(c => c.GetLatestAvailableVersion(project.ProjectId, service.BuildServerId), null));

				ServiceClient.Call(c => c.DeleteArtifacts(latest.HistoryId));

				IntegrationHistory stored = service.Db(conn => IntegrationHistory.GetResult(latest.HistoryId, conn));
				Assert.True(stored.IsDeleted);
				// Deleting also clears the lock.
				Assert.False(stored.IsLocked);
				BuildServerCall deleted = service.BuildServer.Calls.Single(c => c.Operation == "DeleteArtifacts" && c.ProjectId == project.ProjectId);
				Assert.Equal(latest.HistoryId, deleted.Result.HistoryId);
				Assert.Equal("admin", deleted.UserName);
				// With the newest result deleted, the latest available version goes back to the
				// older one.
				Assert.Equal("1.0.1.1", ServiceClient.Call(c => c.GetLatestAvailableVersion(project.ProjectId, service.BuildServerId), null));
				// An unknown build server id faults here too.
				Assert.Equal("service unavailable", FaultReason(() => ServiceClient.Call(c => c.GetLatestAvailableVersion(project.ProjectId, service.BuildServerId + 100), null)));
			}
		}

		[Fact]
		public void DownloadArtifactsAsksTheProjectsBuildServerForTheRequestedVersion()
		{
			Project project = service.AddProject(Unique("download"));
			service.AddResult(project, "1.0.1.1", Now - 200);
			service.AddResult(project, "1.0.2.2", Now - 100);
			Reload();

			using (service.BuildServer.Open())
			{
				// Asks for the older of the two versions, with no credentials.
				ServiceClient.Call(c => c.DownloadArtifacts(project.ProjectId, "1.0.1.1", false, service.BuildServerId), null);

				Assert.Equal("1.0.1.1", service.BuildServer.Calls.Single(c => c.Operation == "DownloadArtifacts" && c.ProjectId == project.ProjectId).Version);
			}
		}

		[Fact]
		public void SchedulerIntegratesDueProjectsAndCleansOldSuccessfulResultsByTheGlobalOrProjectLimit()
		{
			// Overdue by 5 seconds, so the next pass with a build server answering should queue
			// it.
			Project due = service.AddProject(Unique("due"), p => { p.IntegrationType = IntegrationType.Interval; p.IntegrationValue = 60; p.TimeOfNextIntegration = Now - 5; });
			Project global = service.AddProject(Unique("global"));
			// A limit of 0: its old result must stay.
			Project never = service.AddProject(Unique("never"), p => p.DeleteArtifactsOlderThan = 0);
			// Its own limit of 60 seconds, so its 120-second-old result goes.
			Project own = service.AddProject(Unique("own"), p => p.DeleteArtifactsOlderThan = 60);
			// 7200 seconds old, over the global 3600, so it goes; the 60-second-old success stays.
			IntegrationHistory globalOld = service.AddResult(global, "1.0.1.1", Now - 7200);
			IntegrationHistory globalNew = service.AddResult(global, "1.0.2.2", Now - 60);
			// Old, but with status Error, so it stays.
			IntegrationHistory globalFailed = service.AddResult(global, "1.0.3.3", Now - 7200, "Error");
			IntegrationHistory neverOld = service.AddResult(never, "1.0.1.1", Now - 7200);
			IntegrationHistory ownOld = service.AddResult(own, "1.0.1.1", Now - 120);
			Reload();
			// Reads the stored row each time, not the object AddResult returned.
			Func<IntegrationHistory, bool> isDeleted = r => service.Db(conn => IntegrationHistory.GetResult(r.HistoryId, conn)).IsDeleted;

			// The global limit becomes 3600 seconds, which "global" (limit -1 from AddProject) is
			// expected to follow.
			service.Db(conn => Settings.Save(new Settings { AbortOnSubProjectError = true, FailOnSubProjectError = true, IntegrationEnabled = true, DeleteArtifactsOlderThan = 3600, Email = string.Empty }, conn));
			try
			{
				using (service.BuildServer.Open())
				{
					WaitUntil(() => isDeleted(globalOld) && isDeleted(ownOld) && service.BuildServer.Calls.Any(c => c.ProjectId == due.ProjectId));
					BuildServerCall queued = service.BuildServer.Calls.Single(c => c.ProjectId == due.ProjectId);
					// A scheduled start carries no force and an empty user name.
					Assert.Equal(ForceType.None, queued.Force);
					Assert.Equal(string.Empty, queued.UserName);
				}
			}
			finally
			{
				// Restored to 0 even on failure, so later tests see no global cleaning.
				service.Db(conn => Settings.Save(new Settings { AbortOnSubProjectError = true, FailOnSubProjectError = true, IntegrationEnabled = true, DeleteArtifactsOlderThan = 0, Email = string.Empty }, conn));
			}
			// Checked only after the deletions above were seen, so at least one cleaning pass has
			// run.
			Assert.False(isDeleted(globalNew));
			Assert.False(isDeleted(globalFailed));
			Assert.False(isDeleted(neverOld));
		}
	}
}
