<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="ProjectDetails" Title="Project" %>
<asp:Content ContentPlaceHolderID="leftPanel" runat="server">
    <asp:MultiView ID="MultiView2" runat="server">
        <asp:View ID="PendingView" runat="server">
            <asp:LinkButton ID="AbortLinkButton" runat="server" OnClick="AbortLinkButton_Click" CausesValidation="false" Text="Abort integration" /><br />
        </asp:View>
        <asp:View ID="FinishedView" runat="server">
            <asp:LinkButton ID="ForceIntegrateLinkButton" runat="server" OnClick="ForceIntegrateLinkButton_Click" CausesValidation="false" Text="Force integration" /><br />
            <asp:LinkButton ID="ForceAllIntegrateLinkButton" runat="server" OnClick="ForceAllIntegrateLinkButton_Click" CausesValidation="false" Text="Force integration with sub-projects" /><br />
            <asp:LinkButton ID="IntegrateWithChangeLinkButton" runat="server" OnClick="IntegrateWithChangeLinkButton_Click" CausesValidation="false" Text="Integrate with the next change" /><br />
        </asp:View>
    </asp:MultiView>
    <asp:MultiView ID="MultiView1" runat="server">
        <asp:View ID="IntegrationEnabledView" runat="server">
            <asp:LinkButton ID="DisableIntegrationLinkButton" runat="server" OnClick="DisableIntegrationLinkButton_Click" CausesValidation="false" Text="Disable integration" /><br />
        </asp:View>
        <asp:View ID="IntegrationDisabledView" runat="server">
            <asp:LinkButton ID="EnableIntegrationLinkButton" runat="server" OnClick="EnableIntegrationLinkButton_Click" CausesValidation="false" Text="Enable integration" /><br />
        </asp:View>
    </asp:MultiView>
    <asp:HyperLink ID="IntegrationHistoryHyperLink" runat="server" NavigateUrl="~/IntegrationHistory.aspx" Text="Integration history" /><br />
    <asp:HyperLink ID="EditProjectHyperLink" runat="server" NavigateUrl="~/ProjectEdit.aspx" Text="Edit project" /><br />
    <asp:HyperLink ID="CreateBranchHyperLink" runat="server" NavigateUrl="~/ProjectEdit.aspx?branch=true" Text="Create branch" /><br />
    <asp:HyperLink ID="DependenciesHyperLink" runat="server" NavigateUrl="~/ProjectDependencies.aspx" Text="Dependencies" /><br />
    <asp:HyperLink ID="FeedHyperLink" runat="server" NavigateUrl="~/Feed.ashx" Text="RSS feed" /><br />
</asp:Content>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <asp:Label ID="IntegrationDisabledAlertLabel" runat="server" CssClass="alert" Text="Integration is disabled for this project." />
    <h2><asp:Literal ID="ProjectName" runat="server" /></h2>
    <asp:Panel ID="Panel3" runat="server"><asp:Literal ID="BussinessName" runat="server" /></asp:Panel>
    <p><asp:Literal ID="ProjectType" runat="server" /></p>
    <table class="details">
        <tr><td><asp:Literal ID="Version" runat="server" Text="Version: {0}" /> <asp:Literal ID="TagLiteral" runat="server" /> <asp:Image ID="LockedImage" runat="server" ImageUrl="~/Images/locked.png" AlternateText="locked" /></td></tr>
        <tr><td><asp:Literal ID="Revision" runat="server" Text="Revision: {0}" /></td></tr>
        <tr><td><asp:Literal ID="IntegrationStatus" runat="server" Text="Status: {0}" /></td></tr>
        <tr><td><asp:Literal ID="IntegrationType1" runat="server" Text="Schedule: {0}" /></td></tr>
        <tr><td><asp:Literal ID="LastIntegration" runat="server" Text="Last integration: {0}" /></td></tr>
        <tr><td><asp:Literal ID="NextIntegration" runat="server" Text="Next integration: {0}" /></td></tr>
    </table>
    <asp:Panel ID="Panel11" runat="server">Artifacts: <asp:HyperLink ID="ProjectArtifactsHyperLink" runat="server" /></asp:Panel>
    <h3>Branches</h3>
    <asp:Repeater ID="BranchesRepeater" runat="server">
        <HeaderTemplate><ul class="simpleList"></HeaderTemplate>
        <ItemTemplate><li><asp:HyperLink runat="server" NavigateUrl='<%# "~/ProjectDetails.aspx?projectid=" + Eval("ProjectId") %>' Text='<%# HttpUtility.HtmlEncode(Eval("Name")) %>' /></li></ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
    </asp:Repeater>
    <h3>Sub-projects</h3>
    <asp:Repeater ID="SubprojectsRepeater" runat="server">
        <HeaderTemplate><ul class="simpleList"></HeaderTemplate>
        <ItemTemplate><li><asp:HyperLink runat="server" NavigateUrl='<%# "~/ProjectDetails.aspx?projectid=" + Eval("ProjectId") %>' Text='<%# HttpUtility.HtmlEncode(Eval("Name")) %>' /></li></ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
    </asp:Repeater>
    <h3>Last integrations</h3>
    <asp:Repeater ID="IntegrationHistoryRepeater" runat="server">
        <HeaderTemplate><table class="grid"><tr><th>Version</th><th>Status</th><th>Started</th><th>By</th></tr></HeaderTemplate>
        <ItemTemplate><tr>
            <td><asp:HyperLink runat="server" NavigateUrl='<%# "~/IntegrationDetails.aspx?historyid=" + Eval("HistoryId") %>' Text='<%# Eval("Version") %>' /></td>
            <td><%# Types.IntegrationStatus.Display(Eval("IntegrationStatus")) %></td>
            <td><%# Types.Time.Display(Eval("StartTime")) %></td>
            <td><%# HttpUtility.HtmlEncode(Eval("UserName")) %></td>
        </tr></ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <h3>Notes</h3>
    <asp:Repeater ID="NotesRepeater" runat="server">
        <ItemTemplate>
            <div class="note">
                <div class="separationLine"><%# HttpUtility.HtmlEncode(Eval("UserName")) %>, <%# Types.Time.Display(Eval("Time")) %>
                    <asp:LinkButton runat="server" OnCommand="NoteLinkButton_Command" CommandName="Delete" CommandArgument='<%# Eval("NoteId") %>' CausesValidation="false" Text="Delete" /></div>
                <%# Types.String.DisplayMultilineString(Eval("Text")) %>
            </div>
        </ItemTemplate>
    </asp:Repeater>
    <asp:TextBox ID="NewNoteTextBox" runat="server" TextMode="MultiLine" Rows="3" Columns="60" />
    <asp:RequiredFieldValidator runat="server" ControlToValidate="NewNoteTextBox" ValidationGroup="Note" Text="*" />
    <asp:Button ID="AddNoteButton" runat="server" OnClick="AddNoteButton_Click" ValidationGroup="Note" Text="Add note" />
</asp:Content>
