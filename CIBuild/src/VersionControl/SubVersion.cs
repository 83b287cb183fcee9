/*
 * Brings a local Subversion working copy up to date by running svn.exe as child processes and
 * reading their text or XML output. Checkout first checks that the repository can be reached. It
 * then chooses a fresh checkout, an update or nothing by comparing the working copy's URL and
 * revision with the newest logged revision and by scanning svn status for local changes. Each
 * child process races against abortHandle; if the abort fires first, the process is killed and
 * Checkout returns false. Results go into buildTask: the URL and revision into buildResult, and
 * after a full update the latest log entry into the build output's Modifications element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using CI.Build.VersionControl;

namespace CI.Build.VersionControl
{
    public class SubVersion : VersionControl
    {
        /// <summary>
        /// Holds the URL and revision read from the text output of svn info, along with the raw
        /// output.
        /// </summary>
        private class WorkingCopyInfo
        {
            public string URL { get; set; }
            public string Revision { get; set; }
            public string SvnInfoOutput { get; set; }

            /// <summary>
            /// Scans the output line by line and keeps the text after the "URL: " and "Revision: "
            /// prefixes, so a line "Revision: 780" yields "780". A "Relative URL:" line does not
            /// match, because the prefix must start the line. Returns null when neither prefix
            /// appears, which callers treat as an unreachable repository or a directory that is not
            /// a working copy.
            /// </summary>
            public static WorkingCopyInfo Parse(string svnInfoOutput)
            {
                using (StringReader sr = new StringReader(svnInfoOutput))
                {
                    WorkingCopyInfo wc = new WorkingCopyInfo();
                    wc.SvnInfoOutput = svnInfoOutput;

                    bool found = false;

                    while (true)
                    {
                        string line = sr.ReadLine();
                        if (line == null)
                        {
                            if (found)
                                return wc;

                            return null;
                        }
                        else if (line.StartsWith("URL: "))
                        {
                            wc.URL = line.Substring(5);
                        }
                        else if (line.StartsWith("Revision: "))
                        {
                            wc.Revision = line.Substring(10);
                        }
                        else
                            continue;

                        found = true;
                    }
                }
            }
        }

		private const string svnExe = "svn.exe";

		/// <summary>
		/// Wraps a value in double quotes for a Windows command line. Backslashes are counted and
		/// doubled only before a quote or the closing quote, and each quote gets one extra escaping
		/// backslash. For C:\dir\ the result is "C:\dir\\", so the closing quote stays a delimiter;
		/// a\"b becomes "a\\\"b". Null or empty values come back unchanged, without quotes.
		/// </summary>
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
            // Keeps Subversion's administrative folders out of the collected build output.
            buildTask.outputExcludeMask.Add(".svn");

			bool full = false;
			bool changed = false;

			WorkingCopyInfo wcInfo = null;

			List<string> arguments = new List<string>();
			arguments.Add("info");
			arguments.Add(QuoteArgument(url));
			arguments.Add("--no-auth-cache");
			arguments.Add("--non-interactive");
			if (!string.IsNullOrEmpty(userName))
				arguments.Add(string.Format(" --username {0}", QuoteArgument(userName)));
			if (!string.IsNullOrEmpty(password))
				arguments.Add(string.Format(" --password {0}", QuoteArgument(password)));
			
			Process process = new Process(svnExe, string.Join(" ", arguments.ToArray()));
			process.Start();
			
			// Index 0 is abortHandle, so an abort that fires before the process exits wins the
			// race.
			int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, process.exitHandle });
			if (index == 0)
			{
				process.Kill();
				return false; //abort
			}
			
			// Probing the repository URL first means a wrong URL or wrong credentials fail the
			// build here, before any local files are deleted.
			if (WorkingCopyInfo.Parse(process.StandardOutput) == null)
				throw new ApplicationException("Can not access subversion repository.");

			// An existing directory is asked for its own working copy info; for a folder that is
			// not a working copy Parse returns null, and the project is treated as new below.
			if (System.IO.Directory.Exists(localPath))
			{
				arguments = new List<string>();
				arguments.Add("info");
				arguments.Add("--no-auth-cache");
				arguments.Add("--non-interactive");
				if (!string.IsNullOrEmpty(userName))
					arguments.Add(string.Format(" --username {0}", QuoteArgument(userName)));
				if (!string.IsNullOrEmpty(password))
					arguments.Add(string.Format(" --password {0}", QuoteArgument(password)));
				
				process = new Process(svnExe, string.Join(" ", arguments.ToArray()), localPath);
				process.Start();
				
				index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, process.exitHandle });
				if (index == 0)
				{
					process.Kill();
					return false; //abort
				}
				
				wcInfo = WorkingCopyInfo.Parse(process.StandardOutput);
			}

			if (wcInfo != null)
			{
				if (wcInfo.URL != url)
				{
					//different projects, full update
					FileSystem.DeleteDirectory(localPath);
					System.IO.Directory.CreateDirectory(localPath);
					full = true;
				}
				else
				{
					//get the newest revision that changed the url
					//most fast variant ("abbreviated"), but include a check of having local modifications
					//"-q" means quite. default is svn log -v -r HEAD "url", we need only xml and
					//file lists are unused now, because of "-q"
					arguments = new List<string>();
					arguments.Add(String.Format("log {0}", QuoteArgument(url)));
					// HEAD:1 with --limit 1 returns only the newest log entry that touched the
					// URL, and -q leaves out the changed-path lists.
					arguments.Add("-r HEAD:1 --limit 1");
					arguments.Add("--xml");
					arguments.Add("-q");
					arguments.Add("--no-auth-cache");
					arguments.Add("--non-interactive");
					if (!string.IsNullOrEmpty(userName))
						arguments.Add(string.Format(" --username {0}", QuoteArgument(userName)));
					if (!string.IsNullOrEmpty(password))
						arguments.Add(string.Format(" --password {0}", QuoteArgument(password)));
					
					process = new Process(svnExe, string.Join(" ", arguments.ToArray()), localPath);
					process.Start();
					
					index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, process.exitHandle });
					if (index == 0)
					{
						process.Kill();
						return false; //abort
					}
					
					// A repository revision newer than the checked-out one forces the update. If
					// the XML or either number cannot be parsed, full stays false, and only local
					// modifications can trigger an update.
					try
					{
						XDocument doc = XDocument.Parse(process.StandardOutput);
						string lastRevision = doc.Element("log").Element("logentry").Attribute("revision").Value;
						if (int.Parse(lastRevision) > int.Parse(wcInfo.Revision))
							full = true;
					}
					catch
					{}

					//check if localPath contains local modifications
					process = new Process(svnExe, "status", localPath);
					process.Start();

					index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, process.exitHandle });
					if (index == 0)
					{
						process.Kill();
						return false; //abort
					}

					// Each remaining status line counts as a local change. The first character is
					// the status code and the rest is the path relative to localPath, so "M
					// src\a.cs" yields src\a.cs. Deleting the item lets the later update bring
					// versioned files back from the repository.
					using (StringReader sr = new StringReader(process.StandardOutput))
					{
						while (true)
						{
							string line = sr.ReadLine();
							if (line == null)
								break;
							
							// An external's folder ("X") and the blank and header lines before an
							// external's own status are no local modification.
							if (line.Length == 0 || line.StartsWith("X") || line.StartsWith("Performing status on external item"))
								continue;

							changed = true;
							//delete this file/dir
							string path = line.Substring(1).Trim();
							path = System.IO.Path.Combine(localPath, path);
							if (System.IO.Directory.Exists(path))
								FileSystem.DeleteDirectory(path);
							else
								FileSystem.DeleteFile(path);
						}
					}
				}
			}
			else
			{
				//a project new in this working copy, full update
				if (System.IO.Directory.Exists(localPath))
					FileSystem.DeleteDirectory(localPath);
				System.IO.Directory.CreateDirectory(localPath);
				full = true;
			}

			// wcInfo is non-null here, because every branch where it is null sets full.
			if (!full && !changed)
			{
                buildTask.buildResult.VersionControlUrl = wcInfo.URL;
                buildTask.buildResult.Revision = wcInfo.Revision;

				return false;
			}

            //update working copy
			arguments = new List<string>();
			// A missing or replaced working copy was recreated empty above, so it gets a checkout
			// into "." (the process runs in localPath); otherwise an in-place update is run.
			if (wcInfo == null || wcInfo.URL != url)
				arguments.Add(string.Format("checkout {0} .", QuoteArgument(url)));
			else
				arguments.Add("update");
			arguments.Add("--non-interactive");
			arguments.Add("--no-auth-cache");
			if (!string.IsNullOrEmpty(userName))
				arguments.Add(string.Format(" --username {0}", QuoteArgument(userName)));
			if (!string.IsNullOrEmpty(password))
				arguments.Add(string.Format(" --password {0}", QuoteArgument(password)));
			
			process = new Process(svnExe, string.Join(" ", arguments.ToArray()), localPath);
			process.Start();
			
			index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, process.exitHandle });
			if (index == 0)
			{
				process.Kill();
				return false; //abort
			}

			//get working copy info
			arguments = new List<string>();
			// svn info runs again after the update, so the recorded revision is the one now on
			// disk, not the one read before.
			arguments.Add("info");
			arguments.Add("--no-auth-cache");
			arguments.Add("--non-interactive");
			if (!string.IsNullOrEmpty(userName))
				arguments.Add(string.Format(" --username {0}", QuoteArgument(userName)));
			if (!string.IsNullOrEmpty(password))
				arguments.Add(string.Format(" --password {0}", QuoteArgument(password)));
			
			process = new Process(svnExe, string.Join(" ", arguments.ToArray()), localPath);
			process.Start();
			
			index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, process.exitHandle });
			if (index == 0)
			{
				process.Kill();
				return false; //abort
			}

			wcInfo = WorkingCopyInfo.Parse(process.StandardOutput);

            buildTask.buildResult.VersionControlUrl = wcInfo.URL;
            buildTask.buildResult.Revision = wcInfo.Revision;

			//generate modifications
			//
			//<log>
			//  <logentry revision="780">
			//    <author>...</author>
			//    <date>2006-09-21T10:55:29.333333Z</date>
			//    <paths>
			//      <path action="A">/project/a</path>
			//      <path action="D">/project/b</path>
			//    </paths>
			//    <msg>(MERGE) 763:774</msg>
			//  </logentry>
			//</log>

			arguments = new List<string>();
			arguments.Add(String.Format("log {0}", QuoteArgument(wcInfo.URL)));
			// Asks for the newest log entry at or below the working copy revision, this time with
			// --verbose so the entry lists changed paths.
			arguments.Add(String.Format("-r {0}:1 --limit 1", wcInfo.Revision));
			arguments.Add("--xml");
			arguments.Add("--verbose");
			arguments.Add("--no-auth-cache");
			arguments.Add("--non-interactive");
			if (!string.IsNullOrEmpty(userName))
				arguments.Add(string.Format(" --username {0}", QuoteArgument(userName)));
			if (!string.IsNullOrEmpty(password))
				arguments.Add(string.Format(" --password {0}", QuoteArgument(password)));
			
			process = new Process(svnExe, string.Join(" ", arguments.ToArray()), localPath);
			process.Start();
			
			index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, process.exitHandle });
			if (index == 0)
			{
				process.Kill();
				return false; //abort
			}

			// Only a full update publishes the log entry. Output that is not valid XML is stored
			// as CDATA instead, and if both attempts fail the error is ignored.
			if (full)
			{
				try
				{
					buildTask.buildOutput.Root.Element("VersionControl").Element("Modifications").Add(XElement.Parse(process.StandardOutput));
				}
				catch
				{
					try
					{
						buildTask.buildOutput.Root.Element("VersionControl").Element("Modifications").Add(new XCData(process.StandardOutput));
					}
					catch
					{}
				}
			}

			// A run that only removed local modifications still updated the working copy, but
			// returns false here.
			return full; //send all buildResult
		}
    }
}
