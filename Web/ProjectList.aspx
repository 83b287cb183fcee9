<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="ProjectList" Title="Projects" %>
<asp:Content ContentPlaceHolderID="leftPanel" runat="server">
    <asp:MultiView ID="ActionsView" runat="server">
        <asp:View ID="DevelopersActionsView" runat="server">
            <asp:HyperLink runat="server" NavigateUrl="~/ProjectEdit.aspx" Text="New project" /><br />
            <asp:HyperLink runat="server" NavigateUrl="~/ProjectList.aspx?view=tree" Text="Project tree" /><br />
            <asp:LinkButton ID="EnableIntegrationLinkButton1" runat="server" OnClick="EnableIntegrationLinkButton_Click" Text="Enable integration" />
            <asp:LinkButton ID="DisableIntegrationLinkButton1" runat="server" OnClick="DisableIntegrationLinkButton_Click" Text="Disable integration" />
        </asp:View>
        <asp:View ID="ManagersActionsView" runat="server">
            <asp:HyperLink runat="server" NavigateUrl="~/ProjectList.aspx?show=all" Text="All projects" /><br />
            <asp:HyperLink runat="server" NavigateUrl="~/ProjectList.aspx" Text="Main projects" /><br />
            <asp:HyperLink runat="server" NavigateUrl="~/ProjectList.aspx?view=tree" Text="Project tree" /><br />
            <asp:LinkButton ID="EnableIntegrationLinkButton2" runat="server" OnClick="EnableIntegrationLinkButton_Click" Text="Enable integration" />
            <asp:LinkButton ID="DisableIntegrationLinkButton2" runat="server" OnClick="DisableIntegrationLinkButton_Click" Text="Disable integration" />
        </asp:View>
        <asp:View ID="AnonymousActionsView" runat="server">
            Sign in to follow and start the builds.
        </asp:View>
    </asp:MultiView>
</asp:Content>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <asp:Panel ID="CISystemStatusPanel" runat="server" CssClass="statusText" />
    <ajaxToolkit:DynamicPopulateExtender ID="CISystemStatusExtender" runat="server" TargetControlID="CISystemStatusPanel" ServiceMethod="GetCISystemStatusText" />
    <asp:Label ID="IntegrationDisabledAlertLabel" runat="server" CssClass="alert" Text="Integration is disabled for all projects." />
    <asp:Timer ID="Timer1" runat="server" Interval="30000" OnTick="Timer1_Tick" />
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <Triggers>
            <asp:AsyncPostBackTrigger ControlID="Timer1" EventName="Tick" />
        </Triggers>
        <ContentTemplate>
            <asp:MultiView ID="ProjectView" runat="server">
                <asp:View ID="TreeView" runat="server">
                    <asp:Panel ID="Panel2" runat="server" />
                </asp:View>
                <asp:View ID="DevelopersView" runat="server">
                    <asp:GridView ID="developersGridView" runat="server" AutoGenerateColumns="false" OnRowDataBound="projectListGridView_rowDataBound" CssClass="grid">
                        <Columns>
                            <asp:TemplateField HeaderText="Project"><ItemTemplate><asp:HyperLink runat="server" NavigateUrl='<%# "~/ProjectDetails.aspx?projectid=" + Eval("ProjectId") %>' Text='<%# HttpUtility.HtmlEncode(Eval("Name")) %>' /></ItemTemplate></asp:TemplateField>
                            <asp:TemplateField HeaderText="Status"><ItemTemplate><%# Types.IntegrationStatus.Display(Eval("IntegrationStatus")) %></ItemTemplate></asp:TemplateField>
                            <asp:BoundField HeaderText="Version" DataField="Version" />
                            <asp:TemplateField HeaderText="Last integration"><ItemTemplate><%# Types.Time.Display(Eval("TimeOfLastIntegration")) %></ItemTemplate></asp:TemplateField>
                            <asp:TemplateField HeaderText="Schedule"><ItemTemplate><%# Types.IntegrationType.Display(Eval("IntegrationType"), Eval("IntegrationValue")) %></ItemTemplate></asp:TemplateField>
                        </Columns>
                    </asp:GridView>
                    <asp:Literal ID="ProjectsCount1" runat="server" EnableViewState="false" Text="{0} projects" />
                </asp:View>
                <asp:View ID="ManagersView" runat="server">
                    <asp:GridView ID="managersGridView" runat="server" AutoGenerateColumns="false" OnRowDataBound="projectListGridView_rowDataBound" CssClass="grid">
                        <Columns>
                            <asp:TemplateField HeaderText="Project"><ItemTemplate><asp:HyperLink runat="server" NavigateUrl='<%# "~/ProjectDetails.aspx?projectid=" + Eval("ProjectId") %>' Text='<%# HttpUtility.HtmlEncode(Eval("BussinessName")) %>' /></ItemTemplate></asp:TemplateField>
                            <asp:TemplateField HeaderText="Status"><ItemTemplate><%# Types.IntegrationStatus.Display(Eval("IntegrationStatus")) %></ItemTemplate></asp:TemplateField>
                            <asp:BoundField HeaderText="Version" DataField="Version" />
                            <asp:TemplateField HeaderText="Last integration"><ItemTemplate><%# Types.Time.Display(Eval("TimeOfLastIntegration")) %></ItemTemplate></asp:TemplateField>
                        </Columns>
                    </asp:GridView>
                    <asp:Literal ID="ProjectsCount2" runat="server" EnableViewState="false" Text="{0} main projects, {1} projects in all" />
                </asp:View>
                <asp:View ID="AnnonymousView" runat="server">
                    <asp:GridView ID="annonymousGridView" runat="server" AutoGenerateColumns="false" OnRowDataBound="projectListGridView_rowDataBound" CssClass="grid">
                        <Columns>
                            <asp:BoundField HeaderText="Project" DataField="BussinessName" />
                            <asp:TemplateField HeaderText="Status"><ItemTemplate><%# Types.IntegrationStatus.Display(Eval("IntegrationStatus")) %></ItemTemplate></asp:TemplateField>
                            <asp:BoundField HeaderText="Version" DataField="Version" />
                        </Columns>
                    </asp:GridView>
                    <asp:Literal ID="ProjectsCount3" runat="server" EnableViewState="false" Text="{0} projects" />
                </asp:View>
            </asp:MultiView>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
