/*
 * Prepares a project's artifact folder to be sent to the server as a zip. If the version file
 * already records the current version, the existing zip is sent at once. Otherwise a work item is
 * queued and a single background worker is started if none is running. Every instance shares a
 * static queue, worker thread and lock. The worker handles items in queue order: it zips, writes
 * the version file only after a complete zip, notifies the server once per waiting caller, and
 * then dequeues. A Prepare for a project whose item is still queued only raises that item's
 * informCount, while Abort marks the item and interrupts a zip in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using CI.DAL;
using CI.Build.Properties;

namespace CI.Build
{
    public class UploadPrepareTask
    {
        public Project Project { get; set; }

        private static Queue<ZipWorkitem> zipQueue = new Queue<ZipWorkitem>();
        private static Thread workingThread = null;
        private static object syncRoot = new Object();

        /// <summary>
        /// Computed on first read and cached after that.
        /// </summary>
        private string currentZippedPath;

        public UploadPrepareTask(Project project, string version)
        {
            Project = project;
            // The version is written onto the caller's Project object itself.
            Project.Version = version;
        }

        public string CurrentZippedPath
        {
            get
            {
                if (!String.IsNullOrEmpty(currentZippedPath))
                    return currentZippedPath;

                currentZippedPath = FileSystem.GetZippedArtifactDir(Project);
                return currentZippedPath;
            }
        }

        private string versionFileName;

        public string VersionFileName
        {
            get
            {
                if (!String.IsNullOrEmpty(versionFileName))
                    return versionFileName;

                // For a project named "App" this is App.ver in the zipped folder; its first line
                // holds the version of the zip stored there.
                versionFileName = Path.Combine(CurrentZippedPath, string.Format("{0}.ver", Project.Name));
                return versionFileName;
            }
        }


        public void Prepare()
        {
            if (Project == null) throw new ApplicationException("Project property needs to be setup first.");

            string artifact = Path.Combine(FileSystem.GetBaseArtifactDir(Project), Project.Version);
            if (!Directory.Exists(artifact)) Directory.CreateDirectory(artifact);

            string currentVersionData = string.Empty;
            bool zip = false;
            lock (syncRoot)
            {
                // EnqueueToZip allows at most one non-aborted item per project, so this finds zero
                // or one.
                var existTask = zipQueue.Where((z) => { return !z.aborted && z.projectId == Project.ProjectId; }).SingleOrDefault();
                if (existTask != null)
                {
                    // The caller joins the queued item, and the worker will notify the server once
                    // more when it finishes.
                    existTask.informCount++;
                    return;
                }

                if (File.Exists(VersionFileName))
                {
                    string[] versionData = File.ReadAllLines(VersionFileName);
                    currentVersionData = versionData.Length != 0 ? versionData[0] : String.Empty;
                    // A differing version removes the version file, so the old zip is not treated
                    // as current while a new one is built.
                    if (currentVersionData != Project.Version)
                    {
                        FileSystem.DeleteFile(VersionFileName);
                        zip = true;
                    }
                }
                else
                    zip = true;

                // Enqueuing inside the same lock as the check stops two concurrent Prepare calls
                // from both queuing the project.
                if (zip)
                    EnqueueToZip(artifact);
            }

            if (zip)
                Zip();
            else
            {
                string zipFileName = Path.Combine(CurrentZippedPath, string.Format("{0}.zip", Project.Name));
                // The zip is already current, so the server is notified once right away.
                InformClient(Project.ProjectId, Project.Version, zipFileName, 1);
            }
        }

        public void Abort()
        {
            if (Project == null) throw new ApplicationException("Project property needs to be setup first.");

            lock (syncRoot)
            {
                var existTask = zipQueue.Where((z) => { return !z.aborted && z.projectId == Project.ProjectId; }).SingleOrDefault();
                if (existTask == null)
                    return;
                existTask.aborted = true;
                // pending means ZipDirectory is running with this handle, so setting it interrupts
                // the zip; an item not yet started is simply skipped by the worker.
                if (existTask.pending)
                    existTask.abortHandle.Set();
            }
        }

        /// <summary>
        /// prepare zip buffer directory path for sending
        /// </summary>
        private void EnqueueToZip(string path)
        {
            if (zipQueue.Where((z) => { return !z.aborted && z.projectId == Project.ProjectId; }).Count() != 0)
                return;

            // informCount starts at 1 for the caller that queued the item.
            zipQueue.Enqueue(new ZipWorkitem()
            {
                projectId = Project.ProjectId,
                path = path,
                projectName = Project.Name,
                projectVersion = Project.Version,
                currentZippedPath = CurrentZippedPath,
                versionFileName = VersionFileName,
                informCount = 1
            });
        }

        private void Zip()
        {
            lock (syncRoot)
            {
                // A new worker is started only when none is running; a running worker takes this
                // item before it sees the queue empty and clears workingThread.
                if (workingThread != null)
                    return;

                ThreadStart ts = new ThreadStart(() =>
                {
                    // append any new tasks while we are zipping
                    while (true)
                    {
                        ZipWorkitem workItem = null;
                        // Any exception removes the peeked item without writing the version file
                        // or notifying, and the loop moves on to the next item.
                        try
                        {
                            lock (syncRoot)
                            {
                                // workingThread is cleared under the same lock Zip checks, so an
                                // item queued after this point starts a new worker.
                                if (zipQueue.Count == 0) { workingThread = null; break; }

                                // Peek rather than Dequeue keeps the item in the queue while it is
                                // zipped, so Prepare and Abort can still find it.
                                workItem = zipQueue.Peek();
                            }

                            // not to zip, if the job was aborted
                            if (workItem.aborted) { lock (syncRoot) zipQueue.Dequeue(); continue; }

                            // Set before zipping so that a later Abort signals the handle.
                            workItem.pending = true;
                            string zipFileName = Path.Combine(workItem.currentZippedPath, string.Format("{0}.zip", workItem.projectName));
                            FileSystem.ZipDirectory(workItem.path, zipFileName, workItem.abortHandle);

                            // clean any resources, if aborted
                            if (workItem.aborted)
                            {
                                if (File.Exists(zipFileName))
                                    FileSystem.DeleteFile(zipFileName);
                                lock (syncRoot) zipQueue.Dequeue();
                                continue;
                            }

                            // change version data only if zip was completed successfully
                            using (StreamWriter sw = new StreamWriter(workItem.versionFileName, false))
                            {
                                sw.WriteLine(workItem.projectVersion);
                                sw.Flush();
                                sw.Close();
                            }

                            // informCount is read only now, so callers that joined during the zip
                            // are counted too.
                            InformClient(workItem.projectId, workItem.projectVersion, zipFileName, workItem.informCount);
                            lock (syncRoot) zipQueue.Dequeue();
                        }
                        catch { lock (syncRoot) { if (workItem != null) zipQueue.Dequeue(); } }
                    }
                });

                workingThread = new Thread(ts);
                workingThread.IsBackground = true;
                workingThread.Start();
            }
        }

        private void InformClient(int projectId, string version, string zipFileName, int informCount)
        {
            // One server call per waiting caller, each on a pool thread with its own read-only
            // stream; FileShare.Read lets these streams read the zip at the same time.
            for (int i = 0; i < informCount; i++)
                System.Threading.ThreadPool.QueueUserWorkItem((state) =>
                {
                    Stream fileStream = new FileStream(zipFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    try
                    {
                        BuildServer.Instance.CISystemServerCall((client) =>
                        {
                            client.OnDownloadArtifactsCompleted(BuildServer.Instance.ServerId, projectId, version, fileStream);
                            return;
                        }, true);
                    }
                    catch { }
                    finally { fileStream.Close(); }
                });
        }

        private class ZipWorkitem
        {
            public int projectId;
            public string path;
            public string projectName;
            public string projectVersion;
            public string currentZippedPath;
            public string versionFileName;
            public int informCount;

            /// <summary>
            /// volatile because Abort writes these under the lock while the worker reads them
            /// outside it.
            /// </summary>
            public volatile bool pending = false;
            public volatile bool aborted = false;
            /// <summary>
            /// Auto-reset, so one Set releases one wait and the handle then returns to unsignalled.
            /// </summary>
            public EventWaitHandle abortHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        }
    }
}
