using System;
using System.Web;
using System.Web.UI;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

/// <summary>
/// Error page. The stored error is read once on first display and then kept with the page state, so
/// later postbacks don't depend on the session.
/// </summary>
public class ProcessingError : BasePage, IRequiresSessionState
{
    protected Literal Literal1;
    protected Literal ExceptionLiteral;
    protected Panel Panel1;

    protected new DefaultProfile Profile
    {
        get { return (DefaultProfile)this.Context.Profile; }
    }
    protected new ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Only the first display sets the text. On postbacks the literal keeps its earlier content
        // or hidden state.
        if (!this.Page.IsPostBack)
        {
            if (this.Exception != null)
            {
                ExceptionLiteral.Text = Types.String.DisplayMultilineString(this.Exception.Message);
            }
            else
            {
                ExceptionLiteral.Visible = false;
            }
        }
    }

    /// <summary>
    /// The first read after the error is stored moves it from the session into view state. Later
    /// reads return the view state copy, and reads with nothing stored return null.
    /// </summary>
    private Exception Exception
    {
        get
        {
            object o;
            // Try to get the Exception from the Viewstate first
            if ((o = this.ViewState["exception"]) != null)
            {
                return (o as Exception);
            }

            // If the exception is not in the Viewstate, get it from
            // the Session
            if ((o = this.Page.Session["exception"]) != null)
            {
                // Store the exception in the Viewstate for future usage
                this.ViewState["exception"] = o;
                // Remove the exception from the Session as we don't need it anymore :)
                this.Session.Remove("exception");
            }

            return (o as Exception);
        }
    }
}
