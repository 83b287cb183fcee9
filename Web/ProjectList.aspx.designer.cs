public partial class ProjectList
{
    protected System.Web.UI.WebControls.MultiView ProjectView;
    protected System.Web.UI.WebControls.MultiView ActionsView;
    protected System.Web.UI.WebControls.View TreeView;
    protected System.Web.UI.WebControls.View DevelopersView;
    protected System.Web.UI.WebControls.View ManagersView;
    protected System.Web.UI.WebControls.View AnnonymousView;
    protected System.Web.UI.WebControls.View DevelopersActionsView;
    protected System.Web.UI.WebControls.View ManagersActionsView;
    protected System.Web.UI.WebControls.View AnonymousActionsView;
    protected System.Web.UI.WebControls.Panel Panel2;
    protected System.Web.UI.Timer Timer1;
    protected System.Web.UI.UpdatePanel UpdatePanel1;
    protected System.Web.UI.WebControls.LinkButton EnableIntegrationLinkButton1;
    protected System.Web.UI.WebControls.LinkButton EnableIntegrationLinkButton2;
    protected System.Web.UI.WebControls.LinkButton DisableIntegrationLinkButton1;
    protected System.Web.UI.WebControls.LinkButton DisableIntegrationLinkButton2;
    protected System.Web.UI.WebControls.Label IntegrationDisabledAlertLabel;
    protected System.Web.UI.WebControls.GridView developersGridView;
    protected System.Web.UI.WebControls.GridView managersGridView;
    protected System.Web.UI.WebControls.GridView annonymousGridView;
    protected System.Web.UI.WebControls.Literal ProjectsCount1;
    protected System.Web.UI.WebControls.Literal ProjectsCount2;
    protected System.Web.UI.WebControls.Literal ProjectsCount3;
}
