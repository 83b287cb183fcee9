<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="Charts" Title="Statistics" %>
<%@ Register TagPrefix="asp" Namespace="System.Web.UI.DataVisualization.Charting" Assembly="System.Web.DataVisualization" %>
<asp:Content ContentPlaceHolderID="leftPanel" runat="server">
    <asp:HyperLink runat="server" NavigateUrl="~/Charts.aspx?datasourceId=1" Text="All integrations" /><br />
    <asp:HyperLink ID="HyperLink2" runat="server" NavigateUrl="~/Charts.aspx?datasourceId=2" Text="Integrations per build server" /><br />
    <asp:HyperLink ID="HyperLink3" runat="server" NavigateUrl="~/Charts.aspx?datasourceId=3" Text="Integrations per project" /><br />
    <asp:HyperLink ID="HyperLink4" runat="server" NavigateUrl="~/Charts.aspx?datasourceId=4" Text="Build server utilisation" /><br />
    <asp:HyperLink runat="server" NavigateUrl="~/Charts.aspx?datasourceId=5" Text="Utilisation of all build servers" /><br />
    <asp:LinkButton ID="LinkButton1" runat="server" OnClick="LinkButton1_Click" Text="Refresh" />
</asp:Content>
<asp:Content ContentPlaceHolderID="rightPanel" runat="server">
    <asp:MultiView ID="MultiView1" runat="server">
        <asp:View ID="DefaultView" runat="server" />
        <asp:View ID="id2View" runat="server">
            Build server: <asp:DropDownList ID="DropDownList1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownList1_SelectedIndexChanged" />
        </asp:View>
        <asp:View ID="id3View" runat="server">
            Project: <asp:DropDownList ID="DropDownList2" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownList2_SelectedIndexChanged" />
            Chart: <asp:DropDownList ID="DropDownList3" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownList3_SelectedIndexChanged">
                <asp:ListItem Value="17" Text="Share of each status" />
                <asp:ListItem Value="12" Text="Statuses per month" />
                <asp:ListItem Value="10" Text="Integrations per month" />
            </asp:DropDownList>
        </asp:View>
        <asp:View ID="id4View" runat="server">
            Build server: <asp:DropDownList ID="DropDownList4" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownList4_SelectedIndexChanged" />
        </asp:View>
    </asp:MultiView>
    <asp:MultiView ID="ChartMultiView" runat="server">
        <asp:View ID="PieChartView" runat="server">
            <asp:Chart ID="Chart1" runat="server">
                <Titles><asp:Title /></Titles>
                <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
            </asp:Chart>
        </asp:View>
        <asp:View ID="StackedColumnChartView" runat="server">
            <asp:Chart ID="Chart2" runat="server">
                <Titles><asp:Title /></Titles>
                <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
            </asp:Chart>
        </asp:View>
        <asp:View ID="ColumnChartView" runat="server">
            <asp:Chart ID="Chart3" runat="server">
                <Titles><asp:Title /></Titles>
                <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
            </asp:Chart>
        </asp:View>
    </asp:MultiView>
</asp:Content>
