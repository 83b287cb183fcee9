/*
 * A user control for editing custom build settings: a radio pair picks DOS or Shell, and two text
 * boxes hold the build script and target file name. Page_Load sets a ViewState flag, then pushes
 * the stored settings (or defaults) into the controls through the Settings setter. Once the flag
 * exists, reading Settings builds a new object from the current control values, so callers get the
 * user's edits.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using CI.DAL;
using CI.DAL.TaskSettings;

public class CustomSettings : System.Web.UI.UserControl
{
    protected Literal Literal2;
    protected RadioButton RadioButton1;
    protected RadioButton RadioButton2;
    protected Literal Literal1;
    protected TextBox TextBox1;
    protected Literal Literal3;
    protected Literal Literal4;
    protected TextBox TextBox2;

	CI.DAL.TaskSettings.CustomSettings settings = new CI.DAL.TaskSettings.CustomSettings();
	string validationGroup = string.Empty;
    
    protected void Page_Load(object sender, EventArgs e)
    {
        // This also runs on a postback whose ViewState lacks the flag, so the controls are filled
        // again.
        if (!Page.IsPostBack || this.ViewState["initialized"] == null)
        {
            // The flag must be set before assigning Settings, because the setter writes the
            // controls only when the flag exists.
            this.ViewState["initialized"] = "true";

            if (this.settings == null)
                this.settings = DefaultSettings();
            this.Settings = this.settings;
            this.ValidationGroup = this.validationGroup;
        }

    }

    public CI.DAL.TaskSettings.CustomSettings Settings
    {
        get
        {
            if (this.ViewState["initialized"] != null)
			{
				// Each read builds a fresh object, so only these three fields come from the
				// controls.
				this.settings = new CI.DAL.TaskSettings.CustomSettings();
                // Only RadioButton1 is read, and an unchecked RadioButton1 means Shell.
                this.settings.buildTool =
                    RadioButton1.Checked ? CI.DAL.TaskSettings.CustomSettings.BuildToolEnum.DOS : CI.DAL.TaskSettings.CustomSettings.BuildToolEnum.Shell;
                this.settings.buildScript = this.TextBox1.Text;
                this.settings.targetFileName = this.TextBox2.Text;
			}
                
            return this.settings;
        }
        set
        {
            // A null value is replaced by the defaults.
            this.settings = (value != null ? value : DefaultSettings());
            if (this.ViewState["initialized"] != null)
            {
                // Any tool other than DOS checks RadioButton2.
                if (this.settings.buildTool == CI.DAL.TaskSettings.CustomSettings.BuildToolEnum.DOS)
                    RadioButton1.Checked = true;
                else
                    this.RadioButton2.Checked = true;
                this.TextBox1.Text = this.settings.buildScript;
                this.TextBox2.Text = this.settings.targetFileName;
            }
        }
    }

    CI.DAL.TaskSettings.CustomSettings DefaultSettings()
    {
        CI.DAL.TaskSettings.CustomSettings defaults = new CI.DAL.TaskSettings.CustomSettings();
        // Only the build tool is set here; script and target name keep the constructor's values.
        defaults.buildTool = CI.DAL.TaskSettings.CustomSettings.BuildToolEnum.DOS;

        return defaults;
    }

    public string ValidationGroup
    {
        get
        {
            return this.validationGroup;
        }
        set { 
            this.validationGroup = value;
        }
    }
}
