/*
 * Builds one project of a Visual Studio 2005 solution and, if an artifact subfolder is set, copies
 * that project's output into the artifact folder. Build finds the solution, finds the project
 * inside it through GetProjectPath, then hands setup projects (.vdproj, .vddproj) to devenv.exe
 * and every other project to MSBuild. Each path runs its tool as a child process and races it
 * against abortHandle. It then appends the tool's log to the Build element of
 * buildTask.buildOutput and, on success, works out the folder that holds the built files. Build
 * copies that folder using the include and exclude masks.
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
    public class VS2005Builder : Builder
    {

        /// <summary>
        /// MSBuild of .NET Framework 2.0, located under the Windows directory; every project that
        /// is not a setup project is built with it.
        /// </summary>
        static string msBuildExe = Path.Combine(Environment.GetEnvironmentVariable("windir"), @"Microsoft.NET\Framework\v2.0.50727\MSBuild.exe");

        /// <summary>
        /// An empty string means the path has not been found yet. DevenvExe fills it once, and all
        /// instances share the cached value after that.
        /// </summary>
        static string devenvExe = string.Empty;
        static string DevenvExe
        {
            get
            {
                if (devenvExe != string.Empty)
                    return devenvExe;

                // A missing registry key makes the OpenSubKey chain throw, and so does a missing
                // devenv.exe; both end in the same ApplicationException. devenvExe then stays
                // empty, so the next call searches again.
                try
                {

                    string VsInstallDir;

                    // When Platform reports 64-bit, InstallDir is read from the Wow6432Node
                    // branch, where 32-bit programs such as Visual Studio 8.0 are registered.
                    if (Platform.IsRunningIn64Bit())
                    {
                        VsInstallDir = Microsoft.Win32.Registry.LocalMachine
                            .OpenSubKey("Software").OpenSubKey("Wow6432Node")
                            .OpenSubKey("Microsoft").OpenSubKey("VisualStudio")
                            .OpenSubKey("8.0").GetValue("InstallDir").ToString();
                    }
                    else
                    {
                        VsInstallDir = Microsoft.Win32.Registry.LocalMachine
                            .OpenSubKey("Software").OpenSubKey("Microsoft")
                            .OpenSubKey("VisualStudio").OpenSubKey("8.0")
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
        /// This is null when Settings is not a VS2005Settings, because the cast uses as.
        /// </summary>
        VS2005Settings settings { get { return Settings as VS2005Settings; } }

        public override bool Build()
        {
            // The task's exclude masks are copied into this builder's list before any build step
            // runs.
            outputExcludeMask = buildTask.outputExcludeMask.ToList();

            // A solution name without the suffix gets ".sln" appended, so "Main" becomes
            // "Main.sln", and is resolved against workDir.
            string solutionFileName = FileSystem.ResolveRelativePath(workDir,
                settings.solutionName.EndsWith(".sln") ?
                settings.solutionName :
                settings.solutionName + ".sln");

            // A name given as a project file, such as "Core.Data.csproj", is cut at the last dot
            // to "Core.Data", the form used to match solution entries. The shortened name is
            // written back into settings.
            Regex projectFileNameRegex = new Regex(@"^.+\.[^.]+proj$");
            if (projectFileNameRegex.IsMatch(settings.projectName))
            {
                settings.projectName = settings.projectName.Substring(0, settings.projectName.LastIndexOf('.'));
            }

            string projectFile = GetProjectPath(solutionFileName);
            string projectFileExt = Path.GetExtension(projectFile);
            bool success = false;
            string outputPath = null;
            // Setup projects go to devenv.exe and every other extension goes to MSBuild. The
            // comparison is exact, so ".VDPROJ" takes the MSBuild path.
            if (projectFileExt == ".vdproj" || projectFileExt == ".vddproj")
            {
                success = BuildDeploymentProject(solutionFileName, projectFile, out outputPath);
            }
            else
            {
                success = BuildNormalProject(solutionFileName, projectFile, out outputPath);
            }

            // Output is copied only when the build succeeded and an artifact subfolder is set. The
            // build methods compute outputPath only in that same case.
            if (success && !string.IsNullOrEmpty(settings.artifactSubDir))
            {
                string artifactsPath = FileSystem.ResolveRelativePath(artifactDir, settings.artifactSubDir);

                // Each call appends another "*" to the include mask, so every file under
                // outputPath is copied unless an exclude mask drops it.
                outputIncludeMask.Add("*");
                FileSystem.Copy(outputPath, artifactsPath, outputIncludeMask, outputExcludeMask, abortHandle);
                // An abort during the copy deletes the whole artifactDir, not just the subfolder.
                if (abort && Directory.Exists(artifactDir))
                    FileSystem.DeleteDirectory(artifactDir);
            }

            // An abort signalled after the tool finished still makes the result a failure.
            return success && !abort;
        }

        private bool BuildNormalProject(string solutionFileName, string projectFileName, out string outputPath)
        {
            outputPath = null;
            // If the project has an AssemblyInfo, its version is set to the build result's version
            // and saved before MSBuild runs, so the built assembly carries that number.
            AssemblyInfo ai = AssemblyInfo.LocateVS2005(projectFileName);
            if (ai != null)
            {
                ai.SetVersion(this.buildTask.buildResult.Version);
                ai.Save();
            }

            List<string> arguments = new List<string>();
            arguments.Add(string.Format("\"{0}\"", solutionFileName));
            // Solution-level MSBuild targets are named after the project with dots made into
            // underscores, so "Core.Data" becomes "/t:Core_Data". Semicolons are replaced too,
            // because MSBuild reads them as target separators.
            arguments.Add(string.Format("/t:{0}", settings.projectName.Replace('.', '_').Replace(';', '_')));
            // buildType is passed on unchanged, including any "|Platform" part.
            arguments.Add(string.Format("/p:Configuration={0}", settings.buildType));
            arguments.Add("/nologo");

            string buildLogFile = Path.Combine(workDir, @"easycisbuildoutput.log");
            arguments.Add(string.Format("/l:FileLogger,Microsoft.Build.Engine;logfile=\"{0}\";encoding=utf-8", buildLogFile));
            
            Process proc = new Process(msBuildExe, String.Join(" ", arguments.ToArray()), workDir);
            proc.Start();
            // WaitAny returns the lowest signalled index, so when abort and exit are both set,
            // abort wins. On abort the process is killed and no log is recorded.
            int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, proc.exitHandle });
            if (index == 0)
            {
                proc.Kill();
                return false;
            }

            string buildOutput = string.Empty;
            // If the log file can't be read, the captured standard output is recorded instead.
            try
            {
                buildOutput = File.ReadAllText(buildLogFile);
            }
            catch
            {
                buildOutput = proc.StandardOutput;
            }
            // Empty lines are dropped, and each remaining line is wrapped in CDATA inside its own
            // line element. The Build element must already exist under the output root.
            string[] lines = buildOutput.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<XElement> elements = lines.Select(l => new XElement("line", new XCData(l)));
            this.buildTask.buildOutput.Root.Element("Build").Add(new XElement("msbuild", elements));

            if (proc.ExitCode == 0 && !string.IsNullOrEmpty(settings.artifactSubDir))
            {
                // A bare configuration prefers the AnyCPU platform, e.g. "Release" becomes
                // "Release|AnyCPU", to match the PropertyGroup condition text.
                string configuration = settings.buildType.Contains('|') ? settings.buildType : settings.buildType + "|" + "AnyCPU";

                XElement proj = XElement.Load(projectFileName);

                // Example for "Release|x86": groups whose condition contains "Release|" are kept,
                // and those that also contain "Release|x86" sort first, because false orders
                // before true. Groups without an OutputPath are then skipped.
                var configurations = proj.Elements(XName.Get("PropertyGroup", proj.Name.NamespaceName))
                    .Where(g => g.Attribute("Condition") != null && g.Attribute("Condition").Value.Contains(configuration.Split('|')[0] + "|"))
                    .OrderBy(g => !g.Attribute("Condition").Value.Contains(configuration))
                    .Select(g => (string)g.Element(XName.Get("OutputPath", proj.Name.NamespaceName))).Where(o => o != null);
                // Takes the OutputPath of the first PropertyGroup whose condition contains the
                // configuration, else of the first with the same configuration name on another
                // platform, which the solution's platform maps to; the match is by substring, not an
                // exact comparison.
                outputPath = configurations.FirstOrDefault();
                // OutputPath in the project file is relative to the project's own folder.
                outputPath = FileSystem.ResolveRelativePath(System.IO.Path.GetDirectoryName(projectFileName), outputPath);
            }

            return proc.ExitCode == 0 && !abort;
        }

        private bool BuildDeploymentProject(string solutionFileName, string projectFileName, out string outputPath)
        {
            outputPath = null;
            List<string> arguments = new List<string>();
            arguments.Add(string.Format("\"{0}\"", solutionFileName));
            // The command line has the form "Setup.sln" /Rebuild Release /Project Setup /Out
            // "…\devenv_output.txt".
            arguments.Add(string.Format("/Rebuild {0}", settings.buildType));
            Regex projectFileNameRegex = new Regex(@"^.+\.[^.]+proj$");
            if (projectFileNameRegex.IsMatch(settings.projectName))
            {
                settings.projectName = settings.projectName.Substring(0, settings.projectName.LastIndexOf('.'));
            }
            arguments.Add(string.Format("/Project {0}", settings.projectName));
            string tempFile = Path.Combine(workDir, @"devenv_output.txt");
            arguments.Add(string.Format("/Out \"{0}\"", tempFile));
            // DevenvExe is looked up here, on first use, so a missing Visual Studio 8.0 causes a
            // failure only when a setup project is built.
            Process proc = new Process(DevenvExe, String.Join(" ", arguments.ToArray()), workDir);
            proc.Start();
            int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, proc.exitHandle });
            if (index == 0)
            {
                proc.Kill();
                return false;
            }
            // devenv writes its output to the /Out file. The file is read whole, then deleted, and
            // its text is stored as one devenv element that XElement escapes.
            string devenvOutput = File.ReadAllText(tempFile);
            FileSystem.DeleteFile(tempFile);

            this.buildTask.buildOutput.Root.Element("Build").Add(new XElement("devenv", devenvOutput));
            
            if (proc.ExitCode == 0)
            {
                VdProject vd = VdProject.Load(projectFileName);
                string configuration = settings.buildType;
                // Setup project outputs are keyed by configuration name alone, so "Release|Win32"
                // is looked up as "Release".
                if (configuration.Contains('|'))
                {
                    configuration = configuration.Substring(0, configuration.IndexOf('|'));
                }
                outputPath = vd.configurationOutputs[configuration];
                outputPath = FileSystem.ResolveRelativePath(System.IO.Path.GetDirectoryName(projectFileName), outputPath);
                // When the configured output is a file, such as the built installer, its folder is
                // used instead, because Build copies a directory.
                if (File.Exists(outputPath))
                    outputPath = System.IO.Path.GetDirectoryName(outputPath);
            }
            return proc.ExitCode == 0 && !abort;
        }

        private string GetProjectPath(string solutionFileName)
        {
            Solution solution = Solution.Load(solutionFileName);
            // SingleOrDefault throws when two projects share the name; no match is refused below.
            string project = solution.projects.Where(p => p.name == settings.projectName).Select(p => p.projectFile).SingleOrDefault();
            if (project == null)
                throw new ApplicationException(string.Format("Can not find the project {0} in the solution {1}", settings.projectName, solutionFileName));
            // Solution entries hold project paths relative to the solution's folder.
            project = FileSystem.ResolveRelativePath(System.IO.Path.GetDirectoryName(solutionFileName), project);
            return project;
        }
    }
}
