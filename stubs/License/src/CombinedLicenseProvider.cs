// Stand-in for the maker's licensing library (namespace License), which can't be had: the
// provider that callers name in LicenseProviderAttribute.
namespace License
{
	public class CombinedLicenseProvider
	{
	}
}
