<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="IntegrationHistory" Title="Integration history" %>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <h2><asp:Literal ID="projectCaption" runat="server" Text="Integration history of {0}" /></h2>
    <p><asp:Literal ID="resultsCaption" runat="server" Text="Integrations: {0}" /></p>
    <asp:Repeater ID="IntegrationHistoryRepeater" runat="server">
        <HeaderTemplate><table class="grid"><tr><th>Version</th><th>Status</th><th>Started</th><th>Finished</th><th>By</th><th>Revision</th><th>Tag</th><th></th></tr></HeaderTemplate>
        <ItemTemplate><tr>
            <td><asp:HyperLink runat="server" NavigateUrl='<%# "~/IntegrationDetails.aspx?historyid=" + Eval("HistoryId") %>' Text='<%# HttpUtility.HtmlEncode(Eval("Version")) %>' /></td>
            <td><%# Types.IntegrationStatus.Display(Eval("IntegrationStatus")) %></td>
            <td><%# Types.Time.Display(Eval("StartTime")) %></td>
            <td><%# Types.Time.Display(Eval("EndTime")) %></td>
            <td><%# HttpUtility.HtmlEncode(Eval("UserName")) %></td>
            <td><%# HttpUtility.HtmlEncode(Eval("Revision")) %></td>
            <td><%# HttpUtility.HtmlEncode(Eval("Tag")) %></td>
            <td><%# (bool)Eval("IsLocked") ? "locked" : "" %> <%# (bool)Eval("IsDeleted") ? "artifacts deleted" : "" %></td>
        </tr></ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <p>
        <asp:HyperLink ID="previousHyperLink" runat="server" NavigateUrl="~/IntegrationHistory.aspx" Text="Newer" />
        <asp:Repeater ID="pagingRepeater" runat="server">
            <ItemTemplate> <asp:HyperLink runat="server" NavigateUrl='<%# "~/IntegrationHistory.aspx?projectid=" + ProjectId + "&pageid=" + Container.DataItem %>' Text='<%# Container.DataItem %>' Enabled='<%# (int)Container.DataItem != PageId %>' /> </ItemTemplate>
        </asp:Repeater>
        <asp:HyperLink ID="nextHyperLink" runat="server" NavigateUrl="~/IntegrationHistory.aspx" Text="Older" />
    </p>
</asp:Content>
