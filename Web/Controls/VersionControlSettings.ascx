<%@ Control Language="C#" Inherits="Controls_VersionControlSettings" %>
<%-- Items in the order the control reads them: Team Foundation Server, its older version, SourceSafe, none. --%>
<asp:DropDownList ID="DropDownList1" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="DropDownList1_SelectedIndexChanged">
    <asp:ListItem Text="Team Foundation Server" />
    <asp:ListItem Text="Team Foundation Server (older)" />
    <asp:ListItem Text="SourceSafe" />
    <asp:ListItem Text="None" />
</asp:DropDownList>
<asp:MultiView ID="MultiView1" runat="server">
    <asp:View ID="UrlView" runat="server">
        <table>
            <tr><td>Address</td><td><asp:TextBox ID="TextBox1" runat="server" Columns="50" /></td></tr>
            <tr><td>User name</td><td><asp:TextBox ID="TextBox2" runat="server" /></td></tr>
            <tr><td>Password</td><td><asp:TextBox ID="TextBox3" runat="server" TextMode="Password" /></td></tr>
        </table>
    </asp:View>
    <asp:View ID="ServerItemView" runat="server">
        <table>
            <tr><td>Database</td><td><asp:TextBox ID="TextBox4" runat="server" Columns="40" /></td></tr>
            <tr><td>Project</td><td><asp:TextBox ID="TextBox5" runat="server" Columns="40" /></td></tr>
            <tr><td>User name</td><td><asp:TextBox ID="TextBox6" runat="server" /></td></tr>
            <tr><td>Password</td><td><asp:TextBox ID="TextBox7" runat="server" TextMode="Password" /></td></tr>
        </table>
    </asp:View>
    <asp:View ID="EmptyView" runat="server">
        No version control.
    </asp:View>
</asp:MultiView>
