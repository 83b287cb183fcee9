namespace CI.Tray.CISystem {
    /// <summary>
    /// What GetStatus returns: the service's CISystemStatus (same contract name and namespace). The
    /// tray does not ask for the status, so it reads none of its members.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="CISystemStatus", Namespace="http://schemas.datacontract.org/2004/07/CI.CISystem")]
    public class CISystemStatus {
    }
}
