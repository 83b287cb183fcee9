using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO;

namespace CI.DAL.TaskSettings
{
	/// <summary>
	/// Additional settings for StaticData build tasks.
	/// See TaskSettings base class for remarks.
	/// </summary>
	[DataContract]
	public class StaticDataSettings : TaskSettings
	{
		/// <summary>
		/// Hides the base constant; it is resolved at compile time, not through the runtime type.
		/// </summary>
		public const BuildTaskTypeEnum type = BuildTaskTypeEnum.StaticData;

		/// <summary>
		/// Path to the sub directory containing the static data folders.
		/// </summary>
		[DataMember]
		public string workSubDir;

		/// <summary>
		/// Path within the build working directory where the built files should
		/// be saved in order for it to be imported for deployment.
		/// </summary>
		[DataMember]
		public string artifactSubDir;

		/// <summary>
		/// Optional, provide login account to connect to network shares.
		/// </summary>
		[DataMember]
		public string userName;

		/// <summary>
		/// Optional, provide login account to connect to network shares.
		/// </summary>
		[DataMember]
		public string password;

		public static StaticDataSettings Parse(string settings)
		{
			// Null or empty input gives default settings; XML for another type gives null.
			return Parse<StaticDataSettings>(settings);
		}

		public override string ToString()
		{
			return ToString<StaticDataSettings>(this);
		}
	}
}
