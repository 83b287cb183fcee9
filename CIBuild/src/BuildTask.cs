/*
 * Runs one integration of a project on the build server and records the result. Checkout stamps
 * the start time, loads the stored subproject versions and checks out sources into WorkDir.
 * CheckSubProjectsVersions needs those loaded versions to compare against what each
 * ArtifactDownloader picks, and then saves the file back. Build derives the new version, creates
 * one builder per configured task and runs them in order. FinishResult turns the collected state
 * and the buildOutput XML into an IntegrationHistory stored in BuildResultsDB. Abort can be called
 * from another thread and forwards to every downloader, the version control and every builder
 * created so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Xml.Linq;

using CI.Build.Builder;
using CI.Build.VersionControl;

using CI.DAL;
using License;

namespace CI.Build
{
    public class BuildTask
    {
        /// <summary>
        /// Created in Checkout and null until then, which is why Abort checks it before use.
        /// </summary>
        private VersionControl.VersionControl versionControl;
        /// <summary>
        /// Signalled by Abort; auto-reset, so each Set releases a single waiter.
        /// </summary>
        private EventWaitHandle abortHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Filled by Build and enumerated by Abort, so both access it under a lock on the list
        /// itself.
        /// </summary>
        private List<Builder.Builder> builders = new List<Builder.Builder>();
        /// <summary>
        /// One downloader per subproject, created in the constructor; each chooses the subproject
        /// version to fetch.
        /// </summary>
        public List<ArtifactDownloader> artifactDownloaders = new List<ArtifactDownloader>();
        /// <summary>
        /// Subproject versions seen at the last run: a root element holding one project element
        /// (projectId, version) per subproject.
        /// </summary>
        private XDocument subProjectsVersions;

        public Project project;
        public BuildSettings buildSettings;

        public IntegrationHistory lastIntegration;

        public ForceType forceBuild;
        public bool abortOnSubProjectError;
        public bool failOnSubProjectError;
        public bool abort;
        public IntegrationStatus initialStatus;
        /// <summary>
        /// Volatile so a read on another thread sees the latest status written by Build.
        /// </summary>
        public volatile IntegrationStatus currentStatus;

        public IntegrationHistory buildResult;
        /// <summary>
        /// Sections are filled as the run proceeds; FinishResult serializes the whole document into
        /// buildResult.BuildOutput.
        /// </summary>
        public XDocument buildOutput = new XDocument(
            new XElement("BuildOutput",
                new XElement("exception"),
                new XElement("VersionControl", new XElement("Modifications")),
                new XElement("SubProjectsModifications"),
                new XElement("SubProjects"),
                new XElement("Build")));

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().Module.Assembly.GetName().Name);
        
        /// <summary>
        /// The initial status never stays Running or Unknown; either becomes NotRunning. The task
        /// is made Running, and QueueProject marks it BuildInProgress when it queues it.
        /// </summary>
        public BuildTask(Project project, BuildSettings buildSettings, IntegrationHistory lastIntegration, ForceType forceBuild, string userName, bool abortOnSubProjectError, bool failOnSubProjectError)
        {
            this.project = project;
            this.buildSettings = buildSettings;
            this.lastIntegration = lastIntegration;
            this.initialStatus = Enum<IntegrationStatus>.Parse(project.InitialStatus);
            if (initialStatus == IntegrationStatus.Running || initialStatus == IntegrationStatus.Unknown)
                initialStatus = IntegrationStatus.NotRunning;
            this.currentStatus = IntegrationStatus.Running;

            this.forceBuild = forceBuild;
            // Result record; times, version, dependencies and status are filled in by the later
            // stages.
            this.buildResult = new IntegrationHistory() { ProjectId = project.ProjectId, UserName = userName };
            this.abortOnSubProjectError = abortOnSubProjectError;
            this.failOnSubProjectError = failOnSubProjectError;

            foreach (Project subProject in project.SubProjectList)
            {
                // Reading WorkDir here resolves and caches the work directory at construction;
                // each subproject directory is resolved relative to it.
                artifactDownloaders.Add(new ArtifactDownloader()
                {
                    Project = subProject,
                    BuildTask = this,
                    WorkDirPath = FileSystem.ResolveRelativePath(WorkDir, buildSettings.SubProjectsDirectories[subProject.ProjectId])
                });
            }
        }

        private string workDir = string.Empty;
        public string WorkDir
        {
            get
            {
                // Computed on first access and cached for the lifetime of the task.
                if (workDir != string.Empty)
                    return workDir;
                
                workDir = FileSystem.GetWorkDir(project);
                return workDir;
            }
        }

        private string artifactDir = string.Empty;
        public string ArtifactDir
        {
            get
            {
                // The path embeds buildResult.Version and is cached on first access, so the first
                // read has to come after Build sets the version.
                if (artifactDir != string.Empty)
                    return artifactDir;

                artifactDir = Path.Combine(FileSystem.GetBaseArtifactDir(project), buildResult.Version);

                return artifactDir;
            }
        }

        private string subProjectsVersionsFileName = string.Empty;
        public string SubProjectsVersionsFileName
        {
            get
            {
                if (subProjectsVersionsFileName != string.Empty)
                    return subProjectsVersionsFileName;
                
                // Stored inside WorkDir; CheckSubProjectsVersions adds its name to the output
                // exclude list.
                subProjectsVersionsFileName = Path.Combine(WorkDir, "CISystemSubProjectsVersions.xml");

                return subProjectsVersionsFileName;
            }
        }

        public List<string> outputIncludeMask = new List<string>();
        public List<string> outputExcludeMask = new List<string>();

        public bool Checkout()
        {
            // Start time in Unix seconds, copied to the project as the time of its last
            // integration.
            buildResult.StartTime = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);
            project.TimeOfLastIntegration = buildResult.StartTime;

            versionControl = VersionControl.VersionControlFactory.GetVersionControl(buildSettings.VersionControlType);
            // Back-reference so the version control implementation can reach this task.
            versionControl.buildTask = this;

            if (log.IsDebugEnabled) log.DebugFormat("starting versioncontrol type '{0}', checking out from url '{1}'", buildSettings.VersionControlType, buildSettings.VersionControlUrl);

            // Loaded before the checkout, which may wipe WorkDir (NoVersionControl deletes and
            // recreates it); the versions then survive in memory and CheckSubProjectsVersions
            // writes them back.
            LoadSubProjectsVersions();

            // The result comes straight from the version control; NoVersionControl always returns
            // false.
            return versionControl.Checkout(WorkDir, buildSettings.VersionControlUrl, buildSettings.VersionControlUserName, buildSettings.VersionControlPassword);
        }

        private void LoadSubProjectsVersions()
        {
            try
            {
                subProjectsVersions = XDocument.Load(SubProjectsVersionsFileName);
            }
            catch
            {
                // Any load failure, such as a missing file or unreadable XML, starts from an empty
                // list, so every subproject then counts as changed.
                subProjectsVersions = new XDocument(new XElement("SubProjectsVersions"));
            }
        }

        // returns true, if the subprojects versions have changed since last run, false, otherwise
        public bool CheckSubProjectsVersions()
        {
            bool subProjectsVersionsChanged = false;

            // Every downloader fixes its VersionToDownload before any comparison below reads it.
            artifactDownloaders.ForEach((ad) =>
            {
                ad.DetermineVersionToDownload();
            });

            XElement subProjectsModifications = buildOutput.Root.Element("SubProjectsModifications");

            foreach (var downloader in artifactDownloaders)
            {
                // SingleOrDefault throws if the file holds two entries with the same projectId.
                var subProjectsFound = subProjectsVersions.Root.Elements().Where((sp) => int.Parse(sp.Element("projectId").Value) == downloader.Project.ProjectId);
                XElement subProject = subProjectsFound.SingleOrDefault();

                if (subProject == null)
                {
                    // A subproject with no stored entry counts as changed: it is listed in
                    // SubProjectsModifications and a new entry with the chosen version is stored.
                    subProjectsVersionsChanged = true;
                    subProjectsModifications.Add(new XElement("project", new XElement("projectId", downloader.Project.ProjectId), new XElement("name", downloader.Project.Name)));
                    subProjectsVersions.Root.Add(new XElement("project", new XElement("projectId", downloader.Project.ProjectId), new XElement("version", downloader.VersionToDownload)));
                }
                else if (subProject.Element("version").Value != downloader.VersionToDownload)
                {
                    // Stored version differs, e.g. stored 1.2 while the downloader picks 1.3: the
                    // subproject is listed as modified and the stored value becomes 1.3.
                    subProjectsVersionsChanged = true;
                    subProjectsModifications.Add(new XElement("project", new XElement("projectId", downloader.Project.ProjectId), new XElement("name", downloader.Project.Name)));
                    subProject.Element("version").SetValue(downloader.VersionToDownload);
                }
            }

            // ToList copies the elements so entries can be removed while looping; entries for
            // projects that are no longer subprojects are dropped without counting as a change.
            foreach (XElement project in subProjectsVersions.Root.Elements().ToList())
            {
                var subProjects = this.project.SubProjectList.Where(sp => sp.ProjectId == int.Parse(project.Element("projectId").Value));
                if (subProjects.SingleOrDefault() == null)
                {
                    project.Remove();
                }
            }

            // Saved right away, so the next run compares against these versions even if this build
            // fails.
            subProjectsVersions.Save(SubProjectsVersionsFileName);
            // Keeps the versions file out of the build output; the name is added on each call.
            outputExcludeMask.Add("CISystemSubProjectsVersions.xml");

            return subProjectsVersionsChanged;
        }

        public bool Build()
        {
            // The new version comes from the project's version prototype, its current version and
            // buildResult.Revision.
            buildResult.Version = project.VersionPrototype.NewVersion(project.Version, buildResult.Revision, false);
            if (log.IsDebugEnabled) log.DebugFormat("project {0} buildresult version set to {1}", project.Name, buildResult.Version);

            // Records the exact subproject version each downloader chose, so the result shows what
            // this build was built against.
            List<IntegrationDependency> integrationDependencies = new List<IntegrationDependency>();
            foreach (var downloader in artifactDownloaders)
            {
                integrationDependencies.Add(new IntegrationDependency() { ProjectId = downloader.Project.ProjectId, Version = downloader.VersionToDownload });
            }
            buildResult.IntegrationDependencies = integrationDependencies.ToArray();
            if (log.IsDebugEnabled) log.DebugFormat("setting integration dependencies for project {0}: {1}",
                project.Name, string.Join(", ", integrationDependencies.Select((id) => string.Format("{0}:{1}", id.ProjectId, id.Version)).ToArray()));

            foreach (CI.DAL.BuildTask buildTask in buildSettings.BuildTasks)
            {
                if (log.IsDebugEnabled) log.DebugFormat("starting BuildTask '{0}'\nsettings: '{1}'\nworkdir: {2}, artifactdir: {3}", buildTask.TaskType, buildTask.TypeSettings, WorkDir, ArtifactDir);

                // All builders are created before any runs, so an unknown task type throws before
                // anything is built.
                Builder.Builder builder = BuilderFactory.GetBuilder(buildTask.TaskType);
                builder.Settings = buildTask.TypeSettings;
                builder.workDir = WorkDir;
                builder.artifactDir = ArtifactDir;
                builder.buildTask = this;
                lock (builders)
                    builders.Add(builder);
            }

            // Removes artifacts left by an earlier build of the same version so this run starts
            // from an empty directory.
            if (Directory.Exists(artifactDir))
                FileSystem.DeleteDirectory(artifactDir);

            License.LicenseManager.GetLicense();

            bool res = true;
            // Builders run in configuration order and the first failure stops the rest; with no
            // build tasks res stays true.
            foreach (Builder.Builder builder in builders)
            {
                res = builder.Build();
                if (!res)
                    break;
            }

            // Set on success and failure alike; FinishResult treats a nonzero EndTime as the sign
            // that Build got this far.
            buildResult.EndTime = UnixDateTime.DateTimeToSeconds(DateTime.UtcNow);

            // Abort takes precedence over the builders' result: an aborted run is NotRunning even
            // if every builder succeeded.
            if (abort)
                currentStatus = IntegrationStatus.NotRunning;
            else
                if (res)
                {
                    currentStatus = IntegrationStatus.Success;
                    // Only a successful, unaborted build advances the project's version.
                    project.Version = buildResult.Version;
                }
                else
                    currentStatus = IntegrationStatus.Exception;

            return res;
        }

        public void Abort()
        {
            // The flag is set before anything is signalled, so a component woken by the abort
            // already sees it.
            abort = true;
            abortHandle.Set();
            artifactDownloaders.ForEach((ad) =>
            {
                ad.Abort();
            });
            if (versionControl != null)
                versionControl.Abort();
            lock (builders)
                builders.ForEach((b) =>
                {
                    b.Abort();
                });
        }

        public void FinishResult()
        {
            buildResult.ProjectId = project.ProjectId;
            // An EndTime of zero means Build never reached its end: the record is stored with
            // status NotRunning and no version, URL or output.
            if (buildResult.EndTime == 0)
                buildResult.IntegrationStatus = IntegrationStatus.NotRunning.ToString();
            else
            {
                buildResult.IntegrationStatus = currentStatus.ToString();
                // Falls back to the project's current version when no new version was derived.
                if (string.IsNullOrEmpty(buildResult.Version))
                    buildResult.Version = project.Version;
                buildResult.VersionControlUrl = buildSettings.VersionControlUrl;

                if (abort)
                {
                    // An aborted run gets an exception entry in the output saying so.
                    buildOutput.Root.Element("exception").Add(new XCData(new ApplicationException("Project build was aborted").ToString()));
                }

                using (StringWriter writer = new StringWriter())
                {
                    buildOutput.Save(writer);
                    buildResult.BuildOutput = writer.ToString();
                }
            }

            // The result is stored in both branches.
            BuildResultsDB.Instance.Add(buildResult);
        }
    }
}
