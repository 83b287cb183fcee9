<%@ Control Language="C#" Inherits="AspNet2_0Settings" %>
<%@ Assembly Name="Web" %>
<table>
    <tr><td><asp:Literal ID="Literal1" runat="server" Text="<%# Resources.TaskSettings.BuildType %>" /></td>
        <td><asp:RadioButton ID="RadioButton1" runat="server" GroupName="BuildType" Text="<%# Resources.TaskSettings.debug %>" />
            <asp:RadioButton ID="RadioButton2" runat="server" GroupName="BuildType" Text="<%# Resources.TaskSettings.release %>" /></td></tr>
    <tr><td><asp:Literal ID="Literal3" runat="server" Text="<%# Resources.TaskSettings.deployType %>" /></td>
        <td><asp:RadioButton ID="RadioButton3" runat="server" GroupName="DeployType" Text="<%# Resources.TaskSettings.xcopy %>" /><br />
            <asp:RadioButton ID="RadioButton4" runat="server" GroupName="DeployType" Text="<%# Resources.TaskSettings.updatable %>" /><br />
            <asp:RadioButton ID="RadioButton5" runat="server" GroupName="DeployType" Text="<%# Resources.TaskSettings.notUpdatable %>" /><br />
            <asp:RadioButton ID="RadioButton6" runat="server" GroupName="DeployType" Text="<%# Resources.TaskSettings.merge %>" /></td></tr>
    <tr><td><asp:Literal ID="Literal4" runat="server" Text="<%# Resources.TaskSettings.solutionDirLocation %>" /></td>
        <td><asp:TextBox ID="TextBox1" runat="server" /></td></tr>
    <tr><td><asp:Literal ID="Literal2" runat="server" Text="<%# Resources.TaskSettings.ArtifactDirLocation %>" /></td>
        <td><asp:TextBox ID="TextBox2" runat="server" /></td></tr>
</table>
