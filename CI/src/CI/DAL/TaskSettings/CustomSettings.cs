using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO;

namespace CI.DAL.TaskSettings
{
	/// <summary>
	/// Additional settings for custom build tasks.
	/// See TaskSettings base class for remarks.
	/// </summary>
	[DataContract]
	public class CustomSettings : TaskSettings
	{
		/// <summary>
		/// Hides the base constant, whose value is also Custom.
		/// </summary>
		public const BuildTaskTypeEnum type = BuildTaskTypeEnum.Custom;

		/// <summary>
		/// Type of build tool used to run build script.
		/// </summary>
		[DataMember]
		public BuildToolEnum buildTool;

		/// <summary>
		/// Path to build script relative to the working directory. The output path
		/// for MsBuild CI tasks is CI\Build\Script\.msbuild. The output path for 
		/// Nant CI tasks is CI\Build\Script\.build.
		/// </summary>
		[DataMember]
		public string buildScript;

		/// <summary>
		/// Filename of the target file relative to the checkout directory.
		/// E.g ./website/stylesheet.css
		/// This file must be checked in after it has been modified.
		/// </summary>
		[DataMember]
		public string targetFileName;

		public static CustomSettings Parse(string settings)
		{
			// Null or empty input gives default settings; XML for another type gives null.
			return Parse<CustomSettings>(settings);
		}

		public override string ToString()
		{
			return ToString<CustomSettings>(this);
		}

		/// <summary>
		/// Stored in the XML by name, so renaming a member breaks existing settings. The web's
		/// names are aliases and are written under the first name.
		/// </summary>
		public enum BuildToolEnum
		{
			NAnt,
			MSBuild,
			DOS = NAnt,
			Shell = MSBuild
		}
	}
}
