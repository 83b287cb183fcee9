namespace CI.CISystem.BuildServer {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DownloadArtifactsMessage", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class DownloadArtifactsMessage {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public int projectId;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://tempuri.org/")]
        public string version;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream stream;
        
        public DownloadArtifactsMessage() {
        }
        
        public DownloadArtifactsMessage(int projectId, string version, System.IO.Stream stream) {
            this.projectId = projectId;
            this.version = version;
            this.stream = stream;
        }
    }
}
