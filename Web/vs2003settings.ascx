<%@ Control Language="C#" Inherits="VS2003Settings" %>
<%@ Assembly Name="Web" %>
<table>
    <tr><td><asp:Literal ID="Literal1" runat="server" Text="<%# Resources.TaskSettings.BuildType %>" /></td>
        <td><asp:TextBox ID="TextBox1" runat="server" />
            <asp:RequiredFieldValidator ID="TextBox1Validator" runat="server" ControlToValidate="TextBox1" Display="Dynamic" CssClass="error" ErrorMessage="<%# Resources.TaskSettings.BuildTypeValidator %>" /></td></tr>
    <tr><td><asp:Literal ID="Literal2" runat="server" Text="<%# Resources.TaskSettings.SolutionName %>" /></td>
        <td><asp:TextBox ID="TextBox2" runat="server" />
            <asp:RequiredFieldValidator ID="TextBox2Validator" runat="server" ControlToValidate="TextBox2" Display="Dynamic" CssClass="error" ErrorMessage="<%# Resources.TaskSettings.SolutionNameValidator %>" />
            <asp:RegularExpressionValidator ID="TextBox2Validator1" runat="server" ControlToValidate="TextBox2" Display="Dynamic" CssClass="error" ValidationExpression='[^:*?"<>|]+' ErrorMessage="<%# Resources.TaskSettings.SolutionNameValidator %>" /></td></tr>
    <tr><td><asp:Literal ID="Literal3" runat="server" Text="<%# Resources.TaskSettings.ProjectName %>" /></td>
        <td><asp:TextBox ID="TextBox3" runat="server" />
            <asp:RequiredFieldValidator ID="TextBox3Validator" runat="server" ControlToValidate="TextBox3" Display="Dynamic" CssClass="error" ErrorMessage="<%# Resources.TaskSettings.ProjectNameValidator %>" /></td></tr>
    <tr><td><asp:Literal ID="Literal4" runat="server" Text="<%# Resources.TaskSettings.ArtifactDirLocation %>" /></td>
        <td><asp:TextBox ID="TextBox4" runat="server" /></td></tr>
</table>
