// Stand-in for the maker's licensing library (namespace License), which can't be had: a licence
// as its callers read it.
namespace License
{
	public class License
	{
		public LicenseType type;

		/// <summary>
		/// How many build servers the licence allows.
		/// </summary>
		public int count;
	}
}
