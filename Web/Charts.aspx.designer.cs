public partial class Charts
{
    protected System.Web.UI.WebControls.MultiView ChartMultiView;
    protected System.Web.UI.WebControls.MultiView MultiView1;
    protected System.Web.UI.WebControls.View PieChartView;
    protected System.Web.UI.WebControls.View StackedColumnChartView;
    protected System.Web.UI.WebControls.View ColumnChartView;
    protected System.Web.UI.WebControls.View DefaultView;
    protected System.Web.UI.WebControls.View id2View;
    protected System.Web.UI.WebControls.View id3View;
    protected System.Web.UI.WebControls.View id4View;
    protected System.Web.UI.DataVisualization.Charting.Chart Chart1;
    protected System.Web.UI.DataVisualization.Charting.Chart Chart2;
    protected System.Web.UI.DataVisualization.Charting.Chart Chart3;
    protected System.Web.UI.WebControls.DropDownList DropDownList1;
    protected System.Web.UI.WebControls.DropDownList DropDownList2;
    protected System.Web.UI.WebControls.DropDownList DropDownList3;
    protected System.Web.UI.WebControls.DropDownList DropDownList4;
    protected System.Web.UI.WebControls.HyperLink HyperLink2;
    protected System.Web.UI.WebControls.HyperLink HyperLink3;
    protected System.Web.UI.WebControls.HyperLink HyperLink4;
}
