/*
 * Edits a task settings object (a debug flag, one of four deploy types and two subdirectory
 * strings) through radio buttons and text boxes. Page_Load fills the controls once, from an object
 * assigned earlier or from defaults. The Settings getter rebuilds the object from the controls.
 * The setter writes to the controls only after the ViewState marker exists. Until then, an
 * assigned value is only kept in the field and is pushed to the controls by Page_Load.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using CI.DAL.TaskSettings;

public class AspNet2_0Settings : System.Web.UI.UserControl
{
    protected Literal Literal1;
    protected RadioButton RadioButton1;
    protected RadioButton RadioButton2;
    protected Literal Literal3;
    protected RadioButton RadioButton3;
    protected RadioButton RadioButton4;
    protected RadioButton RadioButton5;
    protected RadioButton RadioButton6;
    protected Literal Literal4;
    protected TextBox TextBox1;
    protected Literal Literal2;
    protected TextBox TextBox2;

    private CI.DAL.TaskSettings.AspNet2_0Settings settings;

    protected void Page_Load(object sender, EventArgs e)
    {
        // The marker survives postbacks, so the controls are filled only once; otherwise each
        // postback would overwrite the user's edits with the stored object.
        if (!Page.IsPostBack || ViewState["initialized"] == null)
        {
            ViewState["initialized"] = "true";
            if (settings == null)
                settings = DefaultSettings();
            // The marker is now set, so this setter call copies the object into the controls.
            Settings = settings;
            ValidationGroup = validationGroup;
        }
    }

    public AspNet2_0Settings()
    {
    }

    public CI.DAL.TaskSettings.AspNet2_0Settings Settings
    {
        get
        {
            // Before the marker exists, the getter returns the field as is, which is null if
            // nothing has been assigned yet.
            if (ViewState["initialized"] != null)
                settings = new CI.DAL.TaskSettings.AspNet2_0Settings()
                {
                    debug = RadioButton1.Checked,
                    deployType = RadioButton3.Checked ? CI.DAL.TaskSettings.AspNet2_0Settings.DeployTypeEnum.deployExe :
                        RadioButton4.Checked ? CI.DAL.TaskSettings.AspNet2_0Settings.DeployTypeEnum.deployNetTermSrv :
                        RadioButton5.Checked ? CI.DAL.TaskSettings.AspNet2_0Settings.DeployTypeEnum.deployWebService :
                        CI.DAL.TaskSettings.AspNet2_0Settings.DeployTypeEnum.deployLibrary,
                    solutionSubDir = TextBox1.Text,
                    artifactSubDir = TextBox2.Text,
                };
            return settings;
        }
        set
        {
            // A null value is replaced by the defaults, so the field is never null after any
            // assignment.
            settings = value != null ? value : DefaultSettings();
            if (ViewState["initialized"] != null)
            {
                RadioButton1.Checked = settings.debug;
                RadioButton2.Checked = !settings.debug;
                // All four are cleared first so that exactly one deploy button ends up checked.
                RadioButton3.Checked = RadioButton4.Checked = RadioButton5.Checked = RadioButton6.Checked = false;
                if (settings.deployType == CI.DAL.TaskSettings.AspNet2_0Settings.DeployTypeEnum.deployExe)
                    RadioButton3.Checked = true;
                else if (settings.deployType == CI.DAL.TaskSettings.AspNet2_0Settings.DeployTypeEnum.deployNetTermSrv)
                    RadioButton4.Checked = true;
                else if (settings.deployType == CI.DAL.TaskSettings.AspNet2_0Settings.DeployTypeEnum.deployWebService)
                    RadioButton5.Checked = true;
                else
                    RadioButton6.Checked = true;
                TextBox1.Text = settings.solutionSubDir;
                TextBox2.Text = settings.artifactSubDir;
            }
        }
    }

    private CI.DAL.TaskSettings.AspNet2_0Settings DefaultSettings()
    {
        CI.DAL.TaskSettings.AspNet2_0Settings s = new CI.DAL.TaskSettings.AspNet2_0Settings();
        s.debug = false;
        s.deployType = CI.DAL.TaskSettings.AspNet2_0Settings.DeployTypeEnum.deployLibrary;
        // "." keeps both subdirectories at the current directory.
        s.solutionSubDir = ".";
        s.artifactSubDir = ".";
        return s;
    }

    protected System.Web.Profile.DefaultProfile Profile
    {
        get 
        {
            return (System.Web.Profile.DefaultProfile)Context.Profile;
        }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)Context.ApplicationInstance;
        }
    }

    public string ValidationGroup
    {
        set
        {
            validationGroup = value;
        }
        get
        {
            return validationGroup;
        }
    }
    private string validationGroup = string.Empty;
}
