// Stand-in for ASP.NET's SqlRoleProvider, which needs SQL Server (aspnetdb): roles and their
// members in the XML file named by the userFile attribute, the same file as the membership
// provider's. Only the members that the web site calls do work.
using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Linq;
using System.Web.Security;
using System.Xml.Linq;

namespace SignIn
{
	public class XmlRoleProvider : RoleProvider
	{
		private string userFile;
		private string applicationName;

		public override void Initialize(string name, NameValueCollection config)
		{
			// Attributes other than userFile and applicationName are ignored, where
			// SqlRoleProvider throws on unknown ones.
			base.Initialize(name, config);
			userFile = UserFile.Resolve(config["userFile"]);
			applicationName = config["applicationName"] ?? "/";
		}

		/// <summary>
		/// Kept but unused: roles are shared by every application, which SqlRoleProvider keeps
		/// apart by application.
		/// </summary>
		public override string ApplicationName
		{
			get { return applicationName; }
			set { applicationName = value; }
		}

		public override bool RoleExists(string roleName)
		{
			return UserFile.Read(userFile, root => UserFile.FindRole(root, roleName) != null);
		}

		public override void CreateRole(string roleName)
		{
			UserFile.Change(userFile, root => {
				if (UserFile.FindRole(root, roleName) != null)
					throw new ProviderException(string.Format("The role {0} already exists.", roleName));
				root.Add(new XElement("role", new XAttribute("name", roleName)));
				return true;
			});
		}

		public override void AddUsersToRoles(string[] usernames, string[] roleNames)
		{
			UserFile.Change(userFile, root => {
				foreach (string roleName in roleNames)
				{
					XElement role = UserFile.FindRole(root, roleName);
					if (role == null)
						throw new ProviderException(string.Format("The role {0} was not found.", roleName));
					foreach (string userName in usernames)
					{
						if (UserFile.FindUser(root, userName) == null)
							throw new ProviderException(string.Format("The user {0} was not found.", userName));
						if (UserFile.FindMember(role, userName) != null)
							throw new ProviderException(string.Format("The user {0} is already in role {1}.", userName, roleName));
						role.Add(new XElement("member", new XAttribute("name", userName)));
					}
				}
				return true;
			});
		}

		public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
		{
			UserFile.Change(userFile, root => {
				foreach (string roleName in roleNames)
				{
					XElement role = UserFile.FindRole(root, roleName);
					if (role == null)
						throw new ProviderException(string.Format("The role {0} was not found.", roleName));
					foreach (string userName in usernames)
					{
						XElement member = UserFile.FindMember(role, userName);
						if (member == null)
							throw new ProviderException(string.Format("The user {0} is not in role {1}.", userName, roleName));
						member.Remove();
					}
				}
				return true;
			});
		}

		public override bool IsUserInRole(string username, string roleName)
		{
			return UserFile.Read(userFile, root => {
				XElement role = UserFile.FindRole(root, roleName);
				return role != null && UserFile.FindMember(role, username) != null;
			});
		}

		public override string[] GetUsersInRole(string roleName)
		{
			return UserFile.Read(userFile, root => {
				XElement role = UserFile.FindRole(root, roleName);
				if (role == null)
					throw new ProviderException(string.Format("The role {0} was not found.", roleName));
				return role.Elements("member").Select(m => (string)m.Attribute("name")).ToArray();
			});
		}

		/// <summary>
		/// Called by the role manager for the signed-in user of a page.
		/// </summary>
		public override string[] GetRolesForUser(string username)
		{
			return UserFile.Read(userFile, root => root.Elements("role")
				.Where(r => UserFile.FindMember(r, username) != null)
				.Select(r => (string)r.Attribute("name")).ToArray());
		}

		/// <summary>
		/// This and the two members below throw NotSupportedException, where SqlRoleProvider
		/// implements them.
		/// </summary>
		public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
		{
			throw new NotSupportedException();
		}

		public override string[] GetAllRoles()
		{
			throw new NotSupportedException();
		}

		public override string[] FindUsersInRole(string roleName, string usernameToMatch)
		{
			throw new NotSupportedException();
		}
	}
}
