using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO;

namespace CI.DAL.TaskSettings
{
	/// <summary>
	/// See base class for remarks.
	/// </summary>
	[DataContract]
	public abstract class VisualStudioSettings : TaskSettings
	{
		/// <summary>
		/// Type of build, e.g. Debug/Release.
		/// </summary>
		[DataMember]
		public string buildType;

		/// <summary>
		/// File name of the solution, e.g. MySolution.sln.
		/// </summary>
		[DataMember]
		public string solutionName;

		/// <summary>
		/// Optional. If set, only build specified project within the solution.
		/// If above solutionName is empty, then the project filename (e.g. MyProj.csproj) 
		/// may be placed here.
		/// </summary>
		[DataMember]
		public string projectName;

		/// <summary>
		/// Optional. Path to the compiled file for CCNET to integrate. E.g. /MyWebProject/bin/MainAssembly.dll
		/// </summary>
		[DataMember]
		public string artifactSubDir;
	}
}
