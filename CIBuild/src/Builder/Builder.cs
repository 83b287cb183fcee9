using System.Collections.Generic;
using System.Threading;

namespace CI.Build.Builder
{
    /// <summary>
    /// One build step of a task: BuildTask hands it the step's settings, the work and artifact
    /// folders and itself, then calls Build; Abort stops a running step.
    /// </summary>
    public abstract class Builder
    {
        public CI.DAL.TaskSettings.TaskSettings Settings;
        public string workDir;
        public string artifactDir;
        public BuildTask buildTask;

        public bool abort;
        public EventWaitHandle abortHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

        public List<string> outputIncludeMask = new List<string>();
        public List<string> outputExcludeMask = new List<string>();

        /// <summary>
        /// Returns true when the step succeeded.
        /// </summary>
        public abstract bool Build();

        public virtual void Abort()
        {
            abort = true;
            abortHandle.Set();
        }
    }
}
