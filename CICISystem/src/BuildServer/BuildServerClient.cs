namespace CI.CISystem.BuildServer {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class BuildServerClient : System.ServiceModel.ClientBase<CI.CISystem.BuildServer.IBuildServer>, CI.CISystem.BuildServer.IBuildServer {
        
        public BuildServerClient() {
        }
        
        public BuildServerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public BuildServerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public BuildServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public BuildServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        // Mono's ClientBase.Abort builds the channel again when its first build failed (no build
        // server listening) and then throws; under .NET Abort never throws.
        public new void Abort() {
            try { base.Abort(); } catch { }
        }
        
        public void QueueProject(CI.DAL.Project project, CI.DAL.BuildSettings buildSettings, CI.DAL.IntegrationHistory lastIntegration, ForceType forceBuild, string userName, bool abortOnSubProjectError, bool failOnSubProjectError) {
            base.Channel.QueueProject(project, buildSettings, lastIntegration, forceBuild, userName, abortOnSubProjectError, failOnSubProjectError);
        }
        
        public int[] GetQueuedProjectList() {
            return base.Channel.GetQueuedProjectList();
        }
        
        public bool IsBuildInProgress() {
            return base.Channel.IsBuildInProgress();
        }
        
        public void AbortBuild(CI.DAL.Project project) {
            base.Channel.AbortBuild(project);
        }
        
        public void DownloadArtifacts(CI.DAL.Project project, string version, bool abort) {
            base.Channel.DownloadArtifacts(project, version, abort);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void CI.CISystem.BuildServer.IBuildServer.OnDownloadArtifactsCompleted(DownloadArtifactsMessage request) {
            base.Channel.OnDownloadArtifactsCompleted(request);
        }
        
        public void OnDownloadArtifactsCompleted(int projectId, string version, System.IO.Stream stream) {
            DownloadArtifactsMessage inValue = new DownloadArtifactsMessage();
            inValue.projectId = projectId;
            inValue.version = version;
            inValue.stream = stream;
            ((CI.CISystem.BuildServer.IBuildServer)(this)).OnDownloadArtifactsCompleted(inValue);
        }
        
        public void DeleteArtifacts(CI.DAL.Project project, CI.DAL.IntegrationHistory integrationResult, string userName) {
            base.Channel.DeleteArtifacts(project, integrationResult, userName);
        }
    }
}
