// Stand-in for devenv.exe, the Visual Studio IDE, which the build server uses only to rebuild
// setup projects (.vdproj): "<solution>" /Rebuild <configuration> /Project <name> /Out "<log>".
// It finds the project in the solution by its name, reads the configuration's OutputFilename
// and the files' SourcePath from the setup project, packs those files into that output (a zip
// archive in place of the installer), and writes the build log to the /Out file. A missing
// project, configuration or file fails the build (exit code 1).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text.RegularExpressions;

namespace BuildTools
{
	public static class Devenv
	{
		public static int Run(string[] args)
		{
			string solutionFile = Program.LocalPath(args[0]);
			string configuration = Program.Option(args, "/Rebuild");
			string projectName = Program.Option(args, "/Project");
			string logFile = Program.LocalPath(Program.Option(args, "/Out"));

			List<string> log = new List<string>();
			int failed = 0;
			try
			{
				log.Add(string.Format("------ Rebuild All started: Project: {0}, Configuration: {1} ------", projectName, configuration));
				Build(solutionFile, configuration, projectName, log);
			}
			catch (Exception ex)
			{
				log.Add(string.Format("Error: {0}", ex.Message));
				failed = 1;
			}
			log.Add(string.Format("========== Rebuild All: {0} succeeded, {1} failed, 0 skipped ==========", 1 - failed, failed));

			File.WriteAllLines(logFile, log.ToArray());
			log.ForEach(Console.WriteLine);
			return failed;
		}

		private static void Build(string solutionFile, string configuration, string projectName, List<string> log)
		{
			Regex projectLine = new Regex("^Project\\(\"\\{[^}]*\\}\"\\) = \"([^\"]*)\", \"([^\"]*)\"");
			Match project = File.ReadAllLines(solutionFile).Select(l => projectLine.Match(l))
				.FirstOrDefault(m => m.Success && m.Groups[1].Value == projectName);
			if (project == null)
				throw new ApplicationException(string.Format("The project '{0}' is not in the solution.", projectName));

			string projectFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(solutionFile)), Program.LocalPath(project.Groups[2].Value));
			string projectDir = Path.GetDirectoryName(projectFile);
			string[] lines = File.ReadAllLines(projectFile).Select(l => l.Trim()).ToArray();

			// The configuration's block: its quoted name, then "OutputFilename" = "8:<file>".
			string configName = configuration.Split('|')[0];
			int start = Array.FindIndex(lines, l => l == "\"" + configName + "\"");
			string output = start < 0 ? null : lines.Skip(start).Select(l => Regex.Match(l, "^\"OutputFilename\" = \"8:(.*)\"$"))
				.Where(m => m.Success).Select(m => m.Groups[1].Value).FirstOrDefault();
			if (output == null)
				throw new ApplicationException(string.Format("The configuration '{0}' is not in the setup project.", configuration));

			string[] sources = lines.Select(l => Regex.Match(l, "^\"SourcePath\" = \"8:(.+)\"$")).Where(m => m.Success)
				.Select(m => Path.Combine(projectDir, Program.LocalPath(m.Groups[1].Value.Replace("\\\\", "\\")))).ToArray();

			string outputFile = Path.Combine(projectDir, Program.LocalPath(output));
			Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
			using (Package package = Package.Open(outputFile, FileMode.Create))
			{
				foreach (string source in sources)
				{
					if (!File.Exists(source))
						throw new ApplicationException(string.Format("Unable to find file '{0}'.", source));
					log.Add(string.Format("Packaging file '{0}'...", Path.GetFileName(source)));
					PackagePart part = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(Path.GetFileName(source), UriKind.Relative)), "application/octet-stream");
					using (Stream target = part.GetStream())
					using (Stream file = File.OpenRead(source))
						file.CopyTo(target);
				}
			}
			log.Add(string.Format("Building file '{0}'...", outputFile));
		}
	}
}
