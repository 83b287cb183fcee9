/*
 * Base for checkout back ends; BuildTask sets buildTask and calls Checkout and Abort.
 */
using System.Threading;

namespace CI.Build.VersionControl
{
    public abstract class VersionControl
    {
        public BuildTask buildTask;
        public bool abort;

        public abstract bool Checkout(string localPath, string url);
        public abstract bool Checkout(string localPath, string url, string userName, string password);

        /// <summary>
        /// Sets the flag before signalling the auto-reset handle.
        /// </summary>
        virtual public void Abort()
        {
            abort = true;
            abortHandle.Set();
        }

        public EventWaitHandle abortHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
    }
}
