#pragma warning disable 1591

/// <summary>
///BuildTasks class.
///</summary>
/// <remarks>
///Auto-generated class.
///</remarks>
public partial class BuildTasks : System.Web.UI.UserControl {
    
    /// <summary>
    ///Profile property.
    ///</summary>
    /// <remarks>
    ///Auto-generated property.
    ///</remarks>
    protected new System.Web.Profile.DefaultProfile Profile {
        // Casts the request's profile to the default profile type; only valid while the control
        // runs inside an HTTP request with a profile.
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    /// <summary>
    ///ApplicationInstance property.
    ///</summary>
    /// <remarks>
    ///Auto-generated property.
    ///</remarks>
    protected new ASP.global_asax ApplicationInstance {
        // Exposes the application instance as the site's global_asax type instead of the base
        // HttpApplication.
        get {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    
    /// <summary>
    ///Accordion1 control.
    ///</summary>
    /// <remarks>
    ///Auto-generated field.
    ///To modify move field declaration from designer file to code-behind file.
    ///</remarks>
    protected global::AjaxControlToolkit.Accordion Accordion1;
    
    /// <summary>
    ///AddButton control.
    ///</summary>
    /// <remarks>
    ///Auto-generated field.
    ///To modify move field declaration from designer file to code-behind file.
    ///</remarks>
    protected global::System.Web.UI.WebControls.LinkButton AddButton;
    
    /// <summary>
    ///Panel1 control.
    ///</summary>
    /// <remarks>
    ///Auto-generated field.
    ///To modify move field declaration from designer file to code-behind file.
    ///</remarks>
    protected global::System.Web.UI.WebControls.Panel Panel1;
}
