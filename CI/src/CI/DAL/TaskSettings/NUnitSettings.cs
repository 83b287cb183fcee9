using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CI.DAL.TaskSettings
{
	/// <summary>
	/// Additional settings for NUnit build tasks.
	/// See TaskSettings base class for remarks.
	/// </summary>
	[DataContract]
	public class NUnitSettings : TaskSettings
	{
		/// <summary>
		/// Hides the base constant; it is resolved at compile time, not through the runtime type.
		/// </summary>
		public const BuildTaskTypeEnum type = BuildTaskTypeEnum.NUnit;

		/// <summary>
		/// Filename of the target NUnit .config file relative to the working directory.
		/// </summary>
		[DataMember]
		public string targetFileName;

		public static NUnitSettings Parse(string settings)
		{
			// Null or empty input gives default settings; unreadable XML gives null.
			return Parse<NUnitSettings>(settings);
		}

		public override string ToString()
		{
			return ToString<NUnitSettings>(this);
		}
	}
}
