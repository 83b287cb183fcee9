public partial class Settings
{
    protected System.Web.UI.WebControls.MultiView ActionsMultiView;
    protected System.Web.UI.WebControls.MultiView MultiView1;
    protected System.Web.UI.WebControls.View EditSettingsActionsView;
    protected System.Web.UI.WebControls.View EditSettingsView;
    protected System.Web.UI.WebControls.View ImportProjectsActionsView;
    protected System.Web.UI.WebControls.View CanNotImportView;
    protected System.Web.UI.WebControls.View ImportProjectsView;
    protected System.Web.UI.WebControls.View AddBuildServerActionsView;
    protected System.Web.UI.WebControls.View AddBuildServerView;
    protected System.Web.UI.WebControls.View EditBuildServerActionsView;
    protected System.Web.UI.WebControls.View EditBuildServerView;
    protected System.Web.UI.WebControls.View ListActionsView;
    protected System.Web.UI.WebControls.View ListView;
    protected System.Web.UI.WebControls.CheckBox CheckBox1;
    protected System.Web.UI.WebControls.CheckBox CheckBox2;
    protected System.Web.UI.WebControls.DropDownList DropDownList1;
    protected System.Web.UI.WebControls.DropDownList DropDownList2;
    protected System.Web.UI.WebControls.TextBox TextBox1;
    protected System.Web.UI.WebControls.TextBox TextBox2;
    protected System.Web.UI.WebControls.TextBox TextBox3;
    protected System.Web.UI.WebControls.TextBox TextBox4;
    protected System.Web.UI.WebControls.TextBox TextBox5;
    protected System.Web.UI.WebControls.TextBox TextBox6;
    protected System.Web.UI.WebControls.TextBox TextBox7;
    protected System.Web.UI.WebControls.Literal CanNotImportLiteral;
    protected System.Web.UI.WebControls.Literal Literal11;
    protected System.Web.UI.WebControls.Literal Literal12;
    protected System.Web.UI.WebControls.Literal Literal17;
    protected System.Web.UI.WebControls.Literal Literal22;
    protected System.Web.UI.WebControls.Repeater Repeater1;
    protected System.Web.UI.WebControls.FileUpload FileUpload1;
    protected System.Web.UI.WebControls.Label ProjectListLabel;
}
