// Stand-in for the maker's licensing library (namespace License), which can't be had. It
// validates no key: every caller gets an unpaid trial licence, so the callers' trial checks
// (the date in CISystem.hash, one build server) stay in force.
namespace License
{
	public static class LicenseManager
	{
		public static License GetLicense()
		{
			return new License { type = LicenseType.TRIAL, count = 1 };
		}
	}
}
