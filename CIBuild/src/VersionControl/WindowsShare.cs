/*
 * Mirrors a directory tree, local or on a network share, into the build's local folder and reports
 * what changed. A snapshot file, CISystemFSInfo.xml in the local folder, records each item's name,
 * type, size and last write time. CheckSourceChanges compares the source tree with the snapshot,
 * updates it in place and collects added, modified and deleted entries. MergeDirectories then
 * copies differing files and removes extra ones, using xcopy for large files and checking abort
 * between items. Afterwards the snapshot is saved and the sorted changes go into the build
 * output's Modifications element.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Linq;

namespace CI.Build.VersionControl
{
    public class WindowsShare : VersionControl
    {
        /// <summary>
        /// Files of 10,000,000 bytes or more go through an xcopy process, which is killed on abort;
        /// smaller ones use File.Copy.
        /// </summary>
        private const int xcopyUseMinimumLength = 10 * 1000 * 1000;
		private const string xcopyExe = "xcopy.exe";

        /// <summary>
        /// Gets one item element per change during CheckSourceChanges; each element's text is later
        /// the sort key.
        /// </summary>
        private XElement modifications = new XElement("Modifications");
		/// <summary>
		/// Set whenever CheckSourceChanges finds any difference; Checkout returns it.
		/// </summary>
		private bool sourceChanged = false;

		/// <summary>
		/// Uses the same Windows quoting as the Subversion class, so a folder path ending in a
		/// backslash becomes "C:\dest\\" and the closing quote is not escaped.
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
			// A file: URI is turned into its local or UNC path; any other string is used directly
			// as a path.
			string sourcePath = url.StartsWith("file:") ? new Uri(url).LocalPath : url;

			XDocument fsInfoDoc = null;
			try
			{
				fsInfoDoc = XDocument.Load(System.IO.Path.Combine(localPath, "CISystemFSInfo.xml"));
			}
			catch
			{
				// A missing or unreadable snapshot starts from an empty root directory, so every
				// source item is reported as added.
				fsInfoDoc = new XDocument(
                    new XElement("item",
                        new XElement("name"),
                        new XElement("type", "directory"),
                        new XElement("size"),
                        new XElement("modified"),
                        new XElement("items")
                    )
				);
			}

			CheckSourceChanges(sourcePath, fsInfoDoc.Root);
			// The merge deletes every destination item that has no source counterpart, the
			// snapshot file included, so the snapshot can only be saved after the merge.
			MergeDirectories(sourcePath, localPath);

			// An aborted merge keeps the old snapshot, so the next run copies the changes again.
			if (!abort)
				fsInfoDoc.Save(System.IO.Path.Combine(localPath, "CISystemFSInfo.xml"));

			// Sorting by text orders entries by full path, so "C:\src\a.txt added" comes before
			// "C:\src\b.txt modified".
			var modificationsOrdered = from m in this.modifications.Elements() orderby m.Value select m;
			buildTask.buildOutput.Root.Element("VersionControl").Element("Modifications").Add(modificationsOrdered);

			buildTask.buildResult.VersionControlUrl = url;

			// Keeps the snapshot file out of the collected build output.
			buildTask.outputExcludeMask.Add("CISystemFSInfo.xml");

			return sourceChanged;
		}

		public override bool Checkout(string localPath, string url, string userName, string password)
		{
			string sourcePath = url.StartsWith("file:") ? new Uri(url).LocalPath : url;
			// For a UNC path, a network session is opened with the given credentials before
			// delegating; the already converted path is passed on.
			if (sourcePath.StartsWith(@"\\"))
			{
				//open connection with the credentials specified
				FileSystem.CreateNetworkSession(sourcePath, userName, password);
			}

			return Checkout(localPath, sourcePath);
		}

        /// <summary>
        /// Walks one source directory against its snapshot element dirInfo, recursing into
        /// subdirectories. Items are matched by name. A type change is recorded as deleted plus
        /// added and the snapshot entry is rewritten in place, while files are compared by stored
        /// size and last write time.
        /// </summary>
        private void CheckSourceChanges(string sourcePath, XElement dirInfo)
		{
			//check existing items
			System.IO.FileSystemInfo[] sourceItems = new System.IO.DirectoryInfo(sourcePath).GetFileSystemInfos();
			foreach (System.IO.FileSystemInfo sourceItem in sourceItems)
			{
				//find dest item
                XElement destInfo = dirInfo.Element("items").Elements().Where(i => i.Element("name").Value == sourceItem.Name).SingleOrDefault();
				if (destInfo == null)
				{
					//new item
					modifications.Add(new XElement("item", string.Format("{0} added", sourceItem.FullName)));
					sourceChanged = true;

					// A new entry stores size and time for a file, while a directory gets an empty
					// items element that the recursive call fills.
					destInfo = new XElement("item",
                        new XElement("name", sourceItem.Name),
                        new XElement("type", sourceItem is System.IO.FileInfo ? "file" : "directory"),
                        new XElement("size", sourceItem is System.IO.FileInfo ? (sourceItem as System.IO.FileInfo).Length : (long?)null),
                        new XElement("modified", sourceItem is System.IO.FileInfo ? (sourceItem as System.IO.FileInfo).LastWriteTime : (DateTime?)null),
                        sourceItem is System.IO.DirectoryInfo ? new XElement("items") : null
                    );
					dirInfo.Element("items").Add(destInfo);

					if (sourceItem is System.IO.DirectoryInfo)
						CheckSourceChanges(sourceItem.FullName, destInfo);
				}
				else
				{
					if (destInfo.Element("type").Value == "file" &&
						sourceItem is System.IO.DirectoryInfo)
					{
						//dest was a file, now it is a directory
						modifications.Add(new XElement("item", string.Format("{0} deleted", sourceItem.FullName)));
						modifications.Add(new XElement("item", string.Format("{0} added", sourceItem.FullName)));
						sourceChanged = true;

						destInfo.Element("type").SetValue("directory");
						destInfo.Element("size").SetValue(string.Empty);
						destInfo.Element("modified").SetValue(string.Empty);
						// The entry needs an items element before the recursion, since the
						// recursive call reads it and adds to it.
						destInfo.Add(new XElement("items"));
						CheckSourceChanges(sourceItem.FullName, destInfo);
					}
					else if (destInfo.Element("type").Value == "directory" &&
						sourceItem is System.IO.FileInfo)
					{
						//dest was a directory, now it is a file
						modifications.Add(new XElement("item", string.Format("{0} deleted", sourceItem.FullName)));
						modifications.Add(new XElement("item", string.Format("{0} added", sourceItem.FullName)));
						sourceChanged = true;

						destInfo.Element("type").SetValue("file");
						destInfo.Element("size").SetValue((sourceItem as System.IO.FileInfo).Length);
						destInfo.Element("modified").SetValue((sourceItem as System.IO.FileInfo).LastWriteTime);
						destInfo.Element("items").Remove();
					}
					else if (destInfo.Element("type").Value == "file" &&
						sourceItem is System.IO.FileInfo)
					{
						// Either a different length or a different last write time counts as a
						// change, so a file rewritten with the same length but a new time is still
						// reported as modified.
						bool fileChanged = long.Parse(destInfo.Element("size").Value) != (sourceItem as System.IO.FileInfo).Length;
						fileChanged |= DateTime.Parse(destInfo.Element("modified").Value) != sourceItem.LastWriteTime;

						if (fileChanged)
						{
							sourceChanged = true;
							modifications.Add(new XElement("item", string.Format("{0} modified", sourceItem.FullName)));
							destInfo.Element("size").SetValue((sourceItem as System.IO.FileInfo).Length);
							destInfo.Element("modified").SetValue((sourceItem as System.IO.FileInfo).LastWriteTime);
						}
					}
					else
					{
						//both directories
						CheckSourceChanges(sourceItem.FullName, destInfo);
					}
				}
			}

			//check old items
			foreach (XElement destInfo in dirInfo.Element("items").Elements().ToList())
			{
				//find source item
				var sourceInfo = sourceItems.Where(i => i.Name == destInfo.Element("name").Value).SingleOrDefault();
				// Snapshot entries with no matching source item are reported deleted and dropped
				// from the snapshot. The loop iterates a ToList copy, because entries are removed
				// while it runs.
				if (sourceInfo == null)
				{
                    string path = System.IO.Path.Combine(sourcePath, destInfo.Element("name").Value);
					modifications.Add(new XElement("item", string.Format("{0} deleted", path)));
					sourceChanged = true;
					destInfo.Remove();

					if (System.IO.File.Exists(path))
						FileSystem.DeleteFile(path);
					else if (System.IO.Directory.Exists(path))
						FileSystem.DeleteDirectory(path);
				}
			}
		}

		/// <summary>
		/// Makes destPath match sourcePath: missing items are copied, files that differ in length
		/// or last write time are copied again, a type change replaces the destination item, and
		/// leftover destination items are deleted. It compares the real destination files, not the
		/// snapshot.
		/// </summary>
		private void MergeDirectories(string sourcePath, string destPath)
		{
			if (!System.IO.Directory.Exists(destPath))
				System.IO.Directory.CreateDirectory(destPath);

			System.IO.DirectoryInfo sourceDirInfo = new System.IO.DirectoryInfo(sourcePath);
			System.IO.FileSystemInfo[] destItems = new System.IO.DirectoryInfo(destPath).GetFileSystemInfos();
            List<System.IO.FileSystemInfo> mergedItems = new List<System.IO.FileSystemInfo>();

			foreach (System.IO.FileSystemInfo sourceItem in sourceDirInfo.GetFileSystemInfos())
			{
				// On abort it returns before the cleanup loop, leaving extra destination items in
				// place.
				if (abort)
					return;

				System.IO.FileSystemInfo destItem = destItems.Where(fsi => fsi.Name == sourceItem.Name).SingleOrDefault();
                if (destItem != null)
                {
                    mergedItems.Add(destItem);

                    if (sourceItem is System.IO.FileInfo && destItem is System.IO.FileInfo)
                    {
                        if ((sourceItem as System.IO.FileInfo).LastWriteTime != (destItem as System.IO.FileInfo).LastWriteTime ||
                            (sourceItem as System.IO.FileInfo).Length != (destItem as System.IO.FileInfo).Length)
                        {
                            CopyFile(sourceItem as System.IO.FileInfo, System.IO.Path.Combine(destPath, sourceItem.Name));
                        }
                    }
                    else if (sourceItem is System.IO.DirectoryInfo && destItem is System.IO.DirectoryInfo)
                    {
                        MergeDirectories(sourceItem.FullName, System.IO.Path.Combine(destPath, sourceItem.Name));
                    }
                    else if (sourceItem is System.IO.DirectoryInfo && destItem is System.IO.FileInfo)
                    {
                        FileSystem.DeleteFile(destItem.FullName);

                        MergeDirectories(sourceItem.FullName, System.IO.Path.Combine(destPath, sourceItem.Name));
                    }
                    else
                    {
                        FileSystem.DeleteDirectory(destItem.FullName);

                        CopyFile(sourceItem as System.IO.FileInfo, System.IO.Path.Combine(destPath, sourceItem.Name));
                    }
                }
                else
                {
                    if (sourceItem is System.IO.FileInfo)
                    {
                        CopyFile(sourceItem as System.IO.FileInfo, System.IO.Path.Combine(destPath, sourceItem.Name));
                    }
                    else
                    {
                        MergeDirectories(sourceItem.FullName, System.IO.Path.Combine(destPath, sourceItem.Name));
                    }
                }
			}

            // Except compares by object identity here: mergedItems holds the same instances taken
            // from destItems, so exactly the unmatched ones remain.
            var otherItems = destItems.Except(mergedItems); //old items which should be deleted
            foreach (System.IO.FileSystemInfo destItem in otherItems)
            {
                if (destItem is System.IO.FileInfo)
                {
                    FileSystem.DeleteFile(destItem.FullName);
                }
                else
                {
                    FileSystem.DeleteDirectory(destItem.FullName);
                }
            }
		}

		/// <summary>
		/// Small files are copied with File.Copy after any existing target is removed, since
		/// File.Copy without the overwrite flag fails when the target exists.
		/// </summary>
		private void CopyFile(System.IO.FileInfo sourceItem, string destFileName)
		{
			if (sourceItem.Length < xcopyUseMinimumLength)
			{
				if (System.IO.File.Exists(destFileName))
					System.IO.File.Delete(destFileName);

				System.IO.File.Copy(sourceItem.FullName, destFileName);
			}
			else
			{
				//copy large file with xcopy

				string destPath = System.IO.Path.GetDirectoryName(destFileName);
				// The destination is given as a folder ending in a separator, so xcopy copies into
				// it under the source file's name; callers always pass that name as the
				// destination.
				if (!destPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
					destPath += System.IO.Path.DirectorySeparatorChar;

				// /Q suppresses file names in the output, /K keeps attributes and /Y overwrites
				// without asking; the process runs in the source file's folder.
				Process process = new Process(xcopyExe, String.Format("{0} {1} /Q /K /Y", QuoteArgument(sourceItem.FullName), QuoteArgument(destPath)), sourceItem.DirectoryName);
				process.Start();

				int index = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, process.exitHandle });
				// If abort fires first, xcopy is killed and any partly written target is deleted.
				if (index == 0)
				{
					process.Kill();
					
					//remove file
					if (System.IO.File.Exists(destFileName))
						System.IO.File.Delete(destFileName);
				}
			}
		}
    }
}
