/*
 * Provides the build's file operations: placeholder-aware path resolution, filtered recursive
 * copy, file search, forced delete, zip packing and unpacking, per-path mutex locks and network
 * sessions for UNC paths. Copy, FindFile, ZipDirectory and UnzipDirectory each create a
 * short-lived instance whose constructor starts a background watcher thread; when the caller's
 * abort handle fires, the watcher sets the abort flag, which the recursive internal methods poll
 * between entries. Each of these entry points sets finishHandle in a finally block, so the watcher
 * ends once the work returns or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CI.DAL;
 

namespace CI.Build
{
    /// <summary>
    /// Filesystem class. Util function to create, copy, remove files and folders
    /// </summary>
    public class FileSystem
    {
        /// <summary>
        /// The watcher thread waits on the constructor argument; Copy and FindFile also store that
        /// handle here.
        /// </summary>
        internal EventWaitHandle abortHandle; // parent wait handle
        /// <summary>
        /// Written by the watcher thread and read by the copy, search and zip loops, hence
        /// volatile.
        /// </summary>
        public volatile bool abort = false; // interrupt operation if true
        /// <summary>
        /// Set by each public static entry point once its work returns or throws, so the watcher
        /// thread stops waiting and exits.
        /// </summary>
        internal EventWaitHandle finishHandle = new EventWaitHandle(false, EventResetMode.AutoReset); // breaks finish thread if operation was completed

        /// <summary>
        /// WaitAny returns 0 when abortHandle is signalled before finishHandle, which marks the
        /// operation aborted; index 1 ends the thread quietly. If WaitAny throws, for example on a
        /// null abortHandle, the operation is treated as aborted too. As a background thread, a
        /// watcher still waiting does not keep the process alive.
        /// </summary>
        internal FileSystem(EventWaitHandle abortHandle)
        {
            new Thread(new ThreadStart(delegate()
            {
                try
                {
                    int id = WaitHandle.WaitAny(new WaitHandle[] { abortHandle, finishHandle });                    
                    if (id == 0)
                        abort = true;
                }
                catch
                {
                    abort = true;
                }
            }))
            {
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// (char)0 means not yet computed; the getter fills it in on first use.
        /// </summary>
        private static char wrongDirectorySeparatorChar = (char)0;
        private static char WrongDirectorySeparatorChar
        {
            get
            {
                // The wrong separator is whichever of '/' and '\' the platform does not use, so on
                // Windows forward slashes get rewritten to backslashes.
                if (wrongDirectorySeparatorChar == (char)0)
                {
                    if (Path.DirectorySeparatorChar == '/')
                        wrongDirectorySeparatorChar = '\\';
                    else
                        wrongDirectorySeparatorChar = '/';
                }

                return wrongDirectorySeparatorChar;
            }
        }

        // synchronize access to local filesystem
        private static object syncRoot = new object();
        /// <summary>
        /// Creates one Mutex per path on first use, then blocks until it is owned; the dictionary
        /// is read and changed only under its lock, and the wait is outside it.
        /// </summary>
        public static void Lock(string path)
        {            
            Mutex mutex;
            lock (fsLocks)
            {
                if (!fsLocks.ContainsKey(path))
                    fsLocks.Add(path, new Mutex());
                mutex = fsLocks[path];
            }

            mutex.WaitOne();
        }

        /// <summary>
        /// Releases the mutex for path if Lock ever created one and keeps it in the dictionary for
        /// later Lock calls. A Mutex may only be released by the thread that owns it, so call this
        /// on the thread that called Lock.
        /// </summary>
        public static void UnLock(string path)
        {
            lock (fsLocks)
            {
                if (fsLocks.ContainsKey(path))
                    fsLocks[path].ReleaseMutex();
            }
        }

        /// <summary>
        /// Keys use the default case-sensitive string comparison, so paths differing only in case
        /// get separate mutexes.
        /// </summary>
        private static Dictionary<string, Mutex> fsLocks = new Dictionary<string, Mutex>();
        private static Dictionary<string, Regex> regexCache = new Dictionary<string, Regex>();

        /// <summary>
        /// Reduces the path to its root, so \\server\share\sub becomes \\server\share, and runs net
        /// use on it with the quoted user name and password, blocking until the process's exit
        /// handle is signalled.
        /// </summary>
        public static void CreateNetworkSession(string path, string userName, string password)
        {
            path = Path.GetPathRoot(path);

            // if path has spaces, wrap it in quotes
            if (path.Contains(' '))
            {
                path = string.Format("\"{0}\"", path);
            }

            Process p = new Process("net", string.Format("use {0} /user:{1} {2}", path, QuoteArgument(userName), QuoteArgument(password)));
            p.Start();

            p.exitHandle.WaitOne();
        }

        /// <summary>
        /// Quotes a value for a Windows command line: runs of backslashes before a quote or the end
        /// of the string are doubled and each quote becomes \", so a"b\ becomes "a\"b\\". Null or
        /// empty input yields an empty, unquoted string.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value ?? string.Empty;

            return "\"" + Regex.Replace(value, @"(\\*)(""|\z)", m => m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Value.Length > 0 ? "\\\"" : string.Empty)) + "\"";
        }

        /// <summary>
        /// Resolve possible relative path
        /// </summary>
        public static string ResolveRelativePath(string root, string path)
        {
            // convert into local fs directory separator char
            path = path.Replace(WrongDirectorySeparatorChar, Path.DirectorySeparatorChar);

            // remove .\
            if (path.StartsWith("." + Path.DirectorySeparatorChar))
                path = path.Substring(2);


            // An empty or "." path means the root itself; otherwise Path.Combine appends it, or
            // returns it unchanged when already rooted. Example on Windows: root C:\w and ./src/x
            // give src\x and then C:\w\src\x.
            if (path == string.Empty || path == ".")
                path = root;
            else
                path = Path.Combine(root, path);

            return path;
        }

        /// <summary>
        /// {version} is replaced anywhere, while {workdir} and {artifactdir} are recognised only as
        /// a prefix and choose the base directory; other relative paths are combined with root and
        /// rooted paths are returned as they are. Because {version} is replaced before the empty
        /// check, a path of just {version} with an empty version resolves to root.
        /// </summary>
        public static string ResolveRelativePath(string path, string root, string workDir, string artifactDir, string version)
        {
            // convert into local fs directory separator char
            path = path.Replace(WrongDirectorySeparatorChar, Path.DirectorySeparatorChar);

            // remove .\
            if (path.StartsWith("." + Path.DirectorySeparatorChar))
                path = path.Substring(2);

            // detect version
            path = path.Replace("{version}", version);

            if (path == string.Empty || path == ".")
                path = root;
            else if (path.StartsWith("{workdir}"))
            {
                path = path.Replace("{workdir}", string.Empty);
                // The leading separator is removed because Path.Combine treats \bin as rooted and
                // would drop workDir. Example: {workdir}/bin/{version} with version 1.2 becomes
                // bin\1.2 under workDir; the {artifactdir} branch works the same way.
                if (path.StartsWith(Path.DirectorySeparatorChar.ToString()))
                    path = path.Substring(1);

                path = Path.Combine(workDir, path);
            }
            else if (path.StartsWith("{artifactdir}"))
            {
                path = path.Replace("{artifactdir}", string.Empty);
                if (path.StartsWith(Path.DirectorySeparatorChar.ToString()))
                    path = path.Substring(1);

                path = Path.Combine(artifactDir, path);
            }
            else if(!Path.IsPathRooted(path))
                path = Path.Combine(root, path);

            return path;
        }

        public static void Copy(string sourcePath, string destPath, EventWaitHandle abortHandle)
        {
            // inlude all files
            Copy(sourcePath, destPath, new string[] { "*" }.ToList(), new List<string>(), abortHandle);
        }

        /// <summary>
        /// Opens a network session with the same credentials for the source, the destination, or
        /// both when they are UNC paths, before the filtered copy runs.
        /// </summary>
        public static void Copy(string sourcePath, string destPath, List<string> includeMask, List<string> excludeMask, string userName, string password, EventWaitHandle abortHandle)
        {
            // if remote working host, make copy from it
            if (sourcePath.StartsWith(@"\\"))
                CreateNetworkSession(sourcePath, userName, password);

            if (destPath.StartsWith(@"\\"))
                CreateNetworkSession(destPath, userName, password);

            Copy(sourcePath, destPath, includeMask, excludeMask, abortHandle);
        }

        /// <summary>
        /// Each call gets its own instance, so its abort flag and watcher thread belong to this
        /// copy alone.
        /// </summary>
        public static void Copy(string sourcePath, string destPath, List<string> includeMask, List<string> excludeMask, EventWaitHandle abortHandle)
        {
            FileSystem fs = new FileSystem(abortHandle);
            fs.abortHandle = abortHandle;

            // finishHandle is set even when copying throws, so the watcher thread always ends.
            try
            {
                fs.CopyInternal(sourcePath, destPath, includeMask, excludeMask);
            }
            finally
            {
                fs.finishHandle.Set();
            }
        }

        /// <summary>
        /// Recursively copies the entries that pass the masks, overwriting existing files.
        /// Directories are tested against the masks by their own name too, so with include mask
        /// *.dll a subdirectory named bin is neither copied nor descended into, and an excluded
        /// directory name skips its whole subtree. An abort breaks only the current level; each
        /// enclosing level stops at its next entry.
        /// </summary>
        private void CopyInternal(string sourcePath, string destPath, List<string> includeMask, List<string> excludeMask)
        {
            DirectoryInfo di = new DirectoryInfo(sourcePath);
            bool dirCreated = false;
            foreach (FileSystemInfo fsi in di.GetFileSystemInfos())
            {
                if (abort)
                    break;

                if (!IsInMask(fsi, excludeMask) && IsInMask(fsi, includeMask))
                {
                    // create directory only if we have something in it
                    if (!dirCreated && !Directory.Exists(destPath))
                    {
                        Directory.CreateDirectory(destPath);
                        dirCreated = true;
                    }

                    if (fsi is FileInfo)
                        File.Copy(fsi.FullName, Path.Combine(destPath, fsi.Name), true);
                    else
                        CopyInternal(fsi.FullName, Path.Combine(destPath, fsi.Name), includeMask, excludeMask);
                }
            }
        }

        /// <summary>
        /// Searches depth-first, checking a directory's files before its subdirectories, and
        /// returns the full path of the first file matching name, which may hold wildcards. Returns
        /// an empty string when nothing matches, the directory is missing or the search is aborted.
        /// </summary>
        public static string FindFile(string path, string name, EventWaitHandle abortHandle)
        {
            FileSystem fs = new FileSystem(abortHandle);
            fs.abortHandle = abortHandle;

            try
            {
                return fs.FindFileInternal(path, new List<string>() { name });
            }
            finally
            {
                fs.finishHandle.Set();
            }
        }

        private string FindFileInternal(string path, List<string> mask)
        {
            if (!Directory.Exists(path))
                return string.Empty;

            DirectoryInfo di = new DirectoryInfo(path);

            foreach (FileInfo fi in di.GetFiles())
            {
                if (abort)
                    return string.Empty;

                if (IsInMask(fi, mask))
                    return fi.FullName;
            }

            foreach (DirectoryInfo subDirectory in di.GetDirectories())
            {
                if (abort)
                    return string.Empty;

                string result = FindFileInternal(subDirectory.FullName, mask);

                if (result != string.Empty)
                    return result;
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Returns true on the first filter the item passes and false for an empty mask. A filter
        /// with a directory part, such as C:\src\obj\*.pdb, requires C:\src\obj to start the item's
        /// full path, or for a file its parent's path, ignoring case; a directory meeting that
        /// prefix passes whatever the name part is. A filter whose only separator is its first
        /// character is checked by name alone.
        /// </summary>
        private bool IsInMask(FileSystemInfo item, List<string> mask)
        {
            foreach (string filter in mask)
            {
                // filter by directories
                string path;
                string nameFilter = filter;
                int dirSeparatorIndex = filter.LastIndexOf(Path.DirectorySeparatorChar);
                if (dirSeparatorIndex != -1)
                {
                    path = filter.Substring(0, dirSeparatorIndex);
                    nameFilter = filter.Substring(dirSeparatorIndex + 1);

                    if (path != string.Empty)
                    {
                        if (item is DirectoryInfo)
                        {
                            if (PathIsSubdir(path, item.FullName))
                                return true;
                            else
                                continue;
                        }
                        else
                        {
                            if (!PathIsSubdir(path, (item is DirectoryInfo) ? item.FullName : Path.GetDirectoryName(item.FullName)))
                                continue;
                        }
                    }
                }

                // Wildcards become a case-insensitive regex anchored at both ends, so *.dll does not
                // match a.dll.config. The cache is shared by all instances under its lock.
                if (nameFilter == "*")
                    return true;

                if (nameFilter.Contains('*') || nameFilter.Contains('?'))
                {
                    Regex regEx;
                    lock (regexCache)
                    {
                        if (regexCache.ContainsKey(nameFilter))
                            regEx = regexCache[nameFilter];
                        else
                        {
                            // Only '.' is escaped; '*' becomes '.*' and '?' a single '.', so *.dll
                            // yields ^.*\.dll$, which also matches A.DLL.
                            regEx = new Regex("^" + nameFilter.Replace(".", @"\.").Replace("*", ".*").Replace('?', '.') + "$", RegexOptions.IgnoreCase);
                            regexCache.Add(nameFilter, regEx);
                        }
                    }

                    if (regEx.IsMatch(item.Name))
                        return true;
                }
                else if (string.Compare(nameFilter, item.Name, true) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if given path lies within baseDir
        /// </summary>
        private bool PathIsSubdir(string baseDir, string path)
        {
            return path.StartsWith(baseDir, true, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void DeleteFile(string path)
        {
            DeleteFileInternal(path);
        }

        public static void DeleteFile(string path, string userName, string password)
        {
            if (path.StartsWith(@"\\"))
                CreateNetworkSession(path, userName, password);

            DeleteFileInternal(path);
        }

        /// <summary>
        /// Attributes are reset to Normal first because File.Delete fails on read-only files.
        /// </summary>
        private static void DeleteFileInternal(string path)
        {
            FileInfo fi = new FileInfo(path);
            fi.Attributes = FileAttributes.Normal;

            File.Delete(path);
        }

        public static void DeleteDirectory(string path)
        {
            DeleteDirectoryInternal(path);
        }

        public static void DeleteDirectory(string path, string userName, string password)
        {
            if (path.StartsWith(@"\\"))
                CreateNetworkSession(path, userName, password);

            DeleteDirectoryInternal(path);
        }

        /// <summary>
        /// Clears attributes on every entry, recursing into subdirectories, which the recursive
        /// call then deletes; the final recursive Directory.Delete removes this directory and its
        /// remaining files.
        /// </summary>
        private static void DeleteDirectoryInternal(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            foreach (FileSystemInfo fsi in di.GetFileSystemInfos())
            {
                fsi.Attributes = FileAttributes.Normal;

                if (fsi is DirectoryInfo)
                    DeleteDirectoryInternal(fsi.FullName);
            }

            Directory.Delete(path, true);
        }

        /// <summary>
        /// GetFileSystemInfos throws when the directory does not exist, so a missing path is not
        /// reported as empty.
        /// </summary>
        public static bool IsDirectoryEmpty(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            if (di.GetFileSystemInfos().Count() == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Pack directory to specified zip file
        /// </summary>
        public static void ZipDirectory(string path, string outputPath, EventWaitHandle abortHandle)
        {
            if (!Directory.Exists(path))
                throw new ArgumentException("Path does not exist.");

            FileSystem fs = new FileSystem(abortHandle);
            try
            {
                fs.ZipDirectoryInternal(path, outputPath);
            }
            finally
            {
                fs.finishHandle.Set();
            }
        }

        /// <summary>
        /// Creates the output's parent directory if needed; FileMode.Create overwrites an existing
        /// archive. After an abort the partly written package is closed by the using block and then
        /// deleted.
        /// </summary>
        private void ZipDirectoryInternal(string path, string outputPath)
        {
            if (!Directory.Exists(Path.GetDirectoryName(outputPath)))
                Directory.CreateDirectory(Path.GetDirectoryName(outputPath));

            using (Package zip = System.IO.Packaging.Package.Open(outputPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                DirectoryInfo di = new DirectoryInfo(path);
                ZipDirectoryRecursive(di, "/", zip);
            }

            if (abort && File.Exists(outputPath))
                File.Delete(outputPath);
        }

        /// <summary>
        /// Each file becomes a package part named by its relative path, built by appending the
        /// directory name and '/' per level: C:\src\sub\a.txt packed from C:\src becomes part
        /// /sub/a.txt. Parts get an empty content type and normal compression.
        /// </summary>
        private void ZipDirectoryRecursive(DirectoryInfo directory, string path, Package zip)
        {
            foreach (FileSystemInfo fsi in directory.GetFileSystemInfos())
            {
                if (abort)
                    break;

                // if file, put it into zip file
                if (fsi is FileInfo)
                {
                    Uri partUri = PackUriHelper.CreatePartUri(new Uri(path + fsi.Name, UriKind.Relative));
                    PackagePart part = zip.CreatePart(partUri, string.Empty, CompressionOption.Normal);
                    using (FileStream fs = new FileStream(fsi.FullName, FileMode.Open, FileAccess.Read))
                    {
                        using (Stream dst = part.GetStream())
                            StreamExtension.Copy(fs, dst);
                    }
                }
                else
                    ZipDirectoryRecursive(fsi as DirectoryInfo, String.Format("{0}{1}/", path, fsi.Name), zip);
            }
        }

        /// <summary>
        /// Unpack/unzip specified zip file to specified folder
        /// </summary>
        public static void UnzipDirectory(string zipFileName, string outputPath, EventWaitHandle abortHandle)
        {
            if (!File.Exists(zipFileName))
                throw new ArgumentException("Zip file does not exist.");

            FileSystem fs = new FileSystem(abortHandle);
            try
            {
                fs.UnzipDirectoryInternal(zipFileName, outputPath);
            }
            finally
            {
                fs.finishHandle.Set();
            }
        }

        /// <summary>
        /// Writes each package part under outputPath by its URI with the leading '/' removed, so
        /// part /sub/a.txt lands at outputPath\sub\a.txt. An abort returns at the next part and
        /// leaves the files already written.
        /// </summary>
        public void UnzipDirectoryInternal(string zipFileName, string outputPath)
        {
            if (!Directory.Exists(outputPath))
                Directory.CreateDirectory(outputPath);

            string basePath = Path.GetFullPath(outputPath);
            // The trailing separator keeps the prefix test from accepting a sibling such as out2
            // when extracting into out.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            using (Package zip = System.IO.Packaging.Package.Open(zipFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {                                
                foreach (PackagePart part in zip.GetParts())
                {
                    if (abort)
                        return;

                    using (Stream source = part.GetStream())
                    {
                        string path = part.Uri.ToString();
                        if (path.StartsWith("/"))
                            path = path.Substring(1);

                        string targetPath = Path.GetFullPath(Path.Combine(outputPath, path));
                        // A part whose resolved full path leaves the output directory stops
                        // extraction with InvalidDataException; parts written earlier remain.
                        if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                            throw new InvalidDataException(string.Format("Zip entry {0} lies outside the output directory.", part.Uri));

                        source.Save(targetPath);
                    }
                }
            }
        }

        public static string GetWorkDir(Project project)
        {
            // The directory name joins project name and id, so project Web with id 7 maps to
            // Web_ID7 under the configured working directory.
            return Path.Combine(Properties.Settings.Default.WorkingDir, string.Format("{0}_ID{1}", project.Name, project.ProjectId));
        }

        public static string GetBaseArtifactDir(Project project)
        {
            return Path.Combine(Properties.Settings.Default.ArtifactDir, string.Format("{0}_ID{1}", project.Name, project.ProjectId));
        }

        public static string GetZippedArtifactDir(Project project)
        {
            // Zipped artifacts live in the CurrentZipped subdirectory of the project's base
            // artifact directory.
            return Path.Combine(GetBaseArtifactDir(project), "CurrentZipped");
        }
    }
}
