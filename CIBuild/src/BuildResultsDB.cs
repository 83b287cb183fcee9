/*
 * Stores integration results as indented UTF-8 XML files in a "results" folder under the
 * configured working directory, one file per run. The file name is built from the project id,
 * version and start time. Add writes a result, Find reads back every file whose name starts with a
 * project and version, Get reads the first path Directory.GetFiles lists, and Delete removes the
 * file whose name a result maps to. A file that fails to deserialize is deleted as it is read. One
 * lock object guards both creation of the shared instance and creation of the results folder.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using CI.DAL;
using CI.Build.Properties;
using log4net;
namespace CI.Build
{
    public class BuildResultsDB
    {
        /// <summary>
        /// Created on the first read of Instance.
        /// </summary>
        private static BuildResultsDB instance = null;
        private static readonly ILog log = LogManager.GetLogger
                   (System.Reflection.MethodBase.GetCurrentMethod().Module.Assembly.GetName().Name);
        private static object syncRoot = new object();
        public static BuildResultsDB Instance
        {
            get
            {
                // Double-checked creation: the second test inside the lock makes sure that two
                // threads which both saw null still create only one instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new BuildResultsDB();
                    }
                }
                return instance;
            }
        }
        private string resultsDir = string.Empty;

        public BuildResultsDB() { }

        public string ResultsDir
        {
            get
            {
                // The path is resolved once, on first read; the empty string marks it as not yet
                // resolved.
                if (resultsDir == string.Empty)
                    resultsDir = Path.Combine(Properties.Settings.Default.WorkingDir, "results");

                // Existence is checked on every read, so a results folder removed while running is
                // created again before the path is returned.
                if (!Directory.Exists(resultsDir))
                {
                    lock (syncRoot)
                    {
                        if (!Directory.Exists(resultsDir))
                            Directory.CreateDirectory(resultsDir);
                    }
                }
                return resultsDir;
            }
        }

        private string GetResultFileName(IntegrationHistory result)
        {
            // The time string comes from DateTime.ToString() in the current culture, with colons
            // and slashes replaced by underscores because they cannot appear in file names. Two
            // results with the same project, version and start second map to the same file, so Add
            // overwrites the earlier one and Delete removes it.
            return Path.Combine
                (ResultsDir, string.Format("{0}_{1}_{2}", result.ProjectId, result.Version, UnixDateTime.SecondsToDateTime(result.StartTime).ToString().Replace(':', '_').Replace('/', '_')));
        }

        public void Add(IntegrationHistory result)
        {
            try
            {
                string file = GetResultFileName(result);
                var xs = new XmlSerializer(typeof(IntegrationHistory));
                using (var wr = new XmlTextWriter
                    (file, Encoding.UTF8))
                {
                    wr.Formatting = Formatting.Indented;
                    xs.Serialize(wr, result);
                }
            }
            catch (Exception ex)
            {
                // The error is only logged, so the caller cannot tell that nothing was written.
                if (log.IsErrorEnabled) log.Error("Exception caught when serializing integration results", ex);
            }
        }

        public IntegrationHistory Get()
        {
            var files = Directory.GetFiles(ResultsDir);
            // An empty results folder gives null.
            if (files.Length == 0)
                return null;
            else
                return Get(files[0]);
        }

        private IntegrationHistory Get(string fileName)
        {
            var xs = new XmlSerializer(typeof(IntegrationHistory));
            using (var str = new StreamReader(fileName, Encoding.UTF8))
            {
                IntegrationHistory ih = null;
                try
                {
                    // Any deserialization error falls into the catch below, which leaves ih null.
                    ih = (IntegrationHistory)xs.Deserialize(str);
                }
                catch
                {
                    if (log.IsErrorEnabled) log.ErrorFormat
                        ("can not deserialize integration results file \"{0}\"", fileName);
                    // A file that cannot be deserialized is closed and deleted so it is not
                    // retried; null is returned.
                    str.Close();
                    FileSystem.DeleteFile(fileName);
                }
                return ih;
            }
        }

        public IntegrationHistory[] Find(int projectId, string version)
        {
            try
            {
                var files = Directory.GetFiles(ResultsDir);
                // For project 7 and version "2.0" the key is "7_2.0_".
                var searchKey = String.Format("{0}_{1}_", projectId, version);
                var list = new List<IntegrationHistory>();
                foreach (string f in files)
                {
                    // The key ends with the separator before the start time, so project 1 version
                    // "1" matches no file of version "10" or of project 11.
                    if (Path.GetFileName(f).StartsWith(searchKey))
                    {
                        var result = Get(f);
                        // Unreadable files give null, and by this point they have already been
                        // deleted, so they are left out of the array.
                        if (result != null) list.Add(result);
                    }
                }
                return list.ToArray();
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled) log.Error
                    ("Exception caught when finding project integration results", ex);
                // Any failure, such as the folder being unreadable, gives an empty array rather
                // than null.
                return new IntegrationHistory[] { };
            }
        }

        public void Delete(IntegrationHistory result)
        {
            // The file is found again from the result's own fields, so the project, version and
            // start time must equal those it was added with.
            var file = GetResultFileName(result);
            if (File.Exists(file)) FileSystem.DeleteFile(file);
        }
    }
}
