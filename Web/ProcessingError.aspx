<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="ProcessingError" Title="Error" EnableViewState="false" %>
<%-- No view state: Mono can't serialize every exception (a service fault) into it. --%>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <h2><asp:Literal ID="Literal1" runat="server" Text="The request could not be processed." /></h2>
    <asp:Panel ID="Panel1" runat="server" CssClass="error">
        <asp:Literal ID="ExceptionLiteral" runat="server" />
    </asp:Panel>
</asp:Content>
