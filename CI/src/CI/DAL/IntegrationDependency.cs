using System.Data;
using System.Runtime.Serialization;

namespace CI.DAL
{
	/// <summary>
	/// A build of another project that a build used: that project's id and version, and, once
	/// found, the history id of that build.
	/// </summary>
	[DataContract]
	public class IntegrationDependency
	{
		[DataMember]
		public int RefId { get; set; }

		[DataMember]
		public int HistoryId { get; set; }

		[DataMember]
		public int ProjectId { get; set; }

		[DataMember]
		public string Version { get; set; }

		[DataMember]
		public int DependentHistoryId { get; set; }

		public static void Save(IntegrationDependency dependency, IDbConnection conn)
		{
			Shared.Database.Call(db => {
				var d = new Entities.IntegrationDependency {
					HistoryId = dependency.HistoryId,
					ProjectId = dependency.ProjectId,
					Version = dependency.Version,
					DependentHistoryId = dependency.DependentHistoryId };
				db.IntegrationDependencies.InsertOnSubmit(d);
				db.SubmitChanges();
				dependency.RefId = d.RefId;
			}, conn);
		}
	}
}
