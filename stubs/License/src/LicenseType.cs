// Stand-in for the maker's licensing library (namespace License), which can't be had: the
// licence types its callers test. The service names them TRIAL, EVALUATION and SERVER, the web
// site's settings page Enterprise, EnterpriseUpgrade and Team, for the same limits (one build
// server, one build server, `count` build servers): the web's names are the same values.
namespace License
{
	public enum LicenseType
	{
		TRIAL,
		EVALUATION,
		SERVER,
		Enterprise = TRIAL,
		EnterpriseUpgrade = EVALUATION,
		Team = SERVER
	}
}
