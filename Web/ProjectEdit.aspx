<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="ProjectEdit" Title="Project" ValidateRequest="false" %>
<%@ Assembly Name="Web" %>
<%@ Register TagPrefix="ci" TagName="VersionNumberPrototype" Src="~/versionnumberprototype.ascx" %>
<%@ Register TagPrefix="ci" TagName="IntegrationTypeSelect" Src="~/IntegrationTypeSelect.ascx" %>
<%@ Register TagPrefix="ci" TagName="DependentProjects" Src="~/dependentprojects.ascx" %>
<%@ Register TagPrefix="ci" TagName="VersionControlSettings" Src="~/Controls/VersionControlSettings.ascx" %>
<%@ Register TagPrefix="ci" TagName="ProjectsDirectories" Src="~/ProjectsDirectories.ascx" %>
<%@ Register TagPrefix="ci" TagName="BuildTasks" Src="~/buildtasks.ascx" %>
<asp:Content ContentPlaceHolderID="leftPanel" runat="server">
    <asp:Panel ID="Panel2" runat="server">
        <asp:MultiView ID="MultiView1" runat="server">
            <asp:View ID="NewActionsView" runat="server">
                <asp:Literal ID="Literal1" runat="server" Text="Point at a field for help." /><br />
            </asp:View>
            <asp:View ID="EditActionsView" runat="server">
                <asp:LinkButton ID="LinkButton1" runat="server" CausesValidation="false" Text="Delete project" /><br />
                <asp:Panel ID="Panel3" runat="server" CssClass="popup">
                    <p><asp:Literal ID="DeleteProjectWarningLiteral" runat="server" Text="Delete the project {0}?" /></p>
                    <p><asp:Literal ID="Literal20" runat="server" Text="Its branches are deleted with it." /></p>
                    <p><asp:Literal ID="Literal3" runat="server" Text="Their builds stay in the history." /></p>
                    <asp:Button ID="deleteButton" runat="server" Text="Delete" CausesValidation="false" OnClick="deleteButton_Click" />
                    <asp:Button ID="cancelButton" runat="server" Text="Cancel" CausesValidation="false" />
                </asp:Panel>
                <ajaxToolkit:ModalPopupExtender ID="ModalPopupExtender1" runat="server" TargetControlID="LinkButton1" PopupControlID="Panel3" CancelControlID="cancelButton" />
            </asp:View>
        </asp:MultiView>
        <asp:HyperLink ID="HelpHyperLink" runat="server" NavigateUrl="~/en-GB/SettingsHelp.aspx" Text="Help" />
    </asp:Panel>
</asp:Content>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <asp:Panel ID="Panel1" runat="server">
        <asp:MultiView ID="MultiView2" runat="server">
            <asp:View ID="CanNotAddView" runat="server">
                <%-- The page points the link at the settings page. --%>
                <p><asp:Literal ID="CanNotAddLiteral" runat="server">A project is built on a build server, and none is set up yet: add one in the <a>settings</a>.</asp:Literal></p>
            </asp:View>
            <asp:View ID="NewView" runat="server">
                <asp:Panel ID="Panel4" runat="server" DefaultButton="AddButton">
                    <h2><asp:Literal ID="Literal4" runat="server" Text="New project" /></h2>
                    <table class="form">
                        <tr><td><asp:Literal ID="Literal6" runat="server" Text="Name" /></td>
                            <td><asp:TextBox ID="TextBox1" runat="server" Columns="40" />
                                <asp:RequiredFieldValidator ID="TextBox1Validator" runat="server" ControlToValidate="TextBox1" ValidationGroup="NewProject" Display="Dynamic" CssClass="error" ErrorMessage="Enter the project's name." />
                                <asp:Label ID="Label3" runat="server" CssClass="hint" Text="The project's name. It can't be changed later." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender3" runat="server" TargetControlID="TextBox1" PopupControlID="Label3" /></td></tr>
                        <tr><td><asp:Literal ID="Literal2" runat="server" Text="Business name" /></td>
                            <td><asp:TextBox ID="TextBox2" runat="server" Columns="40" /></td></tr>
                        <tr><td><asp:Literal ID="Literal8" runat="server" Text="Version" /></td>
                            <td><asp:TextBox ID="TextBox3" runat="server" />
                                <asp:CustomValidator ID="TextBox3Validator" runat="server" ControlToValidate="TextBox3" ValidationGroup="NewProject" Display="Dynamic" CssClass="error" OnServerValidate="TextBox3Validator_ServerValidate" ErrorMessage="Enter one number for each part of the version before the revision, separated by dots." />
                                <asp:Label ID="Label4" runat="server" CssClass="hint" Text="The first version, e.g. 1.0.0: one number for each part of the version number before the revision." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender4" runat="server" TargetControlID="TextBox3" PopupControlID="Label4" /></td></tr>
                        <tr><td><asp:Literal ID="Literal11" runat="server" Text="Version number" /></td>
                            <td><ci:VersionNumberPrototype ID="VersionNumberPrototype1" runat="server" />
                                <asp:CustomValidator ID="VersionNumberPrototype1Validator" runat="server" ValidationGroup="NewProject" Display="Dynamic" CssClass="error" OnServerValidate="VersionNumberPrototype1Validator_ServerValidate" ErrorMessage="Only the last parts of the version number can be the revision." /></td></tr>
                        <tr><td><asp:Literal ID="Literal13" runat="server" Text="Schedule" /></td>
                            <td><asp:Panel ID="IntegrationTypeSelect1Panel" runat="server"><ci:IntegrationTypeSelect ID="IntegrationTypeSelect1" runat="server" ValidationGroup="NewProject" /></asp:Panel>
                                <asp:Label ID="Label2" runat="server" CssClass="hint" Text="When the project is built: when a change is checked in, every night, at a fixed interval or only when started by hand." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender2" runat="server" TargetControlID="IntegrationTypeSelect1Panel" PopupControlID="Label2" /></td></tr>
                        <tr><td><asp:Literal ID="Literal34" runat="server" Text="Sub-projects" /></td>
                            <td><asp:Panel ID="DependentProjects1Panel" runat="server"><ci:DependentProjects ID="DependentProjects1" runat="server" OnDependentProjectsChanged="DependentProjects1_DependentProjectsChanged" /></asp:Panel>
                                <asp:Label ID="Label18" runat="server" CssClass="hint" Text="The projects this one is built with. Click the list to choose them." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender18" runat="server" TargetControlID="DependentProjects1Panel" PopupControlID="Label18" /></td></tr>
                        <tr><td><asp:Literal ID="Literal36" runat="server" Text="Private" /></td>
                            <td><asp:CheckBox ID="CheckBox2" runat="server" />
                                <asp:Label ID="Label1" runat="server" CssClass="hint" Text="A private project is yours alone." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender1" runat="server" TargetControlID="CheckBox2" PopupControlID="Label1" /></td></tr>
                        <tr><td><asp:Literal ID="Literal15" runat="server" Text="Main project" /></td>
                            <td><asp:CheckBox ID="CheckBox1" runat="server" />
                                <asp:Label ID="Label10" runat="server" CssClass="hint" Text="A main project is listed with the main projects; clear it for a project that is only a part of others." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender10" runat="server" TargetControlID="CheckBox1" PopupControlID="Label10" /></td></tr>
                        <tr><td><asp:Literal ID="Literal16" runat="server" Text="Build server" /></td>
                            <td><asp:DropDownList ID="DropDownList1" runat="server" />
                                <asp:Label ID="Label20" runat="server" CssClass="hint" Text="The build server that builds the project." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender20" runat="server" TargetControlID="DropDownList1" PopupControlID="Label20" /></td></tr>
                        <tr><td><asp:Literal ID="Literal38" runat="server" Text="Delete artifacts older than" /></td>
                            <td><asp:DropDownList ID="DropDownList6" runat="server">
                                    <asp:ListItem Text="as in the settings" />
                                    <asp:ListItem Text="never" />
                                    <asp:ListItem Text="1 day" />
                                    <asp:ListItem Text="1 week" />
                                    <asp:ListItem Text="1 month" />
                                    <asp:ListItem Text="3 months" />
                                    <asp:ListItem Text="6 months" />
                                    <asp:ListItem Text="1 year" />
                                </asp:DropDownList></td></tr>
                        <tr><td><asp:Literal ID="Literal18" runat="server" Text="Version control" /></td>
                            <td><asp:Panel ID="VersionControlSettings1Panel" runat="server"><ci:VersionControlSettings ID="VersionControlSettings1" runat="server" ValidationGroup="NewProject" /></asp:Panel>
                                <asp:Label ID="Label13" runat="server" CssClass="hint" Text="Where the build server checks the project out from." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender13" runat="server" TargetControlID="VersionControlSettings1Panel" PopupControlID="Label13" /></td></tr>
                        <tr><td><asp:Literal ID="Literal28" runat="server" Text="Sub-project directories" /></td>
                            <td><ci:ProjectsDirectories ID="ProjectsDirectories1" runat="server" ValidationGroup="NewProject" /></td></tr>
                        <tr><td><asp:Literal ID="Literal30" runat="server" Text="Build tasks" /></td>
                            <td><ci:BuildTasks ID="BuildTasks1" runat="server" ValidationGroup="NewProject" /></td></tr>
                    </table>
                    <asp:Button ID="AddButton" runat="server" Text="Create" ValidationGroup="NewProject" OnClick="AddButton_Click" />
                </asp:Panel>
            </asp:View>
            <asp:View ID="BranchView" runat="server">
                <asp:Panel ID="Panel5" runat="server" DefaultButton="BranchButton">
                    <h2>New branch</h2>
                    <table class="form">
                        <tr><td><asp:Label ID="Label8" runat="server" CssClass="hint" Text="Added to the name of the project and of each sub-project branched with it, e.g. -1.1." />
                                <asp:Literal ID="Literal32" runat="server" Text="Name postfix" /></td>
                            <td><asp:TextBox ID="TextBox7" runat="server" />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender8" runat="server" TargetControlID="TextBox7" PopupControlID="Label8" />
                                <asp:RequiredFieldValidator ID="TextBox7Validator" runat="server" ControlToValidate="TextBox7" ValidationGroup="Branch" Display="Dynamic" CssClass="error" ErrorMessage="Enter the postfix of the branch's name." /></td></tr>
                        <tr><td><asp:Label ID="Label9" runat="server" CssClass="hint" Text="A checked sub-project is branched too; an unchecked one is used as it is." />
                                <asp:Literal ID="Literal33" runat="server" Text="Sub-projects to branch" /></td>
                            <td><asp:TreeView ID="TreeView1" runat="server" ShowCheckBoxes="All" ExpandDepth="FullyExpand" />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender9" runat="server" TargetControlID="TreeView1" PopupControlID="Label9" />
                                <asp:CustomValidator ID="TreeView1Validator" runat="server" ValidationGroup="Branch" Display="Dynamic" CssClass="error" OnServerValidate="TreeView1Validator_ServerValidate" ErrorMessage="A sub-project can only be branched with the project it belongs to." /></td></tr>
                    </table>
                    <asp:Button ID="BranchButton" runat="server" Text="Create branch" ValidationGroup="Branch" OnClick="BranchButton_Click" />
                </asp:Panel>
            </asp:View>
            <asp:View ID="EditView" runat="server">
                <asp:Panel ID="Panel6" runat="server" DefaultButton="EditButton">
                    <h2><asp:Literal ID="Literal5" runat="server" Text="Project settings" /></h2>
                    <table class="form">
                        <tr><td><asp:Literal ID="Literal7" runat="server" Text="Name" /></td>
                            <td><asp:TextBox ID="TextBox4" runat="server" Columns="40" ReadOnly="true" />
                                <asp:Label ID="Label5" runat="server" CssClass="hint" Text="The project's name can't be changed." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender5" runat="server" TargetControlID="TextBox4" PopupControlID="Label5" /></td></tr>
                        <tr><td><asp:Literal ID="Literal10" runat="server" Text="Business name" /></td>
                            <td><asp:TextBox ID="TextBox5" runat="server" Columns="40" /></td></tr>
                        <tr><td><asp:Literal ID="Literal9" runat="server" Text="Version" /></td>
                            <td><asp:TextBox ID="TextBox6" runat="server" />
                                <asp:CustomValidator ID="TextBox6Validator" runat="server" ControlToValidate="TextBox6" ValidationGroup="EditProject" Display="Dynamic" CssClass="error" OnServerValidate="TextBox6Validator_ServerValidate" ErrorMessage="Enter one number for each part of the version before the revision, separated by dots." />
                                <asp:Label ID="Label6" runat="server" CssClass="hint" Text="The version the next build counts on from: one number for each part of the version number before the revision." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender6" runat="server" TargetControlID="TextBox6" PopupControlID="Label6" /></td></tr>
                        <tr><td><asp:Literal ID="Literal12" runat="server" Text="Version number" /></td>
                            <td><ci:VersionNumberPrototype ID="VersionNumberPrototype2" runat="server" />
                                <asp:CustomValidator ID="VersionNumberPrototype2Validator" runat="server" ValidationGroup="EditProject" Display="Dynamic" CssClass="error" OnServerValidate="VersionNumberPrototype2Validator_ServerValidate" ErrorMessage="Only the last parts of the version number can be the revision." /></td></tr>
                        <tr><td><asp:Literal ID="Literal14" runat="server" Text="Schedule" /></td>
                            <td><asp:Panel ID="IntegrationTypeSelect2Panel" runat="server"><ci:IntegrationTypeSelect ID="IntegrationTypeSelect2" runat="server" ValidationGroup="EditProject" /></asp:Panel>
                                <asp:Label ID="Label7" runat="server" CssClass="hint" Text="When the project is built: when a change is checked in, every night, at a fixed interval or only when started by hand." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender7" runat="server" TargetControlID="IntegrationTypeSelect2Panel" PopupControlID="Label7" /></td></tr>
                        <tr><td><asp:Literal ID="Literal35" runat="server" Text="Sub-projects" /></td>
                            <td><asp:Panel ID="DependentProjects2Panel" runat="server"><ci:DependentProjects ID="DependentProjects2" runat="server" OnDependentProjectsChanged="DependentProjects2_DependentProjectsChanged" /></asp:Panel>
                                <asp:Label ID="Label11" runat="server" CssClass="hint" Text="The projects this one is built with. Click the list to choose them." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender11" runat="server" TargetControlID="DependentProjects2Panel" PopupControlID="Label11" /></td></tr>
                        <tr><td><asp:Literal ID="Literal17" runat="server" Text="Build server" /></td>
                            <td><asp:DropDownList ID="DropDownList2" runat="server" />
                                <asp:Label ID="Label19" runat="server" CssClass="hint" Text="The build server that builds the project." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender19" runat="server" TargetControlID="DropDownList2" PopupControlID="Label19" /></td></tr>
                        <tr><td><asp:Literal ID="Literal37" runat="server" Text="Delete artifacts older than" /></td>
                            <td><asp:DropDownList ID="DropDownList5" runat="server">
                                    <asp:ListItem Text="as in the settings" />
                                    <asp:ListItem Text="never" />
                                    <asp:ListItem Text="1 day" />
                                    <asp:ListItem Text="1 week" />
                                    <asp:ListItem Text="1 month" />
                                    <asp:ListItem Text="3 months" />
                                    <asp:ListItem Text="6 months" />
                                    <asp:ListItem Text="1 year" />
                                </asp:DropDownList></td></tr>
                        <tr><td><asp:Literal ID="Literal19" runat="server" Text="Version control" /></td>
                            <td><asp:Panel ID="VersionControlSettings2Panel" runat="server"><ci:VersionControlSettings ID="VersionControlSettings2" runat="server" ValidationGroup="EditProject" /></asp:Panel>
                                <asp:Label ID="Label12" runat="server" CssClass="hint" Text="Where the build server checks the project out from." />
                                <ajaxToolkit:HoverMenuExtender ID="HoverMenuExtender12" runat="server" TargetControlID="VersionControlSettings2Panel" PopupControlID="Label12" /></td></tr>
                        <tr><td><asp:Literal ID="Literal29" runat="server" Text="Sub-project directories" /></td>
                            <td><ci:ProjectsDirectories ID="ProjectsDirectories2" runat="server" ValidationGroup="EditProject" /></td></tr>
                        <tr><td><asp:Literal ID="Literal31" runat="server" Text="Build tasks" /></td>
                            <td><ci:BuildTasks ID="BuildTasks2" runat="server" ValidationGroup="EditProject" /></td></tr>
                    </table>
                    <asp:Button ID="EditButton" runat="server" Text="Save" ValidationGroup="EditProject" OnClick="EditButton_Click" />
                </asp:Panel>
            </asp:View>
        </asp:MultiView>
    </asp:Panel>
</asp:Content>
