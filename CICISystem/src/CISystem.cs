/*
 * Exposes the CI server's WCF service and relays artifact downloads between build servers.
 * User-facing operations authenticate through UserNamePasswordValidator and delegate to
 * CISystemCore. Operations called by build servers instead check that the caller's IP address
 * matches the configured address of the build server whose id they pass. DownloadArtifacts
 * forwards a request to the project's own build server and records the requesting server in
 * CISystemEventDispatcher, or removes it for an abort. When the build server later calls
 * OnDownloadArtifactsCompleted with the stream, the dispatcher takes the first waiting server for
 * that project, unregisters it and pushes the stream to it. Every operation logs its call, and
 * logs and rethrows any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using CI.DAL;
using CI.Shared;
using License;
using CI.CISystem.BuildServer;
using System.ServiceModel;
using System.Security.Permissions;
using System.IO;
using System.ServiceModel.Channels;
using System.Net;
using System.ServiceModel.Configuration;
using System.Web;
using System.Web.Security;

namespace CI.CISystem
{
    /// <summary>
    /// Process-wide singleton that remembers, per project id, which build servers are waiting for
    /// that project's artifacts, and hands a finished download to one of them. All access to the
    /// map is serialized by locking the dictionary itself.
    /// </summary>
    public class CISystemEventDispatcher
    {

        /// <summary>
        /// Marked volatile so that a thread reading outside the lock in Instance sees a fully
        /// constructed object once the reference is non-null.
        /// </summary>
        private static volatile CISystemEventDispatcher instance;
        private static object syncRoot = new Object ();

        public static CISystemEventDispatcher Instance
        {
            get
            {
                // Double-checked locking: the unlocked test avoids taking syncRoot on every access
                // after creation, and the second test inside the lock stops two threads that both
                // saw null from creating two instances.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new CISystemEventDispatcher ();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Maps a project id to an ordered list of waiting server ids. A server appears at most
        /// once per project because registration checks Contains first, and lists are kept even
        /// after they become empty.
        /// </summary>
        Dictionary <int, List<int>> callbackClients = new Dictionary<int, List<int>>();

        /// <summary>
        /// Creates the project's list on first use and ignores a repeated registration, so
        /// registering server 5 twice for project 3 leaves [5].
        /// </summary>
        public void RegisterDownloadArtifactsCallback(int projectId, int serverId)
        {
            lock(callbackClients)
            {
                if (!callbackClients.ContainsKey(projectId))
                    callbackClients.Add(projectId, new List<int>());

                List<int> serverList = callbackClients[projectId];

                if (!serverList.Contains(serverId))
                    serverList.Add(serverId);
            }
        }

        /// <summary>
        /// Removes the server from the project's waiting list if it is present. An unknown project
        /// gets an empty list created rather than being skipped, so later lookups find the key with
        /// no servers.
        /// </summary>
        public void UnRegisterDownloadArtifactsCallback(int projectId, int serverId)
        {
            lock (callbackClients)
            {
                if (!callbackClients.ContainsKey(projectId))
                    callbackClients.Add(projectId, new List<int>());

                List<int> serverList = callbackClients[projectId];

                if (serverList.Contains(serverId))
                    serverList.Remove(serverId);
            }
        }

        /// <summary>
        /// The serverId argument is replaced by the first id in the project's list, so the stream
        /// goes to the earliest registered server whatever id the caller passed. For a list [7, 9],
        /// server 7 receives the stream and the list becomes [9].
        /// </summary>
        public void OnDownloadArtifactsCompleted(int projectId, string version, int serverId, Stream stream)
        {
            lock (callbackClients)
            {
                // No entry means no server has ever registered for this project, so the stream is
                // not forwarded.
                if (!callbackClients.ContainsKey(projectId))
                    return;

                // FirstOrDefault yields 0 for an empty list, so 0 stands for nobody waiting and
                // also ends the call.
                if ((serverId = callbackClients[projectId].FirstOrDefault()) == 0)
                    return;
            }

            // This runs outside the first lock, because the method takes the lock again itself,
            // and before the push, so one completion serves one waiting server.
            UnRegisterDownloadArtifactsCallback(projectId, serverId);

            BuildServerClient client = CISystemCore.Instance.GetBuildServerClient(serverId, true);

            // Any failure during the push aborts the channel and is swallowed, so the caller is
            // not told, and the chosen server stays unregistered.
            try                         { client.OnDownloadArtifactsCompleted (projectId, version, new BufferingStream (stream)); client.Close(); }
            catch                       { client.Abort(); }
        }
    }

    /// <summary>
    /// PerSession gives each client session its own instance, and Multiple lets calls in one
    /// session run concurrently. The class keeps no per-instance fields, only a constant and a
    /// static logger.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CISystemWCF : ICISystem
    {
        const int BUFFER_LENGTH = 4096;

        /// <summary>
        /// The logger is named after this assembly's name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().Module.Assembly.GetName().Name);

        /// <summary>
        /// Returns clones of the projects visible to the caller: public ones (empty PrivateForUser)
        /// and ones private to the authenticated user.
        /// </summary>
        public Project [] GetProjectList(bool onlyMain)
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                // Validate throws FaultException for bad credentials, which is logged and rethrown
                // below. The session id it returns maps back to the user name used in the
                // visibility filter.
                string sessionId = UserNamePasswordValidator.Validate();
                string currentUser = UserNamePasswordValidator.GetUserName(sessionId);

                Project[] projectList;

                // With onlyMain set, only main projects are returned, sorted by name. Otherwise
                // OrderBy(!IsMain) puts main projects first, because false sorts before true, then
                // sorts by name; for example B (main), A (sub), C (main) gives B, C, A.
                if (onlyMain)
                    projectList = CISystemCore.Instance.Projects.Where(p => p.IsMain && (string.IsNullOrEmpty(p.PrivateForUser) || p.PrivateForUser == currentUser)).OrderBy(p => p.Name).Select(p => p.Clone() as Project).ToArray();
                else
                    projectList = CISystemCore.Instance.Projects.Where(p => string.IsNullOrEmpty(p.PrivateForUser) || p.PrivateForUser == currentUser).OrderBy(p => !p.IsMain).ThenBy(p => p.Name).Select(p => p.Clone() as Project).ToArray();

                // Sub-project lists are emptied on the returned clones so the list carries
                // top-level data only, and GetSubProjectList fetches the children separately.
                foreach (Project project in projectList)
                    project.SubProjectList.Clear();

                return projectList;
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// If GetProject returns null, the dereference throws, and that exception is logged and
        /// rethrown like any other.
        /// </summary>
        public Project[] GetSubProjectList(int projectId)
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                UserNamePasswordValidator.Validate();
                return CISystemCore.Instance.GetProject (projectId).SubProjectList.ToArray();
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// With flat set, the project is cloned and its branch and sub-project lists are cleared on
        /// the clone. Otherwise the object returned by the core is returned as is.
        /// </summary>
        public Project GetProject(int projectId, bool flat)
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                UserNamePasswordValidator.Validate();
                
                Project project = CISystemCore.Instance.GetProject(projectId);

                if (flat)
                {
                    project = project.Clone() as Project;
                    project.BranchList.Clear();
                    project.SubProjectList.Clear();
                }

                return project;
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the core's status without reading any credentials headers first.
        /// </summary>
        public CISystemStatus GetStatus()
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                return CISystemCore.Instance.GetStatus();
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// Starts an integration on behalf of the authenticated user. An unknown project id returns
        /// without an error.
        /// </summary>
        public void Integrate(int projectId, ForceType force)
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                string sessionId = UserNamePasswordValidator.Validate();
                string currentUser = UserNamePasswordValidator.GetUserName(sessionId);

                Project project = CISystemCore.Instance.GetProject (projectId);

                if (project == null)
                    return;

                CISystemCore.Instance.Integrate(project, force, currentUser);
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// Follows the same flow as Integrate: authenticate, resolve the project, return silently
        /// if it is missing, then abort in the user's name.
        /// </summary>
        public void AbortIntegration(int projectId)
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                string sessionId = UserNamePasswordValidator.Validate();
                string currentUser = UserNamePasswordValidator.GetUserName(sessionId);

                Project project = CISystemCore.Instance.GetProject (projectId);

                if (project == null)
                    return;

                CISystemCore.Instance.AbortIntegration(project, currentUser);
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// Build servers call this, so instead of user credentials it checks the caller's address
        /// against the build server registered under callbackServerId.
        /// </summary>
        public string GetLatestAvailableVersion(int projectId, int callbackServerId)
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                CI.DAL.BuildServer buildServer = CISystemCore.Instance.GetBuildServer (callbackServerId);

                // CheckHost returns false rather than throwing when the server id is unknown or
                // name resolution fails, so every rejection surfaces as the same service
                // unavailable error.
                if (!CheckHost(buildServer, false))
                {
                    if (log.IsErrorEnabled)
                        log.ErrorFormat("operation call from untrusted host, terminated");

                    throw new ApplicationException("service unavailable");
                }

                return CISystemCore.Instance.GetLatestAvailableVersion (projectId);
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// Asks the project's own build server to prepare the artifacts for a version, or with
        /// abort to cancel, on behalf of the server identified by callbackServerId. After a
        /// successful request, the requester is registered so that the later
        /// OnDownloadArtifactsCompleted call can forward the stream to it, and an abort removes it
        /// instead.
        /// </summary>
        public void DownloadArtifacts(int projectId, string version, bool abort, int callbackServerId)
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                CI.DAL.BuildServer buildServer = CISystemCore.Instance.GetBuildServer(callbackServerId);

                if (!CheckHost (buildServer, false))
                {
                    if (log.IsErrorEnabled)
                        log.ErrorFormat("operation call from untrusted host, terminated");

                    throw new ApplicationException("service unavailable");
                }

                // The checks run in order: caller host, project, the client for the project's
                // build server, then the callback server. Each failure throws an
                // ApplicationException with its own message.
                Project project = CISystemCore.Instance.GetProject(projectId);

                if (project == null)
                    throw new ApplicationException("project not found");

                BuildServerClient client = CISystemCore.Instance.GetBuildServerClient(project.BuildServerId, false);

                if (client == null)
                    throw new ApplicationException("there is no build server configured for the project");

                if (CISystemCore.Instance.GetBuildServer(callbackServerId) == null)
                    throw new ApplicationException("there is no build server configured for given id");

                // Registration runs only after DownloadArtifacts and Close both return, so a
                // failed request leaves the dispatcher unchanged. The inner catch aborts the
                // channel and rethrows to the outer logging handler.
                try                     { client.DownloadArtifacts (project, version, abort); client.Close();
                                          if (!abort) CISystemEventDispatcher.Instance.RegisterDownloadArtifactsCallback(projectId, callbackServerId);
                                          else        CISystemEventDispatcher.Instance.UnRegisterDownloadArtifactsCallback(projectId, callbackServerId); }
                catch                   { client.Abort(); throw; }
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// One-way call from a build server carrying the artifact stream. The caller's address is
        /// checked against the server named in callbackServerId, and the dispatcher then chooses
        /// the receiving server.
        /// </summary>
        public void OnDownloadArtifactsCompleted (DownloadArtifactsMessage request)
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                CI.DAL.BuildServer buildServer = CISystemCore.Instance.GetBuildServer(request.callbackServerId);

                if (!CheckHost(buildServer, false))
                {
                    if (log.IsErrorEnabled)
                        log.ErrorFormat("operation call from untrusted host, terminated");

                    throw new ApplicationException("service unavailable");
                }

                // The stream is passed on without being read here, and the dispatcher wraps it in
                // a BufferingStream for the receiving server.
                CISystemEventDispatcher.Instance.OnDownloadArtifactsCompleted(request.projectId, request.version, request.callbackServerId, request.stream);
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// Valid credentials are required before the core reloads its settings.
        /// </summary>
        public void ReloadSettings()
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                UserNamePasswordValidator.Validate();
                CISystemCore.Instance.ReloadSettings();
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// The authenticated user name is passed to the core along with the history id.
        /// </summary>
        public void DeleteArtifacts(int integrationHistoryId)
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                string sessionId = UserNamePasswordValidator.Validate();
                string currentUser = UserNamePasswordValidator.GetUserName(sessionId);

                CISystemCore.Instance.DeleteArtifacts(integrationHistoryId, currentUser);
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the session id from Validate: the existing one if the session header is known,
        /// otherwise a new one after the user name and password headers are checked. Clients can
        /// send it back in later calls instead of credentials.
        /// </summary>
        public string ValidateUser()
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                return UserNamePasswordValidator.Validate();
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// Removes the session named in the request's session header. A missing or unknown session
        /// does not cause an error.
        /// </summary>
        public void InvalidateSession()
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                UserNamePasswordValidator.Invalidate();
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// Build servers report integration results here. The host check works as in
        /// GetLatestAvailableVersion, and then the core stores the result.
        /// </summary>
        public void SetBuildResult(IntegrationHistory result, int callbackServerId)
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("{0} called", MethodBase.GetCurrentMethod().Name);

            try
            {
                CI.DAL.BuildServer buildServer = CISystemCore.Instance.GetBuildServer(callbackServerId);

                if (!CheckHost(buildServer, false))
                {
                    if (log.IsErrorEnabled)
                        log.ErrorFormat("operation call from untrusted host, terminated");

                    throw new ApplicationException("service unavailable");
                }

                CISystemCore.Instance.SetBuildResult(result);
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(string.Format("Exception caught when calling {0}", MethodBase.GetCurrentMethod().Name), ex);
                throw;
            }
        }

        /// <summary>
        /// Decides whether the current WCF caller is the given build server. The streaming flag
        /// picks StreamingUrl instead of Url, and every call here passes false. Any exception,
        /// including one from a null buildServer or a DNS failure, yields false.
        /// </summary>
        private bool CheckHost(CI.DAL.BuildServer buildServer, bool streaming)
        {
            try
            {
                // The caller's address must be one of the configured host's addresses; the name
                // that the caller's address resolves back to is not asked for.
                IPAddress[] configAddresses = Dns.GetHostAddresses(new Uri(streaming ? buildServer.StreamingUrl : buildServer.Url).Host);

                // The remote endpoint property gives the caller's address. When it is missing, the
                // host of the channel's remote address is used instead.
                RemoteEndpointMessageProperty requestInfo = OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                // Both sides are resolved, so a literal IP or a host name compares as a set of
                // addresses. One shared address is enough: a caller at either of two addresses
                // that the configured host resolves to is accepted.
                IPAddress[] requestAddresses = Dns.GetHostAddresses(requestInfo != null ? requestInfo.Address : OperationContext.Current.Channel.RemoteAddress.Uri.Host);

                foreach (IPAddress address in requestAddresses)
                {
                    if (configAddresses.Contains(address))
                        return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Message contract for OnDownloadArtifactsCompleted: the ids and version travel as SOAP
    /// headers so that the Stream can be the only body member, as WCF streaming requires.
    /// </summary>
    [MessageContract]
    public class DownloadArtifactsMessage
    {
        [MessageHeader]
        public int projectId;

        [MessageHeader]
        public string version;

        /// <summary>
        /// Identifies the sending build server for CheckHost, but does not choose the receiver.
        /// </summary>
        [MessageHeader]
        public int callbackServerId;

        [MessageBodyMember]
        public Stream stream;
    }
}
