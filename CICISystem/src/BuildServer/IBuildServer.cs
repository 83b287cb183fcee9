namespace CI.CISystem.BuildServer {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="BuildServer.IBuildServer")]
    public interface IBuildServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBuildServer/QueueProject", ReplyAction="http://tempuri.org/IBuildServer/QueueProjectResponse")]
        void QueueProject(CI.DAL.Project project, CI.DAL.BuildSettings buildSettings, CI.DAL.IntegrationHistory lastIntegration, CI.ForceType forceBuild, string userName, bool abortOnSubProjectError, bool failOnSubProjectError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBuildServer/GetQueuedProjectList", ReplyAction="http://tempuri.org/IBuildServer/GetQueuedProjectListResponse")]
        int[] GetQueuedProjectList();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBuildServer/IsBuildInProgress", ReplyAction="http://tempuri.org/IBuildServer/IsBuildInProgressResponse")]
        bool IsBuildInProgress();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBuildServer/AbortBuild", ReplyAction="http://tempuri.org/IBuildServer/AbortBuildResponse")]
        void AbortBuild(CI.DAL.Project project);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBuildServer/DownloadArtifacts", ReplyAction="http://tempuri.org/IBuildServer/DownloadArtifactsResponse")]
        void DownloadArtifacts(CI.DAL.Project project, string version, bool abort);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IBuildServer/OnDownloadArtifactsCompleted")]
        void OnDownloadArtifactsCompleted(CI.CISystem.BuildServer.DownloadArtifactsMessage request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBuildServer/DeleteArtifacts", ReplyAction="http://tempuri.org/IBuildServer/DeleteArtifactsResponse")]
        void DeleteArtifacts(CI.DAL.Project project, CI.DAL.IntegrationHistory integrationResult, string userName);
    }
}
