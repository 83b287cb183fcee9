/*
 * Edits a VS2003Settings task (build type, solution, project and artifact subdirectory) through
 * four text boxes. The host may set Settings and ValidationGroup before Page_Load. Until the
 * ViewState flag "initialized" exists, those values are only kept in fields; Page_Load then sets
 * the flag and pushes both into the controls. From then on the getters read the text boxes and
 * validators, so values edited in the browser come back on postback.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Tasks = CI.DAL.TaskSettings;

public partial class VS2003Settings : System.Web.UI.UserControl
{
    protected Literal Literal1;
    protected TextBox TextBox1;
    protected RequiredFieldValidator TextBox1Validator;
    protected Literal Literal2;
    protected TextBox TextBox2;
    protected RequiredFieldValidator TextBox2Validator;
    protected RegularExpressionValidator TextBox2Validator1;
    protected Literal Literal3;
    protected TextBox TextBox3;
    protected RequiredFieldValidator TextBox3Validator;
    protected Literal Literal4;
    protected TextBox TextBox4;

    private Tasks.VS2003Settings settings;

    protected void Page_Load(object sender, EventArgs e)
    {
        // On a postback with the flag already in ViewState, the text boxes restore their posted
        // text. Pushing the field here, which holds the defaults on a fresh instance, would
        // overwrite the user's edits.
        if (!Page.IsPostBack || ViewState["initialized"] == null)
        {
            ViewState["initialized"] = "true";
            if (settings == null)
            {
                settings = DefaultSettings();
            }
            Settings = settings;
            ValidationGroup = validationGroup;
        }
    }

    public Tasks.VS2003Settings Settings
    {
        get
        {
            if (ViewState["initialized"] != null)
            {
                // Each read builds a new object from the current text, so blank boxes give empty
                // strings rather than the defaults.
                settings = new Tasks.VS2003Settings();
                settings.buildType = TextBox1.Text;
                settings.solutionName = TextBox2.Text;
                settings.projectName = TextBox3.Text;
                settings.artifactSubDir = TextBox4.Text;
            }
            return settings;
        }
        set
        {
            settings = (value != null) ? value : DefaultSettings();
            if (ViewState["initialized"] != null)
            {
                TextBox1.Text = settings.buildType;
                TextBox2.Text = settings.solutionName;
                TextBox3.Text = settings.projectName;
                TextBox4.Text = settings.artifactSubDir;
            }
        }
    }

    private Tasks.VS2003Settings DefaultSettings()
    {
        Tasks.VS2003Settings settings = new Tasks.VS2003Settings();
        settings.buildType = "Release";
        settings.artifactSubDir = ".";
        return settings;
    }

    public string ValidationGroup
    {
        get
        {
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
                // TextBox4 has no validator, so the artifact subdirectory may stay blank.
                TextBox1Validator.ValidationGroup = value;
                TextBox2Validator.ValidationGroup = value;
                TextBox2Validator1.ValidationGroup = value;
                TextBox3Validator.ValidationGroup = value;
            }
        }
    }

    private string validationGroup = string.Empty;
}
