public partial class IntegrationDetails
{
    protected System.Web.UI.WebControls.HyperLink BuildLogHyperLink;
    protected System.Web.UI.WebControls.HyperLink BuildLogXmlHyperLink;
    protected System.Web.UI.WebControls.HyperLink ProjectDetailsHyperLink;
    protected System.Web.UI.WebControls.HyperLink ProjectArtifactsHyperLink;
    protected System.Web.UI.WebControls.HyperLink DependenciesHyperLink;
    protected System.Web.UI.WebControls.Literal IntegrationStatus;
    protected System.Web.UI.WebControls.Literal Version;
    protected System.Web.UI.WebControls.Literal Duration;
    protected System.Web.UI.WebControls.Literal StartedBy;
    protected System.Web.UI.WebControls.Literal VersionControlUrl;
    protected System.Web.UI.WebControls.Literal Revision;
    protected System.Web.UI.WebControls.Image LockedImage;
    protected System.Web.UI.WebControls.Image DeletedImage;
    protected System.Web.UI.WebControls.TextBox TagTextBox;
    protected System.Web.UI.WebControls.Panel Panel11;
    protected System.Web.UI.WebControls.MultiView MultiView1;
    protected System.Web.UI.WebControls.View DeletedView;
    protected System.Web.UI.WebControls.View LockedView;
    protected System.Web.UI.WebControls.View UnlockedView;
    protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
    protected System.Web.UI.WebControls.PlaceHolder PlaceHolder2;
    protected System.Web.UI.WebControls.Repeater SubProjectsRepeater;
}
