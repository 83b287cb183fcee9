// Stand-in for Verifide.ServiceUtils (a service installer with failure actions), which can't be
// had: a service installer that holds the failure settings it is given. Services here run under
// mono-service, which has no failure actions to register them with.
using System.Collections.Generic;
using System.ServiceProcess;

namespace Verifide.ServiceUtils
{
	public class ServiceInstallerEx : ServiceInstaller
	{
		private readonly List<FailureAction> failureActions = new List<FailureAction>();

		/// <summary>
		/// In seconds.
		/// </summary>
		public int FailCountResetTime { get; set; }

		public List<FailureAction> FailureActions
		{
			get { return failureActions; }
		}
	}
}
