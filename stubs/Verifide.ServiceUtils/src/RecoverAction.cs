// Stand-in for Verifide.ServiceUtils (a service installer with failure actions), which can't be
// had: what the service manager does after a failure.
namespace Verifide.ServiceUtils
{
	public enum RecoverAction
	{
		None = 0,
		Restart = 1,
		Reboot = 2,
		RunCommand = 3
	}
}
