<%@ Control Language="C#" Inherits="NUnitSettings" %>
<%@ Assembly Name="Web" %>
<table>
    <tr><td><asp:Literal ID="Literal1" runat="server" Text="<%# Resources.TaskSettings.TargetFile %>" /></td>
        <td><asp:TextBox ID="TextBox1" runat="server" />
            <asp:RequiredFieldValidator ID="TextBox1Validator" runat="server" ControlToValidate="TextBox1" Display="Dynamic" CssClass="error" ErrorMessage="<%# Resources.TaskSettings.TargetFileValidator %>" /><br />
            <span class="hintText"><asp:Literal ID="Literal2" runat="server" Text="<%# Resources.TaskSettings.TargetNUnitFileToolTip %>" /></span></td></tr>
</table>
