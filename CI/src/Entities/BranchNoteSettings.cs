/*
 * Maps three tables to classes for LINQ to SQL by attributes. Branch, Note and
 * BuildSettingsHistory each point to a Project through ProjectId, using an EntityRef association.
 * Branch points to Project a second time through BranchId. BuildSettingsHistory owns an EntitySet
 * of BuildTaskHistory rows joined on BuildSettingsHistoryId. Each key is an identity column that
 * the database generates and LINQ to SQL copies back after insert.
 */
namespace CI.DAL.Entities
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;

	/// <summary>
	/// Links a project (ProjectId) to one of its branches (BranchId), itself a project.
	/// </summary>
	[Table(Name="dbo.Branch")]
	public class Branch
	{
		/// <summary>
		/// Loaded through ProjectId, this is the project that owns the branch.
		/// </summary>
		private EntityRef<Project> _Project;

		/// <summary>
		/// Loaded through BranchId, this is the project that is the branch itself. Both references
		/// match Project.ProjectId.
		/// </summary>
		private EntityRef<Project> _Project1;

		/// <summary>
		/// With AutoSync.OnInsert, SubmitChanges writes the generated RefId back into this
		/// property, so callers can read the new key straight after inserting.
		/// </summary>
		[Column(DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int RefId { get; set; }

		[Column(DbType="Int NOT NULL")]
		public int ProjectId { get; set; }

		[Column(DbType="Int NOT NULL")]
		public int BranchId { get; set; }

		[Column(DbType="Int NOT NULL")]
		public int Time { get; set; }

		[Association(Name="Project_Branch", Storage="_Project", ThisKey="ProjectId", OtherKey="ProjectId", IsForeignKey=true)]
		public Project Project
		{
			get { return _Project.Entity; }
			set { _Project.Entity = value; }
		}

		[Association(Name="Project_Branch1", Storage="_Project1", ThisKey="BranchId", OtherKey="ProjectId", IsForeignKey=true)]
		public Project Project1
		{
			get { return _Project1.Entity; }
			set { _Project1.Entity = value; }
		}
	}

	/// <summary>
	/// A user's note on a project. Every column is left out of the concurrency check, so a note
	/// can be attached as modified and written whole.
	/// </summary>
	[Table(Name="dbo.Note")]
	public class Note
	{
		private EntityRef<Project> _Project;

		[Column(DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public int NoteId { get; set; }

		/// <summary>
		/// No column has a version or checked value, so an update overwrites whatever the row holds
		/// at that moment.
		/// </summary>
		[Column(DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int ProjectId { get; set; }

		[Column(DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int UserId { get; set; }

		[Column(DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string UserName { get; set; }

		[Column(DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string Text { get; set; }

		[Column(DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Time { get; set; }

		[Column(DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsDeleted { get; set; }

		[Association(Name="Project_Note", Storage="_Project", ThisKey="ProjectId", OtherKey="ProjectId", IsForeignKey=true)]
		public Project Project
		{
			get { return _Project.Entity; }
			set { _Project.Entity = value; }
		}
	}

	/// <summary>
	/// One saved version of a project's build settings; its tasks are the BuildTaskHistory rows.
	/// </summary>
	[Table(Name="dbo.BuildSettingsHistory")]
	public class BuildSettingsHistory
	{
		private EntityRef<Project> _Project;

		private EntitySet<BuildTaskHistory> _BuildTaskHistories;

		public BuildSettingsHistory()
		{
			// These callbacks keep each child's back reference in step. Adding a task sets its
			// BuildSettingsHistory to this object, and removing the task clears it.
			_BuildTaskHistories = new EntitySet<BuildTaskHistory>(t => t.BuildSettingsHistory = this, t => t.BuildSettingsHistory = null);
		}

		[Column(DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int HistoryId { get; set; }

		[Column(DbType="Int NOT NULL")]
		public int ProjectId { get; set; }

		[Column(DbType="Int NOT NULL")]
		public int VersionControlType { get; set; }

		[Column(DbType="NVarChar(MAX)")]
		public string VersionControlUrl { get; set; }

		[Column(DbType="NVarChar(50)")]
		public string VersionControlUserName { get; set; }

		[Column(DbType="NVarChar(50)")]
		public string VersionControlPassword { get; set; }

		/// <summary>
		/// CanBeNull=false matches the NOT NULL column, so an insert needs a non-null string here.
		/// </summary>
		[Column(DbType="NVarChar(MAX) NOT NULL", CanBeNull=false)]
		public string SubProjectsDirectories { get; set; }

		[Column(DbType="Int NOT NULL")]
		public int Time { get; set; }

		[Association(Name="Project_BuildSettingsHistory", Storage="_Project", ThisKey="ProjectId", OtherKey="ProjectId", IsForeignKey=true)]
		public Project Project
		{
			get { return _Project.Entity; }
			set { _Project.Entity = value; }
		}

		[Association(Name="BuildSettingsHistory_BuildTaskHistory", Storage="_BuildTaskHistories", ThisKey="HistoryId", OtherKey="BuildSettingsHistoryId")]
		public EntitySet<BuildTaskHistory> BuildTaskHistories
		{
			get { return _BuildTaskHistories; }
			// Assign copies the items into the existing set instead of replacing the field. The
			// constructor's callbacks therefore stay attached and run for each item.
			set { _BuildTaskHistories.Assign(value); }
		}
	}
}
