/*
 * A user control that edits the version control part of a build's settings. A drop-down picks TFS
 * (new or old), SourceSafe or none, and a MultiView shows the matching fields. Settings can be
 * assigned before Page_Load, which only stores the value until the first load marks view state as
 * initialized and pushes it into the controls. After that, reading Settings builds a fresh
 * BuildSettings from whichever fields the drop-down selects. Passwords are never written back into
 * the text boxes; they are carried in view state instead.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using CI.DAL;

public partial class Controls_VersionControlSettings : System.Web.UI.UserControl
{
    /// <summary>
    /// Holds a value assigned before initialization until Page_Load applies it, and otherwise the
    /// last result built by the getter.
    /// </summary>
    private CI.DAL.BuildSettings settings;
    public CI.DAL.BuildSettings Settings
    {
        get
        {
            // Until Page_Load sets the flag the controls are empty, so the stored field is
            // returned as is, possibly null; indexes follow the same drop-down order SetView uses.
            if (ViewState["initialized"] != null)
                switch (DropDownList1.SelectedIndex)
                {
                    case 0:
                        // An empty password box means the user did not retype it, so the password
                        // kept in view state by the setter or Page_Load is used, or an empty
                        // string if none was kept.
                        settings = new CI.DAL.BuildSettings
                        {
                            VersionControlType = CI.DAL.VersionControlType.TFS_New,
                            VersionControlUrl = TextBox1.Text,
                            VersionControlUserName = TextBox2.Text,
                            VersionControlPassword = TextBox3.Text.Length > 0 ? TextBox3.Text : (string)ViewState["urlPassword"] ?? string.Empty
                        };
                        break;
                    case 1:
                        settings = new CI.DAL.BuildSettings
                        {
                            VersionControlType = CI.DAL.VersionControlType.TFS_Old,
                            VersionControlUrl = TextBox1.Text,
                            VersionControlUserName = TextBox2.Text,
                            VersionControlPassword = TextBox3.Text.Length > 0 ? TextBox3.Text : (string)ViewState["urlPassword"] ?? string.Empty
                        };
                        break;
                    case 2:
                        // The SourceSafe URL is rejoined from the path and project boxes that the
                        // setter split apart.
                        settings = new CI.DAL.BuildSettings
                        {
                            VersionControlType = CI.DAL.VersionControlType.SourceSafe,
                            VersionControlUrl = TextBox4.Text + TextBox5.Text,
                            VersionControlUserName = TextBox6.Text,
                            VersionControlPassword = TextBox7.Text.Length > 0 ? TextBox7.Text : (string)ViewState["serverItemPassword"] ?? string.Empty
                        };
                        break;
                    case 3:
                        settings = new CI.DAL.BuildSettings
                        {
                            VersionControlType = CI.DAL.VersionControlType.None
                        };
                        break;
                }
            return settings;
        }
        set
        {
            // A null value falls back to an empty TFS_New configuration.
            settings = value != null ? value : DefaultSettings();
            // Before initialization the value is only remembered; Page_Load later reassigns it
            // through this setter.
            if (ViewState["initialized"] != null)
            {
                SetView(settings.VersionControlType);
                switch (settings.VersionControlType)
                {
                    case CI.DAL.VersionControlType.TFS_New:
                    case CI.DAL.VersionControlType.TFS_Old:
                        TextBox1.Text = settings.VersionControlUrl;
                        TextBox2.Text = settings.VersionControlUserName;
                        ViewState["urlPassword"] = settings.VersionControlPassword;
                        break;
                    case CI.DAL.VersionControlType.SourceSafe:
                        // The URL is split at the first '$': "db$/Proj" gives path "db" and
                        // project "$/Proj", while a URL without '$' goes wholly into the path with
                        // an empty project.
                        int dollarSignLocation = settings.VersionControlUrl.IndexOf('$');
                        if (dollarSignLocation < 0)
                            dollarSignLocation = settings.VersionControlUrl.Length;
                        string path = settings.VersionControlUrl.Substring(0, dollarSignLocation);
                        string projectName = settings.VersionControlUrl.Substring(dollarSignLocation);
                        TextBox4.Text = path;
                        TextBox5.Text = projectName;
                        TextBox6.Text = settings.VersionControlUserName;
                        ViewState["serverItemPassword"] = settings.VersionControlPassword;
                        break;

                }
            }
        }
    }

    private CI.DAL.BuildSettings DefaultSettings()
    {
        CI.DAL.BuildSettings returnSettings = new CI.DAL.BuildSettings();
        returnSettings.VersionControlType = VersionControlType.TFS_New;
        return returnSettings;
    }

    /// <summary>
    /// Maps a stored type to its drop-down index and view; None gets index 3 and the empty view.
    /// </summary>
    private void SetView(CI.DAL.VersionControlType versionControlType)
    {
        switch(versionControlType)
        {
            case VersionControlType.None:
                DropDownList1.SelectedIndex = 3;
                MultiView1.SetActiveView(EmptyView);
                break;
            case VersionControlType.TFS_New:
                DropDownList1.SelectedIndex = 0;
                MultiView1.SetActiveView(UrlView);
                break;
            case VersionControlType.TFS_Old:
                DropDownList1.SelectedIndex = 1;
                MultiView1.SetActiveView(UrlView);
                break;
            case VersionControlType.SourceSafe:
                DropDownList1.SelectedIndex = 2;
                MultiView1.SetActiveView(ServerItemView);
                break;
        }
    }

    /// <summary>
    /// Used for drop-down changes; an index outside 0 to 3 changes the selection but leaves the
    /// active view as it was.
    /// </summary>
    private void SetView(int index)
    {
        DropDownList1.SelectedIndex = index;
        switch (index)
        {
            case 0:
            case 1:
                MultiView1.SetActiveView(UrlView);
                break;
            case 2:
                MultiView1.SetActiveView(ServerItemView);
                break;
            case 3:
                MultiView1.SetActiveView(EmptyView);
                break;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs on the first request and also on a postback whose view state lacks the flag.
        if (!Page.IsPostBack || ViewState["initialized"] == null)
        {
            ViewState["initialized"] = bool.TrueString;

            if (settings == null)
                settings = DefaultSettings();

            // Goes through the setter now that the flag is set, so the controls get filled.
            Settings = settings;
            ValidationGroup = validationGroup;
        }
        else if (Page.IsPostBack)
        {
            // The stored or typed password stays in view state, which web.config has encrypted, and
            // not in the page: a password box left empty keeps it.
            View current = MultiView1.GetActiveView();
            // Only the active view's password box is read, so a password typed into a hidden view
            // is ignored.
            if (current == UrlView && TextBox3.Text.Length > 0)
                ViewState["urlPassword"] = TextBox3.Text;
            else if (current == ServerItemView && TextBox7.Text.Length > 0)
                ViewState["serverItemPassword"] = TextBox7.Text;
        }
    }

    /// <summary>
    /// Switching views leaves the other view's text boxes and stored passwords untouched.
    /// </summary>
    protected void DropDownList1_SelectedIndexChanged(object sender, EventArgs e)
    {
        SetView(DropDownList1.SelectedIndex);
    }

    private string validationGroup = string.Empty;
    /// <summary>
    /// Kept in a plain field rather than view state, so a value set on one request does not carry
    /// over to the next.
    /// </summary>
    public string ValidationGroup
    {
        get
        {
            return validationGroup;
        }
        set
        {
            validationGroup = value;
        }
    }
}
