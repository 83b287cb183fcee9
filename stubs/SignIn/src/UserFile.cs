// Stand-in for ASP.NET's SQL Server membership and role store (aspnetdb), which needs SQL
// Server: the one XML file that keeps the users and roles, named by the providers' userFile
// attribute (relative to the program's folder, or absolute).
//
//   <signIn>
//     <user name="admin" email="" approved="true" created="..." salt="..." hash="..." />
//     <role name="Administrators"><member name="admin" /></role>
//   </signIn>
using System;
using System.Configuration.Provider;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace SignIn
{
	internal static class UserFile
	{
		private static readonly object syncRoot = new object();

		public static string Resolve(string userFile)
		{
			if (string.IsNullOrEmpty(userFile))
				throw new ProviderException("The userFile attribute is missing.");
			return Path.IsPathRooted(userFile) ? userFile : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, userFile);
		}

		public static T Read<T>(string path, Func<XElement, T> read)
		{
			lock (syncRoot)
				return read(Load(path));
		}

		/// <summary>
		/// Loads the file, applies the change and writes it back through a temporary file, so
		/// another program reading it sees the old or the new content.
		/// </summary>
		public static T Change<T>(string path, Func<XElement, T> change)
		{
			lock (syncRoot)
			{
				XElement root = Load(path);
				T result = change(root);
				string temp = path + ".tmp";
				root.Save(temp);
				if (File.Exists(path))
					File.Replace(temp, path, null);
				else
					File.Move(temp, path);
				return result;
			}
		}

		private static XElement Load(string path)
		{
			return File.Exists(path) ? XDocument.Load(path).Root : new XElement("signIn");
		}

		public static XElement FindUser(XElement root, string userName)
		{
			return root.Elements("user").FirstOrDefault(u => Same((string)u.Attribute("name"), userName));
		}

		public static XElement FindRole(XElement root, string roleName)
		{
			return root.Elements("role").FirstOrDefault(r => Same((string)r.Attribute("name"), roleName));
		}

		public static XElement FindMember(XElement role, string userName)
		{
			return role.Elements("member").FirstOrDefault(m => Same((string)m.Attribute("name"), userName));
		}

		/// <summary>
		/// Names are compared without regard to case, as aspnetdb compares its lowered names.
		/// </summary>
		public static bool Same(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public static void SetPassword(XElement user, string password)
		{
			byte[] salt = new byte[16];
			using (var random = RandomNumberGenerator.Create())
				random.GetBytes(salt);
			user.SetAttributeValue("salt", Convert.ToBase64String(salt));
			user.SetAttributeValue("hash", Hash(salt, password));
		}

		public static bool CheckPassword(XElement user, string password)
		{
			return (string)user.Attribute("hash") == Hash(Convert.FromBase64String((string)user.Attribute("salt")), password);
		}

		private static string Hash(byte[] salt, string password)
		{
			using (var sha = SHA256.Create())
				return Convert.ToBase64String(sha.ComputeHash(salt.Concat(Encoding.UTF8.GetBytes(password)).ToArray()));
		}
	}
}
