<%@ Control Language="C#" Inherits="BuildTasks" %>
<%@ Assembly Name="Web" %>
<%@ Register TagPrefix="ci" TagName="TaskSettings" Src="~/tasksettings.ascx" %>
<asp:Panel ID="Panel1" runat="server" CssClass="buildTasks">
    <%-- One pane per task; the command argument of Up, Down and Remove is the task's place in the list. --%>
    <ajaxToolkit:Accordion ID="Accordion1" runat="server" HeaderCssClass="accordionHeader" ContentCssClass="accordionContent">
        <HeaderTemplate>
            <asp:Literal ID="Literal1" runat="server" Text='<%# GetHeading((CI.DAL.BuildTaskTypeEnum)Eval("TaskType")) %>' />
            <span class="accordionCommands">
                <asp:LinkButton runat="server" CommandName="Up" CommandArgument='<%# Eval("TaskId") %>' OnCommand="LinkButton_Command" CausesValidation="false" Text='<%# Resources.TaskSettings.Up %>' />
                <asp:LinkButton runat="server" CommandName="Down" CommandArgument='<%# Eval("TaskId") %>' OnCommand="LinkButton_Command" CausesValidation="false" Text='<%# Resources.TaskSettings.Down %>' />
                <asp:LinkButton runat="server" CommandName="Remove" CommandArgument='<%# Eval("TaskId") %>' OnCommand="LinkButton_Command" CausesValidation="false" Text='<%# Resources.TaskSettings.Remove %>' />
            </span>
        </HeaderTemplate>
        <ContentTemplate>
            <ci:TaskSettings ID="TaskSettings1" runat="server" TaskType='<%# Eval("TaskType") %>' TypeSettings='<%# Eval("TypeSettings") %>' ValidationGroup='<%# validationGroup %>' OnTaskTypeChanged="TaskSettings1_TaskTypeChanged" />
        </ContentTemplate>
    </ajaxToolkit:Accordion>
    <asp:LinkButton ID="AddButton" runat="server" CommandName="Add" OnCommand="LinkButton_Command" CausesValidation="false"><%= Resources.TaskSettings.Add %></asp:LinkButton>
</asp:Panel>
