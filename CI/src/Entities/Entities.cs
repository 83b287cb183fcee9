/*
 * Defines LINQ to SQL entity classes for four tables: build task history, integration history,
 * integration dependency and sub-project history. Each class keeps its column values in private
 * fields. Every setter raises PropertyChanging before a write and PropertyChanged after it, so a
 * DataContext tracking the object can snapshot the old value and mark the row dirty. A foreign-key
 * association is stored both as a raw key field and as an EntityRef. Setting the reference object
 * rewrites the key and moves the entity between the parents' collections, while setting the raw
 * key throws once the reference has been loaded or assigned. IntegrationDependency joins two
 * IntegrationHistory rows, and IntegrationHistory exposes one reverse collection for each side of
 * that join.
 */
namespace CI.DAL.Entities
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Each row belongs to one BuildSettingsHistory, joined from BuildSettingsHistoryId to that
	/// entity's HistoryId.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.BuildTaskHistory")]
	public class BuildTaskHistory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name is passed on every PropertyChanging
		/// event, so listeners learn that a change is coming but not which property; it avoids an
		/// allocation per write.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _TaskId;
		
		private int _BuildSettingsHistoryId;
		
		private int _TaskType;
		
		private string _TypeSettings;
		
		/// <summary>
		/// An EntityRef starts with nothing loaded or assigned, so HasLoadedOrAssignedValue is
		/// false until the association is read from the database or set through
		/// BuildSettingsHistory.
		/// </summary>
		private EntityRef<BuildSettingsHistory> _BuildSettingsHistory;

		public BuildTaskHistory()
		{
			this._BuildSettingsHistory = default(EntityRef<BuildSettingsHistory>);
		}
		
		/// <summary>
		/// The database generates this identity key; AutoSync.OnInsert makes the DataContext copy
		/// the generated value back into _TaskId after the insert is submitted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaskId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int TaskId
		{
			get
			{
				return this._TaskId;
			}
			set
			{
				// An equal value raises no events, so rewriting the same value never marks the
				// entity as changed.
				if ((this._TaskId != value))
				{
					// Changing must fire before the field is written so the change tracker can
					// capture the original value.
					this.SendPropertyChanging();
					this._TaskId = value;
					this.SendPropertyChanged("TaskId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BuildSettingsHistoryId", DbType="Int NOT NULL")]
		public int BuildSettingsHistoryId
		{
			get
			{
				return this._BuildSettingsHistoryId;
			}
			set
			{
				if ((this._BuildSettingsHistoryId != value))
				{
					// Once the parent reference is loaded or assigned, the key may only change
					// through the BuildSettingsHistory property, which writes
					// _BuildSettingsHistoryId itself; assigning the same id still passes because
					// of the equality check above.
					if (this._BuildSettingsHistory.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._BuildSettingsHistoryId = value;
					this.SendPropertyChanged("BuildSettingsHistoryId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaskType", DbType="Int NOT NULL")]
		public int TaskType
		{
			get
			{
				return this._TaskType;
			}
			set
			{
				if ((this._TaskType != value))
				{
					this.SendPropertyChanging();
					this._TaskType = value;
					this.SendPropertyChanged("TaskType");
				}
			}
		}
		
		/// <summary>
		/// Nullable unbounded text; the != test compares string contents, so an equal string raises
		/// no events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TypeSettings", DbType="NVarChar(MAX)")]
		public string TypeSettings
		{
			get
			{
				return this._TypeSettings;
			}
			set
			{
				if ((this._TypeSettings != value))
				{
					this.SendPropertyChanging();
					this._TypeSettings = value;
					this.SendPropertyChanged("TypeSettings");
				}
			}
		}
		
		/// <summary>
		/// Navigation to the parent row; the setter keeps this reference, the raw key and the
		/// parent's BuildTaskHistories collection in agreement.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="BuildSettingsHistory_BuildTaskHistory", Storage="_BuildSettingsHistory", ThisKey="BuildSettingsHistoryId", OtherKey="HistoryId", IsForeignKey=true)]
		public BuildSettingsHistory BuildSettingsHistory
		{
			get
			{
				return this._BuildSettingsHistory.Entity;
			}
			set
			{
				BuildSettingsHistory previousValue = this._BuildSettingsHistory.Entity;
				// The body also runs when the reference has never been loaded or assigned, even if
				// value equals the current entity. Assigning null to a fresh object therefore
				// still counts as an assignment and zeroes the key.
				if (((previousValue != value) 
							|| (this._BuildSettingsHistory.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before removing from the old parent's
						// collection, so any callback from that collection into this setter finds
						// nothing left to change.
						this._BuildSettingsHistory.Entity = null;
						previousValue.BuildTaskHistories.Remove(this);
					}
					this._BuildSettingsHistory.Entity = value;
					if ((value != null))
					{
						// The entity joins the new parent's collection before the key is copied;
						// the key is whatever HistoryId the parent holds at this moment.
						value.BuildTaskHistories.Add(this);
						this._BuildSettingsHistoryId = value.HistoryId;
					}
					else
					{
						// With no parent the key falls back to 0.
						this._BuildSettingsHistoryId = default(int);
					}
					this.SendPropertyChanged("BuildSettingsHistory");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual so a subclass can hook change notification; with no subscribers the event is
		/// skipped.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new args object is built per call because, unlike the changing event, it carries the
		/// property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	/// <summary>
	/// One row per integration run of a Project. The same row can be either end of an
	/// IntegrationDependency, through HistoryId or through DependentHistoryId.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.IntegrationHistory")]
	public class IntegrationHistory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _HistoryId;
		
		private int _ProjectId;
		
		/// <summary>
		/// StartTime and EndTime are plain ints; nothing in this class converts them to or from a
		/// date.
		/// </summary>
		private int _StartTime;
		
		private int _EndTime;
		
		private string _IntegrationStatus;
		
		private string _Version;
		
		private string _VersionControlUrl;
		
		private string _Revision;
		
		private string _BuildOutput;
		
		private string _UserName;
		
		private string _Tag;
		
		private bool _IsLocked;

		private bool _IsDeleted;

		/// <summary>
		/// Holds dependency rows whose HistoryId equals this row's HistoryId.
		/// </summary>
		private EntitySet<IntegrationDependency> _IntegrationDependencies;

		/// <summary>
		/// Holds dependency rows whose DependentHistoryId equals this row's HistoryId.
		/// </summary>
		private EntitySet<IntegrationDependency> _IntegrationDependencies1;

		private EntityRef<Project> _Project;

		public IntegrationHistory()
		{
			// The attach and detach callbacks run whenever an item is added to or removed from a
			// set, so each set writes the matching back reference on the dependency.
			this._IntegrationDependencies = new EntitySet<IntegrationDependency>(new Action<IntegrationDependency>(this.attach_IntegrationDependencies), new Action<IntegrationDependency>(this.detach_IntegrationDependencies));
			this._IntegrationDependencies1 = new EntitySet<IntegrationDependency>(new Action<IntegrationDependency>(this.attach_IntegrationDependencies1), new Action<IntegrationDependency>(this.detach_IntegrationDependencies1));
			this._Project = default(EntityRef<Project>);
		}
		
		/// <summary>
		/// Every column of this class uses UpdateCheck.Never, so none of them takes part in
		/// optimistic concurrency checks and a concurrent edit to the same row is not detected.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HistoryId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int HistoryId
		{
			get
			{
				return this._HistoryId;
			}
			set
			{
				if ((this._HistoryId != value))
				{
					this.SendPropertyChanging();
					this._HistoryId = value;
					this.SendPropertyChanged("HistoryId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int ProjectId
		{
			get
			{
				return this._ProjectId;
			}
			set
			{
				if ((this._ProjectId != value))
				{
					if (this._Project.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProjectId = value;
					this.SendPropertyChanged("ProjectId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StartTime", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int StartTime
		{
			get
			{
				return this._StartTime;
			}
			set
			{
				if ((this._StartTime != value))
				{
					this.SendPropertyChanging();
					this._StartTime = value;
					this.SendPropertyChanged("StartTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EndTime", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int EndTime
		{
			get
			{
				return this._EndTime;
			}
			set
			{
				if ((this._EndTime != value))
				{
					this.SendPropertyChanging();
					this._EndTime = value;
					this.SendPropertyChanged("EndTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IntegrationStatus", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string IntegrationStatus
		{
			get
			{
				return this._IntegrationStatus;
			}
			set
			{
				if ((this._IntegrationStatus != value))
				{
					this.SendPropertyChanging();
					this._IntegrationStatus = value;
					this.SendPropertyChanged("IntegrationStatus");
				}
			}
		}
		
		/// <summary>
		/// A fixed-width NChar(20) column: SQL Server pads shorter values with spaces, so values
		/// read back may carry trailing blanks that take part in the != comparison.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Version", DbType="NChar(20) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Version
		{
			get
			{
				return this._Version;
			}
			set
			{
				if ((this._Version != value))
				{
					this.SendPropertyChanging();
					this._Version = value;
					this.SendPropertyChanged("Version");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VersionControlUrl", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string VersionControlUrl
		{
			get
			{
				return this._VersionControlUrl;
			}
			set
			{
				if ((this._VersionControlUrl != value))
				{
					this.SendPropertyChanging();
					this._VersionControlUrl = value;
					this.SendPropertyChanged("VersionControlUrl");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Revision", DbType="NChar(10)", UpdateCheck=UpdateCheck.Never)]
		public string Revision
		{
			get
			{
				return this._Revision;
			}
			set
			{
				if ((this._Revision != value))
				{
					this.SendPropertyChanging();
					this._Revision = value;
					this.SendPropertyChanged("Revision");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BuildOutput", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string BuildOutput
		{
			get
			{
				return this._BuildOutput;
			}
			set
			{
				if ((this._BuildOutput != value))
				{
					this.SendPropertyChanging();
					this._BuildOutput = value;
					this.SendPropertyChanged("BuildOutput");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserName", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string UserName
		{
			get
			{
				return this._UserName;
			}
			set
			{
				if ((this._UserName != value))
				{
					this.SendPropertyChanging();
					this._UserName = value;
					this.SendPropertyChanged("UserName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Tag", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string Tag
		{
			get
			{
				return this._Tag;
			}
			set
			{
				if ((this._Tag != value))
				{
					this.SendPropertyChanging();
					this._Tag = value;
					this.SendPropertyChanged("Tag");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsLocked", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsLocked
		{
			get
			{
				return this._IsLocked;
			}
			set
			{
				if ((this._IsLocked != value))
				{
					this.SendPropertyChanging();
					this._IsLocked = value;
					this.SendPropertyChanged("IsLocked");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsDeleted", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsDeleted
		{
			get
			{
				return this._IsDeleted;
			}
			set
			{
				if ((this._IsDeleted != value))
				{
					this.SendPropertyChanging();
					this._IsDeleted = value;
					this.SendPropertyChanged("IsDeleted");
				}
			}
		}
		
		/// <summary>
		/// Reverse side of IntegrationDependency.IntegrationHistory; both sides join on HistoryId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IntegrationHistory_IntegrationDependency", Storage="_IntegrationDependencies", ThisKey="HistoryId", OtherKey="HistoryId")]
		public EntitySet<IntegrationDependency> IntegrationDependencies
		{
			get
			{
				return this._IntegrationDependencies;
			}
			set
			{
				// Assign replaces the set's contents, and each removed or added item goes through
				// the detach or attach callback below.
				this._IntegrationDependencies.Assign(value);
			}
		}
		
		/// <summary>
		/// Reverse side of IntegrationDependency.IntegrationHistory1, joining this HistoryId to the
		/// dependency's DependentHistoryId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IntegrationHistory_IntegrationDependency1", Storage="_IntegrationDependencies1", ThisKey="HistoryId", OtherKey="DependentHistoryId")]
		public EntitySet<IntegrationDependency> IntegrationDependencies1
		{
			get
			{
				return this._IntegrationDependencies1;
			}
			set
			{
				this._IntegrationDependencies1.Assign(value);
			}
		}
		
		/// <summary>
		/// Setting Project moves this row between the projects' IntegrationHistories collections
		/// and copies the project's ProjectId into _ProjectId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_IntegrationHistory", Storage="_Project", ThisKey="ProjectId", OtherKey="ProjectId", IsForeignKey=true)]
		public Project Project
		{
			get
			{
				return this._Project.Entity;
			}
			set
			{
				Project previousValue = this._Project.Entity;
				if (((previousValue != value) 
							|| (this._Project.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Project.Entity = null;
						previousValue.IntegrationHistories.Remove(this);
					}
					this._Project.Entity = value;
					if ((value != null))
					{
						value.IntegrationHistories.Add(this);
						this._ProjectId = value.ProjectId;
					}
					else
					{
						this._ProjectId = default(int);
					}
					this.SendPropertyChanged("Project");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Runs when a dependency is added to IntegrationDependencies. For example, adding d to a
		/// history whose HistoryId is 7 sets d.IntegrationHistory to it, and that setter sets
		/// d.HistoryId to 7.
		/// </summary>
		private void attach_IntegrationDependencies(IntegrationDependency entity)
		{
			this.SendPropertyChanging();
			entity.IntegrationHistory = this;
		}
		
		/// <summary>
		/// Runs on removal; clearing the dependency's reference resets its HistoryId to 0.
		/// </summary>
		private void detach_IntegrationDependencies(IntegrationDependency entity)
		{
			this.SendPropertyChanging();
			entity.IntegrationHistory = null;
		}
		
		/// <summary>
		/// Same as the callback above but for the dependent side, so the dependency's
		/// DependentHistoryId takes this row's HistoryId.
		/// </summary>
		private void attach_IntegrationDependencies1(IntegrationDependency entity)
		{
			this.SendPropertyChanging();
			entity.IntegrationHistory1 = this;
		}
		
		/// <summary>
		/// Removal from the dependent-side set clears IntegrationHistory1, which resets
		/// DependentHistoryId to 0.
		/// </summary>
		private void detach_IntegrationDependencies1(IntegrationDependency entity)
		{
			this.SendPropertyChanging();
			entity.IntegrationHistory1 = null;
		}
	}

	/// <summary>
	/// Links two IntegrationHistory rows: HistoryId points to one and DependentHistoryId to the
	/// other. ProjectId and Version are plain columns with no association.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.IntegrationDependency")]
	public class IntegrationDependency : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _RefId;
		
		private int _HistoryId;
		
		private int _ProjectId;
		
		private string _Version;
		
		private int _DependentHistoryId;
		
		private EntityRef<IntegrationHistory> _IntegrationHistory;

		private EntityRef<IntegrationHistory> _IntegrationHistory1;

		public IntegrationDependency()
		{
			this._IntegrationHistory = default(EntityRef<IntegrationHistory>);
			this._IntegrationHistory1 = default(EntityRef<IntegrationHistory>);
		}
		
		/// <summary>
		/// Database-generated identity, read back after insert through AutoSync.OnInsert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RefId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int RefId
		{
			get
			{
				return this._RefId;
			}
			set
			{
				if ((this._RefId != value))
				{
					this.SendPropertyChanging();
					this._RefId = value;
					this.SendPropertyChanged("RefId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HistoryId", DbType="Int NOT NULL")]
		public int HistoryId
		{
			get
			{
				return this._HistoryId;
			}
			set
			{
				if ((this._HistoryId != value))
				{
					// Guarded by the IntegrationHistory reference; after that reference is set,
					// change the history through the property instead.
					if (this._IntegrationHistory.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._HistoryId = value;
					this.SendPropertyChanged("HistoryId");
				}
			}
		}
		
		/// <summary>
		/// No association is mapped on this column, so unlike the two history keys it can be set at
		/// any time.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectId", DbType="Int NOT NULL")]
		public int ProjectId
		{
			get
			{
				return this._ProjectId;
			}
			set
			{
				if ((this._ProjectId != value))
				{
					this.SendPropertyChanging();
					this._ProjectId = value;
					this.SendPropertyChanged("ProjectId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Version", DbType="NChar(20) NOT NULL", CanBeNull=false)]
		public string Version
		{
			get
			{
				return this._Version;
			}
			set
			{
				if ((this._Version != value))
				{
					this.SendPropertyChanging();
					this._Version = value;
					this.SendPropertyChanged("Version");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DependentHistoryId", DbType="Int NOT NULL")]
		public int DependentHistoryId
		{
			get
			{
				return this._DependentHistoryId;
			}
			set
			{
				if ((this._DependentHistoryId != value))
				{
					// DependentHistoryId is guarded by the second reference, IntegrationHistory1,
					// not by IntegrationHistory.
					if (this._IntegrationHistory1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._DependentHistoryId = value;
					this.SendPropertyChanged("DependentHistoryId");
				}
			}
		}
		
		/// <summary>
		/// Clearing traces as follows: with d pointing at h, setting null clears the reference,
		/// then h.IntegrationDependencies.Remove(d) runs detach_IntegrationDependencies, which
		/// assigns null again. That nested call sees null equal to null with the assigned flag set
		/// and does nothing. The outer call then stores null and zeroes HistoryId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IntegrationHistory_IntegrationDependency", Storage="_IntegrationHistory", ThisKey="HistoryId", OtherKey="HistoryId", IsForeignKey=true)]
		public IntegrationHistory IntegrationHistory
		{
			get
			{
				return this._IntegrationHistory.Entity;
			}
			set
			{
				IntegrationHistory previousValue = this._IntegrationHistory.Entity;
				if (((previousValue != value) 
							|| (this._IntegrationHistory.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._IntegrationHistory.Entity = null;
						previousValue.IntegrationDependencies.Remove(this);
					}
					this._IntegrationHistory.Entity = value;
					if ((value != null))
					{
						value.IntegrationDependencies.Add(this);
						this._HistoryId = value.HistoryId;
					}
					else
					{
						this._HistoryId = default(int);
					}
					this.SendPropertyChanged("IntegrationHistory");
				}
			}
		}
		
		/// <summary>
		/// Mirrors IntegrationHistory, but goes through DependentHistoryId and the parent's
		/// IntegrationDependencies1 collection.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IntegrationHistory_IntegrationDependency1", Storage="_IntegrationHistory1", ThisKey="DependentHistoryId", OtherKey="HistoryId", IsForeignKey=true)]
		public IntegrationHistory IntegrationHistory1
		{
			get
			{
				return this._IntegrationHistory1.Entity;
			}
			set
			{
				IntegrationHistory previousValue = this._IntegrationHistory1.Entity;
				if (((previousValue != value) 
							|| (this._IntegrationHistory1.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._IntegrationHistory1.Entity = null;
						previousValue.IntegrationDependencies1.Remove(this);
					}
					this._IntegrationHistory1.Entity = value;
					if ((value != null))
					{
						value.IntegrationDependencies1.Add(this);
						this._DependentHistoryId = value.HistoryId;
					}
					else
					{
						this._DependentHistoryId = default(int);
					}
					this.SendPropertyChanged("IntegrationHistory1");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	
	/// <summary>
	/// Holds two Project references. Project is keyed by SubProjectId and Project1 by ProjectId, so
	/// each id column is guarded by the reference whose name does not match it.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SubProjectHistory")]
	public class SubProjectHistory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _HistoryId;
		
		/// <summary>
		/// RecordsetId is a plain column with no association or guard.
		/// </summary>
		private int _RecordsetId;
		
		private int _ProjectId;
		
		private int _SubProjectId;
		
		private int _Time;
		
		private EntityRef<Project> _Project;
		
		private EntityRef<Project> _Project1;
		
		public SubProjectHistory()
		{
			this._Project = default(EntityRef<Project>);
			this._Project1 = default(EntityRef<Project>);
		}
		
		/// <summary>
		/// Database-generated identity, copied back into _HistoryId after insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HistoryId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int HistoryId
		{
			get
			{
				return this._HistoryId;
			}
			set
			{
				if ((this._HistoryId != value))
				{
					this.SendPropertyChanging();
					this._HistoryId = value;
					this.SendPropertyChanged("HistoryId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RecordsetId", DbType="Int NOT NULL")]
		public int RecordsetId
		{
			get
			{
				return this._RecordsetId;
			}
			set
			{
				if ((this._RecordsetId != value))
				{
					this.SendPropertyChanging();
					this._RecordsetId = value;
					this.SendPropertyChanged("RecordsetId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectId", DbType="Int NOT NULL")]
		public int ProjectId
		{
			get
			{
				return this._ProjectId;
			}
			set
			{
				if ((this._ProjectId != value))
				{
					// ProjectId is locked by _Project1; once Project1 is loaded or assigned,
					// change it through Project1.
					if (this._Project1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProjectId = value;
					this.SendPropertyChanged("ProjectId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubProjectId", DbType="Int NOT NULL")]
		public int SubProjectId
		{
			get
			{
				return this._SubProjectId;
			}
			set
			{
				if ((this._SubProjectId != value))
				{
					// SubProjectId is locked by _Project; once Project is loaded or assigned,
					// change it through Project.
					if (this._Project.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SubProjectId = value;
					this.SendPropertyChanged("SubProjectId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Time", DbType="Int NOT NULL")]
		public int Time
		{
			get
			{
				return this._Time;
			}
			set
			{
				if ((this._Time != value))
				{
					this.SendPropertyChanging();
					this._Time = value;
					this.SendPropertyChanged("Time");
				}
			}
		}
		
		/// <summary>
		/// Navigation keyed by SubProjectId to a project's ProjectId; this association carries no
		/// IsForeignKey flag, but its setter still rewrites SubProjectId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_SubProjectHistory", Storage="_Project", ThisKey="SubProjectId", OtherKey="ProjectId")]
		public Project Project
		{
			get
			{
				return this._Project.Entity;
			}
			set
			{
				Project previousValue = this._Project.Entity;
				if (((previousValue != value) 
							|| (this._Project.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Project.Entity = null;
						// The old project's SubProjectHistories collection loses this row after
						// the reference is cleared, so a callback into this setter finds nothing
						// to change.
						previousValue.SubProjectHistories.Remove(this);
					}
					this._Project.Entity = value;
					if ((value != null))
					{
						value.SubProjectHistories.Add(this);
						// The sub-project key takes the assigned project's ProjectId; for example,
						// a project with ProjectId 12 makes SubProjectId 12.
						this._SubProjectId = value.ProjectId;
					}
					else
					{
						this._SubProjectId = default(int);
					}
					this.SendPropertyChanged("Project");
				}
			}
		}
		
		/// <summary>
		/// Navigation keyed by ProjectId, kept in step with the project's SubProjectHistories1
		/// collection.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_SubProjectHistory1", Storage="_Project1", ThisKey="ProjectId", OtherKey="ProjectId", IsForeignKey=true)]
		public Project Project1
		{
			get
			{
				return this._Project1.Entity;
			}
			set
			{
				Project previousValue = this._Project1.Entity;
				if (((previousValue != value) 
							|| (this._Project1.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Project1.Entity = null;
						previousValue.SubProjectHistories1.Remove(this);
					}
					this._Project1.Entity = value;
					if ((value != null))
					{
						value.SubProjectHistories1.Add(this);
						// ProjectId takes the assigned project's id; assigning null resets it to 0
						// below.
						this._ProjectId = value.ProjectId;
					}
					else
					{
						this._ProjectId = default(int);
					}
					this.SendPropertyChanged("Project1");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Same change-notification helpers as the other classes; the changing event again passes
		/// the shared empty-name args.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
