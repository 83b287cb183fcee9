using System;
using System.Linq;
using CI;
using CI.DAL;
using CI.DAL.TaskSettings;
using Xunit;

namespace Tests
{
	/// <summary>
	/// In the "Database" collection with WebPagesTests, so xUnit never runs these alongside each
	/// other on the one shared test database.
	/// </summary>
	[Collection("Database")]
	public class DataLayerTests
	{
		/// <summary>
		/// Build times are stored in Unix seconds, so offsets below are in seconds: Now - 2 * 86400
		/// is two days ago.
		/// </summary>
		private static int Now
		{
			get { return UnixDateTime.DateTimeToSeconds(DateTime.UtcNow); }
		}

		private static BuildServer NewServer(string name)
		{
			var server = new BuildServer { Name = name, Url = "net.tcp://127.0.0.1:25601/", StreamingUrl = "net.tcp://127.0.0.1:25611/" };
			BuildServer.Add(server);
			return server;
		}

		/// <summary>
		/// DeleteArtifactsOlderThan = -1 makes the project follow the global setting, as
		/// OldSuccessfulResultsNobodyUsesAreToBeDeleted shows for its "global" project.
		/// </summary>
		private static Project NewProject(string name, string version = "1.0.0.0")
		{
			var project = new Project {
				Name = name, BussinessName = name, Version = version, VersionPrototype = VersionNumberPrototype.Default,
				IntegrationType = IntegrationType.Continuous, IntegrationValue = 5, IntegrationStatus = "Unknown", InitialStatus = "Unknown",
				BuildServerId = NewServer(name).ServerId, IntegrationEnabled = true, DeleteArtifactsOlderThan = -1 };
			Project.Add(project, null);
			// Every project starts with build settings of its own, which the branch test expects
			// CreateBranch to carry over.
			BuildSettings.Save(new BuildSettings { ProjectId = project.ProjectId, VersionControlType = VersionControlType.Subversion, VersionControlUrl = "file:///repo", BuildTasks = new BuildTask[0] }, null);
			return project;
		}

		/// <summary>
		/// Each result lasts 60 seconds from its start.
		/// </summary>
		private static IntegrationHistory NewResult(Project project, string version, int startTime, string status = "Success")
		{
			var result = new IntegrationHistory { ProjectId = project.ProjectId, StartTime = startTime, EndTime = startTime + 60, IntegrationStatus = status, Version = version, Revision = "7", UserName = "admin", Tag = "", IntegrationDependencies = new IntegrationDependency[0] };
			IntegrationHistory.Add(result);
			return result;
		}

		[Fact]
		public void BuildServersAreAddedChangedAndRemoved()
		{
			BuildServer server = NewServer("bs-a");
			server.Url = "net.tcp://127.0.0.1:25602/";
			BuildServer.SaveChanges(server);
			Assert.Equal(server.Url, BuildServer.Get(server.ServerId).Url);
			Assert.Contains(BuildServer.GetList(), s => s.ServerId == server.ServerId);

			// Removal keeps the row: it still reads back by id with IsDeleted set, but leaves the
			// list.
			BuildServer.Remove(server);

			Assert.DoesNotContain(BuildServer.GetList(), s => s.ServerId == server.ServerId);
			Assert.True(BuildServer.Get(server.ServerId).IsDeleted);
			Assert.Null(BuildServer.Get(-1));
		}

		[Fact]
		public void ProjectTreeHoldsBranchesAndTheLatestSubProjects()
		{
			Project parent = NewProject("tree-parent"), a = NewProject("tree-a"), b = NewProject("tree-b");
			Project.SetSubProjects(parent, new[] { a }, null);
			// This call replaces the first one: the tree must show a and b once each, not a twice.
			Project.SetSubProjects(parent, new[] { a, b }, null);
			Project.AddBranch(parent, b, null);

			Project read = Project.GetTree().Single(p => p.ProjectId == parent.ProjectId);

			Assert.Equal(new[] { "tree-a", "tree-b" }, read.SubProjectList.Select(p => p.Name));
			Assert.Equal("tree-b", read.BranchList.Single().Name);
			Assert.Contains(Project.GetSimpleList(), p => p.ProjectId == a.ProjectId);
			Assert.Null(Project.GetProject(-1));
		}

		[Fact]
		public void ClearedSubProjectListReadsBackEmpty()
		{
			Project parent = NewProject("clear-parent"), a = NewProject("clear-a");
			// An empty list must also be accepted for a project that has no sub-projects yet.
			Project.SetSubProjects(parent, new Project[0], null);
			Project.SetSubProjects(parent, new[] { a }, null);

			Project.SetSubProjects(parent, new Project[0], null);

			Assert.Empty(Project.GetProject(parent.ProjectId).SubProjectList);
		}

		[Fact]
		public void StatusAndChangesAreSaved()
		{
			Project project = NewProject("status");
			project.IntegrationStatus = IntegrationStatus.BuildQueued.ToString();
			project.Version = "1.0.4.9";
			Project.SaveStatus(project);
			project.BussinessName = "Status business";
			// SaveChanges after SaveStatus must keep the status and version just saved as well as
			// writing the new business name.
			Project.SaveChanges(project, null);

			Project read = Project.GetFlatProject(project.ProjectId, null);

			Assert.Equal("BuildQueued", read.IntegrationStatus);
			Assert.Equal("1.0.4.9", read.Version);
			Assert.Equal("Status business", read.BussinessName);
			// Prototypes are compared by their text.
			Assert.Equal(VersionNumberPrototype.Default.ToString(), read.VersionPrototype.ToString());
		}

		[Fact]
		public void BranchesTakeTheNextBranchNumberOfTheirTreeAndAreRemovedWithIt()
		{
			Project trunk = NewProject("trunk", "1.0.3");

			// The suffix is appended to the source's name, so trunk gives trunk-b1. The second
			// number goes up and the last restarts: 1.0.3 gives 1.1.0.
			Project first = Project.CreateBranch(trunk, "-b1", null);
			// A branch of a branch is numbered across the whole tree: with 1.1.0 taken the next is
			// 1.2.0, not 1.1.1.
			Project second = Project.CreateBranch(first, "-b2", null);

			Assert.Equal("1.1.0", first.Version);
			Assert.Equal("1.2.0", second.Version);
			// The branch of a branch is listed under first, so trunk has only one.
			Assert.Equal("trunk-b1", Project.GetProject(trunk.ProjectId).BranchList.Single().Name);
			Assert.NotNull(BuildSettings.GetLast(second.ProjectId));

			// Removing the trunk takes its branches with it, down to the branch of a branch.
			Project.Remove(trunk.ProjectId);

			Assert.Null(Project.GetProject(trunk.ProjectId));
			Assert.Null(Project.GetProject(second.ProjectId));
		}

		[Fact]
		public void BuildSettingsKeepTasksOfEveryType()
		{
			Project project = NewProject("settings");
			var tasks = TaskSettingsTests.EachTaskType().Select(t => new BuildTask { TaskType = (BuildTaskTypeEnum)t[0], TypeSettings = (TaskSettings)t[1] }).ToArray();
			var settings = new BuildSettings { ProjectId = project.ProjectId, VersionControlType = VersionControlType.WindowsShare, VersionControlUrl = @"\\host\share", BuildTasks = tasks };
			// Any id serves as the key here; only the stored mapping is read back.
			settings.SubProjectsDirectories.Add(4, "lib");
			BuildSettings.Save(settings, null);

			BuildSettings read = BuildSettings.GetLast(project.ProjectId);

			// Save sets HistoryId on the object it is given.
			Assert.Equal(settings.HistoryId, read.HistoryId);
			Assert.Equal(VersionControlType.WindowsShare, read.VersionControlType);
			Assert.Equal("lib", read.SubProjectsDirectories[4]);
			// Settings objects are compared through their stored text, with the task type in
			// front.
			Assert.Equal(tasks.Select(t => t.TaskType + t.TypeSettings.ToString()), read.BuildTasks.Select(t => t.TaskType + t.TypeSettings.ToString()));
			Assert.Null(BuildSettings.GetLast(-1));
		}

		[Fact]
		public void IntegrationResultsAreListedFoundAndChanged()
		{
			Project library = NewProject("history-lib"), app = NewProject("history-app");
			IntegrationHistory libraryBuild = NewResult(library, "1.0.1.7", Now - 100);
			NewResult(app, "1.0.1.7", Now - 90, "Error");
			var appBuild = new IntegrationHistory { ProjectId = app.ProjectId, StartTime = Now - 80, EndTime = Now, IntegrationStatus = "Success", Version = "1.0.2.7", Revision = "7", UserName = "admin", Tag = "",
				IntegrationDependencies = new[] { new IntegrationDependency { ProjectId = library.ProjectId, Version = "1.0.1.7", DependentHistoryId = libraryBuild.HistoryId } } };
			IntegrationHistory.Add(appBuild);

			Assert.Equal(2, IntegrationHistory.GetCount(app));
			// App's builds start at Now - 90 (Error) and Now - 80. One result at position 1 must
			// be the older one, 1.0.1.7.
			Assert.Equal("1.0.1.7", IntegrationHistory.GetList(app, 1, 1).Single().Version);
			Assert.Equal(library.ProjectId, IntegrationHistory.GetResult(appBuild.HistoryId).IntegrationDependencies.Single().ProjectId);
			Assert.Equal(libraryBuild.HistoryId, IntegrationHistory.GetResult(library.ProjectId, "1.0.1.7").HistoryId);
			Assert.Null(IntegrationHistory.GetResult(app.ProjectId, "1.0.1.7"));
			Assert.Equal("history-lib", IntegrationHistory.GetDependencyList(appBuild).Single().ProjectName);

			appBuild.IsDeleted = true;
			IntegrationHistory.SaveChanges(appBuild);

			Assert.Equal(appBuild.HistoryId, IntegrationHistory.GetLast(app.ProjectId).HistoryId);
			Assert.Equal("1.0.1.7", IntegrationHistory.GetLastNotDeleted(app.ProjectId).Version);
			Assert.Null(IntegrationHistory.GetResult(-1));
		}

		[Fact]
		public void OldSuccessfulResultsNobodyUsesAreToBeDeleted()
		{
			int day = 86400;
			// Worked case with a global age of one day, 86400. Global's 2-day-old success is
			// deleted. Young (100 s) and failed (Error) stay. Never (0) keeps everything. Own (7
			// days) keeps its 2-day build and loses its 8-day ones.
			Settings.Save(new Settings { DeleteArtifactsOlderThan = day, Email = "" });
			Project global = NewProject("old-global"), never = NewProject("old-never"), own = NewProject("old-own");
			never.DeleteArtifactsOlderThan = 0;
			own.DeleteArtifactsOlderThan = 7 * day;
			Project.SaveChanges(never, null);
			Project.SaveChanges(own, null);
			IntegrationHistory old = NewResult(global, "1.0.0.1", Now - 2 * day), used = NewResult(global, "1.0.0.2", Now - 2 * day);
			IntegrationHistory young = NewResult(global, "1.0.0.3", Now - 100), failed = NewResult(global, "1.0.0.4", Now - 2 * day, "Error");
			IntegrationHistory kept = NewResult(never, "1.0.0.1", Now - 2 * day), ownYoung = NewResult(own, "1.0.0.1", Now - 2 * day), ownOld = NewResult(own, "1.0.0.2", Now - 8 * day);
			// This build depends on used, so used stays even though this build is among those to
			// delete.
			var user = new IntegrationHistory { ProjectId = own.ProjectId, StartTime = Now - 8 * day, IntegrationStatus = "Success", Version = "1.0.0.3", Tag = "",
				IntegrationDependencies = new[] { new IntegrationDependency { ProjectId = global.ProjectId, Version = "1.0.0.2", DependentHistoryId = used.HistoryId } } };
			IntegrationHistory.Add(user);

			var ids = IntegrationHistory.GetResultsToDelete(null).Select(r => r.HistoryId).ToList();

			Assert.Contains(old.HistoryId, ids);
			Assert.Contains(ownOld.HistoryId, ids);
			Assert.Contains(user.HistoryId, ids);
			Assert.Empty(new[] { used, young, failed, kept, ownYoung }.Where(r => ids.Contains(r.HistoryId)));

			// A global age of 0 stops deletion everywhere, even for own's 7-day setting.
			Settings.Save(new Settings { DeleteArtifactsOlderThan = 0, Email = "" });
			Assert.Empty(IntegrationHistory.GetResultsToDelete(null));
		}

		[Fact]
		public void NotesAreAddedListedAndDeleted()
		{
			Project project = NewProject("notes");
			var note = new Note { ProjectId = project.ProjectId, UserId = 1, UserName = "admin", Text = "first" };
			Note.Add(note, null);

			Assert.Equal("first", Note.GetList(project, null).Single().Text);

			// Deleting a note keeps it readable by id with IsDeleted set.
			Note.Delete(Note.Get(note.NoteId, null), null);

			Assert.Empty(Note.GetList(project, null));
			Assert.True(Note.Get(note.NoteId, null).IsDeleted);
			Assert.Null(Note.Get(-1, null));
		}

		[Fact]
		public void TheLastSavedSettingsAreInForce()
		{
			// The shared database keeps earlier saves; only the last one counts.
			Settings.Save(new Settings { AbortOnSubProjectError = false, FailOnSubProjectError = true, IntegrationEnabled = true, DeleteArtifactsOlderThan = 3600, Email = "ci@example.org" });

			Settings read = Settings.GetLast();

			Assert.False(read.AbortOnSubProjectError);
			Assert.Equal(3600, read.DeleteArtifactsOlderThan);
			Assert.Equal("ci@example.org", read.Email);
		}
	}
}
