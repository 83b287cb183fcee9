<%@ Control Language="C#" Inherits="StaticDataSettings" %>
<%@ Assembly Name="Web" %>
<table>
    <tr><td><asp:Literal runat="server" Text="<%# Resources.TaskSettings.SourceLocation %>" /></td>
        <td><asp:TextBox ID="TextBox1" runat="server" />
            <asp:RequiredFieldValidator ID="TextBox1Validator" runat="server" ControlToValidate="TextBox1" Display="Dynamic" CssClass="error" ErrorMessage="<%# Resources.TaskSettings.SourceLocationValidator %>" /></td></tr>
    <tr><td><asp:Literal runat="server" Text="<%# Resources.TaskSettings.DestinationLocation %>" /></td>
        <td><asp:TextBox ID="TextBox2" runat="server" /></td></tr>
    <tr><td><asp:Literal runat="server" Text="<%# Resources.TaskSettings.UserName %>" /></td>
        <td><asp:TextBox ID="TextBox3" runat="server" /></td></tr>
    <tr><td><asp:Literal runat="server" Text="<%# Resources.TaskSettings.Password %>" /></td>
        <td><asp:TextBox ID="TextBox4" runat="server" TextMode="Password" /></td></tr>
</table>
