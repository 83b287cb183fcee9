/*
 * Serializable snapshot built by GetStatus, holding the overall state plus total and busy build
 * server counts.
 */
using System.Runtime.Serialization;

namespace CI.CISystem
{
	[DataContract]
	public class CISystemStatus
	{
		[DataMember]
		public CISystemStatusEnum Status { get; set; }
		[DataMember]
		public int BuildServers { get; set; }
		[DataMember]
		public int WorkingBuildServers { get; set; }

		public enum CISystemStatusEnum
		{
			Idle = 0,
			Working = 1,
			NotAvailable = 2
		}
	}
}
