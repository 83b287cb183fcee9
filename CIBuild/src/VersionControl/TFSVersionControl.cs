/*
 * Gets sources from Team Foundation Server by running tfsc.exe once in localPath, passing server,
 * item path, local path, a per-project workspace name and credentials. The tool's standard output
 * is read as an XML element whose id child becomes the recorded revision, and the whole element is
 * added to the build output's Modifications. Checkout reports a change when there was no earlier
 * integration or when the revision differs from the last one.
 */
using CI.DAL;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using CI.Build.VersionControl;

namespace CI.Build.VersionControl
{
	public class TFSVersionControl : VersionControl
	{
		private static string tfscExe = "tfsc.exe";
		private bool sourceChanged = false;

		private static string QuoteArgument(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			StringBuilder sb = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char ch in value)
			{
				if (ch == '\\')
				{
					backslashes++;
					continue;
				}
				if (ch == '"')
					sb.Append('\\', backslashes * 2 + 1);
				else
					sb.Append('\\', backslashes);
				backslashes = 0;
				sb.Append(ch);
			}
			sb.Append('\\', backslashes * 2);
			sb.Append('"');
			return sb.ToString();
		}

		public override bool Checkout(string localPath, string url)
		{
			return Checkout(localPath, url, string.Empty, string.Empty);
		}

		public override bool Checkout(string localPath, string url, string userName, string password)
		{
			// The url must contain '$': everything before the first '$' is the server address, and
			// the rest, starting at '$', is the item path. Without '$', IndexOf gives -1 and
			// Substring throws.
			int i = url.IndexOf('$');
            string tfsServerUrl = url.Substring(0, i);
            string tfsItemPath = url.Substring(i);

			List<string> arguments = new List<string>();
			arguments.Add(QuoteArgument(String.Format("-s:{0}", tfsServerUrl)));
			arguments.Add(QuoteArgument(String.Format("-i:{0}", tfsItemPath)));
			arguments.Add(QuoteArgument(String.Format("-l:{0}", localPath)));
			// The workspace name joins "CISystem", the project name and its id, so each project
			// gets its own workspace.
			arguments.Add(QuoteArgument(String.Format("-w:{0}_{1}_{2}", "CISystem", buildTask.project.Name, buildTask.project.ProjectId)));
			arguments.Add(QuoteArgument(String.Format("-u:{0}", userName)));
			// Each switch is quoted together with its value, so an empty password is still passed,
			// as "-p:".
			arguments.Add(QuoteArgument(String.Format("-p:{0}", password)));

			System.IO.Directory.CreateDirectory(localPath);
			Process process = new Process(tfscExe, String.Join(" ", arguments.ToArray()), localPath);
			process.Start();

			int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, process.exitHandle });
			if (index == 0)
			{
				process.Kill();
				return false; //abort
			}

			// A nonzero exit code fails the build with the tool's error text.
			if (process.ExitCode != 0)
			{
				throw new ApplicationException(process.StandardError);
			}

			XElement modificationsXml = null;
			try
			{
				modificationsXml = XElement.Parse(process.StandardOutput);
				
				buildTask.buildResult.VersionControlUrl = url;
				buildTask.buildResult.Revision = modificationsXml.Element("id").Value;
				buildTask.buildOutput.Root.Element("VersionControl").Element("Modifications").Add(modificationsXml);
			}
			catch
			{
				// If the output is not XML, it is kept as CDATA and the revision stays unset, so
				// only a missing last integration can then count as a change.
				try
				{
					buildTask.buildOutput.Root.Element("VersionControl").Element("Modifications").Add(new XCData(process.StandardOutput));
				}
				catch
				{}
			}

			if (buildTask.lastIntegration == null ||
				(!String.IsNullOrEmpty(buildTask.buildResult.Revision) && buildTask.buildResult.Revision != buildTask.lastIntegration.Revision))
				sourceChanged = true;
			
			return sourceChanged;
		}
	}
}
