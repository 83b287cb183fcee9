using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO;

namespace CI.DAL.TaskSettings
{
	/// <summary>
	/// Additional settings for Asp.Net 2.0 build tasks.
	/// See TaskSettings base class for remarks.
	/// </summary>
	[DataContract]
	public class AspNet2_0Settings : TaskSettings
	{
		/// <summary>
		/// Hides the base constant; the value is bound at compile time, so reading it through a
		/// TaskSettings reference gives the base value.
		/// </summary>
		public const BuildTaskTypeEnum type = BuildTaskTypeEnum.AspNet2_0;

		/// <summary>
		/// Build the project in debug (default) or release mode.
		/// </summary>
		[DataMember]
		public bool debug;

		/// <summary>
		/// Method used to deploy the new web site to IIS.
		/// </summary>
		[DataMember]
		public DeployTypeEnum deployType;

		/// <summary>
		/// Path to the solution file relative to the base directory.
		/// </summary>
		[DataMember]
		public string solutionSubDir;

		/// <summary>
		/// Path within the build working directory where the built web site should
		/// be saved in order for it to be imported for deployment. Typically set
		/// to "/bin" to save it within the bin directory of the web application.
		/// </summary>
		[DataMember]
		public string artifactSubDir;

		public static AspNet2_0Settings Parse(string settings)
		{
			// Null or empty input yields a default instance; XML of another shape yields null.
			return Parse<AspNet2_0Settings>(settings);
		}

		public override string ToString()
		{
			return ToString<AspNet2_0Settings>(this);
		}

		/// <summary>
		/// Values are stored in the XML by name, so renaming a member breaks settings already
		/// saved. The web's names are aliases and are written under the first name.
		/// </summary>
		public enum DeployTypeEnum
		{
			Xcopy,
			Updatable,
			NotUpdatable,
			Merge,
			deployExe = Xcopy,
			deployNetTermSrv = Updatable,
			deployWebService = NotUpdatable,
			deployLibrary = Merge
		}
	}
}
