<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="ProjectDependencies" Title="Dependencies" %>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <h2><asp:Literal ID="Literal1" runat="server" Text="Dependencies of {0}" /></h2>
    <asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="~/DependencyDiagram.ashx" Text="Open the diagram alone" /><br />
    <asp:Image ID="Image1" runat="server" ImageUrl="~/DependencyDiagram.ashx" AlternateText="Dependency diagram" />
</asp:Content>
