using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CI.DAL.TaskSettings
{
	/// <summary>
	/// Additional settings for MSTest build tasks.
	/// See TaskSettings base class for remarks.
	/// </summary>
	[DataContract]
	public class MSTestSettings : TaskSettings
	{
		/// <summary>
		/// Hides the base constant; it is resolved at compile time, not through the runtime type.
		/// </summary>
		public const BuildTaskTypeEnum type = BuildTaskTypeEnum.MSTest;

		/// <summary>
		/// Filename of the target test container file relative to the checkout directory. E.g /test/my.testsettings
		/// </summary>
		[DataMember]
		public string targetFileName;

		public static MSTestSettings Parse(string settings)
		{
			// Null or empty input gives default settings; unreadable XML gives null.
			return Parse<MSTestSettings>(settings);
		}

		public override string ToString()
		{
			return ToString<MSTestSettings>(this);
		}
	}
}
