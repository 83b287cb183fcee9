<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="Users" Title="Users" %>
<asp:Content ContentPlaceHolderID="leftPanel" runat="server">
    <asp:MultiView ID="ActionsMultiView" runat="server">
        <asp:View ID="ListActionsView" runat="server">
            <asp:LinkButton ID="LinkButton1" runat="server" CausesValidation="false" Text="Add user" />
            <asp:Panel ID="Panel5" runat="server" CssClass="popup">
                <h3><asp:Literal ID="Literal1" runat="server" Text="New user" /></h3>
                <asp:Literal ID="Literal8" runat="server" Text="User name:" />
                <asp:TextBox ID="UserNameTextBox" runat="server" />
                <asp:RequiredFieldValidator ID="UserNameTextBoxValidator" runat="server" ControlToValidate="UserNameTextBox" ValidationGroup="Add" Text="*" ErrorMessage="Enter a user name" /><br />
                <asp:Button ID="AddButton" runat="server" OnClick="AddButton_Click" ValidationGroup="Add" Text="Add" />
                <asp:Button ID="CancelButton1" runat="server" CausesValidation="false" Text="Cancel" />
            </asp:Panel>
            <ajaxToolkit:ModalPopupExtender ID="ModalPopupExtender2" runat="server" TargetControlID="LinkButton1" PopupControlID="Panel5" CancelControlID="CancelButton1" />
        </asp:View>
        <asp:View ID="EditActionsView" runat="server">
            <asp:HyperLink runat="server" NavigateUrl="~/Users.aspx" Text="All users" /><br />
            <asp:LinkButton ID="LinkButton3" runat="server" CausesValidation="false" Text="Reset password" /><br />
            <asp:Panel ID="Panel6" runat="server" CssClass="popup">
                <asp:CheckBox ID="CheckBox1" runat="server" /> <asp:Literal ID="Literal10" runat="server" Text="Send the new password by e-mail" /><br />
                <asp:CheckBox ID="CheckBox2" runat="server" Checked="true" /> <asp:Literal ID="Literal11" runat="server" Text="Show the new password here" /><br />
                <asp:Button ID="ResetButton" runat="server" OnClick="ResetButton_Click" CausesValidation="false" Text="Reset password" />
                <asp:Button ID="CancelButton2" runat="server" CausesValidation="false" Text="Cancel" />
            </asp:Panel>
            <ajaxToolkit:ModalPopupExtender ID="ModalPopupExtender3" runat="server" TargetControlID="LinkButton3" PopupControlID="Panel6" CancelControlID="CancelButton2" />
            <asp:LinkButton ID="LinkButton2" runat="server" CausesValidation="false" Text="Remove user" />
            <asp:Panel ID="Panel3" runat="server" CssClass="popup">
                <asp:Literal ID="Literal7" runat="server" Text="Remove this user and the user's private projects?" /><br />
                <asp:Button ID="RemoveButton" runat="server" OnClick="RemoveButton_Click" CausesValidation="false" Text="Remove" />
                <asp:Button ID="CancelButton" runat="server" CausesValidation="false" Text="Cancel" />
            </asp:Panel>
            <ajaxToolkit:ModalPopupExtender ID="ModalPopupExtender1" runat="server" TargetControlID="LinkButton2" PopupControlID="Panel3" CancelControlID="CancelButton" />
        </asp:View>
    </asp:MultiView>
</asp:Content>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <asp:Panel ID="Panel1" runat="server">
        <asp:MultiView ID="MultiView1" runat="server">
            <asp:View ID="ListingView" runat="server">
                <asp:Panel ID="Panel2" runat="server">
                    <h2><asp:Literal ID="Literal3" runat="server" Text="Users" /></h2>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <HeaderTemplate><table class="grid"><tr><th>User</th><th>Roles</th></tr></HeaderTemplate>
                        <ItemTemplate><tr>
                            <td><asp:HyperLink runat="server" NavigateUrl='<%# "~/Users.aspx?userName=" + HttpUtility.UrlEncode((string)Eval("UserName")) %>' Text='<%# HttpUtility.HtmlEncode(Eval("UserName")) %>' /></td>
                            <td><%# Types.User.DisplayRoles(Eval("Roles")) %></td>
                        </tr></ItemTemplate>
                        <FooterTemplate></table></FooterTemplate>
                    </asp:Repeater>
                </asp:Panel>
            </asp:View>
            <asp:View ID="EditationView" runat="server">
                <asp:Panel ID="Panel4" runat="server">
                    <h2><asp:Literal ID="UserNameLiteral" runat="server" Mode="Encode" /></h2>
                    <asp:CheckBox ID="AdmininstratorCheckBox" runat="server" Text="Administrator" /><br />
                    <asp:CheckBox ID="ManagerCheckBox" runat="server" Text="Manager" /><br />
                    <asp:CheckBox ID="DeveloperCheckBox" runat="server" Text="Developer" /><br />
                    <asp:CheckBox ID="TesterCheckBox" runat="server" Text="Tester" />
                    <asp:CustomValidator ID="RolesValidator" runat="server" OnServerValidate="RolesValidator_ServerValidate" ValidationGroup="Edit" Text="Choose at least one role" /><br />
                    <asp:Literal ID="Literal2" runat="server" Text="E-mail:" /> <asp:TextBox ID="EmailTextBox" runat="server" Columns="40" /><br />
                    <asp:CheckBox ID="EnabledCheckBox" runat="server" Text="Enabled" /><br />
                    <asp:Literal ID="NewPasswordCaption" runat="server" Visible="false" Text="New password: " /><asp:Literal ID="NewPasswordLiteral" runat="server" Visible="false" Mode="Encode" /><br />
                    <asp:Button ID="EditUserButton" runat="server" OnClick="EditUserButton_Click" ValidationGroup="Edit" Text="Save" />
                </asp:Panel>
            </asp:View>
        </asp:MultiView>
    </asp:Panel>
</asp:Content>
