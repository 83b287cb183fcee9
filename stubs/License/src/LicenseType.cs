// Stand-in for the maker's licensing library (namespace License), which can't be had: the
// licence types its callers test.
namespace License
{
	public enum LicenseType
	{
		TRIAL,
		EVALUATION,
		SERVER,
		Enterprise,
		EnterpriseUpgrade,
		Team
	}
}
