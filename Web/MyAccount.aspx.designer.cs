public partial class MyAccount
{
    protected System.Web.UI.WebControls.TextBox EmailTextBox;
    protected System.Web.UI.WebControls.TextBox OldPasswordTextBox;
    protected System.Web.UI.WebControls.TextBox NewPasswordTextBox1;
    protected System.Web.UI.WebControls.TextBox NewPasswordTextBox2;
    protected System.Web.UI.WebControls.Literal ChangeErrorLiteral;
    protected System.Web.UI.WebControls.Literal DoesntMatchErrorLiteral;
    protected AjaxControlToolkit.ModalPopupExtender ModalPopupExtender3;
}
