<%@ Control Language="C#" Inherits="IntegrationTypeSelect" %>
<%-- The items are in the order of IntegrationType: the selected index is the schedule. --%>
<asp:DropDownList ID="DropDownList1" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="DropDownList1_SelectedIndexChanged">
    <asp:ListItem Text="Continuous" />
    <asp:ListItem Text="Nightly" />
    <asp:ListItem Text="Periodically" />
    <asp:ListItem Text="Manually" />
</asp:DropDownList>
<asp:MultiView ID="MultiView1" runat="server">
    <asp:View ID="Continuous" runat="server">
        <asp:Literal ID="Literal1" runat="server" Text="Check for changes every" />
        <%-- The value is the selected index + 1 minutes. --%>
        <asp:DropDownList ID="ContinuousCheckInterval" runat="server">
            <asp:ListItem Text="1" /><asp:ListItem Text="2" /><asp:ListItem Text="3" /><asp:ListItem Text="4" /><asp:ListItem Text="5" />
            <asp:ListItem Text="6" /><asp:ListItem Text="7" /><asp:ListItem Text="8" /><asp:ListItem Text="9" /><asp:ListItem Text="10" />
            <asp:ListItem Text="11" /><asp:ListItem Text="12" /><asp:ListItem Text="13" /><asp:ListItem Text="14" /><asp:ListItem Text="15" />
        </asp:DropDownList> min
    </asp:View>
    <asp:View ID="Nightly" runat="server">
        <asp:Literal ID="Literal2" runat="server" Text="Build every night at" />
        <asp:TextBox ID="NightlyHourTextBox" runat="server" Columns="6" />
        <asp:CustomValidator ID="NightlyHourTextBoxValidator" runat="server" ControlToValidate="NightlyHourTextBox" ValidateEmptyText="true" Display="Dynamic" CssClass="error" OnServerValidate="NightlyHourTextBox_ServerValidate" ErrorMessage="Enter a full hour, e.g. {0}." />
    </asp:View>
    <asp:View ID="Periodicaly" runat="server">
        <asp:Literal ID="Literal3" runat="server" Text="Build every" />
        <asp:TextBox ID="SpecificIntervalTextBox" runat="server" Columns="8" /> s
        <asp:RangeValidator ID="SpecificIntervalTextBoxValidator" runat="server" ControlToValidate="SpecificIntervalTextBox" Type="Integer" MinimumValue="1" MaximumValue="31536000" Display="Dynamic" CssClass="error" ErrorMessage="Enter a number of seconds, at least 1." />
    </asp:View>
    <asp:View ID="Manually" runat="server">
        Built only when started by hand.
    </asp:View>
</asp:MultiView>
