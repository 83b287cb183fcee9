/*
 * Exposes the build server's six application-scoped settings through one shared instance, Default.
 * Each property reads its value by name from the base class's store, and the DefaultSettingValue
 * applies when the config file gives none. The properties have no setters, so code that must
 * change a value goes through the base class's string indexer, as the tests do.
 */
namespace CI.Build.Properties
{
	/// <summary>
	/// The build server's settings, read from applicationSettings/CI.Build.Properties.Settings in
	/// its config file; the configuration helper (-build) writes them at install.
	/// </summary>
	internal sealed class Settings : System.Configuration.ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the instance so that calls from several threads on the same settings
		/// are serialized; it is made once, when the class is first used.
		/// </summary>
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[System.Configuration.ApplicationScopedSetting]
		[System.Configuration.DefaultSettingValue("WorkingDir")]
		public string WorkingDir
		{
			get { return (string)this["WorkingDir"]; }
		}

		[System.Configuration.ApplicationScopedSetting]
		[System.Configuration.DefaultSettingValue("ArtifactDir")]
		public string ArtifactDir
		{
			get { return (string)this["ArtifactDir"]; }
		}

		[System.Configuration.ApplicationScopedSetting]
		[System.Configuration.DefaultSettingValue("NAnt")]
		public string NAntInstallationDir
		{
			get { return (string)this["NAntInstallationDir"]; }
		}

		[System.Configuration.ApplicationScopedSetting]
		[System.Configuration.DefaultSettingValue("NUnit")]
		public string NUnitInstallationDir
		{
			get { return (string)this["NUnitInstallationDir"]; }
		}

		[System.Configuration.ApplicationScopedSetting]
		[System.Configuration.DefaultSettingValue("net.tcp://127.0.0.1:25600/CISystem/CISystemWCF")]
		public string CISystemServerUrl
		{
			get { return (string)this["CISystemServerUrl"]; }
		}

		/// <summary>
		/// By default this has the same host and path as CISystemServerUrl but a port of its own.
		/// </summary>
		[System.Configuration.ApplicationScopedSetting]
		[System.Configuration.DefaultSettingValue("net.tcp://127.0.0.1:25610/CISystem/CISystemWCF")]
		public string CISystemServerStreamingUrl
		{
			get { return (string)this["CISystemServerStreamingUrl"]; }
		}
	}
}
