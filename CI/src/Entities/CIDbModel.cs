/*
 * Maps three SQL Server tables onto LINQ to SQL entity classes. BuildServer and Project are linked
 * one-to-many through Project.BuildServerId, and SettingsHistory stands alone with no
 * associations. Every mapped property setter follows the same sequence: compare with the stored
 * value, raise PropertyChanging, write the field, then raise PropertyChanged with the property
 * name. This lets a listening DataContext track edits before SubmitChanges. Collection properties
 * are EntitySets whose add and remove callbacks set the child's back-reference, and
 * Project.BuildServer in turn updates the server's Projects set, so a change to either side of the
 * link is reflected on the other.
 */
namespace CI.DAL.Entities
{
	using System;
	using System.Data;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Runtime.CompilerServices;
	using System.Collections.Generic;
	using System.ComponentModel;

	/// <summary>
	/// Row of dbo.BuildServer. Every column here is marked UpdateCheck.Never, so updates are sent
	/// without comparing the row's current values against the values originally read, and the last
	/// write to a server wins.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.BuildServer")]
	public class BuildServer : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared by every instance. PropertyChanging is always raised with an empty property name,
		/// so listeners learn only that something on the entity is about to change, not which
		/// member, and one allocation serves all notifications.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ServerId;
		
		private bool _IsDeleted;

		private string _Name;
		
		private string _Url;
		
		private string _StreamingUrl;		

		private string _ArtifactsSharePath;
		
		/// <summary>
		/// Child projects whose BuildServerId equals this ServerId. The constructor creates the set
		/// with callbacks, so adding or removing a project also updates that project's BuildServer
		/// reference.
		/// </summary>
		private EntitySet<Project> _Projects;

		/// <summary>
		/// Backing delegates for the two events. They stay null until a handler subscribes, which
		/// is why the Send methods test for null before invoking them.
		/// </summary>
		private System.ComponentModel.PropertyChangingEventHandler propertyChangingHandler;
		
		private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;
		
		public BuildServer()
		{
			// attach_Projects runs when a Project is added to the set and detach_Projects when one
			// is removed. Without them, the set and Project.BuildServer would disagree in memory.
			this._Projects = new EntitySet<Project>(new Action<Project>(this.attach_Projects), new Action<Project>(this.detach_Projects));
		}
				
		/// <summary>
		/// Identity column filled by the database. IsDbGenerated keeps the value out of the INSERT,
		/// and AutoSync.OnInsert reads it back afterwards, so a new server has ServerId 0 until
		/// SubmitChanges inserts it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ServerId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int ServerId
		{
			get
			{
				return this._ServerId;
			}
			set
			{
				// Assigning the value already held does nothing and raises no events. For strings
				// the comparison is by text, not by reference.
				if ((this._ServerId != value))
				{		
					this.SendPropertyChanging();
					this._ServerId = value;
					// Raised after the write, so a listener that reads the property sees the new
					// value.
					this.SendPropertyChanged("ServerId");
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
		/// The 20-character limit and NOT NULL are rules of the column only. The setter checks
		/// neither, so it accepts a longer or null Name, and the limits are enforced by the
		/// database schema when the row is written.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(20) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Url", DbType="NVarChar(100) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Url
		{
			get
			{
				return this._Url;
			}
			set
			{
				if ((this._Url != value))
				{
					this.SendPropertyChanging();
					this._Url = value;
					this.SendPropertyChanged("Url");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StreamingUrl", DbType="NVarChar(100) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string StreamingUrl
		{
			get
			{
				return this._StreamingUrl;
			}
			set
			{
				if ((this._StreamingUrl != value))
				{
					this.SendPropertyChanging();
					this._StreamingUrl = value;
					this.SendPropertyChanged("StreamingUrl");
				}
			}
		}

		/// <summary>
		/// Unlike the other string columns on this table, this one is nullable, so a server may
		/// have no ArtifactsSharePath.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ArtifactsSharePath", DbType="NVarChar(100)", UpdateCheck=UpdateCheck.Never)]
		public string ArtifactsSharePath
		{
			get
			{
				return this._ArtifactsSharePath;
			}
			set
			{
				if ((this._ArtifactsSharePath != value))
				{
					this.SendPropertyChanging();
					this._ArtifactsSharePath = value;
					this.SendPropertyChanged("ArtifactsSharePath");
				}
			}
		}

		/// <summary>
		/// One-to-many link in which ThisKey ServerId is matched against Project.BuildServerId.
		/// Project.BuildServer is the other end of the same association name.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="BuildServer_Project", Storage="_Projects", ThisKey="ServerId", OtherKey="BuildServerId")]
		public EntitySet<Project> Projects
		{
			get
			{
				return this._Projects;
			}
			set
			{
				// Assign replaces the contents of the existing EntitySet rather than swapping in
				// the given instance, so the set created in the constructor, with its attach and
				// detach callbacks, stays in place.
				this._Projects.Assign(value);
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging
		{
			// Synchronized makes add and remove lock on the entity instance, so concurrent
			// subscriptions do not lose handlers. Invoking the delegate in the Send methods takes
			// no lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.propertyChangingHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.propertyChangingHandler -= value;
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.propertyChangedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.propertyChangedHandler -= value;
			}
		}
		
		/// <summary>
		/// Called before the field is written, so a listener still sees the entity holding its old
		/// values.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.propertyChangingHandler != null))
			{
				this.propertyChangingHandler(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Called after the field is written. It allocates new args on each call because the
		/// property name differs from setter to setter.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.propertyChangedHandler != null))
			{
				this.propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// EntitySet add callback. It raises this server's PropertyChanging, then points the
		/// project at this server through Project.BuildServer, which also copies this ServerId into
		/// the project's BuildServerId.
		/// </summary>
		private void attach_Projects(Project entity)
		{
			this.SendPropertyChanging();
			entity.BuildServer = this;
		}
		
		/// <summary>
		/// Removal callback. Clearing the project's reference makes the Project.BuildServer setter
		/// set BuildServerId to 0, so a removed project no longer carries this server's key.
		/// </summary>
		private void detach_Projects(Project entity)
		{
			this.SendPropertyChanging();
			entity.BuildServer = null;
		}
	}
	
	/// <summary>
	/// Row of dbo.Project. It holds scalar settings plus seven child collections and one parent
	/// reference, and like BuildServer, all of its columns use UpdateCheck.Never.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Project")]
	public class Project : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ProjectId;
		
		private string _Name;
		
		private bool _IsMain;

		private bool _IsBranch;

		private bool _IsDeleted;
		
		private string _BussinessName;
		
		private string _Version;
		
		private string _VersionPrototype;
		
		private int _IntegrationType;
		
		private int _IntegrationValue;
		
		private string _IntegrationStatus;

		private string _InitialStatus;

		private int _TimeOfLastIntegration;

		private int _TimeOfNextIntegration;
		
		private int _BuildServerId;
		
		private string _PrivateForUser;
		
		private bool _IntegrationEnabled;
		
		private bool _IntegrateWithChange;
		
		private int _DeleteArtifactsOlderThan;
		
		private bool _SettingsChanged;
		
		private EntitySet<Branch> _Branches;
		
		/// <summary>
		/// A second Branch collection over the same two tables. It pairs with Branch.Project1
		/// instead of Branch.Project, and it matches rows by BranchId rather than ProjectId.
		/// </summary>
		private EntitySet<Branch> _Branches1;
		
		private EntitySet<Note> _Notes;

		private EntitySet<BuildSettingsHistory> _BuildSettingsHistories;
		
		private EntitySet<IntegrationHistory> _IntegrationHistories;
		
		private EntitySet<SubProjectHistory> _SubProjectHistories;
		
		private EntitySet<SubProjectHistory> _SubProjectHistories1;
				
		/// <summary>
		/// Parent server reference. It holds the loaded or assigned BuildServer entity, while
		/// _BuildServerId holds that server's key.
		/// </summary>
		private EntityRef<BuildServer> _BuildServer;

		private PropertyChangingEventHandler propertyChangingHandler;
		
		private PropertyChangedEventHandler propertyChangedHandler;
		
		/// <summary>
		/// Wires each child EntitySet to its own attach and detach pair, so adding to or removing
		/// from a collection sets or clears the child's back-reference.
		/// </summary>
		public Project()
		{
			this._Branches = new EntitySet<Branch>(new Action<Branch>(this.attach_Branches), new Action<Branch>(this.detach_Branches));
			this._Branches1 = new EntitySet<Branch>(new Action<Branch>(this.attach_Branches1), new Action<Branch>(this.detach_Branches1));
			this._Notes = new EntitySet<Note>(new Action<Note>(this.attach_Notes), new Action<Note>(this.detach_Notes));
			this._BuildSettingsHistories = new EntitySet<BuildSettingsHistory>(new Action<BuildSettingsHistory>(this.attach_BuildSettingsHistories), new Action<BuildSettingsHistory>(this.detach_BuildSettingsHistories));
			this._IntegrationHistories = new EntitySet<IntegrationHistory>(new Action<IntegrationHistory>(this.attach_IntegrationHistories), new Action<IntegrationHistory>(this.detach_IntegrationHistories));
			this._SubProjectHistories = new EntitySet<SubProjectHistory>(new Action<SubProjectHistory>(this.attach_SubProjectHistories), new Action<SubProjectHistory>(this.detach_SubProjectHistories));
			this._SubProjectHistories1 = new EntitySet<SubProjectHistory>(new Action<SubProjectHistory>(this.attach_SubProjectHistories1), new Action<SubProjectHistory>(this.detach_SubProjectHistories1));
			// A default EntityRef has nothing loaded or assigned. This is what lets BuildServerId
			// be set directly on a fresh Project before BuildServer is touched.
			this._BuildServer = default(EntityRef<BuildServer>);
		}
				
		/// <summary>
		/// Database identity like BuildServer.ServerId: it is 0 on a new Project until inserted and
		/// read back. The collections keyed on ProjectId find their children by this value.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsMain", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsMain
		{
			get
			{
				return this._IsMain;
			}
			set
			{
				if ((this._IsMain != value))
				{
					this.SendPropertyChanging();
					this._IsMain = value;
					this.SendPropertyChanged("IsMain");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsBranch", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsBranch
		{
			get
			{
				return this._IsBranch;
			}
			set
			{
				if ((this._IsBranch != value))
				{
					this.SendPropertyChanging();
					this._IsBranch = value;
					this.SendPropertyChanged("IsBranch");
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BussinessName", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string BussinessName
		{
			get
			{
				return this._BussinessName;
			}
			set
			{
				if ((this._BussinessName != value))
				{
					this.SendPropertyChanging();
					this._BussinessName = value;
					this.SendPropertyChanged("BussinessName");
				}
			}
		}
		
		/// <summary>
		/// NChar(20) is fixed width, so SQL Server pads stored text with trailing spaces. A Version
		/// written as "1.0" is read back as "1.0" followed by 17 spaces, and the setter's text
		/// comparison then treats "1.0" as a different value.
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
		
		/// <summary>
		/// Also fixed width, so values are padded to 10 characters on read. The same trailing-space
		/// effect on comparisons as with Version applies.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VersionPrototype", DbType="NChar(10) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string VersionPrototype
		{
			get
			{
				return this._VersionPrototype;
			}
			set
			{
				if ((this._VersionPrototype != value))
				{
					this.SendPropertyChanging();
					this._VersionPrototype = value;
					this.SendPropertyChanged("VersionPrototype");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IntegrationType", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int IntegrationType
		{
			get
			{
				return this._IntegrationType;
			}
			set
			{
				if ((this._IntegrationType != value))
				{
					this.SendPropertyChanging();
					this._IntegrationType = value;
					this.SendPropertyChanged("IntegrationType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IntegrationValue", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int IntegrationValue
		{
			get
			{
				return this._IntegrationValue;
			}
			set
			{
				if ((this._IntegrationValue != value))
				{
					this.SendPropertyChanging();
					this._IntegrationValue = value;
					this.SendPropertyChanged("IntegrationValue");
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InitialStatus", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string InitialStatus
		{
			get
			{
				return this._InitialStatus;
			}
			set
			{
				if ((this._InitialStatus != value))
				{
					this.SendPropertyChanging();
					this._InitialStatus = value;
					this.SendPropertyChanged("InitialStatus");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimeOfLastIntegration", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int TimeOfLastIntegration
		{
			get
			{
				return this._TimeOfLastIntegration;
			}
			set
			{
				if ((this._TimeOfLastIntegration != value))
				{
					this.SendPropertyChanging();
					this._TimeOfLastIntegration = value;
					this.SendPropertyChanged("TimeOfLastIntegration");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimeOfNextIntegration", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int TimeOfNextIntegration
		{
			get
			{
				return this._TimeOfNextIntegration;
			}
			set
			{
				if ((this._TimeOfNextIntegration != value))
				{
					this.SendPropertyChanging();
					this._TimeOfNextIntegration = value;
					this.SendPropertyChanged("TimeOfNextIntegration");
				}
			}
		}
		
		/// <summary>
		/// Raw foreign key to BuildServer.ServerId. It can be set directly only while the
		/// BuildServer reference has never been loaded or assigned; after that, the key changes
		/// through BuildServer.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BuildServerId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int BuildServerId
		{
			get
			{
				return this._BuildServerId;
			}
			set
			{
				if ((this._BuildServerId != value))
				{
					// Keeps the key and the reference from disagreeing. Once _BuildServer holds a
					// value, changing the number alone would leave BuildServer pointing at a
					// server with a different ServerId, so the change is refused with
					// ForeignKeyReferenceAlreadyHasValueException. Assigning the value already
					// held returns earlier and never throws.
					if (this._BuildServer.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._BuildServerId = value;
					this.SendPropertyChanged("BuildServerId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrivateForUser", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string PrivateForUser
		{
			get
			{
				return this._PrivateForUser;
			}
			set
			{
				if ((this._PrivateForUser != value))
				{
					this.SendPropertyChanging();
					this._PrivateForUser = value;
					this.SendPropertyChanged("PrivateForUser");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IntegrationEnabled", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IntegrationEnabled
		{
			get
			{
				return this._IntegrationEnabled;
			}
			set
			{
				if ((this._IntegrationEnabled != value))
				{
					this.SendPropertyChanging();
					this._IntegrationEnabled = value;
					this.SendPropertyChanged("IntegrationEnabled");
				}
			}
		}			
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IntegrateWithChange", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IntegrateWithChange
		{
			get
			{
				return this._IntegrateWithChange;
			}
			set
			{
				if ((this._IntegrateWithChange != value))
				{
					this.SendPropertyChanging();
					this._IntegrateWithChange = value;
					this.SendPropertyChanged("IntegrateWithChange");
				}
			}
		}
	
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeleteArtifactsOlderThan", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int DeleteArtifactsOlderThan
		{
			get
			{
				return this._DeleteArtifactsOlderThan;
			}
			set
			{
				if ((this._DeleteArtifactsOlderThan != value))
				{
					this.SendPropertyChanging();
					this._DeleteArtifactsOlderThan = value;
					this.SendPropertyChanged("DeleteArtifactsOlderThan");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SettingsChanged", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool SettingsChanged
		{
			get
			{
				return this._SettingsChanged;
			}
			set
			{
				if ((this._SettingsChanged != value))
				{
					this.SendPropertyChanging();
					this._SettingsChanged = value;
					this.SendPropertyChanged("SettingsChanged");
				}
			}
		}						

		/// <summary>
		/// Branch rows whose ProjectId equals this ProjectId. Their attach and detach callbacks set
		/// Branch.Project.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_Branch", Storage="_Branches", ThisKey="ProjectId", OtherKey="ProjectId")]
		public EntitySet<Branch> Branches
		{
			get
			{
				return this._Branches;
			}
			set
			{
				this._Branches.Assign(value);
			}
		}
		
		/// <summary>
		/// Matches this ProjectId against Branch.BranchId rather than Branch.ProjectId. Its
		/// callbacks set Branch.Project1, a separate reference from the one _Branches maintains.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_Branch1", Storage="_Branches1", ThisKey="ProjectId", OtherKey="BranchId")]
		public EntitySet<Branch> Branches1
		{
			get
			{
				return this._Branches1;
			}
			set
			{
				this._Branches1.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_Note", Storage="_Notes", ThisKey="ProjectId", OtherKey="ProjectId")]
		public EntitySet<Note> Notes
		{
			get
			{
				return this._Notes;
			}
			set
			{
				this._Notes.Assign(value);
			}
		}		

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_BuildSettingsHistory", Storage="_BuildSettingsHistories", ThisKey="ProjectId", OtherKey="ProjectId")]
		public EntitySet<BuildSettingsHistory> BuildSettingsHistories
		{
			get
			{
				return this._BuildSettingsHistories;
			}
			set
			{
				this._BuildSettingsHistories.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_IntegrationHistory", Storage="_IntegrationHistories", ThisKey="ProjectId", OtherKey="ProjectId")]
		public EntitySet<IntegrationHistory> IntegrationHistories
		{
			get
			{
				return this._IntegrationHistories;
			}
			set
			{
				this._IntegrationHistories.Assign(value);
			}
		}
		
		/// <summary>
		/// Matches ProjectId against SubProjectHistory.SubProjectId, while SubProjectHistories1
		/// below matches it against SubProjectHistory.ProjectId. One history row can therefore
		/// appear under two different projects.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_SubProjectHistory", Storage="_SubProjectHistories", ThisKey="ProjectId", OtherKey="SubProjectId")]
		public EntitySet<SubProjectHistory> SubProjectHistories
		{
			get
			{
				return this._SubProjectHistories;
			}
			set
			{
				this._SubProjectHistories.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Project_SubProjectHistory1", Storage="_SubProjectHistories1", ThisKey="ProjectId", OtherKey="ProjectId")]
		public EntitySet<SubProjectHistory> SubProjectHistories1
		{
			get
			{
				return this._SubProjectHistories1;
			}
			set
			{
				this._SubProjectHistories1.Assign(value);
			}
		}
		
		/// <summary>
		/// Parent end of BuildServer_Project. IsForeignKey marks this side as the holder of the
		/// key, BuildServerId, that refers to ServerId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="BuildServer_Project", Storage="_BuildServer", ThisKey="BuildServerId", OtherKey="ServerId", IsForeignKey=true)]
		public BuildServer BuildServer
		{
			get
			{
				return this._BuildServer.Entity;
			}
			set
			{
				BuildServer previousValue = this._BuildServer.Entity;
				// The body runs on a real change, and also on the first assignment even when the
				// value is unchanged. On a fresh Project, assigning null gives previousValue null
				// and value null, but HasLoadedOrAssignedValue is false, so the body still runs,
				// marks the reference as assigned and sets BuildServerId to 0.
				if (((previousValue != value) 
							|| (this._BuildServer.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// Clearing Entity before calling Remove matters. Remove runs the old server's
					// detach_Projects, which sets this property to null again; with Entity already
					// null and assigned, that nested call finds nothing to change and returns.
					if ((previousValue != null))
					{
						this._BuildServer.Entity = null;
						previousValue.Projects.Remove(this);
					}
					// Entity is set before Add for the same reason. Add runs attach_Projects on
					// the new server, which assigns that same server back here, and the nested
					// setter sees previousValue equal to value and does nothing.
					this._BuildServer.Entity = value;
					if ((value != null))
					{
						value.Projects.Add(this);
						// The key is written to the field, not through BuildServerId, because that
						// setter would throw now that the reference is assigned. Example: moving a
						// project from a server with ServerId 3 to one with ServerId 7 leaves
						// BuildServerId at 7. If the new server has not been inserted yet, the key
						// copied here is 0.
						this._BuildServerId = value.ServerId;
					}
					else
					{
						// With no server, the key falls back to 0, the int default, because the
						// column is NOT NULL and has no null to hold.
						this._BuildServerId = default(int);
					}

					this.SendPropertyChanged("BuildServer");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.propertyChangingHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.propertyChangingHandler -= value;
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.propertyChangedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.propertyChangedHandler -= value;
			}
		}
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.propertyChangingHandler != null))
			{
				this.propertyChangingHandler(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.propertyChangedHandler != null))
			{
				this.propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Callbacks for _Branches. Each raises this project's PropertyChanging before setting or
		/// clearing the child's Project reference, the same pattern as BuildServer.attach_Projects.
		/// </summary>
		private void attach_Branches(Branch entity)
		{
			this.SendPropertyChanging();
			entity.Project = this;
		}
		
		private void detach_Branches(Branch entity)
		{
			this.SendPropertyChanging();
			entity.Project = null;
		}
		
		/// <summary>
		/// Callbacks for _Branches1 set Branch.Project1, not Branch.Project, so the two Branch
		/// associations change independently.
		/// </summary>
		private void attach_Branches1(Branch entity)
		{
			this.SendPropertyChanging();
			entity.Project1 = this;
		}
		
		private void detach_Branches1(Branch entity)
		{
			this.SendPropertyChanging();
			entity.Project1 = null;
		}
		
		private void attach_Notes(Note entity)
		{
			this.SendPropertyChanging();
			entity.Project = this;
		}
		
		private void detach_Notes(Note entity)
		{
			this.SendPropertyChanging();
			entity.Project = null;
		}		

		private void attach_BuildSettingsHistories(BuildSettingsHistory entity)
		{
			this.SendPropertyChanging();
			entity.Project = this;
		}
		
		private void detach_BuildSettingsHistories(BuildSettingsHistory entity)
		{
			this.SendPropertyChanging();
			entity.Project = null;
		}

		private void attach_IntegrationHistories(IntegrationHistory entity)
		{
			this.SendPropertyChanging();
			entity.Project = this;
		}
		
		private void detach_IntegrationHistories(IntegrationHistory entity)
		{
			this.SendPropertyChanging();
			entity.Project = null;
		}
		
		private void attach_SubProjectHistories(SubProjectHistory entity)
		{
			this.SendPropertyChanging();
			entity.Project = this;
		}
		
		private void detach_SubProjectHistories(SubProjectHistory entity)
		{
			this.SendPropertyChanging();
			entity.Project = null;
		}
		
		/// <summary>
		/// Callbacks for _SubProjectHistories1 set SubProjectHistory.Project1, while the
		/// _SubProjectHistories pair above sets SubProjectHistory.Project.
		/// </summary>
		private void attach_SubProjectHistories1(SubProjectHistory entity)
		{
			this.SendPropertyChanging();
			entity.Project1 = this;
		}
		
		private void detach_SubProjectHistories1(SubProjectHistory entity)
		{
			this.SendPropertyChanging();
			entity.Project1 = null;
		}
	}

	/// <summary>
	/// Row of dbo.SettingsHistory, with no associations and an empty constructor. Its columns
	/// specify no UpdateCheck, so the LINQ to SQL default Always applies: an update puts the
	/// original values in its WHERE clause, and SubmitChanges raises ChangeConflictException if the
	/// row changed after it was read.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SettingsHistory")]
	public class SettingsHistory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _HistoryId;
		
		private bool _AbortOnSubProjectError;
		
		private bool _FailOnSubProjectError;
		
		private int _Time;
		
		private int _DeleteArtifactsOlderThan;
		
		private string _Email;		
		
		private bool _IntegrationEnabled;
		
		private PropertyChangingEventHandler propertyChangingHandler;
		
		private PropertyChangedEventHandler propertyChangedHandler;
		
		public SettingsHistory()
		{
		}
				
		/// <summary>
		/// Identity key generated by the database and read back on insert, as in the other two
		/// tables. It is 0 on a new instance until SubmitChanges inserts it.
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
		
		/// <summary>
		/// Unlike the Project columns, this and the other scalar columns below take part in the
		/// concurrency comparison described for the class.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AbortOnSubProjectError", DbType="Bit NOT NULL")]
		public bool AbortOnSubProjectError
		{
			get
			{
				return this._AbortOnSubProjectError;
			}
			set
			{
				if ((this._AbortOnSubProjectError != value))
				{
					this.SendPropertyChanging();
					this._AbortOnSubProjectError = value;
					this.SendPropertyChanged("AbortOnSubProjectError");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FailOnSubProjectError", DbType="Bit NOT NULL")]
		public bool FailOnSubProjectError
		{
			get
			{
				return this._FailOnSubProjectError;
			}
			set
			{
				if ((this._FailOnSubProjectError != value))
				{
					this.SendPropertyChanging();
					this._FailOnSubProjectError = value;
					this.SendPropertyChanged("FailOnSubProjectError");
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeleteArtifactsOlderThan", DbType="Int NOT NULL")]
		public int DeleteArtifactsOlderThan
		{
			get
			{
				return this._DeleteArtifactsOlderThan;
			}
			set
			{
				if ((this._DeleteArtifactsOlderThan != value))
				{
					this.SendPropertyChanging();
					this._DeleteArtifactsOlderThan = value;
					this.SendPropertyChanged("DeleteArtifactsOlderThan");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Email", DbType="NVarChar(50)")]
		public string Email
		{
			get
			{
				return this._Email;
			}
			set
			{
				if ((this._Email != value))
				{
					this.SendPropertyChanging();
					this._Email = value;
					this.SendPropertyChanged("Email");
				}
			}
		}		
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IntegrationEnabled", DbType="Bit NOT NULL")]
		public bool IntegrationEnabled
		{
			get
			{
				return this._IntegrationEnabled;
			}
			set
			{
				if ((this._IntegrationEnabled != value))
				{
					this.SendPropertyChanging();
					this._IntegrationEnabled = value;
					this.SendPropertyChanged("IntegrationEnabled");
				}
			}
		}						
		
		/// <summary>
		/// Same synchronized add and remove as the other entities. With no associations, these
		/// events are raised only from the scalar setters.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.propertyChangingHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.propertyChangingHandler -= value;
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.propertyChangedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.propertyChangedHandler -= value;
			}
		}
		
		/// <summary>
		/// With no child collections here, this is called only from the setters above, always
		/// before a field changes.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.propertyChangingHandler != null))
			{
				this.propertyChangingHandler(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Receives the literal property name passed by each setter. If a property is renamed
		/// without updating its string, listeners are notified under the old name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.propertyChangedHandler != null))
			{
				this.propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
}
#pragma warning restore 1591
