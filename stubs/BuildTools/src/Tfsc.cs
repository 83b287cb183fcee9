// Stand-in for tfsc.exe, the command-line client that gets an item of a Team Foundation Server
// into a local folder; no such server can be had. The server is a folder here (the -s: URL,
// file:// or a path) whose subfolders are the $/ item paths. tfsc gets the item into the -l:
// folder and prints <tfsc> with the changeset <id> (the latest write time of the item's files and
// folders in Unix seconds, so that a deletion moves it on too), <date>, <commitedBy>, <note> and
// the <items> that the get added, edited or deleted; the server folder's .workspaces keeps what
// each workspace (-w:) got. An error goes to standard error with exit code 1.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BuildTools
{
	public static class Tfsc
	{
		public static int Run(string[] args)
		{
			string server = Program.Option(args, "-s:");
			string item = Program.Option(args, "-i:");
			string localPath = Program.Option(args, "-l:");
			string user = Program.Option(args, "-u:");
			if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(item) || !item.StartsWith("$") || string.IsNullOrEmpty(localPath))
			{
				Console.Error.WriteLine("Usage: tfsc -s:<server> -i:<$/item> -l:<local folder> -w:<workspace> -u:<user> -p:<password>");
				return 1;
			}

			string serverPath = server.StartsWith("file:") ? new Uri(server).LocalPath : server;
			string itemPath = Path.Combine(serverPath, Program.LocalPath(item.Substring(1)).TrimStart(Path.DirectorySeparatorChar));
			if (!Directory.Exists(itemPath))
			{
				Console.Error.WriteLine("TF14019: The item {0} could not be found on {1}.", item, server);
				return 1;
			}

			// The server's .workspaces is no part of any item, though the folder of the item $/ holds
			// it. It is made before the item's times are read, so that making it moves no changeset on.
			string workspaces = Path.Combine(serverPath, ".workspaces");
			Directory.CreateDirectory(workspaces);
			Func<string, bool> ofItem = path => !(path + Path.DirectorySeparatorChar).StartsWith(workspaces + Path.DirectorySeparatorChar);
			string[] files = Directory.GetFiles(itemPath, "*", SearchOption.AllDirectories).Where(ofItem).ToArray();
			string itemPrefix = item.TrimEnd('/') + "/";

			Directory.CreateDirectory(localPath);
			XElement items = new XElement("items");
			DateTime latest = DateTime.MinValue;

			foreach (string file in files)
			{
				string relative = file.Substring(itemPath.Length).TrimStart(Path.DirectorySeparatorChar);
				string local = Path.Combine(localPath, relative);
				DateTime written = File.GetLastWriteTimeUtc(file);
				if (written > latest)
					latest = written;

				// Mono sets a write time to the microsecond: times less than a millisecond apart are equal.
				string change = !File.Exists(local) ? "Add" :
					Math.Abs((File.GetLastWriteTimeUtc(local) - written).TotalMilliseconds) >= 1 || new FileInfo(local).Length != new FileInfo(file).Length ? "Edit" : null;
				if (change == null)
					continue;

				Directory.CreateDirectory(Path.GetDirectoryName(local));
				File.Copy(file, local, true);
				File.SetLastWriteTimeUtc(local, written);
				items.Add(Item(itemPrefix + relative.Replace(Path.DirectorySeparatorChar, '/'), change));
			}

			foreach (string folder in Directory.GetDirectories(itemPath, "*", SearchOption.AllDirectories).Where(ofItem).Concat(new[] { itemPath }))
				if (Directory.GetLastWriteTimeUtc(folder) > latest)
					latest = Directory.GetLastWriteTimeUtc(folder);

			// The server keeps the files each workspace got, so a file gone from the item is
			// deleted from the local folder, and files the build made there stay.
			string workspaceFile = Path.Combine(workspaces, (Program.Option(args, "-w:") ?? "default") + ".txt");
			string[] got = File.Exists(workspaceFile) ? File.ReadAllLines(workspaceFile) : new string[0];
			foreach (string relative in got.Where(r => !File.Exists(Path.Combine(itemPath, r))))
			{
				if (File.Exists(Path.Combine(localPath, relative)))
					File.Delete(Path.Combine(localPath, relative));
				items.Add(Item(itemPrefix + relative.Replace(Path.DirectorySeparatorChar, '/'), "Delete"));
			}
			File.WriteAllLines(workspaceFile, files.Select(f => f.Substring(itemPath.Length).TrimStart(Path.DirectorySeparatorChar)).ToArray());

			long id = latest == DateTime.MinValue ? 0 : (long)(latest - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			Console.WriteLine(new XElement("tfsc",
				new XElement("id", id),
				new XElement("date", (latest == DateTime.MinValue ? DateTime.UtcNow : latest).ToString(CultureInfo.InvariantCulture)),
				new XElement("commitedBy", string.IsNullOrEmpty(user) ? Environment.UserName : user),
				new XElement("note", string.Empty),
				items).ToString());
			return 0;
		}

		private static XElement Item(string path, string type)
		{
			return new XElement("item", new XElement("name", path), new XElement("type", type));
		}
	}
}
