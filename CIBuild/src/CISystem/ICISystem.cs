using System;
using System.Xml.Xsl;
using System.ServiceModel;
using CI.DAL;

namespace CI.Build.CISystem
{
	[ServiceContract(ConfigurationName = "CISystem.ICISystem")]
	[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "3.0.0.0")]
	public interface ICISystem
	{
		[OperationContract(Action = "http://tempuri.org/ICISystem/GetProjectList", ReplyAction = "http://tempuri.org/ICISystem/GetProjectListResponse")]
		Project[] GetProjectList(bool onlyMain);

		[OperationContract(Action = "http://tempuri.org/ICISystem/GetSubProjectList", ReplyAction = "http://tempuri.org/ICISystem/GetSubProjectListResponse")]
		Project[] GetSubProjectList(int projectId);

		[OperationContract(Action = "http://tempuri.org/ICISystem/GetProject", ReplyAction = "http://tempuri.org/ICISystem/GetProjectResponse")]
		Project GetProject(int projectId, bool flat);

		[OperationContract(Action = "http://tempuri.org/ICISystem/GetStatus", ReplyAction = "http://tempuri.org/ICISystem/GetStatusResponse")]
		CISystemStatus GetStatus();

		[OperationContract(Action = "http://tempuri.org/ICISystem/Integrate", ReplyAction = "http://tempuri.org/ICISystem/IntegrateResponse")]
		void Integrate(int projectId, ForceType force);

		[OperationContract(Action = "http://tempuri.org/ICISystem/AbortIntegration", ReplyAction = "http://tempuri.org/ICISystem/AbortIntegrationResponse")]
		void AbortIntegration(int projectId);

		[OperationContract(Action = "http://tempuri.org/ICISystem/GetLatestAvailableVersion", ReplyAction = "http://tempuri.org/ICISystem/GetLatestAvailableVersionResponse")]
		string GetLatestAvailableVersion(int projectId, int callbackServerId);

		[OperationContract(Action = "http://tempuri.org/ICISystem/DownloadArtifacts", ReplyAction = "http://tempuri.org/ICISystem/DownloadArtifactsResponse")]
		void DownloadArtifacts(int projectId, string version, bool abort, int callbackServerId);

		[OperationContract(IsOneWay = true, Action = "http://tempuri.org/ICISystem/OnDownloadArtifactsCompleted")]
		void OnDownloadArtifactsCompleted(DownloadArtifactsMessage request);

		[OperationContract(Action = "http://tempuri.org/ICISystem/ReloadSettings", ReplyAction = "http://tempuri.org/ICISystem/ReloadSettingsResponse")]
		void ReloadSettings();

		[OperationContract(Action = "http://tempuri.org/ICISystem/DeleteArtifacts", ReplyAction = "http://tempuri.org/ICISystem/DeleteArtifactsResponse")]
		void DeleteArtifacts(int integrationHistoryId);

        [OperationContract(Action = "http://tempuri.org/ICISystem/ValidateUser", ReplyAction = "http://tempuri.org/ICISystem/ValidateUserResponse")]
		string ValidateUser();
        [OperationContract(Action = "http://tempuri.org/ICISystem/InvalidateSession", ReplyAction = "http://tempuri.org/ICISystem/InvalidateSessionResponse")]
		void InvalidateSession();

		[OperationContract(Action = "http://tempuri.org/ICISystem/SetBuildResult", ReplyAction = "http://tempuri.org/ICISystem/SetBuildResultResponse")]
		void SetBuildResult(IntegrationHistory result, int callbackServerId);
	}
}
