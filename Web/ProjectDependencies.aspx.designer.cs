public partial class ProjectDependencies
{
    protected System.Web.UI.WebControls.Literal Literal1;
    protected System.Web.UI.WebControls.Image Image1;
    protected System.Web.UI.WebControls.HyperLink HyperLink1;
}
