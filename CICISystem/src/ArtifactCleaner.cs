namespace CI.CISystem
{
	/// <summary>
	/// Deletes the artifacts of the results that the global or the project's age limit gives up;
	/// run on every timer tick.
	/// </summary>
	public class ArtifactCleaner
	{
		public void Clean()
		{
			foreach (CI.DAL.IntegrationHistory integrationResult in CI.DAL.IntegrationHistory.GetResultsToDelete(null))
			{
				CISystemCore.Instance.DeleteArtifacts(integrationResult, string.Empty);
			}
		}
	}
}
