<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="MyAccount" Title="My account" %>
<asp:Content ContentPlaceHolderID="leftPanel" runat="server">
    <asp:LinkButton ID="ChangePasswordLinkButton" runat="server" CausesValidation="false" Text="Change password" />
    <asp:Panel ID="Panel1" runat="server" CssClass="popup">
        <h3>Change password</h3>
        <asp:Literal ID="DoesntMatchErrorLiteral" runat="server" Visible="false" Text="<p class='error'>The new passwords don't match.</p>" />
        <asp:Literal ID="ChangeErrorLiteral" runat="server" Visible="false" Text="<p class='error'>The password could not be changed: check the old password and the rules for a new one.</p>" />
        Old password: <asp:TextBox ID="OldPasswordTextBox" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator runat="server" ControlToValidate="OldPasswordTextBox" ValidationGroup="Password" Text="*" /><br />
        New password: <asp:TextBox ID="NewPasswordTextBox1" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator runat="server" ControlToValidate="NewPasswordTextBox1" ValidationGroup="Password" Text="*" /><br />
        New password again: <asp:TextBox ID="NewPasswordTextBox2" runat="server" TextMode="Password" /><br />
        <asp:Button ID="ChangeButton" runat="server" OnClick="ChangeButton_Click" ValidationGroup="Password" Text="Change" />
        <asp:Button ID="CancelButton" runat="server" CausesValidation="false" Text="Cancel" />
    </asp:Panel>
    <ajaxToolkit:ModalPopupExtender ID="ModalPopupExtender3" runat="server" TargetControlID="ChangePasswordLinkButton" PopupControlID="Panel1" CancelControlID="CancelButton" />
</asp:Content>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <h2>My account</h2>
    E-mail: <asp:TextBox ID="EmailTextBox" runat="server" Columns="40" />
    <asp:RegularExpressionValidator runat="server" ControlToValidate="EmailTextBox" ValidationGroup="Email" ValidationExpression="[^@\s]+@[^@\s]+" Text="Enter an e-mail address" />
    <asp:Button ID="EditUserButton" runat="server" OnClick="EditUserButton_Click" ValidationGroup="Email" Text="Save" />
</asp:Content>
