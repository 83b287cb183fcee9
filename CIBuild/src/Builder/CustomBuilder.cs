/*
 * Runs a user-supplied build script through NAnt or MSBuild as an external process in the work
 * directory. When no target file is set, the inline script text is first written to a file there.
 * Each runner waits for either the abort handle or process exit. It then adds the tool's output
 * under the "Build" element of the task's build output. The artifact folder is deleted on abort or
 * on a nonzero exit code, and true is returned only when the run was not aborted and exited with
 * code zero. Work and artifact folders, version and revision reach the script through environment
 * variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using CI.DAL;
using CI.Shared;

namespace CI.Build.Builder
{
    public class CustomBuilder : Builder
    {
        /// <summary>
        /// Base Settings cast to the custom settings type; the cast gives null when Settings is of
        /// another type.
        /// </summary>
        private CI.DAL.TaskSettings.CustomSettings settings { get { return Settings as CI.DAL.TaskSettings.CustomSettings; } }
        private static string msBuildExe = Path.Combine(Environment.GetEnvironmentVariable("windir"), "Microsoft.NET\\Framework\\v3.5\\MSBuild.exe");

        public override bool Build()
        {
            // The mask is copied into a list so that the generated script file can be added to it
            // without changing the task's own array.
            outputExcludeMask = buildTask.outputExcludeMask.ToList<string>();

            if (String.IsNullOrEmpty(settings.targetFileName))
            {
                if (String.IsNullOrEmpty(settings.buildScript))
                    throw new ApplicationException("Buildscript was not supplied");

                // The generated path is stored on the settings object itself, so both runners
                // below read it as the target file.
                settings.targetFileName = Path.Combine(workDir, "CustomBuilderScript.script");

                // Keeps the generated script out of the build's output files.
                outputExcludeMask.Add(settings.targetFileName);

                using (StreamWriter sw = new StreamWriter(settings.targetFileName))
                    sw.Write(settings.buildScript);
            }

            switch (settings.buildTool)
            {
                case CI.DAL.TaskSettings.CustomSettings.BuildToolEnum.NAnt:
                    return BuildNAntScript();
                case CI.DAL.TaskSettings.CustomSettings.BuildToolEnum.MSBuild:
                    return BuildMSBuildScript();
                default:
                    throw new NotSupportedException();
            }
        }

        private bool BuildNAntScript()
        {
            List<string> arguments = new List<string>();
            // The path is quoted so that a work directory containing spaces is passed as one
            // argument.
            arguments.Add(String.Format("-buildfile:\"{0}\"", settings.targetFileName));
            // The XML logger makes standard output an XML document, which is parsed below.
            arguments.Add("-logger:NAnt.Core.XmlLogger");
            arguments.Add("-nologo");

            String nantExe = Path.Combine(Path.Combine(CI.Build.Properties.Settings.Default.NAntInstallationDir, "bin"), "NAnt.exe");
            if (!File.Exists(nantExe))
                throw new ApplicationException("NAnt.exe file not found. Check your NAnt software package installation");

            Process nant = new Process(nantExe, String.Join(" ", arguments.ToArray()), workDir, GetEnvironmentVariables());
            nant.Start();

            // WaitAny returns the index of the handle that fired, so 0 means an abort came before
            // the process exited.
            int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, nant.exitHandle });
            // On abort the process is killed and any partial artifacts are removed before failing.
            if (index == 0) { nant.Kill(); if (Directory.Exists(artifactDir)) FileSystem.DeleteDirectory(artifactDir); return false; }

            try
            {
                buildTask.buildOutput.Root.Element("Build").Add(new XElement("nant", XElement.Parse(nant.StandardOutput)));
            }
            catch (System.Xml.XmlException)
            {
                // NAnt that fails before its XML logger starts, e.g. on a missing or malformed
                // build file, writes plain text; it is kept as it is.
                buildTask.buildOutput.Root.Element("Build").Add(new XElement("nant", new XCData(nant.StandardOutput)));
            }

            if (nant.ExitCode != 0 && Directory.Exists(artifactDir))
                FileSystem.DeleteDirectory(artifactDir);

            // abort is checked again because it can be set after the process has already exited.
            return (!abort && (nant.ExitCode == 0));
        }

        private bool BuildMSBuildScript()
        {
            List<string> arguments = new List<string>();
            arguments.Add(String.Format("\"{0}\"", settings.targetFileName));
            arguments.Add("/m");
            arguments.Add("/nologo");

            string outputLog = Path.Combine(workDir, "easycisbuildoutput.log");
            // MSBuild writes its log to a UTF-8 file in the work directory, which is read back
            // after exit.
            arguments.Add(String.Format("/l:FileLogger,Microsoft.Build.Engine;logfile=\"{0}\";encoding=utf-8", outputLog));

            Process msbuild = new Process(msBuildExe, String.Join(" ", arguments.ToArray()), workDir, GetEnvironmentVariables());
            msbuild.Start();

            int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, msbuild.exitHandle });
            if (index == 0) { msbuild.Kill(); if (Directory.Exists(artifactDir)) FileSystem.DeleteDirectory(artifactDir); return false; }


            string buildOutput = string.Empty;
            try
            {
                buildOutput = File.ReadAllText(outputLog);
            }
            catch
            {
                // If the log file cannot be read, the captured standard output is used instead.
                buildOutput = msbuild.StandardOutput;
            }

            // Every non-empty line goes into its own CDATA "line" element, so text such as "a < b"
            // is stored as written instead of being parsed as XML.
            string[] lines = buildOutput.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var cdataLines = lines.Select ( (l) => {return new XElement("line", new XCData(l));} );
            buildTask.buildOutput.Root.Element("Build").Add(new XElement("msbuild", cdataLines));

            if (msbuild.ExitCode != 0 && Directory.Exists(artifactDir))
                FileSystem.DeleteDirectory(artifactDir);

            return (!abort && (msbuild.ExitCode == 0));
        }

        /// <summary>
        /// The script can read these names from its environment; version and revision come from the
        /// task's build result.
        /// </summary>
        private Dictionary<string, string> GetEnvironmentVariables()
        {
            Dictionary<string, string> envVariables = new Dictionary<string, string>();

            envVariables.Add("CISystemWorkDir", workDir);
            envVariables.Add("CISystemArtifactDir", artifactDir);
            envVariables.Add("CISystemVersion", buildTask.buildResult.Version);
            envVariables.Add("CISystemRevision", buildTask.buildResult.Revision);
            return envVariables;
        }
    }
}
