<%@ Control Language="C#" Inherits="TaskSettings" %>
<%@ Assembly Name="Web" %>
<%@ Register TagPrefix="ci" TagName="VS2003Settings" Src="~/vs2003settings.ascx" %>
<%@ Register TagPrefix="ci" TagName="VS2005Settings" Src="~/vs2005settings.ascx" %>
<%@ Register TagPrefix="ci" TagName="VS2008Settings" Src="~/vs2008settings.ascx" %>
<%@ Register TagPrefix="ci" TagName="AspNet2_0Settings" Src="~/aspnet2_0settings.ascx" %>
<%@ Register TagPrefix="ci" TagName="StaticDataSettings" Src="~/staticdatasettings.ascx" %>
<%@ Register TagPrefix="ci" TagName="CustomSettings" Src="~/customsettings.ascx" %>
<%@ Register TagPrefix="ci" TagName="NUnitSettings" Src="~/nunitsettings.ascx" %>
<%@ Register TagPrefix="ci" TagName="MSTestSettings" Src="~/Controls/mstestsettings.ascx" %>
<asp:Literal ID="Literal1" runat="server" Text="<%# Resources.TaskSettings.BuildTaskType %>" />
<%-- The items are in the order of BuildTaskTypeEnum: the selected index is the task type. --%>
<asp:DropDownList ID="ProjectTypeDropDownList" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="ProjectTypeDropDownList_SelectedIndexChanged">
    <asp:ListItem Text="Visual Studio 2003 solution" />
    <asp:ListItem Text="Visual Studio 2005 project" />
    <asp:ListItem Text="Visual Studio 2008 project" />
    <asp:ListItem Text="ASP.NET 2.0 web site" />
    <asp:ListItem Text="Copy directory" />
    <asp:ListItem Text="Custom build script" />
    <asp:ListItem Text="NUnit tests" />
    <asp:ListItem Text="MSTest tests" />
</asp:DropDownList>
<%-- The control sets the view; a view set here would win over the one a pane made again on a postback reads back. --%>
<asp:MultiView ID="ProjectTypeMultiView" runat="server">
    <asp:View ID="VS2003View" runat="server"><ci:VS2003Settings ID="vs2003Settings" runat="server" /></asp:View>
    <asp:View ID="VS2005View" runat="server"><ci:VS2005Settings ID="vs2005Settings" runat="server" /></asp:View>
    <asp:View ID="VS2008View" runat="server"><ci:VS2008Settings ID="vs2008Settings" runat="server" /></asp:View>
    <asp:View ID="AspNet2_0View" runat="server"><ci:AspNet2_0Settings ID="aspNet2_0Settings" runat="server" /></asp:View>
    <asp:View ID="StaticDataView" runat="server"><ci:StaticDataSettings ID="staticDataSettings" runat="server" /></asp:View>
    <asp:View ID="CustomView" runat="server"><ci:CustomSettings ID="customSettings" runat="server" /></asp:View>
    <asp:View ID="NUnitView" runat="server"><ci:NUnitSettings ID="nunitSettings" runat="server" /></asp:View>
    <asp:View ID="MSTestView" runat="server"><ci:MSTestSettings ID="mstestSettings" runat="server" /></asp:View>
</asp:MultiView>
