// Stand-ins for the Windows build tools that the build server (CIBuild) starts and that can't be had
// here. One program, copied under each tool's name (NAnt.exe, tfsc.exe, devenv.exe, MSTest.exe,
// aspnet_compiler.exe); the name it is started under picks the tool.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace BuildTools
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Started at a path the build server joined with '\', the name follows the last of them.
			string name = Path.GetFileNameWithoutExtension(LocalPath(Assembly.GetEntryAssembly().Location)).ToLowerInvariant();
			try
			{
				switch (name)
				{
					case "nant": return NAnt.Run(args);
					case "tfsc": return Tfsc.Run(args);
					case "devenv": return Devenv.Run(args);
					case "mstest": return MSTest.Run(args);
					case "aspnet_compiler": return AspNetCompiler.Run(args);
				}
				Console.Error.WriteLine("Start this program as NAnt.exe, tfsc.exe, devenv.exe, MSTest.exe or aspnet_compiler.exe.");
				return 2;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("{0}: {1}", name, ex.Message);
				return 1;
			}
		}

		/// <summary>
		/// The value of a switch such as -s:value or /Out value (next argument); null if absent.
		/// </summary>
		public static string Option(string[] args, string prefix)
		{
			for (int i = 0; i < args.Length; i++)
			{
				if (prefix.EndsWith(":") && args[i].StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					return args[i].Substring(prefix.Length);
				if (!prefix.EndsWith(":") && string.Equals(args[i], prefix, StringComparison.OrdinalIgnoreCase))
					return i + 1 < args.Length ? args[i + 1] : null;
			}
			return null;
		}

		/// <summary>
		/// A Windows path as the build server writes it, in this machine's form.
		/// </summary>
		public static string LocalPath(string path)
		{
			return path.Replace('\\', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Compiles C# sources with Mono's compiler; returns its exit code and adds its output lines.
		/// </summary>
		public static int Compile(string target, string output, IEnumerable<string> sources, IEnumerable<string> references, bool debug, List<string> lines)
		{
			List<string> arguments = new List<string> { "-nologo", "-target:" + target, Quote("-out:" + output) };
			if (debug)
				arguments.Add("-debug");
			foreach (string reference in references)
				arguments.Add(Quote("-r:" + reference));
			foreach (string source in sources)
				arguments.Add(Quote(source));

			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
			return Execute("mcs", string.Join(" ", arguments.ToArray()), null, lines);
		}

		public static int Execute(string fileName, string arguments, string workingDirectory, List<string> lines)
		{
			ProcessStartInfo info = new ProcessStartInfo(fileName, arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			if (!string.IsNullOrEmpty(workingDirectory))
				info.WorkingDirectory = workingDirectory;

			using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(info))
			{
				process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
				process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		public static string Quote(string value)
		{
			return "\"" + value.Replace("\"", "\\\"") + "\"";
		}
	}
}
