<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="BasePage" Title="Page not found" %>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <h2>Page not found</h2>
    <p>The page or project asked for does not exist. <a href="ProjectList.aspx">Back to the projects</a></p>
</asp:Content>
