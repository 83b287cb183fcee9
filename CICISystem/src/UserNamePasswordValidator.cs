/*
 * Authenticates WCF callers from custom message headers in the CI namespace and keeps an in-memory
 * map from issued session ids to user names. Validate accepts a known session id, or else checks
 * the user name and password against ASP.NET Membership and issues a new GUID session. GetUserName
 * and Invalidate read and remove entries in the same map, which is shared by all callers and
 * locked on each access.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.ServiceModel;
using System.Web.Security;
using System.Web;
using CI.Shared;

namespace CI.CISystem
{
    public class UserNamePasswordValidator
    {
        /// <summary>
        /// Static and process-wide, and entries leave it only through Invalidate.
        /// </summary>
        static Dictionary<string, string> sessionCache = new Dictionary<string, string>();

        public static string Validate()
        {
            string sessionId = null;

            try
            {
                // A missing header makes GetHeader throw, and the empty catch turns that into no
                // session, so the code falls through to the credentials.
                sessionId = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("session", "CI");
            }
            catch
            {
            }

            if (!string.IsNullOrEmpty(sessionId))
            {
                lock (sessionCache)
                {
                    if (sessionCache.ContainsKey(sessionId))
                        return sessionId;
                }
            }

            string userName = null;
            string password = null;

            try
            {
                userName = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("userName", "CI");
                password = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("password", "CI");
            }
            catch
            {
            }

            // Missing headers and rejected credentials produce the same fault message.
            if (userName == null || password == null)
                throw new FaultException ("Incorrect login");

            if (!Membership.ValidateUser(userName, password))
                throw new FaultException ("Incorrect login");

            sessionId = Guid.NewGuid().ToString();

            lock (sessionCache)
                sessionCache.Add (sessionId, userName);

            return sessionId;
        }

        public static void Invalidate()
        {
            int index = OperationContext.Current.IncomingMessageHeaders.FindHeader("session", "CI");
            string sessionId = index < 0 ? string.Empty : OperationContext.Current.IncomingMessageHeaders.GetHeader<string>(index);

            lock (sessionCache)
            {
                if (sessionCache.ContainsKey(sessionId))
                    sessionCache.Remove (sessionId);
            }
        }

        /// <summary>
        /// Returns an empty string for a null, empty or unknown session id.
        /// </summary>
        public static string GetUserName(string sessionId)
        {
            if (!string.IsNullOrEmpty (sessionId))
            {
                lock (sessionCache)
                {
                    if (sessionCache.ContainsKey(sessionId))
                        return sessionCache[sessionId];
                }
            }

            return string.Empty;
        }
    }
}
