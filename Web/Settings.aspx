<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="Settings" Title="Settings" %>
<asp:Content ContentPlaceHolderID="leftPanel" runat="server">
    <asp:MultiView ID="ActionsMultiView" runat="server">
        <asp:View ID="ListActionsView" runat="server">
            <asp:HyperLink runat="server" NavigateUrl="~/Settings.aspx?edit=true" Text="Edit settings" /><br />
            <asp:HyperLink runat="server" NavigateUrl="~/Settings.aspx?serverid=0" Text="Add build server" /><br />
            <asp:HyperLink runat="server" NavigateUrl="~/Settings.aspx?import=true" Text="Import projects" /><br />
            <asp:HyperLink runat="server" NavigateUrl="~/en-GB/SettingsHelp.aspx" Text="Help" /><br />
        </asp:View>
        <asp:View ID="EditSettingsActionsView" runat="server">
            <asp:HyperLink runat="server" NavigateUrl="~/Settings.aspx" Text="Back to the settings" /><br />
        </asp:View>
        <asp:View ID="ImportProjectsActionsView" runat="server">
            <asp:HyperLink runat="server" NavigateUrl="~/Settings.aspx" Text="Back to the settings" /><br />
        </asp:View>
        <asp:View ID="AddBuildServerActionsView" runat="server">
            <asp:HyperLink runat="server" NavigateUrl="~/Settings.aspx" Text="Back to the settings" /><br />
        </asp:View>
        <asp:View ID="EditBuildServerActionsView" runat="server">
            <asp:HyperLink runat="server" NavigateUrl="~/Settings.aspx" Text="Back to the settings" /><br />
            <asp:LinkButton ID="RemoveButton" runat="server" OnClick="RemoveButton_Click" CausesValidation="false" Text="Remove build server" OnClientClick="return confirm('Remove this build server?');" /><br />
        </asp:View>
    </asp:MultiView>
</asp:Content>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <asp:MultiView ID="MultiView1" runat="server">
        <asp:View ID="ListView" runat="server">
            <h2>Settings</h2>
            <asp:Literal ID="Literal11" runat="server" Text="Abort the integration when a sub-project fails: {0}" /><br />
            <asp:Literal ID="Literal12" runat="server" Text="Fail the integration when a sub-project fails: {0}" /><br />
            <asp:Literal ID="Literal17" runat="server" Text="Delete artifacts older than: {0}" /><br />
            <asp:Literal ID="Literal22" runat="server" Text="Sender of the e-mails: {0}" /><br />
            <h3>Build servers</h3>
            <asp:Repeater ID="Repeater1" runat="server">
                <HeaderTemplate><table class="grid"><tr><th>Name</th><th>Address</th><th>Artifacts share</th></tr></HeaderTemplate>
                <ItemTemplate><tr>
                    <td><asp:HyperLink runat="server" NavigateUrl='<%# "~/Settings.aspx?serverid=" + Eval("ServerId") %>' Text='<%# HttpUtility.HtmlEncode(Eval("Name")) %>' /></td>
                    <td><%# HttpUtility.HtmlEncode(Eval("Url")) %></td>
                    <td><%# HttpUtility.HtmlEncode(Eval("ArtifactsSharePath")) %></td>
                </tr></ItemTemplate>
                <FooterTemplate></table></FooterTemplate>
            </asp:Repeater>
        </asp:View>
        <asp:View ID="EditSettingsView" runat="server">
            <h2>Edit settings</h2>
            <asp:CheckBox ID="CheckBox1" runat="server" Text="Abort the integration when a sub-project fails" /><br />
            <asp:CheckBox ID="CheckBox2" runat="server" Text="Fail the integration when a sub-project fails" /><br />
            Delete artifacts older than:
            <asp:DropDownList ID="DropDownList1" runat="server">
                <asp:ListItem Text="<%$ Resources:Resource, disabled %>" />
                <asp:ListItem Text="<%$ Resources:Resource, day %>" />
                <asp:ListItem Text="<%$ Resources:Resource, week %>" />
                <asp:ListItem Text="<%$ Resources:Resource, month %>" />
                <asp:ListItem Text="<%$ Resources:Resource, threeMonths %>" />
                <asp:ListItem Text="<%$ Resources:Resource, sixMonths %>" />
                <asp:ListItem Text="<%$ Resources:Resource, year %>" />
            </asp:DropDownList><br />
            Sender of the e-mails: <asp:TextBox ID="TextBox7" runat="server" Columns="40" />
            <asp:RegularExpressionValidator runat="server" ControlToValidate="TextBox7" ValidationGroup="Settings" ValidationExpression="[^@\s]+@[^@\s]+" Text="Enter an e-mail address" /><br />
            <asp:Button ID="EditSettingsButton" runat="server" OnClick="EditSettingsButton_Click" ValidationGroup="Settings" Text="Save" />
        </asp:View>
        <asp:View ID="AddBuildServerView" runat="server">
            <h2>Add build server</h2>
            Name: <asp:TextBox ID="TextBox1" runat="server" />
            <asp:RequiredFieldValidator runat="server" ControlToValidate="TextBox1" ValidationGroup="Add" Text="Enter a name" /><br />
            Server (host name or address): <asp:TextBox ID="TextBox2" runat="server" />
            <asp:RequiredFieldValidator runat="server" ControlToValidate="TextBox2" ValidationGroup="Add" Display="Dynamic" Text="Enter the server" />
            <asp:CustomValidator ID="TextBox2Validator" runat="server" ControlToValidate="TextBox2" OnServerValidate="TextBox2Validator_ServerValidate" ValidationGroup="Add" Text="Not a valid server name" /><br />
            Artifacts share: <asp:TextBox ID="TextBox5" runat="server" Columns="40" /><br />
            <asp:CustomValidator ID="LicenseValidator1" runat="server" OnServerValidate="LicenseValidator1_ServerValidate" ValidationGroup="Add" Text="The licence allows no more build servers." CssClass="error" /><br />
            <asp:Button ID="AddButton" runat="server" OnClick="AddButton_Click" ValidationGroup="Add" Text="Add" />
        </asp:View>
        <asp:View ID="EditBuildServerView" runat="server">
            <h2>Edit build server</h2>
            Name: <asp:TextBox ID="TextBox3" runat="server" />
            <asp:RequiredFieldValidator runat="server" ControlToValidate="TextBox3" ValidationGroup="Edit" Text="Enter a name" /><br />
            Server (host name or address): <asp:TextBox ID="TextBox4" runat="server" />
            <asp:RequiredFieldValidator runat="server" ControlToValidate="TextBox4" ValidationGroup="Edit" Display="Dynamic" Text="Enter the server" />
            <asp:CustomValidator ID="TextBox4Validator" runat="server" ControlToValidate="TextBox4" OnServerValidate="TextBox4Validator_ServerValidate" ValidationGroup="Edit" Text="Not a valid server name" /><br />
            Artifacts share: <asp:TextBox ID="TextBox6" runat="server" Columns="40" /><br />
            <asp:Button ID="EditButton" runat="server" OnClick="EditButton_Click" ValidationGroup="Edit" Text="Save" />
        </asp:View>
        <asp:View ID="CanNotImportView" runat="server">
            <h2>Import projects</h2>
            <asp:Literal ID="CanNotImportLiteral" runat="server" Text='There is no build server to build the imported projects: <a href="Settings.aspx">add a build server</a> first.' />
        </asp:View>
        <asp:View ID="ImportProjectsView" runat="server">
            <h2>Import projects</h2>
            <asp:Wizard ID="ImportProjectsWizard" runat="server" DisplaySideBar="false" FinishCompleteButtonText="Import">
                <WizardSteps>
                    <asp:WizardStep ID="ImportProjectsWizardStep1" runat="server" StepType="Start" Title="File" OnDeactivate="ImportProjectsWizardStep1_OnDeactivate">
                        Project file (XML): <asp:FileUpload ID="FileUpload1" runat="server" /><br />
                        Build server of the imported projects: <asp:DropDownList ID="DropDownList2" runat="server" />
                    </asp:WizardStep>
                    <asp:WizardStep ID="ImportProjectsWizardStep2" runat="server" StepType="Finish" Title="Projects" OnActivate="ImportProjectsWizardStep2_OnActivate">
                        These projects will be imported:<br />
                        <asp:Label ID="ProjectListLabel" runat="server" />
                    </asp:WizardStep>
                    <asp:WizardStep ID="ImportProjectsWizardStep3" runat="server" StepType="Complete" Title="Done" OnActivate="ImportProjectsWizardStep3_OnActivate">
                        The projects have been imported. <a href="ProjectList.aspx">Go to the projects</a>
                    </asp:WizardStep>
                </WizardSteps>
            </asp:Wizard>
        </asp:View>
    </asp:MultiView>
</asp:Content>
