namespace CI.DAL
{
	/// <summary>
	/// Stored as a number; the web's schedule dropdown casts its index to this type. The service's
	/// names stand for the same schedules as the web's.
	/// </summary>
	public enum IntegrationType
	{
		Continuous = 0,
		Nightly = 1,
		Periodically = 2,
		Manually = 3,
		Interval = Continuous,
		Daily = Nightly,
		Hourly = Periodically,
		Unscheduled = Manually
	}

	/// <summary>
	/// Stored and sent as the member name.
	/// </summary>
	public enum IntegrationStatus
	{
		None,
		Unknown,
		BuildQueued,
		Integrating,
		Running,
		NotRunning,
		BuildInProgress,
		Aborting,
		Success,
		Error,
		Exception,
		FatalError,
		Pending,
		QuickIntegrationPending
	}

	/// <summary>
	/// Stored as a number.
	/// </summary>
	public enum VersionControlType
	{
		Subversion = 0,
		WindowsShare = 1,
		TFS = 2,
		None = 3,
		TFS_Old = 4,
		SourceSafe = 5,
		TFS_New = TFS
	}

	/// <summary>
	/// Stored as a number; the task-type dropdown casts its index to this type.
	/// </summary>
	public enum BuildTaskTypeEnum
	{
		VS2003 = 0,
		VS2005 = 1,
		VS2008 = 2,
		AspNet2_0 = 3,
		StaticData = 4,
		Custom = 5,
		NUnit = 6,
		MSTest = 7,
		Vs2003 = VS2003,
		Vs2005 = VS2005,
		Vs2008 = VS2008,
		VisualStudio2003Solution = VS2003,
		VisualStudio2005Project = VS2005,
		VisualStudio2008Project = VS2008,
		WebSite2 = AspNet2_0,
		CopyDirectory = StaticData,
		CustomBuilder = Custom
	}
}
