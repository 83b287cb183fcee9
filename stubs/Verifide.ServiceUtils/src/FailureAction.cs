// Stand-in for Verifide.ServiceUtils (a service installer with failure actions), which can't be
// had: one failure action, held as given.
namespace Verifide.ServiceUtils
{
	public class FailureAction
	{
		public FailureAction(RecoverAction type, int delay)
		{
			Type = type;
			Delay = delay;
		}

		public RecoverAction Type { get; private set; }

		/// <summary>
		/// In milliseconds.
		/// </summary>
		public int Delay { get; private set; }
	}
}
