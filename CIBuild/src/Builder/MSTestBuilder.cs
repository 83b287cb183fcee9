using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using CI.DAL.TaskSettings;

namespace CI.Build.Builder
{
    /// <summary>
    /// Runs a test container with MSTest from the Visual Studio 2008 installation and attaches its
    /// results file (TeamTest TestRun) to the build output.
    /// </summary>
    public class MSTestBuilder : Builder
    {
        private MSTestSettings settings { get { return Settings as MSTestSettings; } }

        /// <summary>
        /// MSTest.exe lies in the IDE folder of Visual Studio 9.0, found as devenv.exe is.
        /// </summary>
        private static string MSTestExe
        {
            get
            {
                try
                {
                    Microsoft.Win32.RegistryKey software = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software");
                    if (Platform.IsRunningIn64Bit())
                        software = software.OpenSubKey("Wow6432Node");
                    string vsInstallDir = software.OpenSubKey("Microsoft").OpenSubKey("VisualStudio").OpenSubKey("9.0").GetValue("InstallDir").ToString();

                    string msTest = Path.Combine(vsInstallDir, "MSTest.exe");
                    if (File.Exists(msTest))
                        return msTest;
                }
                catch
                {
                }
                throw new ApplicationException("Can not find MSTest.exe");
            }
        }

        public override bool Build()
        {
            string resultFileName = Path.Combine(workDir, "TestResult.trx");
            // MSTest refuses to overwrite an existing results file.
            if (File.Exists(resultFileName)) FileSystem.DeleteFile(resultFileName);

            List<string> arguments = new List<string>();
            arguments.Add(String.Format("/testcontainer:\"{0}\"", FileSystem.ResolveRelativePath(workDir, settings.targetFileName)));
            arguments.Add(String.Format("/resultsfile:\"{0}\"", resultFileName));
            arguments.Add("/nologo");

            Process msTest = new Process(MSTestExe, String.Join(" ", arguments.ToArray()), workDir);
            msTest.Start();

            int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, msTest.exitHandle });
            if (index == 0) { msTest.Kill(); return false; }

            // As for NUnit, the results file is preferred and the console output is the fallback.
            try
            {
                buildTask.buildOutput.Root.Element("Build").Add(new XElement("MSTest", XElement.Load(resultFileName)));
            }
            catch
            {
                buildTask.buildOutput.Root.Element("Build").Add(new XElement("MSTest", new XCData(msTest.StandardOutput)));
            }

            return (msTest.ExitCode == 0 && !abort);
        }
    }
}
