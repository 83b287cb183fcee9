public partial class IntegrationHistory
{
    protected System.Web.UI.WebControls.Literal projectCaption;
    protected System.Web.UI.WebControls.Literal resultsCaption;
    protected System.Web.UI.WebControls.HyperLink previousHyperLink;
    protected System.Web.UI.WebControls.HyperLink nextHyperLink;
    protected System.Web.UI.WebControls.Repeater IntegrationHistoryRepeater;
    protected System.Web.UI.WebControls.Repeater pagingRepeater;
}
