/*
 * Copies files from the task's resolved work subdirectory into its resolved artifact subdirectory;
 * both settings may use the {version}, {workdir} and {artifactdir} placeholders of
 * FileSystem.ResolveRelativePath. The copy applies the task's exclude mask, the settings' network
 * credentials and the shared abort handle.
 */
using System;
using System.Linq;
using CI.DAL;
using System.IO;
using CI.Build.Builder.VS;
using CI.DAL.TaskSettings;

namespace CI.Build.Builder
{
    /// <summary>
    /// Just copy files from project work directory to the artifact directory
    /// </summary>
    public class StaticDataBuilder : Builder
    {
        private StaticDataSettings settings
        {
            get
            {
                return Settings as StaticDataSettings;
            }
        }

        public override bool Build()
        {
            // no artifacts
            if (string.IsNullOrEmpty(settings.artifactSubDir))
                return true;

            // outputExcludeMask is rebuilt from the task here, while outputIncludeMask below is
            // appended to, not replaced.
            outputExcludeMask = buildTask.outputExcludeMask.ToList<string>();

            // eval source path
            string workingPath = FileSystem.ResolveRelativePath(settings.workSubDir, workDir, workDir, artifactDir, buildTask.buildResult.Version);            

            // eval destination path
            string outputPath = FileSystem.ResolveRelativePath(settings.artifactSubDir, artifactDir, workDir, artifactDir, buildTask.buildResult.Version);
            
            // get filter
            string filter = Path.GetFileName(workingPath);
            if (filter.Contains('?') || filter.Contains('*') || File.Exists(workingPath))
            {
                outputIncludeMask.Add(filter);
                workingPath = Path.GetDirectoryName(workingPath);
            }
            else
                outputIncludeMask.Add("*");

            // copy files to artifact directory
            FileSystem.Copy(workingPath, outputPath, outputIncludeMask, outputExcludeMask, settings.userName, settings.password, abortHandle);

            // if abort, delete artefact folder
            if (abort && Directory.Exists(artifactDir))
                FileSystem.DeleteDirectory(artifactDir);

            // Reports failure after an abort, once the partial artifact directory has been
            // deleted.
            return !abort;
        }
    }
}
