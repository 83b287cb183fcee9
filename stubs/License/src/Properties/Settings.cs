// Stand-in for the maker's licensing library (namespace License), which can't be had: its
// settings, read from the applicationSettings/License.Properties.Settings section that the
// configuration helper writes the key into. No key is validated.
using System.Configuration;

namespace License.Properties
{
	public sealed class Settings : ApplicationSettingsBase
	{
		private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[ApplicationScopedSetting]
		[DefaultSettingValue("")]
		public string cdKey
		{
			get { return (string)this["cdKey"]; }
		}
	}
}
