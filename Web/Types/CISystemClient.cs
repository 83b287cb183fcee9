/*
 * Runs calls to the CISystem service for web pages, keeping login state in the ASP.NET session and
 * reusing clients from a static pool shared by all requests. CISystemServerCall takes a usable
 * client, adds the stored session header, runs the caller's operations and pools the client again
 * on success. Authenticate and the retry path both go through AuthenticateOperations, which stores
 * the session value the server returns. Disconnect, GetStatus and ReloadSettings are thin wrappers
 * around CISystemServerCall.
 */
namespace Types
{
    using CISystem;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Sockets;
    using System.ServiceModel;
    using System.Threading;
    using System.Web;
    using System.Web.Configuration;

    public class CISystemClient
    {
        /// <summary>
        /// Shared by all requests and returned unchanged by GetStatus until ten seconds have passed
        /// since the last query.
        /// </summary>
        private static CISystemStatus cachedStatus;
        /// <summary>
        /// Every read or write of the pool is done while holding clientPoolLock.
        /// </summary>
        private static Queue<global::CISystem.CISystemClient> clientPool = new Queue<global::CISystem.CISystemClient>();
        private static Mutex clientPoolLock = new Mutex();
        private static DateTime lastStatusCheckTime = DateTime.MinValue;

        /// <summary>
        /// Retries at most once: a SocketException anywhere in the inner-exception chain empties
        /// the pool and retries, and an "Incorrect login" message drops the stored session value
        /// and retries after reauthenticating. A second such failure, or any other exception, is
        /// rethrown.
        /// </summary>
        public static void CISystemServerCall(Operations operations)
        {
            bool first = true;
            bool reauthenticate = false;
            // The first flag makes a second failure rethrow, and the break at the end stops the
            // loop after a success.
            for (int i = 0; i < 2; i++)
            {
                clientPoolLock.WaitOne();
                global::CISystem.CISystemClient client;
                // Aborts pooled clients that are not Created, Opening or Opened; the mutex is
                // released before each break, so a new client is built outside the lock.
                while (true)
                {
                    if (clientPool.Count == 0)
                    {
                        clientPoolLock.ReleaseMutex();
                        client = new global::CISystem.CISystemClient("Default_ICISystem");
                        client.Endpoint.Address = new EndpointAddress(WebConfigurationManager.AppSettings["CISystemServerUrl"]);
                        break;
                    }
                    client = clientPool.Dequeue();
                    if ((client.State == CommunicationState.Created) || (client.State == CommunicationState.Opening) || (client.State == CommunicationState.Opened))
                    {
                        clientPoolLock.ReleaseMutex();
                        break;
                    }
                    client.Abort();
                }
                try
                {
                    // The scope makes OperationContext.Current refer to this client's channel, so
                    // headers added inside it go out with these calls.
                    using (new OperationContextScope(client.InnerChannel))
                    {
                        // Runs before the header is added, so the session value just returned by
                        // ValidateUser is the one sent.
                        if (reauthenticate)
                        {
                            AuthenticateOperations(client);
                        }
                        if (HttpContext.Current.Session["CISystemSession"] != null)
                        {
                            OperationContext.Current.OutgoingMessageHeaders.Add(new MessageHeader<string>((string)HttpContext.Current.Session["CISystemSession"]).GetUntypedHeader("session", "CI"));
                        }
                        operations(client);
                    }
                    // A client is pooled again only after its operations finish without throwing.
                    clientPoolLock.WaitOne();
                    clientPool.Enqueue(client);
                    clientPoolLock.ReleaseMutex();
                }
                catch (Exception exception)
                {
                    client.Abort();
                    bool isSocketException = false;
                    Exception exc = exception;
                    while (exc != null)
                    {
                        if (exc is SocketException)
                        {
                            isSocketException = true;
                            break;
                        }
                        exc = exc.InnerException;
                    }
                    if (isSocketException)
                    {
                        // Every pooled client is aborted and dropped, so the retry has to open a
                        // new client.
                        clientPoolLock.WaitOne();
                        clientPool.ToList().ForEach(c => c.Abort());
                        clientPool.Clear();
                        clientPoolLock.ReleaseMutex();
                        if (!first)
                        {
                            throw;
                        }
                        first = false;
                        continue;
                    }
                    if (exception.Message == "Incorrect login")
                    {
                        if (HttpContext.Current.Session["CISystemSession"] != null)
                        {
                            HttpContext.Current.Session.Remove("CISystemSession");
                        }
                        if (!first)
                        {
                            throw;
                        }
                        first = false;
                        reauthenticate = true;
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Needs the OperationContextScope that CISystemServerCall opens, since the credentials go
        /// out as message headers on the current context.
        /// </summary>
        private static void AuthenticateOperations(global::CISystem.CISystemClient client)
        {
            OperationContext.Current.OutgoingMessageHeaders.Add(new MessageHeader<string>((string)HttpContext.Current.Session["CISystemUserName"]).GetUntypedHeader("userName", "CI"));
            OperationContext.Current.OutgoingMessageHeaders.Add(new MessageHeader<string>((string)HttpContext.Current.Session["CISystemPassword"]).GetUntypedHeader("password", "CI"));
            HttpContext.Current.Session["CISystemSession"] = client.ValidateUser();
        }

        /// <summary>
        /// Errors are swallowed; after a failure no CISystemSession key remains, which is how a
        /// caller can tell the login did not succeed.
        /// </summary>
        public static void Authenticate(string userName, string password)
        {
            try
            {
                HttpContext.Current.Session["CISystemUserName"] = userName;
                HttpContext.Current.Session["CISystemPassword"] = password;
                CISystemServerCall(new Operations(AuthenticateOperations));
            }
            catch
            {
                if (HttpContext.Current.Session["CISystemSession"] != null)
                {
                    HttpContext.Current.Session.Remove("CISystemSession");
                }
            }
        }

        public static void Disconnect()
        {
            if (HttpContext.Current.Session["CISystemUserName"] != null)
            {
                HttpContext.Current.Session.Remove("CISystemUserName");
            }
            if (HttpContext.Current.Session["CISystemPassword"] != null)
            {
                HttpContext.Current.Session.Remove("CISystemPassword");
            }
            if (HttpContext.Current.Session["CISystemSession"] != null)
            {
                try
                {
                    // Server errors are ignored so the local session value is removed in any case.
                    CISystemServerCall(client => client.InvalidateSession());
                }
                catch
                {
                }
                if (HttpContext.Current.Session["CISystemSession"] != null)
                {
                    HttpContext.Current.Session.Remove("CISystemSession");
                }
            }
        }

        public static CISystemStatus GetStatus()
        {
            // lastStatusCheckTime starts at MinValue, so the first call always queries. A call 4
            // seconds after the last check returns the cached value, while a call after 11 seconds
            // queries again. A failed query caches ServerNotFound for the same ten seconds.
            if (DateTime.Now - lastStatusCheckTime > TimeSpan.FromSeconds(10.0))
            {
                try
                {
                    CISystemServerCall(client => cachedStatus = client.GetStatus());
                }
                catch
                {
                    cachedStatus = new CISystemStatus { Status = CISystemStatus.CISystemStatusEnum.ServerNotFound };
                }
                lastStatusCheckTime = DateTime.Now;
            }
            return cachedStatus;
        }

        public static void ReloadSettings()
        {
            try
            {
                CISystemServerCall(client => client.ReloadSettings());
            }
            catch
            {
            }
        }

        public delegate void Operations(global::CISystem.CISystemClient client);
    }
}
