<%@ Control Language="C#" Inherits="CustomSettings" %>
<%@ Assembly Name="Web" %>
<table>
    <tr><td><asp:Literal ID="Literal2" runat="server" Text="<%# Resources.TaskSettings.buildTool %>" /></td>
        <td><asp:RadioButton ID="RadioButton1" runat="server" GroupName="BuildTool" Text="<%# Resources.TaskSettings.nant %>" />
            <asp:RadioButton ID="RadioButton2" runat="server" GroupName="BuildTool" Text="<%# Resources.TaskSettings.msBuild %>" /></td></tr>
    <tr><td><asp:Literal ID="Literal1" runat="server" Text="<%# Resources.TaskSettings.buildScript %>" /></td>
        <td><asp:TextBox ID="TextBox1" runat="server" /></td></tr>
    <tr><td><asp:Literal ID="Literal3" runat="server" Text="<%# Resources.TaskSettings.TargetFile %>" /></td>
        <td><asp:TextBox ID="TextBox2" runat="server" /><br />
            <span class="hintText"><asp:Literal ID="Literal4" runat="server" Text="<%# Resources.TaskSettings.TargetScriptFileToolTip %>" /></span></td></tr>
</table>
