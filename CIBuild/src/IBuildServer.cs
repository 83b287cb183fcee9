/*
 * Declares the WCF contract a build server exposes: queue a project with its settings, last
 * integration, force mode and sub-project error handling; report the queue and whether a build is
 * running; abort a build; and download or delete artifacts.
 */
using System.Net.Sockets;
using System.Xml.Xsl;
using System.CodeDom.Compiler;
using log4net;
using CI.DAL;
using CI.Shared;
using CI.Build.VersionControl;
using System.ServiceModel;

namespace CI.Build
{
	[ServiceContract]
	public interface IBuildServer
	{
		[OperationContract]
		void QueueProject(Project project, BuildSettings buildSettings, IntegrationHistory lastIntegration, ForceType forceBuild, string userName, bool abortOnSubProjectError, bool failOnSubProjectError);

		[OperationContract]
		int[] GetQueuedProjectList();

		[OperationContract]
		bool IsBuildInProgress();

		[OperationContract]
		void AbortBuild(Project project);

		[OperationContract]
		void DownloadArtifacts(Project project, string version, bool abort);

		/// <summary>
		/// One-way, so the caller gets no reply when it reports a finished download.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void OnDownloadArtifactsCompleted(DownloadArtifactsMessage request);

		[OperationContract]
		void DeleteArtifacts(Project project, IntegrationHistory integrationResult, string userName);
	}
}
