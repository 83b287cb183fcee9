/*
 * Switches the control between an anonymous view and a logged-in view based on the request's
 * authentication state. After a successful sign-in it passes the entered credentials to
 * Types.CISystemClient.Authenticate, and on logout it signs out of forms authentication and calls
 * Types.CISystemClient.Disconnect. Both client calls are skipped when BasePage.DemoOnly is set.
 */
using System;
using System.Web;

///
/// Summary description for LoginControl
///

public class LoginControl : System.Web.UI.UserControl
{
    protected System.Web.UI.WebControls.Login Login1;
    protected System.Web.UI.WebControls.View AnonymousView;
    protected System.Web.UI.WebControls.Literal Literal1;
    protected System.Web.UI.WebControls.LoginName LoginName1;
    protected System.Web.UI.WebControls.HyperLink HyperLink1;
    protected System.Web.UI.WebControls.LinkButton LogoutButton;
    protected System.Web.UI.WebControls.View LoggedInView;
    protected System.Web.UI.WebControls.MultiView MultiView1;

    protected global::System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (global::System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }

    protected global::ASP.global_asax ApplicationInstance
    {
        get
        {
            return (global::ASP.global_asax)this.Context.ApplicationInstance;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Page.User.Identity.IsAuthenticated == true) {
            MultiView1.SetActiveView(LoggedInView);
        } else {
            MultiView1.SetActiveView(AnonymousView);
        }
    }

    protected void Login1_LoggedIn(object sender, EventArgs e)
    {
        // Both fields are found by ID inside the Login control's template, so they must be named
        // "UserName" and "Password"; otherwise FindControl returns null and the cast's .Text
        // throws.
        string username = ((System.Web.UI.WebControls.TextBox)Login1.FindControl("UserName")).Text;
        string password = ((System.Web.UI.WebControls.TextBox)Login1.FindControl("Password")).Text;
        if (!BasePage.DemoOnly) {
            Types.CISystemClient.Authenticate(username, password);
        }
    }

    protected void LogoutButton_click(object sender, EventArgs e)
    {
        System.Web.Security.FormsAuthentication.SignOut();
        if (!BasePage.DemoOnly) {
            Types.CISystemClient.Disconnect();
        }
        // Passing false avoids ending the response with a ThreadAbortException; CompleteRequest
        // then skips the remaining pipeline events so the redirect is sent.
        Response.Redirect("~/ProjectList.aspx", false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

}
