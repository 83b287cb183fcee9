<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="IntegrationDetails" Title="Integration" %>
<asp:Content ContentPlaceHolderID="leftPanel" runat="server">
    <asp:MultiView ID="MultiView1" runat="server">
        <asp:View ID="DeletedView" runat="server" />
        <asp:View ID="LockedView" runat="server">
            <asp:LinkButton ID="UnlockLinkButton" runat="server" OnClick="UnlockLinkButton_Click" CausesValidation="false" Text="Unlock artifacts" /><br />
        </asp:View>
        <asp:View ID="UnlockedView" runat="server">
            <asp:LinkButton ID="LockLinkButton" runat="server" OnClick="LockLinkButton_Click" CausesValidation="false" Text="Lock artifacts" /><br />
        </asp:View>
    </asp:MultiView>
    <asp:PlaceHolder ID="PlaceHolder2" runat="server">
        <asp:LinkButton ID="DeleteButton" runat="server" OnClick="DeleteButton_Click" CausesValidation="false" Text="Delete artifacts" OnClientClick="return confirm('Delete the artifacts of this integration?');" /><br />
    </asp:PlaceHolder>
    <asp:HyperLink ID="BuildLogHyperLink" runat="server" NavigateUrl="~/IntegrationDetails.aspx?showlog=true" Text="Build log" /><br />
    <asp:HyperLink ID="BuildLogXmlHyperLink" runat="server" NavigateUrl="~/IntegrationDetails.aspx?showxml=true" Text="Build log as XML" /><br />
    <asp:HyperLink ID="DependenciesHyperLink" runat="server" NavigateUrl="~/ProjectDependencies.aspx" Text="Dependencies" /><br />
</asp:Content>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <h2><asp:HyperLink ID="ProjectDetailsHyperLink" runat="server" NavigateUrl="~/ProjectDetails.aspx?projectid={0}" /></h2>
    <table class="details">
        <tr><td><asp:Literal ID="Version" runat="server" Text="Version: {0}" />
            <asp:Image ID="LockedImage" runat="server" ImageUrl="~/Images/locked.png" AlternateText="locked" ToolTip="Artifacts locked" />
            <asp:Image ID="DeletedImage" runat="server" ImageUrl="~/Images/deleted.png" AlternateText="deleted" ToolTip="Artifacts deleted" /></td></tr>
        <tr><td><asp:Literal ID="IntegrationStatus" runat="server" Text="Status: {0}" /></td></tr>
        <tr><td><asp:Literal ID="Duration" runat="server" Text="Started {0}, finished {1} (duration {2})" /></td></tr>
        <tr><td><asp:Literal ID="StartedBy" runat="server" Text="Started by: {0}" /></td></tr>
        <tr><td><asp:Literal ID="VersionControlUrl" runat="server" Text="Version control: {0}" /></td></tr>
        <tr><td><asp:Literal ID="Revision" runat="server" Text="Revision: {0}" /></td></tr>
    </table>
    <asp:Panel ID="Panel11" runat="server">Artifacts: <asp:HyperLink ID="ProjectArtifactsHyperLink" runat="server" /></asp:Panel>
    <p>
        <asp:TextBox ID="TagTextBox" runat="server" MaxLength="50" />
        <asp:Button ID="TagButton" runat="server" OnClick="TagButton_Click" CausesValidation="false" Text="Tag" />
    </p>
    <h3>Dependencies</h3>
    <asp:Repeater ID="SubProjectsRepeater" runat="server">
        <HeaderTemplate><table class="grid"><tr><th>Project</th><th>Version</th><th>Status</th><th>Started</th><th>Tag</th></tr></HeaderTemplate>
        <ItemTemplate><tr>
            <td><asp:HyperLink runat="server" NavigateUrl='<%# "~/ProjectDetails.aspx?projectid=" + Eval("ProjectId") %>' Text='<%# HttpUtility.HtmlEncode(Eval("ProjectName")) %>' /></td>
            <td><asp:HyperLink runat="server" NavigateUrl='<%# "~/IntegrationDetails.aspx?historyid=" + Eval("HistoryId") %>' Text='<%# HttpUtility.HtmlEncode(Eval("Version")) %>' /></td>
            <td><%# Types.IntegrationStatus.Display(Eval("IntegrationStatus")) %></td>
            <td><%# Types.Time.Display(Eval("StartTime")) %></td>
            <td><%# HttpUtility.HtmlEncode(Eval("Tag")) %></td>
        </tr></ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <asp:PlaceHolder ID="PlaceHolder1" runat="server" />
</asp:Content>
