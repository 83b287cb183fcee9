/*
 * Reads solution text into a Solution that holds the first non-empty line as format, plus a
 * Project for each line that starts with "Project" and matches the project pattern, keeping its
 * name, project file path and guid. Lines after the first one starting with "Global" are not
 * parsed for projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace CI.Build.Builder.VS
{
    public class Solution
    {
        public class Project
        {
            public string name;
            public string projectFile;
            public string guid;
            public bool IsWebBased { get { return projectFile.StartsWith("http://"); } }
            public string WebBasedProjectFile { get { return new Uri(projectFile).LocalPath.Split('/').Last(); } }
        }

        public string format;
        public string guid;
        public List<Project> projects = new List<Project>();

        public static Solution Load(string fileName)
        {
            string solText = File.ReadAllText(fileName);
            return Parse(solText);
        }

        public static Solution Parse(string text)
        {
            StringReader reader = new StringReader(text);
            Solution solution = new Solution();

            string line = reader.ReadLine();
            if (line == null) return null;
            // Only one leading empty line is skipped before the format line is taken.
            if (line == string.Empty) line = reader.ReadLine();
            solution.format = line;

            bool inGlobal = false;
            while ((line = reader.ReadLine()) != null)
            {
                if (inGlobal)
                { if (line.StartsWith("EndGlobal")) inGlobal = true; }
                else
                {
                    if (line.StartsWith("Project"))
                        ParseProjectLine(solution, line);
                    else if (line.StartsWith("Global"))
                        inGlobal = true;
                }
            }

            return solution;
        }

        private static void ParseProjectLine(Solution solution, string line)
        {
            // \x22 is a double quote; for Project("{A}") = "Lib", "Lib\Lib.csproj", "{B}" the
            // groups are A, Lib, Lib\Lib.csproj and B.
            Regex re = new Regex(@"Project\(\x22{(.*)}\x22\) = \x22(.*)\x22, \x22(.*)\x22, \x22{(.*)}\x22");
            Match m = re.Match(line);
            if (m.Success)
            {
                // Each matched line overwrites this, so it ends up holding the first guid of the
                // last matched project line.
                solution.guid = m.Groups[1].Value;

                Project p = new Project();
                p.name = m.Groups[2].Value;
                p.projectFile = m.Groups[3].Value;
                p.guid = m.Groups[4].Value;

                solution.projects.Add(p);
            }
        }
    }
}
