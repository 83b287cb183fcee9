/*
 * Edits a four-part version number pattern as four drop-down lists, one per position. A prototype
 * is stored through the Prototype setter, copied into the lists on the first load only, and read
 * back as a newly built prototype.
 */
using CI;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class VersionNumberPrototype : System.Web.UI.UserControl
{
    protected DropDownList DropDownList1;
    protected DropDownList DropDownList2;
    protected DropDownList DropDownList3;
    protected DropDownList DropDownList4;
    private CI.VersionNumberPrototype prototype;

    protected void Page_Load(object sender, EventArgs e)
    {
        // On postbacks the lists keep the user's selections, so they are only filled from the
        // stored prototype on the first request.
        if (Page.IsPostBack == false)
        {
            // A non-UIDNumber value maps to the index one below it, so value 2 selects index 1,
            // while UIDNumber always selects index 4.
            DropDownList1.SelectedIndex = (prototype.numberTypes[0] != VersionNumberType.UIDNumber ? ((int)prototype.numberTypes[0] - 1) : 4);
            DropDownList2.SelectedIndex = (prototype.numberTypes[1] != VersionNumberType.UIDNumber ? ((int)prototype.numberTypes[1] - 1) : 4);
            DropDownList3.SelectedIndex = (prototype.numberTypes[2] != VersionNumberType.UIDNumber ? ((int)prototype.numberTypes[2] - 1) : 4);
            DropDownList4.SelectedIndex = (prototype.numberTypes[3] != VersionNumberType.UIDNumber ? ((int)prototype.numberTypes[3] - 1) : 4);
        }
    }

    public CI.VersionNumberPrototype Prototype
    {
        get
        {
            CI.VersionNumberPrototype result = new CI.VersionNumberPrototype();
            // This reverses the load mapping: index 1 gives (1+1)%5 = 2, and index 4 wraps to 0.
            result.numberTypes = new VersionNumberType[4] { (VersionNumberType)((DropDownList1.SelectedIndex + 1) % 5), (VersionNumberType)((DropDownList2.SelectedIndex + 1) % 5), (VersionNumberType)((DropDownList3.SelectedIndex + 1) % 5), (VersionNumberType)((DropDownList4.SelectedIndex + 1) % 5) };
            return result;
        }
        set
        {
            // The value must be set before Page_Load runs for the lists to show it.
            prototype = value;
        }
    }

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)Context.Profile;
        }
    }

    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)Context.ApplicationInstance;
        }
    }

    public VersionNumberPrototype()
    {
        // The default prototype is used when no prototype is assigned before the first load.
        prototype = new CI.VersionNumberPrototype();
    }
}
