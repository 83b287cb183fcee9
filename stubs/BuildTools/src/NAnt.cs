// Stand-in for NAnt (bin/NAnt.exe under the NAnt installation folder), which is not served: runs
// the tasks of a build file that stand outside any target, in order, then its default target, and
// writes what NAnt's XmlLogger writes on standard output, <buildresults> with the targets, tasks
// and their messages and, on failure, <failure>. A build file that is missing or not well-formed
// fails before the logger starts, with plain text, as NAnt does. Tasks:
// property, echo, mkdir, copy, delete, exec, csc, fail and solution (builds the named projects of
// a Visual Studio 2003 solution with Mono's C# compiler); ${name} reads a property or, failing
// that, an environment variable.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace BuildTools
{
	public class NAnt
	{
		private XElement project;
		private string baseDir;
		private Dictionary<string, string> properties = new Dictionary<string, string>();
		private HashSet<string> executed = new HashSet<string>();

		public static int Run(string[] args)
		{
			// Only -buildfile: is read: unlike NAnt, -D: property definitions and a target named
			// on the command line are ignored, and no build file is searched for when the switch
			// is missing.
			string buildFile = Program.Option(args, "-buildfile:");
			NAnt nant = new NAnt();
			try
			{
				nant.project = XElement.Load(Program.LocalPath(buildFile));
			}
			catch (Exception ex)
			{
				Console.WriteLine("BUILD FAILED");
				Console.WriteLine();
				Console.WriteLine("Error loading the build file '{0}': {1}", buildFile, ex.Message);
				return 1;
			}
			XElement results = new XElement("buildresults");
			Stopwatch watch = Stopwatch.StartNew();
			int exitCode = 0;
			try
			{
				nant.baseDir = Path.GetDirectoryName(Path.GetFullPath(Program.LocalPath(buildFile)));
				results.SetAttributeValue("project", (string)nant.project.Attribute("name"));
				nant.RunTasks(nant.project.Elements().Where(e => e.Name != "target" && e.Name != "description"), results);
				nant.RunTarget((string)nant.project.Attribute("default"), results);
			}
			catch (Exception ex)
			{
				results.Add(new XElement("failure", new XElement("builderror",
					new XElement("type", ex.GetType().FullName),
					new XElement("message", new XCData(ex.Message)))));
				exitCode = 1;
			}
			results.Add(new XElement("duration", watch.ElapsedMilliseconds));
			Console.WriteLine(results.ToString());
			return exitCode;
		}

		private void RunTarget(string name, XElement results)
		{
			if (!executed.Add(name))
				return;
			XElement target = project.Elements("target").FirstOrDefault(t => (string)t.Attribute("name") == name);
			if (target == null)
				throw new ApplicationException(string.Format("Target '{0}' does not exist in this project.", name));

			foreach (string dependency in ((string)target.Attribute("depends") ?? string.Empty).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
				RunTarget(dependency, results);

			XElement targetResult = new XElement("target", new XAttribute("name", name));
			results.Add(targetResult);
			RunTasks(target.Elements(), targetResult);
		}

		private void RunTasks(IEnumerable<XElement> tasks, XElement results)
		{
			foreach (XElement task in tasks)
			{
				XElement taskResult = new XElement("task", new XAttribute("name", task.Name.LocalName));
				results.Add(taskResult);
				RunTask(task, taskResult);
			}
		}

		private string Attr(XElement task, string name)
		{
			string value = (string)task.Attribute(name);
			return value == null ? null : Expand(value);
		}

		private string Expand(string value)
		{
			// Unlike NAnt, which evaluates ${...} as an expression with operators and functions
			// such as environment::get-variable, this only looks up a name, so a bare environment
			// variable name that NAnt would reject is accepted.
			return Regex.Replace(value, @"\$\{([^}]+)\}", m =>
			{
				string key = m.Groups[1].Value.Trim();
				if (properties.ContainsKey(key))
					return properties[key];
				string variable = Environment.GetEnvironmentVariable(key);
				if (variable != null)
					return variable;
				throw new ApplicationException(string.Format("Property '{0}' has not been set.", key));
			});
		}

		private string FullPath(string path)
		{
			return Path.Combine(baseDir, Program.LocalPath(path));
		}

		private static void Message(XElement taskResult, string level, string text)
		{
			taskResult.Add(new XElement("message", new XAttribute("level", level), new XCData(text)));
		}

		private void RunTask(XElement task, XElement taskResult)
		{
			// The if and unless attributes that NAnt honours on every task and target are not read
			// here, so a task runs whatever they hold.
			switch (task.Name.LocalName)
			{
				case "property":
					// NAnt's overwrite and readonly attributes are ignored: a later property task
					// always replaces the value.
					properties[Attr(task, "name")] = Attr(task, "value");
					break;
				case "echo":
					Message(taskResult, "Info", Attr(task, "message") ?? Expand(task.Value));
					break;
				case "mkdir":
					Directory.CreateDirectory(FullPath(Attr(task, "dir")));
					break;
				case "copy":
					{
						string file = FullPath(Attr(task, "file"));
						string destination = Attr(task, "tofile") != null ? FullPath(Attr(task, "tofile")) : Path.Combine(FullPath(Attr(task, "todir")), Path.GetFileName(file));
						Directory.CreateDirectory(Path.GetDirectoryName(destination));
						// Always overwrites, while NAnt's copy skips a destination that is not
						// older than its source unless overwrite is true; NAnt's filesets are not
						// read here either.
						File.Copy(file, destination, true);
						Message(taskResult, "Info", string.Format("Copying 1 file to '{0}'.", destination));
						break;
					}
				case "delete":
					if (Attr(task, "file") != null && File.Exists(FullPath(Attr(task, "file"))))
						File.Delete(FullPath(Attr(task, "file")));
					if (Attr(task, "dir") != null && Directory.Exists(FullPath(Attr(task, "dir"))))
						Directory.Delete(FullPath(Attr(task, "dir")), true);
					break;
				case "fail":
					throw new ApplicationException(Attr(task, "message") ?? Expand(task.Value));
				case "exec":
					{
						List<string> lines = new List<string>();
						string workingDir = Attr(task, "workingdir") != null ? FullPath(Attr(task, "workingdir")) : baseDir;
						int exitCode = Program.Execute(Attr(task, "program"), Attr(task, "commandline") ?? string.Empty, workingDir, lines);
						lines.ForEach(l => Message(taskResult, "Info", l));
						if (exitCode != 0 && Attr(task, "failonerror") != "false")
							throw new ApplicationException(string.Format("External Program Failed: {0} (return code was {1})", Attr(task, "program"), exitCode));
						break;
					}
				case "csc":
					{
						XElement sources = task.Element("sources");
						IEnumerable<string> files = sources == null ? new string[0] :
							sources.Elements("include").Select(i => FullPath(Attr(i, "name")));
						XElement references = task.Element("references");
						IEnumerable<string> assemblies = references == null ? new string[0] :
							references.Elements("include").Select(i => Attr(i, "name"));
						Compile(taskResult, Attr(task, "target") ?? "exe", FullPath(Attr(task, "output")), files, assemblies, Attr(task, "debug") == "true");
						break;
					}
				case "solution":
					BuildSolution(task, taskResult);
					break;
				default:
					throw new ApplicationException(string.Format("Invalid element <{0}>. Unknown task or datatype.", task.Name.LocalName));
			}
		}

		private static void Compile(XElement taskResult, string target, string output, IEnumerable<string> sources, IEnumerable<string> references, bool debug)
		{
			List<string> lines = new List<string>();
			int exitCode = Program.Compile(target, output, sources, references, debug, lines);
			foreach (string line in lines)
				Message(taskResult, line.Contains("error") ? "Error" : line.Contains("warning") ? "Warning" : "Info", line);
			if (exitCode != 0)
				throw new ApplicationException(string.Format("Compilation of '{0}' failed.", output));
			Message(taskResult, "Info", string.Format("Compiling to '{0}'.", output));
		}

		/// <summary>
		/// Builds each included project of the solution in the given configuration: a Visual
		/// Studio 2003 project file names its assembly, output type, output path per
		/// configuration, references and compiled files.
		/// </summary>
		private void BuildSolution(XElement task, XElement taskResult)
		{
			string solutionFile = FullPath(Attr(task, "solutionfile"));
			string configuration = Attr(task, "configuration");
			Regex projectLine = new Regex("^Project\\(\"\\{[^}]*\\}\"\\) = \"([^\"]*)\", \"([^\"]*)\"");
			Dictionary<string, string> projectFiles = File.ReadAllLines(solutionFile)
				.Select(l => projectLine.Match(l)).Where(m => m.Success)
				.ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);

			XElement include = task.Element("projects");
			IEnumerable<string> names = include == null ? projectFiles.Keys : include.Elements("include").Select(i => Attr(i, "name"));
			foreach (string name in names)
			{
				if (!projectFiles.ContainsKey(name))
					throw new ApplicationException(string.Format("Project '{0}' is not part of the solution.", name));
				string projectFile = Path.Combine(Path.GetDirectoryName(solutionFile), Program.LocalPath(projectFiles[name]));
				XElement language = XElement.Load(projectFile).Elements().First();
				XElement settings = language.Element("Build").Element("Settings");
				XElement config = settings.Elements("Config").FirstOrDefault(c => (string)c.Attribute("Name") == configuration);
				if (config == null)
					throw new ApplicationException(string.Format("Configuration '{0}' does not exist for project '{1}'.", configuration, name));

				string projectDir = Path.GetDirectoryName(projectFile);
				string outputType = ((string)settings.Attribute("OutputType") ?? "Library").ToLowerInvariant();
				string target = outputType == "library" ? "library" : outputType == "winexe" ? "winexe" : "exe";
				string output = Path.Combine(Path.Combine(projectDir, Program.LocalPath((string)config.Attribute("OutputPath"))),
					(string)settings.Attribute("AssemblyName") + (target == "library" ? ".dll" : ".exe"));
				IEnumerable<string> sources = language.Element("Files").Element("Include").Elements("File")
					.Where(f => (string)f.Attribute("BuildAction") == "Compile")
					.Select(f => Path.Combine(projectDir, Program.LocalPath((string)f.Attribute("RelPath"))));
				IEnumerable<string> references = language.Element("Build").Element("References") == null ? new string[0] :
					language.Element("Build").Element("References").Elements("Reference")
						.Select(r => (string)r.Attribute("AssemblyName")).Where(a => a != null).Select(a => a + ".dll");

				Message(taskResult, "Info", string.Format("Building project '{0}' ({1}).", name, configuration));
				Compile(taskResult, target, output, sources, references, (string)config.Attribute("DebugSymbols") == "true");
			}
		}
	}
}
