<%@ Control Language="C#" Inherits="DependentProjects" %>
<%-- The chosen projects; a click on the list opens the projects to choose from. --%>
<asp:ListBox ID="ListBox1" runat="server" Rows="4" CssClass="dependentProjects" ToolTip="Click to choose the projects" />
<asp:Panel ID="Panel1" runat="server" CssClass="popup">
    <asp:ListBox ID="ListBox2" runat="server" Rows="10" SelectionMode="Multiple" /><br />
    <asp:Button ID="SelectButton" runat="server" Text="Choose" OnClick="SelectButton_Click" CausesValidation="false" />
</asp:Panel>
<ajaxToolkit:PopupControlExtender ID="PopupControlExtender1" runat="server" TargetControlID="ListBox1" PopupControlID="Panel1" />
