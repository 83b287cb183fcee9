using System.Runtime.Serialization;
using System.ServiceModel;

namespace CISystem
{
    /// <summary>
    /// The operations of the CI service's contract that the web site calls.
    /// </summary>
    [ServiceContract(ConfigurationName = "CISystem.ICISystem", SessionMode = SessionMode.Allowed)]
    public interface ICISystem
    {
        [OperationContract]
        CISystemStatus GetStatus();

        [OperationContract]
        void Integrate(int projectId, CI.ForceType force);

        [OperationContract]
        void AbortIntegration(int projectId);

        [OperationContract]
        void ReloadSettings();

        [OperationContract]
        void DeleteArtifacts(int integrationHistoryId);

        [OperationContract]
        string ValidateUser();

        [OperationContract]
        void InvalidateSession();
    }

    public class CISystemClient : ClientBase<ICISystem>, ICISystem
    {
        public CISystemClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public CISystemStatus GetStatus()
        {
            return Channel.GetStatus();
        }

        public void Integrate(int projectId, CI.ForceType force)
        {
            Channel.Integrate(projectId, force);
        }

        public void AbortIntegration(int projectId)
        {
            Channel.AbortIntegration(projectId);
        }

        public void ReloadSettings()
        {
            Channel.ReloadSettings();
        }

        public void DeleteArtifacts(int integrationHistoryId)
        {
            Channel.DeleteArtifacts(integrationHistoryId);
        }

        public string ValidateUser()
        {
            return Channel.ValidateUser();
        }

        public void InvalidateSession()
        {
            Channel.InvalidateSession();
        }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CI.CISystem")]
    public class CISystemStatus
    {
        [DataMember]
        public CISystemStatusEnum Status { get; set; }

        [DataMember]
        public int BuildServers { get; set; }

        [DataMember]
        public int WorkingBuildServers { get; set; }

        /// <summary>
        /// The service sends Idle (a build server answers, none builds), Working (one builds) or
        /// NotAvailable (none answers); Failing is the site's name for Idle. ServerNotFound is set
        /// by the site itself when the service can't be reached.
        /// </summary>
        [DataContract(Name = "CISystemStatus.CISystemStatusEnum", Namespace = "http://schemas.datacontract.org/2004/07/CI.CISystem")]
        public enum CISystemStatusEnum
        {
            [EnumMember]
            Idle = 0,
            [EnumMember]
            Working = 1,
            [EnumMember]
            NotAvailable = 2,
            ServerNotFound = 3,
            Failing = Idle
        }
    }
}
