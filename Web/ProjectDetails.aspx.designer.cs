public partial class ProjectDetails
{
    protected System.Web.UI.WebControls.Label IntegrationDisabledAlertLabel;
    protected System.Web.UI.WebControls.Literal ProjectName;
    protected System.Web.UI.WebControls.Literal BussinessName;
    protected System.Web.UI.WebControls.Literal ProjectType;
    protected System.Web.UI.WebControls.Literal Version;
    protected System.Web.UI.WebControls.Literal Revision;
    protected System.Web.UI.WebControls.Literal IntegrationStatus;
    protected System.Web.UI.WebControls.Literal IntegrationType1;
    protected System.Web.UI.WebControls.Literal LastIntegration;
    protected System.Web.UI.WebControls.Literal NextIntegration;
    protected System.Web.UI.WebControls.Literal TagLiteral;
    protected System.Web.UI.WebControls.Panel Panel3;
    protected System.Web.UI.WebControls.Panel Panel11;
    protected System.Web.UI.WebControls.HyperLink FeedHyperLink;
    protected System.Web.UI.WebControls.HyperLink ProjectArtifactsHyperLink;
    protected System.Web.UI.WebControls.HyperLink IntegrationHistoryHyperLink;
    protected System.Web.UI.WebControls.HyperLink EditProjectHyperLink;
    protected System.Web.UI.WebControls.HyperLink CreateBranchHyperLink;
    protected System.Web.UI.WebControls.HyperLink DependenciesHyperLink;
    protected System.Web.UI.WebControls.Image LockedImage;
    protected System.Web.UI.WebControls.Repeater BranchesRepeater;
    protected System.Web.UI.WebControls.Repeater SubprojectsRepeater;
    protected System.Web.UI.WebControls.Repeater IntegrationHistoryRepeater;
    protected System.Web.UI.WebControls.Repeater NotesRepeater;
    protected System.Web.UI.WebControls.MultiView MultiView1;
    protected System.Web.UI.WebControls.MultiView MultiView2;
    protected System.Web.UI.WebControls.View PendingView;
    protected System.Web.UI.WebControls.View FinishedView;
    protected System.Web.UI.WebControls.View IntegrationEnabledView;
    protected System.Web.UI.WebControls.View IntegrationDisabledView;
    protected System.Web.UI.WebControls.TextBox NewNoteTextBox;
}
