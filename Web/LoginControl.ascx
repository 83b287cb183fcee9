<%@ Control Language="C#" Inherits="LoginControl" %>
<asp:MultiView ID="MultiView1" runat="server">
    <asp:View ID="AnonymousView" runat="server">
        <asp:Login ID="Login1" runat="server" OnLoggedIn="Login1_LoggedIn" TitleText="" DisplayRememberMe="false" />
    </asp:View>
    <asp:View ID="LoggedInView" runat="server">
        <asp:Literal ID="Literal1" runat="server" Text="Signed in as" />
        <asp:LoginName ID="LoginName1" runat="server" />
        <asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="~/MyAccount.aspx" Text="My account" />
        <asp:LinkButton ID="LogoutButton" runat="server" OnClick="LogoutButton_click" CausesValidation="false" Text="Sign out" />
    </asp:View>
</asp:MultiView>
