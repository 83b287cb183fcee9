/*
 * Runs nunit-console on the configured test assembly, resolved against the work directory, and
 * waits for it to exit or for an abort. It then adds the TestResult.xml document under an "NUnit"
 * element of the build output, or the raw console text if that file cannot be loaded. The build
 * succeeds only on exit code zero without abort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using CI.DAL;
using log4net;

namespace CI.Build.Builder
{
    public class NUnitBuilder : Builder
    {
        private CI.DAL.TaskSettings.NUnitSettings settings { get { return Settings as CI.DAL.TaskSettings.NUnitSettings; } }

        public override bool Build()
        {
            List<String> arguments = new List<String>();
            arguments.Add(String.Format("\"{0}\"", FileSystem.ResolveRelativePath(workDir, settings.targetFileName)));
            arguments.Add("/nologo");
            arguments.Add("/nodots");
            arguments.Add("/xmlConsole");

            string resultFileName = Path.Combine(workDir, "TestResult.xml");
            // A result file left by an earlier run is removed so that it cannot be reported when
            // this run writes none.
            if (File.Exists(resultFileName)) FileSystem.DeleteFile(resultFileName);

            string nunitConsole = Path.Combine(Path.Combine(CI.Build.Properties.Settings.Default.NUnitInstallationDir, "bin"), "nunit-console.exe");
            if (!File.Exists(nunitConsole))
                throw new ApplicationException("nunit-console.exe file not found. Check your NUnit software package installation");

            Process ncProcess = new Process(nunitConsole, String.Join(" ", arguments.ToArray()), workDir);
            ncProcess.Start();

            int index = WaitHandle.WaitAny (new WaitHandle[] {abortHandle, ncProcess.exitHandle});
            // Index 0 is the abort handle, so the process is killed and the run fails.
            if (index == 0) { ncProcess.Kill(); return false; }

            try
            {
                XElement doc = XElement.Load(resultFileName);
                buildTask.buildOutput.Root.Element("Build").Add(new XElement("NUnit", doc));
            }
            catch
            {
                // Errors while adding even the raw console text are swallowed, so a missing output
                // never fails the build by itself.
                try
                {
                    buildTask.buildOutput.Root.Element("Build").Add(new XElement("NUnit", new XCData(ncProcess.StandardOutput)));
                }
                catch { }
            }

            return (ncProcess.ExitCode == 0 && !abort);
        }
    }
}
