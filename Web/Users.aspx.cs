/*
 * Administrators manage membership accounts and their four roles on one page, which shows either a
 * list of users or one user's edit form. The user being edited comes from the query string on
 * first load and is kept in ViewState through the UserName property, which every handler reads.
 * Page_Load chooses the view and fills it only on the first request. The click handlers run on
 * postbacks and change Membership and Roles data, and most then redirect back to this page so the
 * view is rebuilt from fresh data. Each handler that changes data first stores an exception in
 * Session and throws it when DemoOnly is set.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Linq;
using System.Net.Mail;
using System.Collections.Generic;
using CI.DAL;
using Types;

public partial class Users : BasePage
{
    /// <summary>
    /// Cached result of UserName; empty means not yet resolved, so an empty name is looked up again
    /// on each access.
    /// </summary>
    private string userName = string.Empty ;


    /// <summary>
    /// Resolves the edited user's name from the cache, then ViewState, then the query string,
    /// copying a query-string value into ViewState so postbacks find it there first. Any exception
    /// leaves it empty, which Page_Load treats as the list view.
    /// </summary>
    private string UserName
    {
        get
        {
            if (userName != string.Empty)
                return userName;

            try
            {
                var s = ViewState["userName"];
                if (s != null)
                {
                    userName = (string) s;
                    return userName;
                }
                else
                {
                    var u = Request.QueryString["userName"];
                    if (u != null)
                    {
                        userName = u;
                        ViewState["userName"] = userName;
                    }
                }
            }
            catch
            {
                userName = string.Empty;
            }
            return userName;
        }

    }


    protected void Page_Load(object sender, EventArgs e)
    {
        // Redirect with its default ends the response here, so nothing below runs for
        // non-administrators.
        if (!User.IsInRole("Administrators"))
            Response.Redirect("~/ProjectList.aspx");

        if (!Page.IsPostBack)
        {
            // A name in the URL or ViewState selects the edit view; the checkboxes start from the
            // user's current roles so EditUserButton_Click can compare against them.
            if (UserName != string.Empty )
            {
                MultiView1.SetActiveView(EditationView);
                ActionsMultiView.SetActiveView(EditActionsView); 
                UserNameLiteral.Text = UserName;
                AdmininstratorCheckBox.Checked = Roles.IsUserInRole(UserName, "Administrators");
                ManagerCheckBox.Checked = Roles.IsUserInRole(UserName, "Managers");
                DeveloperCheckBox.Checked = Roles.IsUserInRole(UserName, "Developers");
                TesterCheckBox.Checked = Roles.IsUserInRole(UserName, "Testers");
                MembershipUser user = Membership.GetUser(UserName);
                // A name with no membership account goes to the not-found page.
                if (user == null)
                {
                    Response.Redirect("~/PageNotFound.aspx");
                    return;
                }
                EnabledCheckBox.Checked = user.IsApproved;
                EmailTextBox.Text = user.Email;
            }
            else
            {
                MultiView1.SetActiveView(ListingView);
                ActionsMultiView.SetActiveView(ListActionsView); 
                var admins = Roles.GetUsersInRole("Administrators");
                var managers = Roles.GetUsersInRole("Managers");
                var developers = Roles.GetUsersInRole("Developers");
                var testers = Roles.GetUsersInRole("Testers");
                MembershipUserCollection col = Membership.GetAllUsers();
                var usersnames = new List<string>();
                foreach (MembershipUser user in col)
                {
                    usersnames.Add(user.UserName);
                }
                // Only accounts in at least one of the four roles are listed. Example: with all
                // users {a, b, c}, admins {a} and testers {a, b}, the result is a and b, and c is
                // left out.
                var users = usersnames.Intersect(admins.Union(managers).Union(developers).Union(testers));
                // Each role the user holds contributes its RolesEnum value, combined with bitwise
                // OR, so in the example above a gets Administrators | Testers and b gets Testers
                // alone.
                var joinedUsers = users.Select(u => new
                                            {
                                                UserName = u,
                                                Roles = ((admins.Contains(u) ? Types.User.RolesEnum.Administrators : Types.User.RolesEnum.None) |
                                                         ( managers.Contains(u) ? Types.User.RolesEnum.Managers : Types.User.RolesEnum.None) |
                                                         (developers.Contains(u) ? Types.User.RolesEnum.Developers : Types.User.RolesEnum.None) |
                                                         (testers.Contains(u) ? Types.User.RolesEnum.Testers : Types.User.RolesEnum.None) 
                                                        )
                                            });
                Repeater1.DataSource = joinedUsers;
                Repeater1.DataBind();
            }
        }
    }

    protected void AddButton_Click(object sender, EventArgs e)
    {
        if (!Page.IsValid) return;
        var userName = UserNameTextBox.Text;
        if (DemoOnly)
        {
            var ex1 = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = ex1;
            throw ex1;
        }

        // Math.Max keeps the requested length at least 1 even when the provider's minimum is 0.
        var initialPassword = Membership.GeneratePassword(Math.Max(Membership.MinRequiredPasswordLength, 1), Membership.MinRequiredNonAlphanumericCharacters);
        Membership.CreateUser(userName, initialPassword);
        Roles.AddUserToRole(userName, "Developers");
        var user = Membership.GetUser(userName);
        // The generated password only lets CreateUser succeed; ResetPassword replaces it, and the
        // account is saved unapproved in the Developers role until an administrator enables it.
        user.ResetPassword();
        user.IsApproved = false;
        Membership.UpdateUser(user);

        // Passing false and calling CompleteRequest ends the request without the thread abort that
        // Redirect's default would raise; the target opens the new user in the edit view.
        Response.Redirect (string.Format( "~/Users.aspx?userName={0}" , userName), false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    protected void EditUserButton_Click(object sender, EventArgs e)
    {
        if (!Page.IsValid) return;
        var user  = Membership.GetUser(UserName);
        if (DemoOnly)
        {
            var ex1 = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = ex1;
            throw ex1;
        }
        // Each role is changed only when the checkbox and the stored membership differ, because
        // adding a user to a role it already holds, or removing it from one it lacks, throws.
        if (AdmininstratorCheckBox.Checked)
        {
            if (!Roles.IsUserInRole(UserName, "Administrators"))
                Roles.AddUserToRole(UserName, "Administrators");
        }
        else if (Roles.IsUserInRole(UserName, "Administrators")) Roles.RemoveUserFromRole(UserName, "Administrators");

        if (ManagerCheckBox.Checked)
        {
            if (!Roles.IsUserInRole(UserName, "Managers"))
                Roles.AddUserToRole(UserName, "Managers");
        }
        else if (Roles.IsUserInRole(UserName, "Managers")) Roles.RemoveUserFromRole(UserName, "Managers");

        if (DeveloperCheckBox.Checked)
        {
            if (!Roles.IsUserInRole(UserName, "Developers"))
                Roles.AddUserToRole(UserName, "Developers");
        }
        else if (Roles.IsUserInRole(UserName, "Developers")) Roles.RemoveUserFromRole(UserName, "Developers");

        if (TesterCheckBox.Checked)
        {
            if (!Roles.IsUserInRole(UserName, "Testers"))
                Roles.AddUserToRole(UserName, "Testers");
        }
        else if (Roles.IsUserInRole(UserName, "Testers")) Roles.RemoveUserFromRole(UserName, "Testers");

        // The user object was fetched before the role changes, so only its email and approval flag
        // are written back by UpdateUser.
        user.Email = EmailTextBox.Text;
        user.IsApproved = EnabledCheckBox.Checked ;

        Membership.UpdateUser (user);
        Response.Redirect(string.Format("~/Users.aspx?userName={0}", UserName), false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }


    #region validation
    protected void RolesValidator_ServerValidate(object source, ServerValidateEventArgs args)
    {
        // At least one role must be checked; otherwise Page.IsValid is false and the add and edit
        // handlers return without saving.
        args.IsValid = AdmininstratorCheckBox.Checked || ManagerCheckBox.Checked || DeveloperCheckBox.Checked ||
                       TesterCheckBox.Checked;
    }

    #endregion

    #region event handlers
    protected void RemoveButton_Click(object sender, EventArgs e)
    {
        if (DemoOnly)
        {
            var ex1 = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = ex1;
            throw ex1;
        }

        // Role memberships are cleared before the account is deleted. This handler checks no
        // validation, so unchecked role boxes do not block removal.
        if (Roles.IsUserInRole(UserName, "Administrators"))
            Roles.RemoveUserFromRole(UserName, "Administrators");
        if (Roles.IsUserInRole(UserName, "Managers"))
            Roles.RemoveUserFromRole(UserName, "Managers");
        if (Roles.IsUserInRole(UserName, "Developers"))
            Roles.RemoveUserFromRole(UserName, "Developers");
        if (Roles.IsUserInRole(UserName, "Testers"))
            Roles.RemoveUserFromRole(UserName, "Testers");

        Membership.DeleteUser(UserName);
        // After deletion, every project whose PrivateForUser equals the removed name is removed
        // too; other projects are left as they are.
        var projects = Project.GetSimpleList(null);
        foreach (var project in projects)
        {
            if (project.PrivateForUser == UserName) Project.Remove(project.ProjectId, null);
        }
        Response.Redirect("~/Users.aspx", false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    protected void ResetButton_Click(object sender, EventArgs e)
    {
        var user = Membership.GetUser(UserName);
        if (DemoOnly)
        {
            var ex1 = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = ex1;
            throw ex1;
        }

        // ResetPassword returns the new password, which reaches anyone only through the two
        // checkbox options below; with neither checked it is not shown or sent.
        var newPassword =  user.ResetPassword();
        if (CheckBox1.Checked)
        {
            // The sender is the email stored in Settings when it is non-empty, otherwise the
            // user's own address; the body resource is a format string that receives the password
            // as {0}.
            var email = CI.DAL.Settings.GetLast(null).Email;
            using (var client = new SmtpClient())
                client.Send(string.IsNullOrEmpty(email) ? user.Email : email, user.Email, (string) GetLocalResourceObject("passwordResetEmailTitle"), string.Format((string)GetLocalResourceObject("passwordResetEmailBody"), newPassword));
        }
        if (CheckBox2.Checked)
        {
            // No redirect follows, so the password appears only in the response to this postback.
            NewPasswordCaption.Visible = true;
            NewPasswordLiteral.Visible = true;
            NewPasswordLiteral.Text = newPassword;
        }
    }

    #endregion
}
