/*
 * Maps rows of the Projects, Branches and SubProjectHistories tables to Project objects and writes
 * changes back through LINQ to SQL, using the Database.Call and CallWithTransaction helpers. The
 * full read path runs three queries, then links each project in memory to its branches and to its
 * newest sub-project recordset, so GetTree, GetProject and RemoveInternal rebuild the whole graph
 * on every call. Writes either insert new entity rows or attach and submit them. CreateBranch
 * climbs to the root of a branch chain, takes the next free version numbers across that tree, then
 * inserts the project, its branch link and its build settings inside one serializable transaction.
 * Sub-project lists are versioned: SetSubProjects appends a new recordset and never updates or
 * deletes older rows.
 */
using System;
using CI.Shared;
using System.Collections.Generic;
using CI.DAL.Entities;
using System.Data.SqlClient;
using System.Data;
using System.Data.Linq;
using System.Runtime.Serialization;
using System.Linq;
using System.Transactions;

namespace CI.DAL {
	/// <summary>
	/// Project serves both as the serialized transfer object and as the home of the static queries.
	/// BranchList and SubProjectList are set only by GetListInternal and stay null on objects from
	/// GetSimpleList and GetFlatProject.
	/// </summary>
	[DataContract]
	public class Project : ICloneable {

		/// <summary>
		/// Projects named as branches of this one by Branch rows, where this project is on the
		/// ProjectId side, sorted by name.
		/// </summary>
		[DataMember]
		public List<Project> BranchList { get; set; }
		/// <summary>
		/// Projects in this project's newest sub-project recordset, sorted by name; empty when that
		/// recordset was cleared.
		/// </summary>
		[DataMember]
		public List<Project> SubProjectList { get; set; }
		[DataMember]
		public int ProjectId { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public bool IsMain { get; set; }
		[DataMember]
		public bool IsBranch { get; set; }
		[DataMember]
		public bool IsDeleted { get; set; }
		[DataMember]
		public string BussinessName { get; set; }
		[DataMember]
		public string Version { get; set; }
		/// <summary>
		/// Stored as a string: parsed with VersionNumberPrototype.Parse on read and written back
		/// with ToString, so it must not be null when saving.
		/// </summary>
		[DataMember]
		public VersionNumberPrototype VersionPrototype { get; set; }
		/// <summary>
		/// Stored as an int; an unknown stored value is read as Continuous.
		/// </summary>
		[DataMember]
		public IntegrationType IntegrationType { get; set; }
		[DataMember]
		public int IntegrationValue { get; set; }
		[DataMember]
		public string IntegrationStatus { get; set; }
		[DataMember]
		public int TimeOfLastIntegration { get; set; }
		[DataMember]
		public int TimeOfNextIntegration { get; set; }
		[DataMember]
		public int BuildServerId { get; set; }
		[DataMember]
		public string PrivateForUser { get; set; }
		[DataMember]
		public bool IntegrationEnabled { get; set; }
		[DataMember]
		public bool IntegrateWithChange { get; set; }
		[DataMember]
		public int DeleteArtifactsOlderThan { get; set; }
		[DataMember]
		public string InitialStatus { get; set; }
		[DataMember]
		public bool SettingsChanged { get; set; }

		#region Private methods

		/// <summary>
		/// The join works in memory: a Branch row's BranchId is the branch project and its
		/// ProjectId is the parent, so a row (ProjectId 3, BranchId 8) puts project 8 in project
		/// 3's list. Ids that are not in projectList drop out of the join.
		/// </summary>
		private static List<Project> GetBranches(Project project, List<Project> projectList, List<Branch> branchList) {
			return (from p in projectList
								   join b in branchList on p.ProjectId equals b.BranchId
								   where b.ProjectId == project.ProjectId
								   orderby p.Name
								   select p).ToList();
		}

		/// <summary>
		/// FirstOrDefault on the descending order returns a row from the project's highest
		/// recordset. If that row's SubProjectId is 0, the recordset is the single clearing
		/// placeholder that SetSubProjects writes, and the result is empty.
		/// </summary>
		private static List<Project> GetSubProjects(Project project, List<Project> projectList, List<SubProjectHistory> subProjectHistoryList) {
			SubProjectHistory latestSubProject = (from sp in subProjectHistoryList
												   where (sp.ProjectId == project.ProjectId)
												   orderby sp.RecordsetId descending
												   select sp).FirstOrDefault();
			if (latestSubProject == null) {
				return new List<Project>();
			}
			if (latestSubProject.SubProjectId == 0) {
				return new List<Project>();
			}
			int highestSubprojectListId = latestSubProject.RecordsetId;

			// The inner query keeps only the rows of the newest recordset. The outer join turns
			// each SubProjectId into its Project and drops ids missing from projectList, such as
			// deleted projects. Example: recordsets 1 {5, 7} and 2 {7, 9} give projects 7 and 9
			// only.
			return (from p in
										(from p in projectList
										 join sp in subProjectHistoryList on p.ProjectId equals sp.ProjectId
										 where sp.ProjectId == project.ProjectId && sp.RecordsetId == highestSubprojectListId
									   select new { p, sp })
							   join p1 in projectList on p.sp.SubProjectId equals p1.ProjectId
							   orderby p1.Name
							   select p1).ToList();
		}

		/// <summary>
		/// Loads all non-deleted projects, then links each to its branches and current
		/// sub-projects. Branch rows that touch a deleted project on either side are left out, and so
		/// are the history rows of deleted projects; deleted sub-projects drop out in GetSubProjects.
		/// </summary>
		private static List<Project> GetListInternal(IDbConnection conn) {
			return Database.Call(db => {
				// select Project(s)
				List<Project> projectList = (from p in db.Projects
											 where !p.IsDeleted
											 orderby p.Name
											 select new Project {
												 ProjectId = p.ProjectId,
												 Name = p.Name.Trim(),
												 IsMain = p.IsMain,
												 IsBranch = p.IsBranch,
												 IsDeleted = p.IsDeleted,
												 BussinessName = p.BussinessName.Trim(),
												 Version = p.Version.Trim(),
												 VersionPrototype = VersionNumberPrototype.Parse(p.VersionPrototype),
												 IntegrationType = Enum<IntegrationType>.FromValue(p.IntegrationType, CI.DAL.IntegrationType.Continuous),
												 IntegrationValue = p.IntegrationValue,
												 IntegrationStatus = p.IntegrationStatus.Trim(),
												 InitialStatus = p.InitialStatus,
												 TimeOfLastIntegration = p.TimeOfLastIntegration,
												 TimeOfNextIntegration = p.TimeOfNextIntegration,
												 BuildServerId = p.BuildServerId,
												 PrivateForUser = p.PrivateForUser,
												 IntegrationEnabled = p.IntegrationEnabled,
												 IntegrateWithChange = p.IntegrateWithChange,
												 DeleteArtifactsOlderThan = p.DeleteArtifactsOlderThan,
												 SettingsChanged = p.SettingsChanged
											 }).ToList();
				// select branch(s)
				List<Branch> branchList = (from b in db.Branches
										   where (!b.Project.IsDeleted && !b.Project1.IsDeleted)
										   orderby b.Project.Name, b.Project1.Name
										   select new Branch {
											   RefId = b.RefId,
											   ProjectId = b.ProjectId,
											   BranchId = b.BranchId,
											   Time = b.Time
										   }).ToList();
				// select subproject(s)
				List<SubProjectHistory> subProjectHistoryList = (from sp in db.SubProjectHistories
																 where !sp.Project1.IsDeleted
																 orderby sp.ProjectId, sp.RecordsetId descending
																 select new SubProjectHistory {
																	 HistoryId = sp.HistoryId,
																	 RecordsetId = sp.RecordsetId,
																	 ProjectId = sp.ProjectId,
																	 SubProjectId = sp.SubProjectId,
																	 Time = sp.Time
																 }).ToList();
				// build project list by adding branch(s) and subproject(s)
				foreach (var project in projectList) {
					project.BranchList = GetBranches(project, projectList, branchList);
					project.SubProjectList = GetSubProjects(project, projectList, subProjectHistoryList);
				}
				return projectList;
			}, conn);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns the project tree.
		/// </summary>
		/// <returns>Only the projects of the project tree</returns>
		public static List<Project> GetTree(IDbConnection conn = null) {
			// Only the top level is filtered, so branches stay reachable through the BranchList of
			// their parents.
			return GetListInternal(conn)
				.Where(p => !p.IsBranch)
				.ToList();
		}

		/// <summary>
		/// Returns a simple project list (no subprojects or branches).
		/// </summary>
		/// <returns>All projects</returns>
		public static List<Project> GetSimpleList(IDbConnection conn = null) {
			// Runs one query with no joins; the returned projects have null BranchList and
			// SubProjectList.
			return Database.Call(db => {
				// select Project(s)
				return (from p in db.Projects
											 where !p.IsDeleted
											 orderby p.Name
											 select new Project {
												 ProjectId = p.ProjectId,
												 Name = p.Name.Trim(),
												 IsMain = p.IsMain,
												 IsBranch = p.IsBranch,
												 IsDeleted = p.IsDeleted,
												 BussinessName = p.BussinessName.Trim(),
												 Version = p.Version.Trim(),
												 VersionPrototype = VersionNumberPrototype.Parse(p.VersionPrototype),
												 IntegrationType = Enum<IntegrationType>.FromValue(p.IntegrationType, CI.DAL.IntegrationType.Continuous),
												 IntegrationValue = p.IntegrationValue,
												 IntegrationStatus = p.IntegrationStatus.Trim(),
												 InitialStatus = p.InitialStatus.Trim(),
												 TimeOfLastIntegration = p.TimeOfLastIntegration,
												 TimeOfNextIntegration = p.TimeOfNextIntegration,
												 BuildServerId = p.BuildServerId,
												 PrivateForUser = p.PrivateForUser,
												 IntegrationEnabled = p.IntegrationEnabled,
												 IntegrateWithChange = p.IntegrateWithChange,
												 DeleteArtifactsOlderThan = p.DeleteArtifactsOlderThan,
												 SettingsChanged = p.SettingsChanged
											 }).ToList();
			}, conn);
		}

		/// <summary>
		/// Builds the full graph and then picks one project, so the result has its lists filled; it
		/// is null for an unknown or deleted id.
		/// </summary>
		public static Project GetProject(int projectId, IDbConnection conn = null) {
			return GetListInternal(conn).Where(p => p.ProjectId == projectId).SingleOrDefault();
		}

		/// <summary>
		/// Query the project directly without sub project and branches.
		/// </summary>
		public static Project GetFlatProject(int projectId, IDbConnection conn) {
			// Returns null when the id is unknown or the project is deleted.
			return Database.Call(db => {
				return db.Projects
						.Where(p => (!p.IsDeleted && p.ProjectId == projectId))
						.Select(p => new Project {
							ProjectId = p.ProjectId,
							Name = p.Name.Trim(),
							IsMain = p.IsMain,
							IsBranch = p.IsBranch,
							IsDeleted = p.IsDeleted,
							BussinessName = p.BussinessName.Trim(),
							Version = p.Version.Trim(),
							VersionPrototype = VersionNumberPrototype.Parse(p.VersionPrototype),
							IntegrationType = Enum<IntegrationType>.FromValue(p.IntegrationType, CI.DAL.IntegrationType.Continuous),
							IntegrationValue = p.IntegrationValue,
							IntegrationStatus = p.IntegrationStatus.Trim(),
							InitialStatus = p.InitialStatus,
							TimeOfLastIntegration = p.TimeOfLastIntegration,
							TimeOfNextIntegration = p.TimeOfNextIntegration,
							BuildServerId = p.BuildServerId,
							PrivateForUser = p.PrivateForUser,
							IntegrationEnabled = p.IntegrationEnabled,
							IntegrateWithChange = p.IntegrateWithChange,
							DeleteArtifactsOlderThan = p.DeleteArtifactsOlderThan,
							SettingsChanged = p.SettingsChanged
						}).FirstOrDefault();
			}, conn);
		}

		/// <summary>
		/// Attach with asModified true makes LINQ to SQL update every mapped column from this
		/// object without reading the row first. Every property must hold the intended stored
		/// value, because a default or null overwrites the stored one. Branch links and
		/// sub-projects are not written.
		/// </summary>
		public static void SaveChanges(Project project, IDbConnection conn) {
			Database.Call(db => {
				db.Projects.Attach(new CI.DAL.Entities.Project {
					ProjectId = project.ProjectId,
					Name = project.Name,
					IsMain = project.IsMain,
					IsBranch = project.IsBranch,
					IsDeleted = project.IsDeleted,
					BussinessName = project.BussinessName,
					Version = project.Version,
					VersionPrototype = project.VersionPrototype.ToString(),
					IntegrationType = (int)project.IntegrationType,
					IntegrationValue = project.IntegrationValue,
					IntegrationStatus = project.IntegrationStatus,
					InitialStatus = project.InitialStatus,
					TimeOfLastIntegration = project.TimeOfLastIntegration,
					TimeOfNextIntegration = project.TimeOfNextIntegration,
					BuildServerId = project.BuildServerId,
					PrivateForUser = project.PrivateForUser,
					IntegrationEnabled = project.IntegrationEnabled,
					IntegrateWithChange = project.IntegrateWithChange,
					DeleteArtifactsOlderThan = project.DeleteArtifactsOlderThan,
					SettingsChanged = project.SettingsChanged
				}, true);
				db.SubmitChanges();
			}, conn);
		}

		/// <summary>
		/// Reads the row inside a serializable transaction and copies only the status fields,
		/// leaving the settings columns untouched. The row must exist; for an unknown id p is null
		/// and the first assignment throws.
		/// </summary>
		public static void SaveStatus(Project project, IDbConnection conn = null) {
			Database.CallWithTransaction(db => {
				var p = (from pr in db.Projects
						 where pr.ProjectId == project.ProjectId
						 select pr).FirstOrDefault();

				p.Version = project.Version;
				p.IntegrationStatus = project.IntegrationStatus;
				p.InitialStatus = project.InitialStatus;
				p.TimeOfLastIntegration = project.TimeOfLastIntegration;
				p.TimeOfNextIntegration = project.TimeOfNextIntegration;
				p.IntegrateWithChange = project.IntegrateWithChange;
				p.SettingsChanged = project.SettingsChanged;
				db.SubmitChanges();
			}, System.Transactions.IsolationLevel.Serializable, conn);
		}

		public static Project CreateBranch(Project project, string postfix, IDbConnection conn) {
			return Database.CallWithTransaction(db => {
				//Find the root project of this branch
				var projectList = GetListInternal(db.Connection);
				// The loop climbs to the root of a branch chain: at each step it looks for the
				// project whose BranchList holds the current one. The match is by reference, which
				// works because all objects come from this one GetListInternal result. It stops at
				// a non-branch project or at a branch with no parent.
				Project trunk = projectList.Where(p => p.ProjectId == project.ProjectId).FirstOrDefault();
				Project parent = null;
				while (trunk.IsBranch) {
					parent = projectList.Where(p => p.BranchList.Contains(trunk))
							.FirstOrDefault();
					if (parent == null)
						break;
					else
						trunk = parent;
				}

				//Get numbers to branch
				int[] versionNumbers = GetHighestTreeVersionNumbers(trunk);
				// Raises each of the highest numbers found across the whole tree by one, so the
				// branch gets numbers no project in the tree uses yet. Example: highest {1, 4}
				// becomes {2, 5}, which BranchOut applies to the source version.
				for (int i = 0; i < versionNumbers.Length; i++)
					versionNumbers[i]++;

				//Create the branch
				var branch = new Project {
					Name = project.Name + postfix,
					IsMain = project.IsMain,
					IsBranch = true,
					BussinessName = project.BussinessName + postfix,
					Version = project.VersionPrototype.BranchOut(project.Version, versionNumbers),
					VersionPrototype = new VersionNumberPrototype() { numberTypes = project.VersionPrototype.numberTypes.ToArray() },
					IntegrationType = project.IntegrationType,
					IntegrationValue = project.IntegrationValue,
					IntegrationStatus = CI.DAL.IntegrationStatus.None.ToString(),
					InitialStatus = CI.DAL.IntegrationStatus.None.ToString(),
					TimeOfLastIntegration = 0,
					TimeOfNextIntegration = 0,
					BuildServerId = project.BuildServerId,
					PrivateForUser = project.PrivateForUser,
					IntegrationEnabled = project.IntegrationEnabled,
					IntegrateWithChange = project.IntegrateWithChange,
					DeleteArtifactsOlderThan = project.DeleteArtifactsOlderThan,
					SettingsChanged = project.SettingsChanged
				};
				// Add assigns branch.ProjectId from the inserted row, and the Branch link below
				// needs that id, so Add must run first. The VersionPrototype above copies
				// numberTypes into a new array rather than sharing the source's array.
				Add(branch, db.Connection);
				//Save the branch information
				var cbranch = new CI.DAL.Entities.Branch();
				// The link points to the project that was branched, not to the trunk, so the new
				// branch appears under the given project.
				cbranch.ProjectId = project.ProjectId;
				cbranch.BranchId = branch.ProjectId;
				cbranch.Time = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);
				db.Branches.InsertOnSubmit(cbranch);
				db.SubmitChanges();

				// The source's last build settings are given the branch's id and saved through
				// BuildSettings.Save, inside the same transaction as the branch rows.
				BuildSettings settings = BuildSettings.GetLast(project.ProjectId, db.Connection);
				settings.ProjectId = branch.ProjectId;
				BuildSettings.Save(settings, db.Connection);

				return branch;
			}, System.Transactions.IsolationLevel.Serializable, conn);
		}

		/// <summary>
		/// Only records the link between two existing projects: it runs without a transaction and
		/// does not change the branch's IsBranch flag.
		/// </summary>
		public static void AddBranch(Project project, Project branch, IDbConnection conn) {
			Database.Call(db => {
				//Save the branch information
				var cbranch = new CI.DAL.Entities.Branch();
				cbranch.ProjectId = project.ProjectId;
				cbranch.BranchId = branch.ProjectId;
				cbranch.Time = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);
				db.Branches.InsertOnSubmit(cbranch);
				db.SubmitChanges();
			}, conn);
		}

		/// <summary>
		/// Collects the branch numbers of the project and all its nested branches, then lets the
		/// prototype pick the highest. Both steps rely on the project's own VersionPrototype.
		/// </summary>
		private static int[] GetHighestTreeVersionNumbers(Project project) {
			List<int[]> versionNumberList = GetProjectTreeVersionNumbers(project);
			return project.VersionPrototype.GetHighestBranchNumbers(versionNumberList);
		}

		/// <summary>
		/// Depth-first collection: the project's own numbers come first, then each branch subtree.
		/// It needs BranchList filled, as on objects from GetListInternal.
		/// </summary>
		private static List<int[]> GetProjectTreeVersionNumbers(Project project) {
			List<int[]> numberList = new List<int[]>();
			numberList.Add(project.VersionPrototype.GetBranchNumbers(project.Version));
			project.BranchList.ForEach(b => {
				numberList.AddRange(GetProjectTreeVersionNumbers(b));
			});
			return numberList;
		}

		/// <summary>
		/// The in-memory list is replaced before the transaction, so it stays changed even if the
		/// insert fails.
		/// </summary>
		public static void SetSubProjects(Project project, Project[] subProjects, IDbConnection conn) {
			project.SubProjectList = subProjects.ToList();
			Database.CallWithTransaction(db => {
				CI.DAL.Entities.SubProjectHistory latestSubProject = (from sp in db.SubProjectHistories
													   where (sp.ProjectId == project.ProjectId)
													   orderby sp.RecordsetId descending
													   select sp).FirstOrDefault();
				// The next recordset id is one above the newest for this project, or 1 when none
				// exists. Example: newest 3 gives rows with 4.
				int newSubprojectListId = latestSubProject == null ? 1 : latestSubProject.RecordsetId + 1;
				List<CI.DAL.Entities.SubProjectHistory> subprojectList = new List<CI.DAL.Entities.SubProjectHistory>();
				// An empty list would insert no rows and leave the previous recordset as the
				// newest. A placeholder row with SubProjectId 0 records the clearing instead. On the
				// first recordset nothing needs clearing, so nothing is written.
				if (subProjects.Length == 0 && newSubprojectListId != 1) {
					// make insert not empty:
					subProjects = new[] { new Project() };
				}
				// Every row gets the same RecordsetId, so GetSubProjects reads them back as one
				// set. The placeholder Project's default ProjectId gives the 0 that GetSubProjects
				// checks for.
				foreach (var p in subProjects) {
					CI.DAL.Entities.SubProjectHistory sp = new CI.DAL.Entities.SubProjectHistory();
					sp.ProjectId = project.ProjectId;
					sp.SubProjectId = p.ProjectId;
					sp.RecordsetId = newSubprojectListId;
					sp.Time = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);
					subprojectList.Add(sp);
				}
				db.SubProjectHistories.InsertAllOnSubmit(subprojectList);
				db.SubmitChanges();
			}, System.Transactions.IsolationLevel.Serializable, conn);
		}

		/// <summary>
		/// The ProjectId on the argument is not copied. The database assigns a new id, which is
		/// written back to the argument after SubmitChanges.
		/// </summary>
		public static void Add(Project project, IDbConnection conn) {
			Database.Call(db => {
				var p = new CI.DAL.Entities.Project {
					Name = project.Name,
					IsMain = project.IsMain,
					IsBranch = project.IsBranch,
					IsDeleted = project.IsDeleted,
					BussinessName = project.BussinessName,
					Version = project.Version,
					VersionPrototype = project.VersionPrototype.ToString(),
					IntegrationType = (int)project.IntegrationType,
					IntegrationValue = project.IntegrationValue,
					IntegrationStatus = project.IntegrationStatus,
					InitialStatus = project.InitialStatus,
					TimeOfLastIntegration = project.TimeOfLastIntegration,
					TimeOfNextIntegration = project.TimeOfNextIntegration,
					BuildServerId = project.BuildServerId,
					PrivateForUser = project.PrivateForUser,
					IntegrationEnabled = project.IntegrationEnabled,
					IntegrateWithChange = project.IntegrateWithChange,
					DeleteArtifactsOlderThan = project.DeleteArtifactsOlderThan,
					SettingsChanged = project.SettingsChanged
				};
				db.Projects.InsertOnSubmit(p);
				db.SubmitChanges();
				project.ProjectId = p.ProjectId;
			}, conn);
		}

		/// <summary>
		/// Soft-deletes the project and then all of its branches, recursively. Rows are only
		/// flagged, never removed, and already deleted projects, which GetProject does not find,
		/// are left as they are.
		/// </summary>
		private static void RemoveInternal(int projectId, IDbConnection conn) {
			var p = GetProject(projectId, conn);
			if (p == null) {
				return;
			}
			if (!p.IsDeleted) {
				p.IsDeleted = true;
				SaveChanges(p, conn);
			}

			// Each recursive call reloads the full graph. A branch is still found even after its
			// parent has been flagged, because only its own IsDeleted matters. Sub-projects are
			// not removed.
			foreach (var pb in p.BranchList) {
				RemoveInternal(pb.ProjectId, conn);
			}
			return;
		}

		/// <summary>
		/// Runs the whole recursive removal in one transaction, so every flag is submitted through
		/// the same connection.
		/// </summary>
		public static void Remove(int projectId, IDbConnection conn = null) {
			Database.CallWithTransaction(db => {
				RemoveInternal(projectId, db.Connection);
			}, conn);
		}

		/// <summary>
		/// Clones branches and sub-projects recursively, so both lists must be non-null.
		/// VersionPrototype is shared with the original, not copied.
		/// </summary>
		public object Clone() {
			return new Project {
				BranchList = BranchList.Select(p => p.Clone() as Project).ToList(),
				SubProjectList = SubProjectList.Select(p => p.Clone() as Project).ToList(),
				ProjectId = this.ProjectId,
				Name = this.Name,
				IsMain = this.IsMain,
				IsBranch = this.IsBranch,
				IsDeleted = this.IsDeleted,
				BussinessName = this.BussinessName,
				Version = this.Version,
				VersionPrototype = this.VersionPrototype,
				IntegrationType = this.IntegrationType,
				IntegrationValue = this.IntegrationValue,
				IntegrationStatus = this.IntegrationStatus,
				InitialStatus = InitialStatus,
				TimeOfLastIntegration = this.TimeOfLastIntegration,
				TimeOfNextIntegration = this.TimeOfNextIntegration,
				BuildServerId = this.BuildServerId,
				PrivateForUser = this.PrivateForUser,
				IntegrationEnabled = this.IntegrationEnabled,
				IntegrateWithChange = this.IntegrateWithChange,
				DeleteArtifactsOlderThan = DeleteArtifactsOlderThan,
				SettingsChanged = SettingsChanged,
			};
		}

		#endregion

	}
}
