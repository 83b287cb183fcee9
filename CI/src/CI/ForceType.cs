namespace CI
{
	/// <summary>
	/// How an integration is asked for: None by the schedule, Normal forces the project alone,
	/// Manual forces it together with its sub-projects.
	/// </summary>
	public enum ForceType
	{
		None = 0,
		Manual = 1,
		Normal = 2,
		No = None,
		Force = Manual,
		Forced = Normal,
		ForcedIncludingModificationSet = Manual
	}
}
