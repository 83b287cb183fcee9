namespace CI.Tray.CISystem {
    using CI.DAL;
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DownloadArtifactsMessage", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class DownloadArtifactsMessage {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int callbackServerId;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int projectId;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string version;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream stream;
        
        public DownloadArtifactsMessage() {
        }
        
        public DownloadArtifactsMessage(int callbackServerId, int projectId, string version, System.IO.Stream stream) {
            this.callbackServerId = callbackServerId;
            this.projectId = projectId;
            this.version = version;
            this.stream = stream;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CISystem.ICISystem")]
    public interface ICISystem {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/GetProjectList", ReplyAction="http://tempuri.org/ICISystem/GetProjectListResponse")]
        Project[] GetProjectList(bool onlyMain);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/GetSubProjectList", ReplyAction="http://tempuri.org/ICISystem/GetSubProjectListResponse")]
        Project[] GetSubProjectList(int projectId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/GetProject", ReplyAction="http://tempuri.org/ICISystem/GetProjectResponse")]
        Project GetProject(int projectId, bool flat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/GetStatus", ReplyAction="http://tempuri.org/ICISystem/GetStatusResponse")]
        CISystemStatus GetStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/Integrate", ReplyAction="http://tempuri.org/ICISystem/IntegrateResponse")]
        void Integrate(int projectId, ForceType force);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/AbortIntegration", ReplyAction="http://tempuri.org/ICISystem/AbortIntegrationResponse")]
        void AbortIntegration(int projectId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/GetLatestAvailableVersion", ReplyAction="http://tempuri.org/ICISystem/GetLatestAvailableVersionResponse")]
        string GetLatestAvailableVersion(int projectId, int callbackServerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/DownloadArtifacts", ReplyAction="http://tempuri.org/ICISystem/DownloadArtifactsResponse")]
        void DownloadArtifacts(int projectId, string version, bool abort, int callbackServerId);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ICISystem/OnDownloadArtifactsCompleted")]
        void OnDownloadArtifactsCompleted(CI.Tray.CISystem.DownloadArtifactsMessage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/ReloadSettings", ReplyAction="http://tempuri.org/ICISystem/ReloadSettingsResponse")]
        void ReloadSettings();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/DeleteArtifacts", ReplyAction="http://tempuri.org/ICISystem/DeleteArtifactsResponse")]
        void DeleteArtifacts(int integrationHistoryId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/ValidateUser", ReplyAction="http://tempuri.org/ICISystem/ValidateUserResponse")]
        string ValidateUser();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/InvalidateSession", ReplyAction="http://tempuri.org/ICISystem/InvalidateSessionResponse")]
        void InvalidateSession();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICISystem/SetBuildResult", ReplyAction="http://tempuri.org/ICISystem/SetBuildResultResponse")]
        void SetBuildResult(IntegrationHistory result, int callbackServerId);
    }
}
