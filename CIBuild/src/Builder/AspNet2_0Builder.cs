/*
 * Build takes one of two paths, both reading the site from workDir and writing into artifactDir.
 * The Xcopy path copies the site folder through FileSystem.Copy with the task's exclude masks. The
 * other path runs aspnet_compiler and waits for whichever comes first, the process exit or
 * abortHandle. It then appends the compiler's output lines to the task's build XML. On abort or
 * failure, the whole artifact folder is deleted so no partial output remains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CI.DAL.TaskSettings;

namespace CI.Build.Builder
{
    /// <summary>
    /// Publishes an ASP.NET 2.0 web site into the artifacts: Xcopy copies the site as it is, the
    /// other deploy types precompile it with aspnet_compiler (Updatable keeps the markup).
    /// </summary>
    public class AspNet2_0Builder : Builder
    {
        private static string aspnetCompilerExe = Path.Combine(Environment.GetEnvironmentVariable("windir"), @"Microsoft.NET\Framework\v2.0.50727\aspnet_compiler.exe");

        /// <summary>
        /// The as cast gives null when Settings holds another settings type.
        /// </summary>
        private AspNet2_0Settings settings { get { return Settings as AspNet2_0Settings; } }

        public override bool Build()
        {
            // ToList gives this builder its own copy of the task's excludes.
            outputExcludeMask = buildTask.outputExcludeMask.ToList();

            string sitePath = FileSystem.ResolveRelativePath(workDir, settings.solutionSubDir ?? string.Empty);
            string outputPath = FileSystem.ResolveRelativePath(artifactDir, settings.artifactSubDir ?? string.Empty);

            if (settings.deployType == AspNet2_0Settings.DeployTypeEnum.Xcopy)
            {
                // The include mask "*" takes every file, and outputExcludeMask then filters the
                // copy.
                outputIncludeMask.Add("*");
                FileSystem.Copy(sitePath, outputPath, outputIncludeMask, outputExcludeMask, abortHandle);

                // An abort during the copy deletes all of artifactDir, not only outputPath, so no
                // partial copy remains.
                if (abort && Directory.Exists(artifactDir))
                    FileSystem.DeleteDirectory(artifactDir);

                return !abort;
            }

            List<string> arguments = new List<string>();
            // For a project named Shop at C:\w\site writing to C:\a, the command line becomes -v
            // /Shop -p "C:\w\site" -f "C:\a", with -u, -fixednames and -d inserted before -f as
            // the settings ask.
            arguments.Add(string.Format("-v /{0}", buildTask.project.Name));
            arguments.Add(string.Format("-p \"{0}\"", sitePath));
            if (settings.deployType == AspNet2_0Settings.DeployTypeEnum.Updatable)
                arguments.Add("-u");
            if (settings.deployType == AspNet2_0Settings.DeployTypeEnum.Merge)
                arguments.Add("-fixednames");
            if (settings.debug)
                arguments.Add("-d");
            // -f lets the compiler overwrite an existing target folder.
            arguments.Add("-f");
            arguments.Add(string.Format("\"{0}\"", outputPath));

            Process compiler = new Process(aspnetCompilerExe, String.Join(" ", arguments.ToArray()), workDir);
            compiler.Start();

            // Index 0 means abortHandle was signalled before the compiler exited, so the process
            // is killed and the artifacts removed.
            int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, compiler.exitHandle });
            if (index == 0) { compiler.Kill(); if (Directory.Exists(artifactDir)) FileSystem.DeleteDirectory(artifactDir); return false; }

            // Each non-empty line of both streams becomes its own CDATA element.
            string[] lines = (compiler.StandardOutput + Environment.NewLine + compiler.StandardError).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // The build output's root must already hold a Build element, because the lines are
            // appended under it.
            buildTask.buildOutput.Root.Element("Build").Add(new XElement("aspnet_compiler", lines.Select(l => new XElement("line", new XCData(l)))));

            if (compiler.ExitCode != 0 && Directory.Exists(artifactDir))
                FileSystem.DeleteDirectory(artifactDir);

            // An abort flagged after the compiler exited still makes the step fail, even when the
            // exit code is 0.
            return (!abort && (compiler.ExitCode == 0));
        }
    }
}
