<%@ Control Language="C#" Inherits="VersionNumberPrototype" %>
<%-- Each part's items: index i is the part type (i + 1) % 5, as the control reads them. --%>
<asp:DropDownList ID="DropDownList1" runat="server">
    <asp:ListItem Text="Fixed" /><asp:ListItem Text="Branch" /><asp:ListItem Text="Build" /><asp:ListItem Text="Revision" /><asp:ListItem Text="Build in tree" />
</asp:DropDownList>.<asp:DropDownList ID="DropDownList2" runat="server">
    <asp:ListItem Text="Fixed" /><asp:ListItem Text="Branch" /><asp:ListItem Text="Build" /><asp:ListItem Text="Revision" /><asp:ListItem Text="Build in tree" />
</asp:DropDownList>.<asp:DropDownList ID="DropDownList3" runat="server">
    <asp:ListItem Text="Fixed" /><asp:ListItem Text="Branch" /><asp:ListItem Text="Build" /><asp:ListItem Text="Revision" /><asp:ListItem Text="Build in tree" />
</asp:DropDownList>.<asp:DropDownList ID="DropDownList4" runat="server">
    <asp:ListItem Text="Fixed" /><asp:ListItem Text="Branch" /><asp:ListItem Text="Build" /><asp:ListItem Text="Revision" /><asp:ListItem Text="Build in tree" />
</asp:DropDownList>
