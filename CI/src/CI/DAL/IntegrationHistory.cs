using System;
using CI.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CI.DAL.Entities;
using System.Data;
using System.Runtime.Serialization;

namespace CI.DAL
{
	[DataContract]
	public class IntegrationHistory
	{
		/// <summary>
		/// A flattened view of one dependency build, including its project name, used by
		/// GetDependencyList.
		/// </summary>
		public class DependencyResult
		{
			[DataMember]
			public int HistoryId { get; set; }

			[DataMember]
			public int ProjectId { get; set; }

			[DataMember]
			public string ProjectName { get; set; }

			[DataMember]
			public int StartTime { get; set; }

			[DataMember]
			public int EndTime { get; set; }

			[DataMember]
			public string IntegrationStatus { get; set; }

			[DataMember]
			public string Version { get; set; }

			[DataMember]
			public string Tag { get; set; }

			[DataMember]
			public bool IsLocked { get; set; }

			[DataMember]
			public bool IsDeleted { get; set; }
		}

		[DataMember]
		public int HistoryId { get; set; }

		[DataMember]
		public int ProjectId { get; set; }

		[DataMember]
		public int StartTime { get; set; }

		[DataMember]
		public int EndTime { get; set; }

		[DataMember]
		public string IntegrationStatus { get; set; }

		[DataMember]
		public string Version { get; set; }

		[DataMember]
		public string VersionControlUrl { get; set; }

		[DataMember]
		public string Revision { get; set; }

		[DataMember]
		public string BuildOutput { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Tag { get; set; }

		[DataMember]
		public bool IsLocked { get; set; }

		[DataMember]
		public bool IsDeleted { get; set; }

		[DataMember]
		public IntegrationDependency[] IntegrationDependencies { get; set; }

		/// <summary>
		/// Gets a list of integation results for a project.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <param name="conn">The database connection to use.</param>
		/// <returns>The integration results of the project.</returns>
		public static List<IntegrationHistory> GetList(Project project, IDbConnection conn)
		{
			// Page 0 with int.MaxValue as the page size returns every build of the project.
			return GetList(project, 0, int.MaxValue, conn);
		}

		/// <summary>
		/// Gets a list of integation results for a project.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <param name="pageNumber">The 0-based page number.</param>
		/// <param name="pageSize">The number of items per page.</param>
		/// <param name="conn">The database connection to use.</param>
		/// <returns>The integration results on the requested page.</returns>
		public static List<IntegrationHistory> GetList(Project project, int pageNumber, int pageSize, IDbConnection conn = null)
		{
			// Builds are ordered newest first by StartTime, so page 0 holds the most recent
			// builds. BuildOutput is not loaded, to keep list rows small.
			return Database.Call(db =>
				(from ih in db.IntegrationHistories
				where ih.ProjectId == project.ProjectId
				orderby ih.StartTime descending
				select new IntegrationHistory() {
					HistoryId = ih.HistoryId,
					ProjectId = ih.ProjectId,
					StartTime = ih.StartTime,
					EndTime = ih.EndTime,
					IntegrationStatus = ih.IntegrationStatus.Trim(),
					Version = ih.Version.Trim(),
					VersionControlUrl = ih.VersionControlUrl.Trim(),
					Revision = ih.Revision.Trim(),
					UserName = ih.UserName.Trim(),
					Tag = ih.Tag.Trim(),
					IsLocked = ih.IsLocked,
					IsDeleted = ih.IsDeleted,
					IntegrationDependencies = ih.IntegrationDependencies.Select(id => new IntegrationDependency() {
						RefId = id.RefId,
						HistoryId = id.HistoryId,
						ProjectId = id.ProjectId,
						Version = id.Version.Trim(),
						DependentHistoryId = id.DependentHistoryId
					}).ToArray()
				})
				.Skip(pageNumber*pageSize)
				.Take(pageSize)
				.ToList()
			, conn);
		}

		/// <summary>
		/// Gets a count of all items for the specified project.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <param name="conn">The database connection to use.</param>
		/// <returns>The number of integration results of the project.</returns>
		public static int GetCount(Project project, IDbConnection conn = null)
		{
			return Database.Call(db =>
				db.IntegrationHistories.Where(ih => ih.ProjectId == project.ProjectId).Count()
			, conn);
		}

		/// <summary>
		/// Gets an instance from the database.
		/// </summary>
		/// <param name="historyId">The history id.</param>
		/// <param name="conn">The database connection to use.</param>
		/// <returns>A new instance populated from the database based upon history id.</returns>
		public static IntegrationHistory GetResult(int historyId, IDbConnection conn = null)
		{
			// Returns null when no row has this id. HistoryId is expected to be unique, because
			// SingleOrDefault throws if more than one row matches.
			return Database.Call(db =>
				(from ih in db.IntegrationHistories
				where ih.HistoryId == historyId
				select new IntegrationHistory() {
					HistoryId = ih.HistoryId,
					ProjectId = ih.ProjectId,
					StartTime = ih.StartTime,
					EndTime = ih.EndTime,
					IntegrationStatus = ih.IntegrationStatus.Trim(),
					Version = ih.Version.Trim(),
					VersionControlUrl = ih.VersionControlUrl.Trim(),
					Revision = ih.Revision.Trim(),
					BuildOutput = ih.BuildOutput.Trim(),
					UserName = ih.UserName.Trim(),
					Tag = ih.Tag.Trim(),
					IsLocked = ih.IsLocked,
					IsDeleted = ih.IsDeleted,
					IntegrationDependencies = ih.IntegrationDependencies.Select(id => new IntegrationDependency() {
						RefId = id.RefId,
						HistoryId = id.HistoryId,
						ProjectId = id.ProjectId,
						Version = id.Version.Trim(),
						DependentHistoryId = id.DependentHistoryId
					}).ToArray()
				}).SingleOrDefault()
			, conn);
		}

		/// <summary>
		/// Gets an instance from the database.
		/// </summary>
        /// <param name="projectId">The project id.</param>
        /// <param name="version">The version.</param>
		/// <param name="conn">The database connection to use.</param>
		/// <returns>A new instance populated from the database based upon project id.</returns>
		public static IntegrationHistory GetResult(int projectId, string version, IDbConnection conn = null)
		{
			// Only successful builds match. When several successful builds share a version, the
			// highest HistoryId wins, and dependencies are not loaded.
			return Database.Call(db =>
				(from ih in db.IntegrationHistories
				where ih.ProjectId == projectId
				&& ih.Version == version
				&& ih.IntegrationStatus == CI.DAL.IntegrationStatus.Success.ToString()
                orderby ih.HistoryId descending
				select new IntegrationHistory() {
					HistoryId = ih.HistoryId,
					ProjectId = ih.ProjectId,
					StartTime = ih.StartTime,
					EndTime = ih.EndTime,
					IntegrationStatus = ih.IntegrationStatus.Trim(),
					Version = ih.Version.Trim(),
					VersionControlUrl = ih.VersionControlUrl.Trim(),
					Revision = ih.Revision.Trim(),
					BuildOutput = ih.BuildOutput.Trim(),
					UserName = ih.UserName.Trim(),
					Tag = ih.Tag.Trim(),
					IsLocked = ih.IsLocked,
					IsDeleted = ih.IsDeleted,
				}).FirstOrDefault()
			, conn);
		}

		/// <summary>
		/// Gets the last integration history.
		/// </summary>
		/// <param name="projectId">The project id.</param>
		/// <param name="conn">The database connection to use.</param>
		/// <returns>The last integration history.</returns>
		public static IntegrationHistory GetLast(int projectId, IDbConnection conn = null)
		{
			// "Last" means the highest HistoryId, not the latest StartTime. Returns null when the
			// project has no builds.
			return Database.Call(db =>
				(from ih in db.IntegrationHistories
				where ih.ProjectId == projectId
				orderby ih.HistoryId descending
				select new IntegrationHistory() {
					HistoryId = ih.HistoryId,
					ProjectId = ih.ProjectId,
					StartTime = ih.StartTime,
					EndTime = ih.EndTime,
					IntegrationStatus = ih.IntegrationStatus.Trim(),
					Version = ih.Version.Trim(),
					VersionControlUrl = ih.VersionControlUrl.Trim(),
					Revision = ih.Revision.Trim(),
					UserName = ih.UserName.Trim(),
					Tag = ih.Tag.Trim(),
					IsLocked = ih.IsLocked,
					IsDeleted = ih.IsDeleted,
				}).FirstOrDefault()
			, conn);
		}

		/// <summary>
		/// Gets the last integration history for the project.
		/// </summary>
		/// <param name="projectId">The project id.</param>
		/// <param name="conn">The database connection to use.</param>
		/// <returns>The last integration history for the project.</returns>
		public static IntegrationHistory GetLastNotDeleted(int projectId, IDbConnection conn = null)
		{
			// Skips builds marked deleted. Returns null when every build is deleted or none exist.
			return Database.Call(db =>
				(from ih in db.IntegrationHistories
				where ih.ProjectId == projectId
				&& !ih.IsDeleted
				orderby ih.HistoryId descending
				select new IntegrationHistory() {
					HistoryId = ih.HistoryId,
					ProjectId = ih.ProjectId,
					StartTime = ih.StartTime,
					EndTime = ih.EndTime,
					IntegrationStatus = ih.IntegrationStatus.Trim(),
					Version = ih.Version.Trim(),
					VersionControlUrl = ih.VersionControlUrl.Trim(),
					Revision = ih.Revision.Trim(),
					UserName = ih.UserName.Trim(),
					Tag = ih.Tag.Trim(),
					IsLocked = ih.IsLocked,
					IsDeleted = ih.IsDeleted,
				}).FirstOrDefault()
			, conn);
		}

		/// <summary>
		/// Adds the specified integration result.
		/// </summary>
		/// <param name="integrationResult">The integration result.</param>
		/// <param name="conn">The database connection to use.</param>
		public static void Add(IntegrationHistory integrationResult, IDbConnection conn = null)
		{
			// The history row and its dependency rows share one transaction, so a failing
			// dependency save leaves no history row without its dependencies.
			Database.CallWithTransaction(db => {
				Entities.IntegrationHistory newIntegrationHistory = new Entities.IntegrationHistory() {
					ProjectId = integrationResult.ProjectId,
					StartTime = integrationResult.StartTime,
					EndTime = integrationResult.EndTime,
					IntegrationStatus = integrationResult.IntegrationStatus,
					Version = integrationResult.Version,
					VersionControlUrl = integrationResult.VersionControlUrl,
					Revision = integrationResult.Revision,
					BuildOutput = integrationResult.BuildOutput,
					UserName = integrationResult.UserName,
					Tag = integrationResult.Tag,
					IsLocked = integrationResult.IsLocked,
					IsDeleted = integrationResult.IsDeleted
				};
				db.IntegrationHistories.InsertOnSubmit(newIntegrationHistory);
				// The history row is submitted first because HistoryId is generated by the
				// database and each dependency row must carry it.
				db.SubmitChanges();
				// The generated id is written back to the caller's object, so after Add it refers
				// to the stored row.
				integrationResult.HistoryId = newIntegrationHistory.HistoryId;
				// IntegrationDependencies must not be null here, because foreach throws on null.
				// An empty array stores no dependencies.
				foreach (IntegrationDependency dependency in integrationResult.IntegrationDependencies) {
					dependency.HistoryId = integrationResult.HistoryId;
					// Each dependency is saved through db.Connection so it runs inside the
					// surrounding transaction.
					IntegrationDependency.Save(dependency, db.Connection);
				}
			}, conn);
		}

		/// <summary>
		/// Saves the changes to the specified integration result.
		/// </summary>
		/// <param name="integrationResult">The integration result.</param>
		/// <param name="conn">The database connection to use.</param>
		public static void SaveChanges(IntegrationHistory integrationResult, IDbConnection conn = null)
		{
			// Only the listed fields are copied. ProjectId and BuildOutput keep their stored
			// values.
			Database.Call(db => {
				Entities.IntegrationHistory entityIntegrationHistory =
					(from ir in db.IntegrationHistories
					where ir.HistoryId == integrationResult.HistoryId
					select ir)
					.FirstOrDefault();
				// If no row has this HistoryId, FirstOrDefault returns null and this assignment
				// throws a NullReferenceException.
				entityIntegrationHistory.StartTime = integrationResult.StartTime;
				entityIntegrationHistory.EndTime = integrationResult.EndTime;
				entityIntegrationHistory.IntegrationStatus = integrationResult.IntegrationStatus;
				entityIntegrationHistory.Version = integrationResult.Version;
				entityIntegrationHistory.VersionControlUrl = integrationResult.VersionControlUrl;
				entityIntegrationHistory.Revision = integrationResult.Revision;
				entityIntegrationHistory.UserName = integrationResult.UserName;
				entityIntegrationHistory.Tag = integrationResult.Tag;
				entityIntegrationHistory.IsLocked = integrationResult.IsLocked;
				entityIntegrationHistory.IsDeleted = integrationResult.IsDeleted;
				db.SubmitChanges();
			}, conn);
		}

		/// <summary>
		/// Gets the results to delete.
		/// </summary>
		/// <param name="conn">The database connection to use.</param>
		/// <returns>The results to delete.</returns>
		public static List<IntegrationHistory> GetResultsToDelete(IDbConnection conn)
		{
			var settings = Settings.GetLast(conn);
			// A global DeleteArtifactsOlderThan of 0 returns an empty list before any query runs.
			// In that case even projects with their own limit are not checked.
			if (settings.DeleteArtifactsOlderThan == 0) {
				return new List<IntegrationHistory>();
			} else {
				// Seconds since the Unix epoch in UTC, the same unit as StartTime, so the age
				// comparison below is a plain subtraction.
				int now = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);

				// A build qualifies only when it is successful, neither deleted nor locked, and
				// older than its age limit, and no build that is not deleted depends on it. A project value of -1 defers to the global setting, a
				// project value of 0 never qualifies, and any other value is the project's own
				// limit in seconds. Example: now = 1,000,000, StartTime = 900,000 and a limit of
				// 86,400 gives an age of 100,000, which qualifies.
				return Database.Call(db =>
					(from ih in db.IntegrationHistories
					where 
					!ih.IsDeleted && !ih.IsLocked && ih.IntegrationStatus == CI.DAL.IntegrationStatus.Success.ToString() &&
					(ih.Project.DeleteArtifactsOlderThan != -1
						? (ih.Project.DeleteArtifactsOlderThan != 0 ? now - ih.StartTime > ih.Project.DeleteArtifactsOlderThan : false)
						: now - ih.StartTime > settings.DeleteArtifactsOlderThan) &&
					ih.IntegrationDependencies1.Where(id => !id.IntegrationHistory.IsDeleted).Count() == 0
					select new IntegrationHistory() {
						HistoryId = ih.HistoryId,
						ProjectId = ih.ProjectId,
						StartTime = ih.StartTime,
						EndTime = ih.EndTime,
						IntegrationStatus = ih.IntegrationStatus.Trim(),
						Version = ih.Version.Trim(),
						VersionControlUrl = ih.VersionControlUrl.Trim(),
						Revision = ih.Revision.Trim(),
						UserName = ih.UserName.Trim(),
						Tag = ih.Tag.Trim(),
						IsLocked = ih.IsLocked,
						IsDeleted = ih.IsDeleted
					})
					.ToList()
				, conn);
			}
		}

        /// <summary>
        /// Gets a list of dependent integration histories for the specified build result.
        /// </summary>
        /// <param name="integrationHistory">The integration history.</param>
        /// <param name="conn">The database connection to use.</param>
		public static List<DependencyResult> GetDependencyList(
			IntegrationHistory integrationHistory,
			IDbConnection conn = null)
		{
			// Lists the builds this build recorded as dependencies, oldest first. HistoryId in
			// each result is the dependency's id, not the id that was passed in.
			return Database.Call(db =>
				(from id in db.IntegrationDependencies
				where id.HistoryId == integrationHistory.HistoryId
				orderby id.IntegrationHistory1.StartTime
				select new DependencyResult() {
					HistoryId = id.DependentHistoryId,
					ProjectId = id.ProjectId,
					ProjectName = id.IntegrationHistory1.Project.Name,
					StartTime = id.IntegrationHistory1.StartTime,
					EndTime = id.IntegrationHistory1.EndTime,
					IntegrationStatus = id.IntegrationHistory1.IntegrationStatus.Trim(),
					Version = id.IntegrationHistory1.Version.Trim(),
					Tag = id.IntegrationHistory1.Tag.Trim(),
					IsLocked = id.IntegrationHistory1.IsLocked,
					IsDeleted = id.IntegrationHistory1.IsDeleted
				})
				.ToList()
			, conn);
		}
	}
}
