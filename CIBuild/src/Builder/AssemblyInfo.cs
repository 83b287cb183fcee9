using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace CI.Build.Builder
{
    /// <summary>
    /// A project's AssemblyInfo source file, whose assembly version attributes take the version
    /// being built.
    /// </summary>
    public class AssemblyInfo
    {
        private static readonly Regex versionAttribute = new Regex(@"(Assembly(?:File)?Version(?:Attribute)?\s*\(\s*"")[^""]*(""\s*\))");

        private string fileName;
        private string text;
        private Encoding encoding;

        private AssemblyInfo(string fileName)
        {
            this.fileName = fileName;
            using (StreamReader reader = new StreamReader(fileName, true))
            {
                text = reader.ReadToEnd();
                encoding = reader.CurrentEncoding;
            }
        }

        /// <summary>
        /// A Visual Studio 2003 project lists its files as Files/Include/File with a RelPath.
        /// Returns null when the project has no AssemblyInfo file.
        /// </summary>
        public static AssemblyInfo LocateVS2003(string projectFile)
        {
            XElement project = XElement.Load(projectFile);
            string relPath = project.Descendants("File")
                .Select(f => (string)f.Attribute("RelPath"))
                .FirstOrDefault(p => p != null && IsAssemblyInfo(p));

            return Open(projectFile, relPath);
        }

        /// <summary>
        /// A Visual Studio 2005 or 2008 (MSBuild) project lists its sources as Compile items.
        /// Returns null when the project has no AssemblyInfo file.
        /// </summary>
        public static AssemblyInfo LocateVS2005(string projectFile)
        {
            XElement project = XElement.Load(projectFile);
            string include = project.Descendants(project.Name.Namespace + "Compile")
                .Select(c => (string)c.Attribute("Include"))
                .FirstOrDefault(p => p != null && IsAssemblyInfo(p));

            return Open(projectFile, include);
        }

        private static bool IsAssemblyInfo(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path.Replace('\\', Path.DirectorySeparatorChar));
            return string.Compare(name, "AssemblyInfo", true) == 0;
        }

        private static AssemblyInfo Open(string projectFile, string relativePath)
        {
            if (relativePath == null)
                return null;

            string path = Path.Combine(Path.GetDirectoryName(projectFile), relativePath.Replace('\\', Path.DirectorySeparatorChar));
            return File.Exists(path) ? new AssemblyInfo(path) : null;
        }

        /// <summary>
        /// Sets AssemblyVersion and AssemblyFileVersion to the version.
        /// </summary>
        public void SetVersion(string version)
        {
            text = versionAttribute.Replace(text, m => m.Groups[1].Value + version + m.Groups[2].Value);
        }

        public void Save()
        {
            File.SetAttributes(fileName, FileAttributes.Normal);
            File.WriteAllText(fileName, text, encoding);
        }
    }
}
