using System;

using System.Runtime.Serialization;
using System.ServiceModel;
using System.IO;
using System.Diagnostics;

using CI.DAL;
using CI.Build;

namespace CI.Build.CISystem
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class CISystemClient : System.ServiceModel.ClientBase<ICISystem>, 
        ICISystem 
    {

        public CISystemClient()
        {
        }

        public CISystemClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        public CISystemClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public CISystemClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public CISystemClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        public CI.DAL.Project[] GetProjectList(bool onlyMain)
        {
            return base.Channel.GetProjectList(onlyMain);
        }

        public CI.DAL.Project[] GetSubProjectList(int projectId)
        {
            return base.Channel.GetSubProjectList(projectId);
        }

        public CI.DAL.Project GetProject(int projectId, bool flat)
        {
            return base.Channel.GetProject(projectId, flat);
        }

        public CI.Build.CISystem.CISystemStatus GetStatus()
        {
            return base.Channel.GetStatus();
        }

        public void Integrate(int projectId, CI.ForceType force)
        {
            base.Channel.Integrate(projectId, force);
        }

        public void AbortIntegration(int projectId)
        {
            base.Channel.AbortIntegration(projectId);
        }

        public string GetLatestAvailableVersion(int projectId, int callbackServerId)
        {
            return base.Channel.GetLatestAvailableVersion(projectId, callbackServerId);
        }

        public void DownloadArtifacts(int projectId, string version, bool abort, int callbackServerId)
        {
            base.Channel.DownloadArtifacts(projectId, version, abort, callbackServerId);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void CI.Build.CISystem.ICISystem.OnDownloadArtifactsCompleted(CI.Build.CISystem.DownloadArtifactsMessage request)
        {
            base.Channel.OnDownloadArtifactsCompleted(request);
        }

        public void OnDownloadArtifactsCompleted(int callbackServerId, int projectId, string version, System.IO.Stream stream)
        {
            CI.Build.CISystem.DownloadArtifactsMessage inValue = new CI.Build.CISystem.DownloadArtifactsMessage();
            inValue.callbackServerId = callbackServerId;
            inValue.projectId = projectId;
            inValue.version = version;
            inValue.stream = stream;
            ((CI.Build.CISystem.ICISystem)(this)).OnDownloadArtifactsCompleted(inValue);
        }

        public void ReloadSettings()
        {
            base.Channel.ReloadSettings();
        }

        public void DeleteArtifacts(int integrationHistoryId)
        {
            base.Channel.DeleteArtifacts(integrationHistoryId);
        }

        public string ValidateUser()
        {
            return base.Channel.ValidateUser();
        }

        public void InvalidateSession()
        {
            base.Channel.InvalidateSession();
        }

        public void SetBuildResult(CI.DAL.IntegrationHistory result, int callbackServerId)
        {
            base.Channel.SetBuildResult(result, callbackServerId);
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CISystemStatus", Namespace="http://schemas.datacontract.org/2004/07/CI.CISystem")]
    [System.SerializableAttribute()]
    public partial class CISystemStatus : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int BuildServersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CI.Build.CISystem.CISystemStatus.CISystemStatusEnum StatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int WorkingBuildServersField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int BuildServers {
            get {
                return this.BuildServersField;
            }
            set {
                if ((this.BuildServersField.Equals(value) != true)) {
                    this.BuildServersField = value;
                    this.RaisePropertyChanged("BuildServers");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public CI.Build.CISystem.CISystemStatus.CISystemStatusEnum Status {
            get {
                return this.StatusField;
            }
            set {
                if ((this.StatusField.Equals(value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int WorkingBuildServers {
            get {
                return this.WorkingBuildServersField;
            }
            set {
                if ((this.WorkingBuildServersField.Equals(value) != true)) {
                    this.WorkingBuildServersField = value;
                    this.RaisePropertyChanged("WorkingBuildServers");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="CISystemStatus.CISystemStatusEnum", Namespace="http://schemas.datacontract.org/2004/07/CI.CISystem")]
        public enum CISystemStatusEnum : int {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Idle = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Working = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            NotAvailable = 2,
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="DownloadArtifactsMessage", WrapperNamespace="http://tempuri.org/")]
    public partial class DownloadArtifactsMessage {
        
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
}
