using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class StaticDataSettings : System.Web.UI.UserControl
{
    private CI.DAL.TaskSettings.StaticDataSettings settings;

    protected void Page_Load(object sender, EventArgs e)
    {
        // The "initialized" flag switches Settings and ValidationGroup from the backing fields to
        // the controls; it is set on the first load, or whenever view state lacks it.
        if (!Page.IsPostBack || ViewState["initialized"] == null)
        {
            ViewState["initialized"] = "true";

            // Settings assigned by the host before this load are kept; otherwise defaults apply.
            if (settings == null) settings = DefaultSettings();

            // Reassigning after the flag is set copies the values into the text boxes and view
            // state.
            Settings = settings;

            // Likewise pushes a group assigned before load onto the validator.
            ValidationGroup = validationGroup;
            return;
        }
        //keep a typed password in view state, which web.config has encrypted; the box stays empty
        if (Page.IsPostBack && TextBox4.Text.Length > 0) ViewState["password"] = TextBox4.Text;
    }

    /// <summary>
    /// Gets or set the settings
    /// </summary>
    public CI.DAL.TaskSettings.StaticDataSettings Settings
    {
        get
        {
            if (ViewState["initialized"] != null)
            {
                // Rebuilt from the text boxes on every read, so it reflects current edits.
                settings = new CI.DAL.TaskSettings.StaticDataSettings
                {
                    workSubDir = TextBox1.Text,
                    artifactSubDir = TextBox2.Text,
                    userName = TextBox3.Text,
                    // a password box left empty keeps the stored password
                    password = TextBox4.Text.Length > 0 ? TextBox4.Text : (string)ViewState["password"] ?? string.Empty
                };
            }
            return settings;
        }
        set
        {
            // A null value falls back to the defaults.
            settings = value != null ? value : DefaultSettings();
            if (ViewState["initialized"] != null)
            {
                TextBox1.Text = settings.workSubDir;
                TextBox2.Text = settings.artifactSubDir;
                TextBox3.Text = settings.userName;
                // The password goes only to view state, never into TextBox4.
                ViewState["password"] = settings.password;
            }
        }
    }

    /// <summary>
    /// Get the default settings
    /// </summary>
    /// <returns>Default settings</returns>
    CI.DAL.TaskSettings.StaticDataSettings DefaultSettings()
    {
        CI.DAL.TaskSettings.StaticDataSettings settings = new CI.DAL.TaskSettings.StaticDataSettings();
        settings.workSubDir = ".";
        settings.artifactSubDir = ".";

        return settings;
    }

    /// <summary>
    /// Gets or sets the validation group
    /// </summary>
    string validationGroup=string.Empty;
    public string ValidationGroup
    {
        get
        {
            //returns the stored value of the embedded validator
            if (ViewState["initialized"] != null)
            {
                // The validator keeps its group across postbacks, so it is read back from there.
                validationGroup = TextBox1Validator.ValidationGroup;
            }

            return validationGroup;
        }
        set
        {
            validationGroup = value;
            if (ViewState["initialized"] != null)
            {
                //Sets the Validation group of the embedded validator
                TextBox1Validator.ValidationGroup = validationGroup;
            }

        }

    }//ValidationGroup

}
