/*
 * WCF service contract implemented by CISystemWCF. Sessions are allowed but not required, and
 * authentication travels in custom message headers in the CI namespace rather than in WCF session
 * state. The operations that take callbackServerId are the ones called by build servers and
 * checked by caller address.
 */
using System.ServiceModel;
using System.Security.Permissions;
using CI.DAL;
using CI.Shared;

namespace CI.CISystem
{
    [ServiceContractAttribute(SessionMode=SessionMode.Allowed)]
    public interface ICISystem
    {
        [OperationContract]
        Project[] GetProjectList(bool onlyMain);

        [OperationContract]
        Project[] GetSubProjectList(int projectId);

        [OperationContract]
        Project GetProject(int projectId, bool flat);

        [OperationContract]
        CISystemStatus GetStatus();

        [OperationContract]
        void Integrate(int projectId, ForceType force);

        [OperationContract]
        void AbortIntegration(int projectId);

        [OperationContract]
        string GetLatestAvailableVersion(int projectId, int callbackServerId);

        [OperationContract]
        void DownloadArtifacts(int projectId, string version, bool abort, int callbackServerId);

        /// <summary>
        /// One-way: the sender gets no reply, so errors while handling the stream are not reported
        /// back to the sending build server.
        /// </summary>
        [OperationContract(IsOneWay=true)]
        void OnDownloadArtifactsCompleted(DownloadArtifactsMessage request);

        [OperationContract]
        void ReloadSettings();

        [OperationContract]
        void DeleteArtifacts(int integrationHistoryId);

        [OperationContract]
        string ValidateUser();

        [OperationContract]
        void InvalidateSession();

        [OperationContract]
        void SetBuildResult(IntegrationHistory result, int callbackServerId);
    }
}
