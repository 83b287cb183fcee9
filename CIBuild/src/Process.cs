/*
 * Wraps a system process whose output and error streams are redirected and drained in the
 * background from Start onward. Reading both streams concurrently keeps the child from blocking on
 * a full pipe, and the StandardOutput and StandardError properties wait for each stream's end and
 * cache the text. exitHandle is set when the process exits, so callers can wait on it or on
 * another handle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Text;

namespace CI.Build
{
    public class Process
    {
        private System.Diagnostics.Process process;

        /// <summary>
        /// Manual reset, so once the process exits the handle stays set for every waiter.
        /// </summary>
        public EventWaitHandle exitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

        private delegate string ReadStringDelegate();

        private ReadStringDelegate outputStreamReader;
        private ReadStringDelegate errorStreamReader;
        
        /// <summary>
        /// Pending background reads; each is cleared once its text has been collected.
        /// </summary>
        private IAsyncResult stdoutAsyncResult, 
                             stderrAsyncResult;
        
        private bool started = false;
        
        private string standardOutput = string.Empty;
        private string standardError = string.Empty;

        #region constructors
        public Process(string fileName, string arguments, string workingDirectory, Dictionary<string, string> environmentVariables)
        {
            process = new System.Diagnostics.Process();

            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;
            if (!string.IsNullOrEmpty(workingDirectory))
                process.StartInfo.WorkingDirectory = workingDirectory;
            // Shell execution must be off for stream redirection and custom environment variables
            // to work.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            // Only standard output is decoded as UTF-8; standard error keeps the default encoding.
            process.StartInfo.StandardOutputEncoding = Encoding.UTF8;
            foreach (string key in environmentVariables.Keys)
            {
                process.StartInfo.EnvironmentVariables[key] = environmentVariables[key];
            }
            // Needed for the Exited event to be raised at all.
            process.EnableRaisingEvents = true;
            process.Exited += (sender, e) =>
            {
                exitHandle.Set();
            };
        }

        public Process(string fileName, string arguments, string workingDirectory)
            : this(fileName, arguments, workingDirectory, new Dictionary<string, string>())
        {
        }

        public Process(string fileName, string arguments)
            : this(fileName, arguments, null, new Dictionary<string, string>())
        {
        }
        #endregion

        public int ExitCode
        {
            get
            {
                // Throws if the process has not exited yet.
                return process.ExitCode;
            }
        }

        public string StandardOutput
        {
            get
            {
                if (stdoutAsyncResult != null)
                {
                    // The first read blocks until the process closes its output stream; later
                    // reads return the cached text.
                    standardOutput = outputStreamReader.EndInvoke(stdoutAsyncResult);
                    stdoutAsyncResult = null;
                }
                return standardOutput;
            }
        }

        public string StandardError
        {
            get
            {
                if (stderrAsyncResult != null)
                {
                    standardError = errorStreamReader.EndInvoke(stderrAsyncResult);
                    stderrAsyncResult = null;
                }
                return standardError;
            }
        }

        public void Start()
        {
            // A started instance can't be reused, because its handles and stream readers belong to
            // one run.
            if (started)
                throw new InvalidOperationException("The process can not be started twice. Use another Process class instance to do that");
            started = true;
            if (process != null)
            {
                process.Start();
                // Both streams are read to the end on background threads right after start.
                outputStreamReader = new ReadStringDelegate(process.StandardOutput.ReadToEnd);
                stdoutAsyncResult = outputStreamReader.BeginInvoke(null, null);
                errorStreamReader = new ReadStringDelegate(process.StandardError.ReadToEnd);
                stderrAsyncResult = errorStreamReader.BeginInvoke(null, null);
            }
        }

        public void Kill()
        {
            if (process != null)
                process.Kill();
        }
    }
}
