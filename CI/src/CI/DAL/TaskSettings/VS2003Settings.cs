using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CI.DAL.TaskSettings
{
	/// <summary>
	/// Additional settings for VS2003 build tasks.
	/// See TaskSettings base class for remarks.
	/// </summary>
	[DataContract]
	public class VS2003Settings : VisualStudioSettings
	{
		public const BuildTaskTypeEnum type = BuildTaskTypeEnum.VS2003;

		public static VS2003Settings Parse(string settings)
		{
			// Null or empty input gives default settings; XML for another type gives null.
			return Parse<VS2003Settings>(settings);
		}

		/// <summary>
		/// Writes the settings as XML text in the form read back by Parse.
		/// </summary>
		public override string ToString()
		{
			return ToString<VS2003Settings>(this);
		}
	}
}
