/*
 * Rewrites XML configuration files in place from setup arguments. Each public entry point comes in
 * a pair: the string[] overload pulls the -f: file path and the -p1: to -p9: values out of the
 * argument list, then hands them to a typed overload. That overload loads the file with XDocument,
 * changes connection strings, settings or mail attributes, and saves the file back over the same
 * path. SQL connection strings are built with SqlConnectionStringBuilder and use integrated
 * security whenever no user name is given. The web variant also creates an IIS virtual directory
 * after saving, and RemoveIISVDir removes it by the same fixed name.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Data.SqlClient;

namespace CI.ConfigurationHelper
{
    /// <summary>
    /// Holds no fields, so every call reads the target file afresh and calls can come in any order.
    /// An exception thrown before a Save call leaves the XML file as it was.
    /// </summary>
    public class ConfigurationHelper
    {
        /// <summary>
        /// Strips one pair of surrounding double quotes, as in "C:\Program Files\x" giving
        /// C:\Program Files\x. A missing option (null) is given back as it is. A lone quote
        /// character counts as both start and end, so Substring(1, -1) throws on it.
        /// </summary>
        static string UnQuote(string s)
        {
            // "\"\"" has length 2 and gives Substring(1, 0), an empty string, which the later
            // IsNullOrEmpty checks treat like a missing option.
            if (s != null && s.StartsWith("\"") && s.EndsWith("\""))
                return s.Substring(1, s.Length - 2);
            else
                return s;
        }

        public void ConfigureCISystem(string[] args)
        {
            // Each option is found by its prefix, and the rest of the argument is its value.
            // SingleOrDefault throws if the same prefix appears twice and gives null if it is
            // missing. A missing -f: then makes XDocument.Load throw.
            string xmlFilePath = args.Where(a => a.StartsWith("-f:")).Select(a => a.Substring(3)).SingleOrDefault();
            xmlFilePath = UnQuote(xmlFilePath);
            // Only the file path is unquoted here; the other values are taken as given, quotes
            // included, so a quoted server name reaches the connection string with its quotes.
            string datasource = args.Where(a => a.StartsWith("-p1:")).Select(a => a.Substring(4)).SingleOrDefault();
            string dbUserName = args.Where(a => a.StartsWith("-p2:")).Select(a => a.Substring(4)).SingleOrDefault();
            string dbPassword = args.Where(a => a.StartsWith("-p3:")).Select(a => a.Substring(4)).SingleOrDefault();
            string cdKey = args.Where(a => a.StartsWith("-p4:")).Select(a => a.Substring(4)).SingleOrDefault();
            // Boolean.Parse throws on a null value, so unlike the other options -p5: must be
            // present; it accepts true or false in any letter case.
            bool resetHash = Boolean.Parse(args.Where(a => a.StartsWith("-p5:")).Select(a => a.Substring(4)).SingleOrDefault());
            ConfigureCISystem(xmlFilePath, datasource, dbUserName, dbPassword, cdKey, resetHash);
        }
        /// <summary>
        /// The two connection strings and the CISystem.hash file are touched only when a data
        /// source is given; the cdKey setting is changed independently of that.
        /// </summary>
        public void ConfigureCISystem(string xmlFilePath, string datasource, string dbUserName, string dbPassword, string cdKey, bool resetHash)
        {
            XDocument doc = XDocument.Load(xmlFilePath);
            FileStream fs;
            byte[] b;
            int i;
            // This lookup runs even when no data source is given, so the file needs a
            // connectionStrings element whose add entries all carry a name attribute; two
            // LocalSqlServer entries make SingleOrDefault throw.
            var localSqlServerConnectionString = doc.Root.Element("connectionStrings").Elements("add").Where(cs => cs.Attribute("name").Value == "LocalSqlServer").SingleOrDefault();
            if (!string.IsNullOrEmpty(datasource))
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
                sb.DataSource = datasource;
                sb.InitialCatalog = "aspnetdb";
                sb.ConnectTimeout = 30;
                // A user name switches to SQL authentication; the password is copied as given,
                // even if it is missing.
                if (!string.IsNullOrEmpty(dbUserName))
                {
                    sb.IntegratedSecurity = false;
                    sb.UserID = dbUserName;
                    sb.Password = dbPassword;
                }
                else
                    sb.IntegratedSecurity = true;
                // If no LocalSqlServer entry exists, the lookup above gave null and this
                // assignment throws a NullReferenceException.
                localSqlServerConnectionString.Attribute("connectionString").Value = sb.ToString();
                var ciSystemConnectionString = doc.Root.Element("connectionStrings").Elements("add").Where(cs => cs.Attribute("name").Value == "CI.DAL.Properties.Settings.CISystemConnectionString").SingleOrDefault();
                // The same builder is reused with only the catalog changed, so both strings share
                // server, credentials and timeout and differ only in Initial Catalog (aspnetdb
                // versus CISystem).
                sb.InitialCatalog = "CISystem";
                ciSystemConnectionString.Attribute("connectionString").Value = sb.ToString();
                // resetHash has effect only inside the data-source branch; with an empty -p1: the
                // hash file is left alone even when -p5:true is passed.
                if (resetHash)
                {
                    // The current local time is formatted with the invariant culture, so the bytes
                    // do not depend on the machine's regional settings.
                    b = Encoding.UTF8.GetBytes(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    for (i = 0; i < b.Length; i++)
                    {
                        // XOR with the same constant is its own inverse, so applying this loop
                        // again to the file's bytes gives back the time text.
                        b[i] = (byte)(b[i] ^ 87);
                    }
                    // The file sits in the same folder as the XML file, and FileMode.Create
                    // replaces any earlier content.
                    using (fs = new FileStream(Path.Combine(Path.GetDirectoryName(xmlFilePath), "CISystem.hash"), FileMode.Create))
                    {
                        fs.Write(b, 0, b.Length);
                        fs.Flush();
                    }
                }
            }
            if (!string.IsNullOrEmpty(cdKey))
            {
                // FirstOrDefault is used here where the other lookups use SingleOrDefault, so a
                // duplicate cdKey setting takes the first one instead of throwing; a missing one
                // gives null, and the next line then throws.
                var setting = doc.Root.Element("applicationSettings").Element("License.Properties.Settings").Elements("setting").Where(a => a.Attribute("name").Value == "cdKey").Select(a => a.Element("value")).FirstOrDefault();
                setting.Value = cdKey;
            }
            // The XML is written only after all edits succeed, which is why the hash file above
            // can be replaced even when this save is never reached.
            doc.Save(xmlFilePath);
        }
        public void ConfigureCreateDatabase(string[] args)
        {
            string xmlFilePath = args.Where(a => a.StartsWith("-f:")).Select(a => a.Substring(3)).SingleOrDefault();
            xmlFilePath = UnQuote(xmlFilePath);
            string datasource = args.Where(a => a.StartsWith("-p1:")).Select(a => a.Substring(4)).SingleOrDefault();
            string dbUserName = args.Where(a => a.StartsWith("-p2:")).Select(a => a.Substring(4)).SingleOrDefault();
            string dbPassword = args.Where(a => a.StartsWith("-p3:")).Select(a => a.Substring(4)).SingleOrDefault();
            ConfigureCreateDatabase(xmlFilePath, datasource, dbUserName, dbPassword);
        }
        /// <summary>
        /// Only the CISystem connection string is rewritten, and unlike the other methods there is
        /// no data-source check, so the value passed is always written into the builder.
        /// </summary>
        public void ConfigureCreateDatabase(string xmlFilePath, string datasource, string dbUserName, string dbPassword)
        {
            XDocument doc = XDocument.Load(xmlFilePath);
            var ciSystemConnectionString = doc.Root.Element("connectionStrings").Elements("add").Where(cs => cs.Attribute("name").Value == "CI.DAL.Properties.Settings.CISystemConnectionString").SingleOrDefault();
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.DataSource = datasource;
            sb.InitialCatalog = "CISystem";
            sb.ConnectTimeout = 30;
            if (!string.IsNullOrEmpty(dbUserName))
            {
                sb.IntegratedSecurity = false;
                sb.UserID = dbUserName;
                sb.Password = dbPassword;
            }
            else
                sb.IntegratedSecurity = true;
            ciSystemConnectionString.Attribute("connectionString").Value = sb.ToString();
            doc.Save(xmlFilePath);
        }
        public void ConfigureCISystemWeb(string[] args)
        {
            string xmlFilePath = args.Where(a => a.StartsWith("-f:")).Select(a => a.Substring(3)).SingleOrDefault();
            xmlFilePath = UnQuote(xmlFilePath);
            string datasource = args.Where(a => a.StartsWith("-p1:")).Select(a => a.Substring(4)).SingleOrDefault();
            string dbUserName = args.Where(a => a.StartsWith("-p2:")).Select(a => a.Substring(4)).SingleOrDefault();
            string dbPassword = args.Where(a => a.StartsWith("-p3:")).Select(a => a.Substring(4)).SingleOrDefault();
            string cisystemServerName = args.Where(a => a.StartsWith("-p4:")).Select(a => a.Substring(4)).SingleOrDefault();
            string smtpServer = args.Where(a => a.StartsWith("-p5:")).Select(a => a.Substring(4)).SingleOrDefault();
            string smtpUserName = args.Where(a => a.StartsWith("-p6:")).Select(a => a.Substring(4)).SingleOrDefault();
            string smtpPassword = args.Where(a => a.StartsWith("-p7:")).Select(a => a.Substring(4)).SingleOrDefault();
            string filesPath = args.Where(a => a.StartsWith("-p8:")).Select(a => a.Substring(4)).SingleOrDefault();
            filesPath = UnQuote(filesPath);
            string cdKey = args.Where(a => a.StartsWith("-p9:")).Select(a => a.Substring(4)).SingleOrDefault();
            // Called from the command line, the virtual directory is always created.
            ConfigureCISystemWeb(xmlFilePath, datasource, dbUserName, dbPassword, cisystemServerName, smtpServer, smtpUserName, smtpPassword, filesPath, cdKey, true);
        }
        /// <summary>
        /// Each block runs only when its key option is non-empty, and the IIS step runs after the
        /// save.
        /// </summary>
        public void ConfigureCISystemWeb(string xmlFilePath, string datasource, string dbUserName, string dbPassword, string cisystemServerName, string smtpServer, string smtpUserName, string smtpPassword, string filesPath, string cdKey, bool createVDir)
        {
            XDocument doc = XDocument.Load(xmlFilePath);
            if (!string.IsNullOrEmpty(datasource))
            {
                var localSqlServerConnectionString = doc.Root.Element("connectionStrings").Elements("add").Where(cs => cs.Attribute("name").Value == "LocalSqlServer").SingleOrDefault();
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
                sb.DataSource = datasource;
                sb.InitialCatalog = "aspnetdb";
                sb.ConnectTimeout = 30;
                if (!string.IsNullOrEmpty(dbUserName))
                {
                    sb.IntegratedSecurity = false;
                    sb.UserID = dbUserName;
                    sb.Password = dbPassword;
                }
                else
                    sb.IntegratedSecurity = true;
                localSqlServerConnectionString.Attribute("connectionString").Value = sb.ToString();
                // As in ConfigureCISystem, one builder yields both strings, changing only the
                // catalog.
                var ciSystemConnectionString = doc.Root.Element("connectionStrings").Elements("add").Where(cs => cs.Attribute("name").Value == "CI.DAL.Properties.Settings.CISystemConnectionString").SingleOrDefault();
                sb.InitialCatalog = "CISystem";
                ciSystemConnectionString.Attribute("connectionString").Value = sb.ToString();
            }
            if (!string.IsNullOrEmpty(cisystemServerName))
            {
                var setting = doc.Root.Element("appSettings").Elements("add").Where(a => a.Attribute("key").Value == "CISystemServerUrl").SingleOrDefault();
                setting.Attribute("value").Value = string.Format("net.tcp://{0}:25600/CISystem/CISystemWCF", cisystemServerName);
            }
            if (!string.IsNullOrEmpty(smtpServer))
            {
                // Each Element call must find its element; a missing system.net, mailSettings,
                // smtp or network element gives null, and the next line throws.
                var network = doc.Root.Element("system.net").Element("mailSettings").Element("smtp").Element("network");
                network.Attribute("host").Value = smtpServer;
                // Setting an XAttribute value to null throws, so giving -p5: without -p6: or -p7:
                // fails here, and the file stays unsaved.
                network.Attribute("userName").Value = smtpUserName;
                network.Attribute("password").Value = smtpPassword;
            }
            if (!string.IsNullOrEmpty(cdKey))
            {
                var setting = doc.Root.Element("applicationSettings").Element("License.Properties.Settings").Elements("setting").Where(a => a.Attribute("name").Value == "cdKey").Select(a => a.Element("value")).FirstOrDefault();
                setting.Value = cdKey;
            }
            doc.Save(xmlFilePath);
            // The XML is already saved, so a failure while creating the virtual directory leaves
            // the configuration changes in place; filesPath may be null if -p8: was not given.
            if (createVDir)
                IIS.CreateVDirAsApplication("easyCIS", filesPath);
        }
        public void ConfigureBuildServer(string[] args)
        {
            string xmlFilePath = args.Where(a => a.StartsWith("-f:")).Select(a => a.Substring(3)).SingleOrDefault();
            xmlFilePath = UnQuote(xmlFilePath);
            string workdir = args.Where(a => a.StartsWith("-p1:")).Select(a => a.Substring(4)).SingleOrDefault();
            string artifactdir = args.Where(a => a.StartsWith("-p2:")).Select(a => a.Substring(4)).SingleOrDefault();
            string nunitdir = args.Where(a => a.StartsWith("-p3:")).Select(a => a.Substring(4)).SingleOrDefault();
            nunitdir = UnQuote(nunitdir);
            string cisystemServerName = args.Where(a => a.StartsWith("-p4:")).Select(a => a.Substring(4)).SingleOrDefault();
            string nantdir = args.Where(a => a.StartsWith("-p5:")).Select(a => a.Substring(4)).SingleOrDefault();
            nantdir = UnQuote(nantdir);
            string cdKey = args.Where(a => a.StartsWith("-p6:")).Select(a => a.Substring(4)).SingleOrDefault();
            ConfigureBuildServer(xmlFilePath, workdir, artifactdir, nunitdir, cisystemServerName, nantdir, cdKey);
        }
        /// <summary>
        /// Every value sits under CI.Build.Properties.Settings; each one is written only when
        /// given, and a missing setting name makes its value assignment throw.
        /// </summary>
        public void ConfigureBuildServer(string xmlFilePath, string workdir, string artifactdir, string nunitdir, string cisystemServerName, string nantdir, string cdKey)
        {
            XDocument doc = XDocument.Load(xmlFilePath);
            if (!string.IsNullOrEmpty(workdir))
            {
                var setting = doc.Root.Element("applicationSettings").Element("CI.Build.Properties.Settings").Elements("setting").Where(s => s.Attribute("name").Value == "WorkingDir").SingleOrDefault();
                setting.Element("value").Value = workdir;
            }
            if (!string.IsNullOrEmpty(artifactdir))
            {
                var setting = doc.Root.Element("applicationSettings").Element("CI.Build.Properties.Settings").Elements("setting").Where(s => s.Attribute("name").Value == "ArtifactDir").SingleOrDefault();
                setting.Element("value").Value = artifactdir;
            }
            if (!string.IsNullOrEmpty(nunitdir))
            {
                var setting = doc.Root.Element("applicationSettings").Element("CI.Build.Properties.Settings").Elements("setting").Where(s => s.Attribute("name").Value == "NUnitInstallationDir").SingleOrDefault();
                setting.Element("value").Value = nunitdir;
            }
            if (!string.IsNullOrEmpty(cisystemServerName))
            {
                var setting = doc.Root.Element("applicationSettings").Element("CI.Build.Properties.Settings").Elements("setting").Where(s => s.Attribute("name").Value == "CISystemServerUrl").SingleOrDefault();
                // One server name fills two URLs that differ only in port: 25600 for this one and
                // 25610 for the streaming URL below.
                setting.Element("value").Value = string.Format("net.tcp://{0}:25600/CISystem/CISystemWCF", cisystemServerName);
                var settingStream = doc.Root.Element("applicationSettings").Element("CI.Build.Properties.Settings").Elements("setting").Where(s => s.Attribute("name").Value == "CISystemServerStreamingUrl").SingleOrDefault();
                settingStream.Element("value").Value = string.Format("net.tcp://{0}:25610/CISystem/CISystemWCF", cisystemServerName);
            }
            if (!string.IsNullOrEmpty(nantdir))
            {
                var setting = doc.Root.Element("applicationSettings").Element("CI.Build.Properties.Settings").Elements("setting").Where(s => s.Attribute("name").Value == "NAntInstallationDir").SingleOrDefault();
                setting.Element("value").Value = nantdir;
            }
            if (!string.IsNullOrEmpty(cdKey))
            {
                var setting = doc.Root.Element("applicationSettings").Element("License.Properties.Settings").Elements("setting").Where(a => a.Attribute("name").Value == "cdKey").Select(a => a.Element("value")).FirstOrDefault();
                setting.Value = cdKey;
            }
            doc.Save(xmlFilePath);
        }
        public void RemoveIISVDir()
        {
            // Uses the same fixed name that ConfigureCISystemWeb passes when it creates the
            // directory.
            IIS.RemoveVDir("easyCIS");
        }
    }
}
