using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class MyAccount : BasePage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.User.Identity.IsAuthenticated)
        {
            // This redirect ends the request, so GetUser below only runs for a signed-in user.
            Response.Redirect("~/ProjectList.aspx");
        }
        if (!Page.IsPostBack)
        {
            // Update text fields.
            MembershipUser user = Membership.GetUser(Page.User.Identity.Name);
            EmailTextBox.Text = user.Email;
        }
    }

    // This is called to update the user email address.
    protected void EditUserButton_Click(Object sender, System.EventArgs e)
    {
        // If Validators fail do nothing.
        if (!Page.IsValid)
            return;

        // Update the Membership user.
        MembershipUser user = Membership.GetUser(Page.User.Identity.Name);
        user.Email = EmailTextBox.Text;


        // Save changes ....
        if (DemoOnly)
        {
            // The exception is put in the session before it is thrown so that it can be read after
            // the redirect to an error page.
            Exception ex = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = ex;
            throw ex;
        }
        Membership.UpdateUser(user);

        // Reload the account page.
        Response.Redirect("~/MyAccount.aspx", false);
        // The redirect passes false and CompleteRequest ends the pipeline instead, avoiding the
        // ThreadAbortException that ending the response would raise.
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    // This is called when user wants to change their password.
    protected void ChangeButton_Click(Object sender, System.EventArgs e)
    {
        // Both errors are hidden first so that a message from an earlier attempt does not stay on
        // screen.
        ChangeErrorLiteral.Visible = false;
        DoesntMatchErrorLiteral.Visible = false;

        // If Validators fail do nothing.
        if (!Page.IsValid)
            return;

        // If the new passwords don't match error and return.
        if (NewPasswordTextBox1.Text != NewPasswordTextBox2.Text)
        {
            DoesntMatchErrorLiteral.Visible = true;
            // The dialog closes on postback, so it is reopened here to keep the error and the
            // entered fields in view.
            ModalPopupExtender3.Show();
            return;
        }

        // Get the Membership user.
        MembershipUser user = Membership.GetUser(User.Identity.Name);
        Exception ex;

        // Try to change passwords.
        bool changed = false;

        if (DemoOnly)
        {
            ex = new ApplicationException("can not save data in demoversion");
            Page.Session["exception"] = ex;
            throw ex;
        }

        try
        {
            // ChangePassword throws for some rejections, such as a wrong old password or a new one
            // that breaks the provider's rules; the empty catch leaves changed false so they all
            // show the same error.
            changed = user.ChangePassword(OldPasswordTextBox.Text, NewPasswordTextBox1.Text);
        }
        catch
        {; } // Don't throw.

        // If password couldn't be changed, show the error.
        if (!changed)
        {
            ChangeErrorLiteral.Visible = true;
            // Reopened for the same reason as the mismatch error above.
            ModalPopupExtender3.Show();
            return;
        }

        // Else reload the account page.
        Response.Redirect("~/MyAccount.aspx", false);
        HttpContext.Current.ApplicationInstance.CompleteRequest();

    }
}
