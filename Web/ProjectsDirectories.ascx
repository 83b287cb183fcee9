<%@ Control Language="C#" Inherits="ProjectsDirectories" %>
<%-- One row per sub-project: the directory it is checked out to. --%>
<asp:Repeater ID="Repeater1" runat="server">
    <HeaderTemplate><table></HeaderTemplate>
    <ItemTemplate>
        <tr><td><asp:Literal ID="Literal1" runat="server" Mode="Encode" Text='<%# Eval("Name") %>' />
                <asp:HiddenField ID="HiddenField1" runat="server" Value='<%# Eval("ProjectId") %>' /></td>
            <td><asp:TextBox ID="TextBox1" runat="server" Text='<%# Eval("Directory") %>' />
                <asp:RequiredFieldValidator ID="TextBox1Validator" runat="server" ControlToValidate="TextBox1" ValidationGroup='<%# validationGroup %>' Display="Dynamic" CssClass="error" ErrorMessage="Enter the directory." /></td></tr>
    </ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>
