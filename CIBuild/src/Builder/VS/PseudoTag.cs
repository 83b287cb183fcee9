/*
 * Parses brace-delimited text into a tree of PseudoTag nodes. Each node is a name line, a "{"
 * line, then lines that are either "key" = "value" attributes or child names followed by their own
 * braced block, and it closes with "}". Parse returns null for any truncated or malformed input.
 * VdProject.Load parses a file this way and maps the name of each child of the top-level
 * "Configurations" node to its OutputFilename attribute, with a leading "8:" removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace CI.Build.Builder.VS
{
    public class PseudoTag
    {
        /// <summary>
        /// A line counts as a block marker only when its trimmed text is exactly one of these.
        /// </summary>
        const string openingTag = "{";
        const string closingTag = "}";

        public PseudoTag(string name)
            : this()
        {
            this.Name = name;
        }

        public PseudoTag()
        {
            Name = string.Empty;
            Attributes = new Dictionary<string, string>();
        }

        public string Name { get; set; }
        /// <summary>
        /// Stays null until the first child is read, so readers must test for null.
        /// </summary>
        public List<PseudoTag> Children { get; set; }
        public Dictionary<string, string> Attributes { get; set; }

        public static PseudoTag Parse(string s)
        {
            using (StringReader reader = new StringReader(s))
            {
                return Parse(reader, null);
            }
        }

        /// <summary>
        /// Recursive calls pass a child name that has already been read; a null or empty name makes
        /// the first line the name.
        /// </summary>
        private static PseudoTag Parse(StringReader reader, string name)
        {
            string line;
            if (String.IsNullOrEmpty(name))
            {
                line = reader.ReadLine();
                if (line == null) return null;
                // Quotes are removed, so the line "Configurations" in quotes becomes
                // Configurations.
                name = line.Trim().Replace("\"", String.Empty);
            }

            PseudoTag tag = new PseudoTag(name);

            string openingRead = reader.ReadLine();
            if (openingRead == null || openingRead.Trim() != openingTag) return null;

            Regex attrRegex = new Regex(@"^""(.*)"" = ""(.*)""");

            while (true)
            {
                string s = reader.ReadLine();
                if (s == null) return null;
                s = s.Trim();

                // A second "{" where a child name or attribute is expected makes the whole parse
                // fail.
                if (s == openingTag)
                    return null;

                if (s == closingTag)
                    return tag;

                // A line with no '=' is taken as a child name, and its block is read recursively
                // from the same reader.
                if (!s.Contains("="))
                {
                    if (tag.Children == null)
                        tag.Children = new List<PseudoTag>();

                    // A failed child fails the parent, so null reaches the top-level caller.
                    PseudoTag newTag = Parse(reader, s.Replace("\"", string.Empty));
                    if (newTag == null) return null;
                    tag.Children.Add(newTag);
                }
                else
                {
                    // For "OutputFilename" = "8:Setup.msi" the groups are OutputFilename and
                    // 8:Setup.msi; lines containing '=' that do not match are ignored.
                    Match m = attrRegex.Match(s);
                    if (m.Success)
                        tag.Attributes.Add(m.Groups[1].Value, m.Groups[2].Value);
                }
            }
        }
    }

    public class VdProject : PseudoTag
    {
        /// <summary>
        /// Key - configuration name
        /// Value - file name with extension
        /// </summary>
        public Dictionary<string, string> configurationOutputs = new Dictionary<string, string>();

        public static VdProject Load (string fileName)
        {
            string vdprojText = File.ReadAllText(fileName);
            PseudoTag tag = PseudoTag.Parse(vdprojText);
            if (tag == null) return null;

            VdProject project = new VdProject();
            project.Name = tag.Name;
            project.Attributes = tag.Attributes;
            project.Children = tag.Children;

            PseudoTag configurationNode = project.Children.Where((c) => { return c.Name == "Configurations"; }).FirstOrDefault();
            if (configurationNode == null || configurationNode.Children == null) return project;
            foreach (PseudoTag t in configurationNode.Children)
            {
                if (t.Attributes.ContainsKey("OutputFilename"))
                {
                    string outputFilename = t.Attributes["OutputFilename"];
                    // For example "8:Release\Setup.msi" becomes "Release\Setup.msi".
                    outputFilename = outputFilename.StartsWith("8:") ? outputFilename.Substring(2) : outputFilename;
                    project.configurationOutputs.Add(t.Name, outputFilename);
                }
            }

            return project;
        }
    }
}
