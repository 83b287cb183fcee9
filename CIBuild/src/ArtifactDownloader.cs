using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CI.DAL;
using log4net;

namespace CI.Build
{
    /// <summary>
    /// Brings the artifacts of one sub-project into a waiting build: asks the CI system for the
    /// sub-project's latest version, has it relay that version's zip from the build server that
    /// keeps it, and unpacks the zip into the sub-project's folder in the work directory.
    /// </summary>
    public class ArtifactDownloader
    {
        public enum StateEnum
        {
            NotStarted,
            Downloading,
            Finished,
            Aborted
        }

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().Module.Assembly.GetName().Name);

        /// <summary>
        /// Downloaders whose request went out and whose zip has not arrived yet.
        /// </summary>
        private static List<ArtifactDownloader> downloading = new List<ArtifactDownloader>();

        private EventWaitHandle abortHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        private volatile StateEnum state = StateEnum.NotStarted;

        public Project Project { get; set; }
        public BuildTask BuildTask { get; set; }
        public string WorkDirPath { get; set; }
        public string VersionToDownload { get; private set; }

        public StateEnum State
        {
            get { return state; }
        }

        public void DetermineVersionToDownload()
        {
            BuildServer.Instance.CISystemServerCall(client =>
            {
                VersionToDownload = client.GetLatestAvailableVersion(Project.ProjectId, BuildServer.Instance.ServerId);
            }, false);
        }

        public void Download()
        {
            lock (downloading)
            {
                downloading.Add(this);
                state = StateEnum.Downloading;
            }

            try
            {
                BuildServer.Instance.CISystemServerCall(client =>
                {
                    client.DownloadArtifacts(Project.ProjectId, VersionToDownload, false, BuildServer.Instance.ServerId);
                }, false);
            }
            catch
            {
                lock (downloading)
                {
                    downloading.Remove(this);
                    state = StateEnum.Aborted;
                }
                throw;
            }
        }

        /// <summary>
        /// A request already sent is withdrawn at the CI system; a finished download stays.
        /// </summary>
        public void Abort()
        {
            bool requested;
            lock (downloading)
            {
                requested = downloading.Remove(this);
                if (state == StateEnum.Finished)
                    return;
                state = StateEnum.Aborted;
            }
            abortHandle.Set();

            if (requested)
            {
                try
                {
                    BuildServer.Instance.CISystemServerCall(client =>
                    {
                        client.DownloadArtifacts(Project.ProjectId, VersionToDownload, true, BuildServer.Instance.ServerId);
                    }, false);
                }
                catch (Exception ex)
                {
                    if (log.IsErrorEnabled) log.Error(String.Format("Exception caught when cancelling the artifacts download of project {0}", Project.Name), ex);
                }
            }
        }

        /// <summary>
        /// The relayed zip of a sub-project: it goes to the first build waiting for that project.
        /// </summary>
        public static void OnDownloadArtifacts(int projectId, string version, Stream stream)
        {
            ArtifactDownloader ad;
            lock (downloading)
            {
                ad = downloading.FirstOrDefault(d => d.Project.ProjectId == projectId);
                if (ad == null)
                    return;
                downloading.Remove(ad);
            }

            string zipFileName = Path.GetTempFileName();
            try
            {
                stream.Save(zipFileName);
                FileSystem.UnzipDirectory(zipFileName, ad.WorkDirPath, ad.abortHandle);

                lock (downloading)
                {
                    if (ad.state == StateEnum.Downloading)
                        ad.state = StateEnum.Finished;
                }
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled) log.Error(String.Format("Exception caught when unpacking the artifacts of project {0}, version {1}", ad.Project.Name, version), ex);
                ad.state = StateEnum.Aborted;
            }
            finally
            {
                File.Delete(zipFileName);
            }
        }
    }
}
