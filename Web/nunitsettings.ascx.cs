/*
 * Edits an NUnit task's target file name through one text box with a required-field validator.
 * Until Page_Load sets the "initialized" ViewState flag, Settings and ValidationGroup only keep
 * their values in private fields. Page_Load then copies those cached values into the controls, and
 * from that point both properties read and write the controls directly.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using CI.DAL;
using CI.DAL.TaskSettings;

public class NUnitSettings : System.Web.UI.UserControl
{
	protected System.Web.UI.WebControls.Literal Literal1;
	protected System.Web.UI.WebControls.Literal Literal2;
	protected System.Web.UI.WebControls.TextBox TextBox1;
	protected System.Web.UI.WebControls.RequiredFieldValidator TextBox1Validator;

	protected DefaultProfile Profile { get { return (DefaultProfile)Context.Profile; } }
	protected ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)Context.ApplicationInstance; } }

    #region "Events"

    protected void Page_Load(object sender, EventArgs e)
    {
        // On a postback that already has the flag, the controls have been restored from view
        // state, so re-applying the cached values here would overwrite what the user entered.
        if (!Page.IsPostBack || ViewState["initialized"] == null)
        {
            ViewState["initialized"] = "true";

            // First settings
            if (settings == null)
            {
                settings = DefaultSettings();
            }

            this.Settings = settings;
            ValidationGroup = validationGroup;
        }
    }

    #endregion

    #region "Properties"

    public CI.DAL.TaskSettings.NUnitSettings Settings
    {
        get
        {
            // Once initialized, each call returns a new object that carries only the text box's
            // current value.
            if (ViewState["initialized"] != null)
            {
                settings = new CI.DAL.TaskSettings.NUnitSettings()
                {
                    targetFileName = TextBox1.Text
                };
            }

            return settings;
        }
        set
        {
            // A null value is replaced with a default object, so the cached settings are never
            // null after assignment.
            settings = value == null ? DefaultSettings() : value;

            if (ViewState["initialized"] != null)
            {
                TextBox1.Text = settings.targetFileName;
            }
        }
    }

    #endregion

    #region "Methods"

    private CI.DAL.TaskSettings.NUnitSettings DefaultSettings()
    {
        return new CI.DAL.TaskSettings.NUnitSettings();
    }

    #endregion

    private CI.DAL.TaskSettings.NUnitSettings settings = null;
    private string validationGroup = String.Empty;

    public string ValidationGroup
    {
        get
        {
            // After initialization, the validator's own group is the source of truth and refreshes
            // the cached field.
            if (ViewState["initialized"] != null)
            {
                validationGroup = TextBox1Validator.ValidationGroup;
            }

            return validationGroup;
        }
        set
        {
            validationGroup = value;

            if (ViewState["initialized"] != null)
            {
                TextBox1Validator.ValidationGroup = value;
            }
        }
    }
}
