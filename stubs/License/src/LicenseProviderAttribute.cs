// Stand-in for the maker's licensing library (namespace License), which can't be had: names the
// licence provider of a class or method.
using System;

namespace License
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public class LicenseProviderAttribute : Attribute
	{
		public LicenseProviderAttribute(Type licenseProvider)
		{
			LicenseProvider = licenseProvider;
		}

		public Type LicenseProvider { get; private set; }
	}
}
