// Stand-in for ASP.NET's SqlMembershipProvider, which needs SQL Server (aspnetdb): users (name,
// e-mail, salted password hash, approved) in the XML file named by the userFile attribute. Only
// the members that the web site and the CI service call do work; the password policy comes
// from the minRequiredPasswordLength and minRequiredNonalphanumericCharacters attributes.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Security;
using System.Xml.Linq;

namespace SignIn
{
	public class XmlMembershipProvider : MembershipProvider
	{
		private string userFile;
		private string applicationName;
		private int minRequiredPasswordLength;
		private int minRequiredNonAlphanumericCharacters;

		/// <summary>
		/// Other attributes are ignored, where SqlMembershipProvider throws on one it does not
		/// know.
		/// </summary>
		public override void Initialize(string name, NameValueCollection config)
		{
			base.Initialize(name, config);
			userFile = UserFile.Resolve(config["userFile"]);
			applicationName = config["applicationName"] ?? "/";
			minRequiredPasswordLength = int.Parse(config["minRequiredPasswordLength"] ?? "7", CultureInfo.InvariantCulture);
			minRequiredNonAlphanumericCharacters = int.Parse(config["minRequiredNonalphanumericCharacters"] ?? "1", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Kept but unused: every application sees the same users, which SqlMembershipProvider
		/// keeps apart by application.
		/// </summary>
		public override string ApplicationName
		{
			get { return applicationName; }
			set { applicationName = value; }
		}

		public override bool EnablePasswordReset { get { return true; } }

		public override bool EnablePasswordRetrieval { get { return false; } }

		public override bool RequiresQuestionAndAnswer { get { return false; } }

		public override bool RequiresUniqueEmail { get { return false; } }

		/// <summary>
		/// Failures are not counted and nobody is locked out, unlike SqlMembershipProvider (by
		/// default five failures in ten minutes).
		/// </summary>
		public override int MaxInvalidPasswordAttempts { get { return int.MaxValue; } }

		public override int PasswordAttemptWindow { get { return 0; } }

		public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Hashed; } }

		public override int MinRequiredPasswordLength { get { return minRequiredPasswordLength; } }

		public override int MinRequiredNonAlphanumericCharacters { get { return minRequiredNonAlphanumericCharacters; } }

		public override string PasswordStrengthRegularExpression { get { return string.Empty; } }

		private bool MeetsPolicy(string password)
		{
			return password != null && password.Length >= minRequiredPasswordLength &&
				password.Count(c => !char.IsLetterOrDigit(c)) >= minRequiredNonAlphanumericCharacters;
		}

		/// <summary>
		/// Every date but the lockout one is the creation date; SqlMembershipProvider tracks last
		/// login and activity.
		/// </summary>
		private MembershipUser ToMembershipUser(XElement user)
		{
			if (user == null)
				return null;
			DateTime created = DateTime.Parse((string)user.Attribute("created"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			string userName = (string)user.Attribute("name");
			return new MembershipUser(Name, userName, userName, (string)user.Attribute("email"), null, null,
				(bool)user.Attribute("approved"), false, created, created, created, created, DateTime.MinValue);
		}

		public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
		{
			if (string.IsNullOrEmpty(username))
			{
				status = MembershipCreateStatus.InvalidUserName;
				return null;
			}
			if (!MeetsPolicy(password))
			{
				status = MembershipCreateStatus.InvalidPassword;
				return null;
			}
			MembershipCreateStatus result = UserFile.Change(userFile, root => {
				if (UserFile.FindUser(root, username) != null)
					return MembershipCreateStatus.DuplicateUserName;
				XElement user = new XElement("user",
					new XAttribute("name", username),
					new XAttribute("email", email ?? string.Empty),
					new XAttribute("approved", isApproved),
					new XAttribute("created", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)));
				UserFile.SetPassword(user, password);
				root.Add(user);
				return MembershipCreateStatus.Success;
			});
			status = result;
			return result == MembershipCreateStatus.Success ? GetUser(username, false) : null;
		}

		public override bool ValidateUser(string username, string password)
		{
			return UserFile.Read(userFile, root => {
				XElement user = UserFile.FindUser(root, username);
				return user != null && (bool)user.Attribute("approved") && password != null && UserFile.CheckPassword(user, password);
			});
		}

		public override MembershipUser GetUser(string username, bool userIsOnline)
		{
			return UserFile.Read(userFile, root => ToMembershipUser(UserFile.FindUser(root, username)));
		}

		/// <summary>
		/// The user's key is the user's name.
		/// </summary>
		public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
		{
			// A key that is not a string gives a null name; SqlMembershipProvider takes a Guid and
			// throws on other types.
			return GetUser(providerUserKey as string, userIsOnline);
		}

		public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
		{
			MembershipUserCollection users = new MembershipUserCollection();
			XElement[] all = UserFile.Read(userFile, root => root.Elements("user").OrderBy(u => (string)u.Attribute("name"), StringComparer.OrdinalIgnoreCase).ToArray());
			foreach (XElement user in all.Skip(pageIndex * pageSize).Take(pageSize))
				users.Add(ToMembershipUser(user));
			totalRecords = all.Length;
			return users;
		}

		public override void UpdateUser(MembershipUser user)
		{
			UserFile.Change(userFile, root => {
				XElement stored = UserFile.FindUser(root, user.UserName);
				if (stored == null)
					throw new ArgumentException("The user was not found.", "user");
				stored.SetAttributeValue("email", user.Email ?? string.Empty);
				stored.SetAttributeValue("approved", user.IsApproved);
				return true;
			});
		}

		public override bool DeleteUser(string username, bool deleteAllRelatedData)
		{
			return UserFile.Change(userFile, root => {
				XElement user = UserFile.FindUser(root, username);
				if (user == null)
					return false;
				user.Remove();
				// Only role memberships go; SqlMembershipProvider also removes the user's profile
				// and personalization data.
				if (deleteAllRelatedData)
				{
					foreach (XElement role in root.Elements("role"))
					{
						XElement member = UserFile.FindMember(role, username);
						if (member != null)
							member.Remove();
					}
				}
				return true;
			});
		}

		public override string ResetPassword(string username, string answer)
		{
			// Drawn again, as the framework's generator does, while request validation would refuse it.
			string password;
			do
				password = Membership.GeneratePassword(Math.Max(minRequiredPasswordLength, 8), minRequiredNonAlphanumericCharacters);
			while (Regex.IsMatch(password, "<[A-Za-z!/?]|&#"));
			UserFile.Change(userFile, root => {
				XElement user = UserFile.FindUser(root, username);
				if (user == null)
					throw new ArgumentException("The user was not found.", "username");
				UserFile.SetPassword(user, password);
				return true;
			});
			return password;
		}

		public override bool ChangePassword(string username, string oldPassword, string newPassword)
		{
			if (!MeetsPolicy(newPassword))
				throw new ArgumentException("The new password does not meet the password policy.", "newPassword");
			return UserFile.Change(userFile, root => {
				XElement user = UserFile.FindUser(root, username);
				if (user == null || oldPassword == null || !UserFile.CheckPassword(user, oldPassword))
					return false;
				UserFile.SetPassword(user, newPassword);
				return true;
			});
		}

		/// <summary>
		/// This and the members below throw, where SqlMembershipProvider works (GetPassword throws
		/// there too while retrieval is off).
		/// </summary>
		public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
		{
			throw new NotSupportedException();
		}

		public override string GetPassword(string username, string answer)
		{
			throw new NotSupportedException();
		}

		public override bool UnlockUser(string userName)
		{
			throw new NotSupportedException();
		}

		public override string GetUserNameByEmail(string email)
		{
			throw new NotSupportedException();
		}

		public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			throw new NotSupportedException();
		}

		public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			throw new NotSupportedException();
		}

		public override int GetNumberOfUsersOnline()
		{
			throw new NotSupportedException();
		}
	}
}
