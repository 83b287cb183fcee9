/*
 * Builds one project of a Visual Studio 2008 solution and, if an artifact subfolder is set, copies
 * that project's output into the artifact folder. Build finds the solution and the named project
 * in it. It then runs devenv.exe from Visual Studio 9.0 for setup projects and the .NET 3.5
 * MSBuild with parallel builds for any other project. Each run is raced against abortHandle, its
 * log is added under the Build element of buildTask.buildOutput, and on success the folder of the
 * built files is worked out. Build copies that folder through the output masks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using CI.DAL.TaskSettings;
using System.Xml.Linq;
using CI.Build.Builder.VS;
using System.Text.RegularExpressions;

namespace CI.Build.Builder
{
    public class VS2008Builder : Builder
    {
        /// <summary>
        /// MSBuild of .NET Framework 3.5, located under the Windows directory and used for every
        /// project that is not a setup project.
        /// </summary>
        static string msBuildExe = Path.Combine(Environment.GetEnvironmentVariable("windir"), @"Microsoft.NET\Framework\v3.5\MSBuild.exe");

        /// <summary>
        /// Empty until DevenvExe finds devenv.exe. The path found is cached for all instances.
        /// </summary>
        static string devenvExe = string.Empty;
        static string DevenvExe
        {
            get
            {
                if (devenvExe != string.Empty)
                    return devenvExe;

                // Any lookup failure, whether a registry key is absent (the chained OpenSubKey
                // throws) or the file is missing, becomes one ApplicationException. Nothing is
                // cached, so a later call retries.
                try
                {

                    string VsInstallDir;

                    // When Platform reports 64-bit, Visual Studio 9.0's InstallDir is read from
                    // the Wow6432Node branch used by 32-bit programs.
                    if (Platform.IsRunningIn64Bit())
                    {
                        VsInstallDir = Microsoft.Win32.Registry.LocalMachine
                            .OpenSubKey("Software").OpenSubKey("Wow6432Node")
                            .OpenSubKey("Microsoft").OpenSubKey("VisualStudio")
                            .OpenSubKey("9.0").GetValue("InstallDir").ToString();
                    }
                    else
                    {
                        VsInstallDir = Microsoft.Win32.Registry.LocalMachine
                            .OpenSubKey("Software").OpenSubKey("Microsoft")
                            .OpenSubKey("VisualStudio").OpenSubKey("9.0")
                            .GetValue("InstallDir").ToString();
                    }

                    string ide = Path.Combine(VsInstallDir, "devenv.exe");
                    if (!File.Exists(ide))
                        throw new ApplicationException();
                    else
                        devenvExe = ide;
                }
                catch
                {
                    throw new ApplicationException("Can not find devenv.exe");
                }

                return devenvExe;
            }
        }

        /// <summary>
        /// This is null when Settings holds some other settings type, because the cast uses as.
        /// </summary>
        VS2008Settings settings { get { return Settings as VS2008Settings; } }

        public override bool Build()
        {
            outputExcludeMask = buildTask.outputExcludeMask.ToList();

            // ".sln" is appended when missing, so "Main" becomes "Main.sln", and the result is
            // resolved against workDir.
            string solutionFileName = FileSystem.ResolveRelativePath(workDir,
                settings.solutionName.EndsWith(".sln") ?
                settings.solutionName :
                settings.solutionName + ".sln");
            // A file name such as "Tools.Cli.vbproj" is shortened at its last dot to "Tools.Cli"
            // so it matches the solution's project names. settings keeps the shortened value.
            Regex projectFileNameRegex = new Regex(@"^.+\.[^.]+proj$");
            if (projectFileNameRegex.IsMatch(settings.projectName))
            {
                settings.projectName = settings.projectName.Substring(0, settings.projectName.LastIndexOf('.'));
            }

            string projectFile = GetProjectPath(solutionFileName);
            string projectFileExt = Path.GetExtension(projectFile);
            bool success = false;
            string outputPath = null;

            // Setup projects (an exact, case-sensitive match on the extension) are built by
            // devenv.exe, and all others by MSBuild.
            if (projectFileExt == ".vdproj" || projectFileExt == ".vddproj")
            {
                success = BuildDeploymentProject(solutionFileName, projectFile, out outputPath);
            }
            else
            {
                success = BuildNormalProject(solutionFileName, projectFile, out outputPath);
            }

            // Nothing is copied unless the build succeeded and artifactSubDir is set. That is also
            // the only case in which outputPath gets a value.
            if (success && !string.IsNullOrEmpty(settings.artifactSubDir))
            {
                string artifactsPath = FileSystem.ResolveRelativePath(artifactDir, settings.artifactSubDir);

                // "*" is appended on every call, so all files are included unless an exclude mask
                // removes them.
                outputIncludeMask.Add("*");
                FileSystem.Copy(outputPath, artifactsPath, outputIncludeMask, outputExcludeMask, abortHandle);
                // When aborted mid-copy, the entire artifactDir is removed.
                if (abort && Directory.Exists(artifactDir))
                    FileSystem.DeleteDirectory(artifactDir);
            }

            return success && !abort;
        }

        private bool BuildNormalProject(string solutionFileName, string projectFileName, out string outputPath)
        {
            outputPath = null;
            // The same AssemblyInfo lookup as for 2005 projects is used. When one is found, it
            // gets the build result's version and is saved before the build.
            AssemblyInfo ai = AssemblyInfo.LocateVS2005(projectFileName);
            if (ai != null)
            {
                ai.SetVersion(this.buildTask.buildResult.Version);
                ai.Save();
            }

            List<string> arguments = new List<string>();
            arguments.Add(string.Format("\"{0}\"", solutionFileName));
            // The solution target is the project name with dots and semicolons turned into
            // underscores, so "Tools.Cli" becomes "/t:Tools_Cli".
            arguments.Add(string.Format("/t:{0}", settings.projectName.Replace('.', '_').Replace(';', '_')));
            arguments.Add(string.Format("/p:Configuration={0}", settings.buildType));
            // /m lets MSBuild build projects in parallel with several processes.
            arguments.Add("/m");
	        arguments.Add("/nologo");

            string buildLogFile = Path.Combine(workDir, @"easycisbuildoutput.log");
            arguments.Add(string.Format("/l:FileLogger,Microsoft.Build.Engine;logfile=\"{0}\";encoding=utf-8", buildLogFile));

            Process proc = new Process(msBuildExe, String.Join(" ", arguments.ToArray()), workDir);
            proc.Start();
            // If abort is already signalled when the process exits, WaitAny still returns index 0.
            // The process is then killed and false is returned without recording the log.
            int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, proc.exitHandle });
            if (index == 0)
            {
                proc.Kill();
                return false;
            }

            string buildOutput = string.Empty;
            // The file logger's output is preferred, and the captured standard output is used only
            // when that file can't be read.
            try
            {
                buildOutput = File.ReadAllText(buildLogFile);
            }
            catch
            {
                buildOutput = proc.StandardOutput;
            }
            // Each non-empty line becomes a CDATA-wrapped line element under msbuild, which
            // requires an existing Build element in the output document.
            string[] lines = buildOutput.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<XElement> elements = lines.Select(l => new XElement("line", new XCData(l)));
            this.buildTask.buildOutput.Root.Element("Build").Add(new XElement("msbuild", elements));

            if (proc.ExitCode == 0 && !string.IsNullOrEmpty(settings.artifactSubDir))
            {
                // Without a platform, AnyCPU is preferred, e.g. "Debug" becomes "Debug|AnyCPU".
                string configuration = settings.buildType.Contains('|') ? settings.buildType : settings.buildType + "|" + "AnyCPU";

                XElement proj = XElement.Load(projectFileName);

                // For "Debug|x86", groups with "Debug|" in their condition remain, the ones
                // containing "Debug|x86" are ordered first, and groups lacking OutputPath are
                // dropped.
                var configurations = proj.Elements(XName.Get("PropertyGroup", proj.Name.NamespaceName))
                    .Where(g => g.Attribute("Condition") != null && g.Attribute("Condition").Value.Contains(configuration.Split('|')[0] + "|"))
                    .OrderBy(g => !g.Attribute("Condition").Value.Contains(configuration))
                    .Select(g => (string)g.Element(XName.Get("OutputPath", proj.Name.NamespaceName))).Where(o => o != null);
                // The first PropertyGroup with an OutputPath whose condition contains the
                // configuration text supplies the output folder, else the first with the same
                // configuration name on another platform, which the solution's platform maps to.
                outputPath = configurations.FirstOrDefault();
                // The project's OutputPath is taken relative to the project's folder.
                outputPath = FileSystem.ResolveRelativePath(System.IO.Path.GetDirectoryName(projectFileName), outputPath);
            }

            return proc.ExitCode == 0 && !abort;
        }

        private bool BuildDeploymentProject(string solutionFileName, string projectFileName, out string outputPath)
        {
            outputPath = null;
            List<string> arguments = new List<string>();
            arguments.Add(string.Format("\"{0}\"", solutionFileName));
            // devenv receives "solution" /Rebuild config /Project name /Out "file", with the
            // output redirected into workDir.
            arguments.Add(string.Format("/Rebuild {0}", settings.buildType));
            Regex projectFileNameRegex = new Regex(@"^.+\.[^.]+proj$");
            if (projectFileNameRegex.IsMatch(settings.projectName))
            {
                settings.projectName = settings.projectName.Substring(0, settings.projectName.LastIndexOf('.'));
            }
            arguments.Add(string.Format("/Project {0}", settings.projectName));
            string tempFile = Path.Combine(workDir, @"devenv_output.txt");
            arguments.Add(string.Format("/Out \"{0}\"", tempFile));
            // devenv.exe is located here, on first use, so setup builds fail if Visual Studio 9.0
            // is missing.
            Process proc = new Process(DevenvExe, String.Join(" ", arguments.ToArray()), workDir);
            proc.Start();
            int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, proc.exitHandle });
            if (index == 0)
            {
                proc.Kill();
                return false;
            }
            // The /Out file is read whole and then deleted. Its text is stored unsplit as one
            // devenv element.
            string devenvOutput = File.ReadAllText(tempFile);
            FileSystem.DeleteFile(tempFile);

            this.buildTask.buildOutput.Root.Element("Build").Add(new XElement("devenv", devenvOutput));

            if (proc.ExitCode == 0)
            {
                VdProject vd = VdProject.Load(projectFileName);
                string configuration = settings.buildType;
                // Deployment outputs are keyed by the configuration name without a platform, so
                // "Debug|Win32" becomes "Debug".
                if (configuration.Contains('|'))
                {
                    configuration = configuration.Substring(0, configuration.IndexOf('|'));
                }
                outputPath = vd.configurationOutputs[configuration];
                outputPath = FileSystem.ResolveRelativePath(System.IO.Path.GetDirectoryName(projectFileName), outputPath);
                // If the output path names an existing file, such as the installer, its containing
                // folder is returned for Build to copy.
                if (File.Exists(outputPath))
                    outputPath = System.IO.Path.GetDirectoryName(outputPath);
            }
            return proc.ExitCode == 0 && !abort;
        }

        private string GetProjectPath(string solutionFileName)
        {
            Solution solution = Solution.Load(solutionFileName);
            // More than one project with this name throws, and so does no match.
            string project = solution.projects.Where(p => p.name == settings.projectName).Select(p => p.projectFile).SingleOrDefault();
            if (project == null)
                throw new ApplicationException(string.Format("Can not find the project {0} in the solution {1}", settings.projectName, solutionFileName));
            // The project path in the solution is resolved against the solution's folder.
            project = FileSystem.ResolveRelativePath(System.IO.Path.GetDirectoryName(solutionFileName), project);
            return project;
        }
    }
}
