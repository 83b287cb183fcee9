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
        if (!Page.IsPostBack || ViewState["initialized"] == null)
        {
            ViewState["initialized"] = "true";

            if (settings == null) settings = DefaultSettings();

            Settings = settings;

            ValidationGroup = validationGroup;
            return;
        }
        //keep password markup
        if (Page.IsPostBack) TextBox4.Attributes.Add("value", TextBox4.Text);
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
                settings = new CI.DAL.TaskSettings.StaticDataSettings
                {
                    workSubDir = TextBox1.Text,
                    artifactSubDir = TextBox2.Text,
                    userName = TextBox3.Text,
                    password = TextBox4.Text
                };
            }
            return settings;
        }
        set
        {
            settings = value != null ? value : DefaultSettings();
            if (ViewState["initialized"] != null)
            {
                TextBox1.Text = settings.workSubDir;
                TextBox2.Text = settings.artifactSubDir;
                TextBox3.Text = settings.userName;
                TextBox4.Attributes.Add("value", settings.password);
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
