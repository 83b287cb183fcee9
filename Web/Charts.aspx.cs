/*
 * Builds one chart per request from integration history, picked by the query-string values type,
 * datasourceId and param1. Page_Load first redirects users outside the two allowed roles, then on
 * a non-postback request picks the chart control and view for the chart type and calls one
 * Prepare*Chart method for the data source. Each Prepare method reads Parameter1, defaulting it to
 * the first build server or project when it is 0, then sets the title, adds series and fills the
 * matching drop-down. The drop-down and link handlers run as postbacks and only redirect with new
 * query-string values, so every chart is drawn on a fresh GET.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.DataVisualization.Charting;
using System.Drawing;
using System.Collections.Generic;
using CI;
using System.Linq;
using CI.DAL;
using System.Collections;
using Types;
using CI.DAL.Entities;
using CI.Shared;
using BuildServer = CI.DAL.BuildServer;

public partial class Charts : BasePage
{
    /// <summary>
    /// The cast -1 marks "not read yet", so the query string is parsed at most once per request and
    /// later reads reuse the cached value.
    /// </summary>
    SeriesChartType chartType = (SeriesChartType)(-1);
    SeriesChartType ChartType
    {
        get
        {
            if (chartType != (SeriesChartType)(-1))
                return chartType;

            string type = Request.QueryString["type"];
            if (type == null)
                chartType = SeriesChartType.Point;
            else
                try
                {
                    // Any integer parses, even one that names no chart type; Page_Load's default
                    // case maps such values to Pie.
                    chartType = (SeriesChartType)int.Parse(type);
                }
                catch
                {
                    chartType = SeriesChartType.Point;
                }
            return chartType;
        }
    }
    /// <summary>
    /// int.MinValue marks "not read yet"; a missing or unparsable datasourceId caches 0, which
    /// Page_Load sends to its default case.
    /// </summary>
    int datasourceId = int.MinValue;
    int DatasourceId
    {
        get
        {
            if (datasourceId != int.MinValue)
                return datasourceId;

            string param = Request.QueryString["datasourceId"];
            if (param == null)
                datasourceId = 0;
            else
                try
                {
                    datasourceId = int.Parse(param);
                }
                catch
                {
                    datasourceId = 0;
                }
            return datasourceId;
        }
    }
    /// <summary>
    /// Prepare methods replace a cached 0 by assigning this field directly, so later reads of
    /// Parameter1 in the same request return the chosen id.
    /// </summary>
    int parameter1 = int.MinValue;
    int Parameter1
    {
        get
        {
            if (parameter1 != int.MinValue)
                return parameter1;

            string param = Request.QueryString["param1"];
            if (param == null)
                parameter1 = 0;
            else
                try
                {
                    parameter1 = int.Parse(param);
                }
                catch
                {
                    parameter1 = 0;
                }
            return parameter1;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Response.Redirect(string) ends the current response, so nothing below runs for users in
        // neither role.
        if (!Page.User.IsInRole("Developers") && !Page.User.IsInRole("Managers"))
            Response.Redirect("~/ProjectList.aspx");

        // Postbacks only come from the handlers below, and each of them redirects, so the chart is
        // never rebuilt on a postback.
        if (Page.IsPostBack)
            return;

        Chart chart = null;
        switch (ChartType)
        {
            case SeriesChartType.Pie:
                ChartMultiView.SetActiveView(PieChartView);
                chart = Chart1;
                break;
            case SeriesChartType.StackedColumn100:
                ChartMultiView.SetActiveView(StackedColumnChartView);
                chart = Chart2;
                break;
            case SeriesChartType.Column:
                ChartMultiView.SetActiveView(ColumnChartView);
                chart = Chart3;
                break;
            default:
                // Writing the cached field also changes what ChartType returns later, so the
                // series built below get the Pie type.
                chartType = SeriesChartType.Pie;
                ChartMultiView.SetActiveView(PieChartView);
                chart = Chart1;
                break;
        }

        MultiView1.SetActiveView(DefaultView);

        switch (DatasourceId)
        {
            case 1:
                PrepareAllIntegrationsChart(chart);
                break;
            case 2:
                PrepareBuildServerIntegrationsChart(chart);
                break;
            case 3:
                PrepareProjectIntegrationsChart(chart);
                break;
            case 4:
                PrepareBuildServerUtilisationChart(chart);
                break;
            case 5:
                PrepareAllBuildServersUtilisationChart(chart);
                break;
            default:
                PrepareAllIntegrationsChart(chart);
                break;
        }
        // ApplyPaletteColors inside gives each point of Chart1 a concrete colour, and alpha 220
        // out of 255 then makes it slightly see-through.
        SetChartTransparency(Chart1, 220);
    }

    /// <summary>
    /// The series type comes from ChartType, not from this method's name, so it is a pie only when
    /// the page resolved to Pie.
    /// </summary>
    Series PreparePieChartSeries()
    {
        Series series = new Series();
        series.ChartType = ChartType;
        series.BorderColor = Color.FromArgb(0x99, 0x99, 0x99);
        series.BorderWidth = 1;
        series.Font = new Font("Tahoma", 10.5F);
        return series;
    }

    Series PrepareStackedColumnChartSeries()
    {
        Series series = new Series();
        series.ChartType = ChartType;
        series.BorderColor = Color.Black;
        series.BorderWidth = 1;
        series.Font = new Font("Tahoma", 10.5F);
        // The x-axis label shows the point's date with the year on one line and the month name
        // below it.
        series.AxisLabel = "#VALX{yyy}\n#VALX{MMM}";
        return series;
    }

    Series PrepareColumnChartSeries()
    {
        Series series = new Series();
        series.ChartType = ChartType;
        series.BorderColor = Color.Black;
        series.BorderWidth = 1;
        series.Font = new Font("Tahoma", 10.5F);
        series.AxisLabel = "#VALX{yyy}\n#VALX{MMM}";
        // These custom attributes make each column 90% of its slot wide and draw it as a cylinder.
        series["PointWidth"] = "0.9";
        series["DrawingStyle"] = "Cylinder";
        return series;
    }

    void PrepareAllIntegrationsChart(Chart chart)
    {
        chart.Titles[0].Text = (string)GetLocalResourceObject("id1Title");

        Series series = PreparePieChartSeries();

        // Counts every integration-history row by status; each status key is turned into display
        // text from the global "Resource" file, and the largest share comes first.
        IEnumerable data = Database.Call(
            (db) =>
            {
                var statuses =
                    from ih in db.IntegrationHistories
                    group ih by ih.IntegrationStatus into g
                    select new
                    {
                        Status = GetGlobalResourceObject("Resource", g.Key),
                        Label = "#PERCENT",
                        Count = g.Count()
                    };
                return statuses.OrderByDescending(g => g.Count).ToArray();
            });

        // No x field is given, so points are indexed in array order; Count is the y value, and the
        // legend and label come from the other fields, with #PERCENT showing each slice's share.
        series.Points.DataBind(data, string.Empty, "Count", "LegendText=Status, Label=Label");
        chart.Series.Add(series);
    }

    void PrepareBuildServerIntegrationsChart(Chart chart)
    {
        List<BuildServer> servers = BuildServer.GetList(null);
        // With no param1, or a bad one, the first server listed is used; with no servers the id
        // stays 0 and the title gets an empty name.
        if (Parameter1 == 0)
            parameter1 = servers.Count != 0 ? servers[0].ServerId : 0;

        chart.Titles[0].Text = string.Format((string)GetLocalResourceObject("id2Title"), servers.Where(s => s.ServerId == Parameter1).Select(s => s.Name).FirstOrDefault());


        Series series = PreparePieChartSeries();

        IEnumerable data = Database.Call(
            (db) =>
            {
                var statuses =
                    from ih in db.IntegrationHistories
                    where ih.Project.BuildServerId == Parameter1
                    group ih by ih.IntegrationStatus into g
                    select new
                    {
                        Status = GetGlobalResourceObject("Resource", g.Key),
                        Label = "#PERCENT",
                        Count = g.Count()
                    };
                return statuses.OrderByDescending(g => g.Count).ToArray();
            });

        series.Points.DataBind(data, string.Empty, "Count", "LegendText=Status, Label=Label");
        chart.Series.Add(series);

        MultiView1.SetActiveView(id2View);
        servers.ForEach(s => DropDownList1.Items.Add(new ListItem(s.Name, s.ServerId.ToString())));
        // An id not in the server list, or 0 with no servers, selects no item.
        DropDownList1.SelectedIndex = DropDownList1.Items.IndexOf(DropDownList1.Items.FindByValue(Parameter1.ToString()));
    }
    protected void DropDownList1_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The selected value is parsed and formatted again before it goes into the query string.
        Response.Redirect(Url.AddToQueryString(HyperLink2.NavigateUrl, string.Format("param1={0}", int.Parse(DropDownList1.SelectedValue))));
    }

    void PrepareProjectIntegrationsChart(Chart chart)
    {
        // By now Page_Load has set ChartType to Pie, StackedColumn100 or Column, which keeps the
        // type drop-down in step with the chart shown.
        DropDownList3.SelectedValue = ((int)ChartType).ToString();

        List<CI.DAL.Project> projects = CI.DAL.Project.GetSimpleList(null);
        if (Parameter1 == 0)
            parameter1 = projects.Count != 0 ? projects[0].ProjectId : 0;

        // Users who are Managers but not Developers see business names, in the title here and in
        // the drop-down below; everyone else sees project names.
        if (Page.User.IsInRole("Managers") && !Page.User.IsInRole("Developers"))
            chart.Titles[0].Text = string.Format((string)GetLocalResourceObject("id3Title"), projects.Where(p => p.ProjectId == Parameter1).Select(p => p.BussinessName).FirstOrDefault());
        else
            chart.Titles[0].Text = string.Format((string)GetLocalResourceObject("id3Title"), projects.Where(p => p.ProjectId == Parameter1).Select(p => p.Name).FirstOrDefault());


        // Pie shows the share of each status, StackedColumn100 the monthly mix of statuses, and
        // any other type the number of integrations per month.
        if (ChartType == SeriesChartType.Pie)
        {
            Series series = PreparePieChartSeries();
            IEnumerable data = Database.Call(
                (db) =>
                {
                    var statuses =
                        from ih in db.IntegrationHistories
                        where ih.ProjectId == Parameter1
                        group ih by ih.IntegrationStatus into g
                        select new
                        {
                            Status = GetGlobalResourceObject("Resource", g.Key),
                            Label = "#PERCENT",
                            Count = g.Count()
                        };
                    return statuses.OrderByDescending(g => g.Count).ToArray();
                });

            series.Points.DataBind(data, string.Empty, "Count", "LegendText=Status, Label=Label");
            chart.Series.Add(series);
        }
        else if (ChartType == SeriesChartType.StackedColumn100)
        {
            Database.Call(
                (db) =>
                {
                    var query =
                        from ih in db.IntegrationHistories
                        where ih.ProjectId == Parameter1
                        select new { time = ih.StartTime, status = ih.IntegrationStatus };

                    // Rows are fetched first so that grouping by calendar month, which goes
                    // through UnixDateTime.SecondsToDateTime, runs in memory.
                    var all = query.ToArray();

                    // PREPARE STATUSES
                    var statuses = all.Select(s => s.status).Distinct().ToList();

                    // statuses holds no duplicates, so Add cannot meet an existing key.
                    Dictionary<string, string> statusTexts = new Dictionary<string, string>();
                    statuses.ForEach(s => statusTexts.Add(s, (string)GetGlobalResourceObject("Resource", s)));

                    // PREPARE DATA FOR SERIES
                    List<Series> seriesList = new List<Series>();

                    // Groups by year, month and raw status, then swaps the status key for its
                    // display text.
                    var monthsQuery =
                        from ih in all
                        group ih by new { UnixDateTime.SecondsToDateTime(ih.time).Year, UnixDateTime.SecondsToDateTime(ih.time).Month, ih.status } into g
                        select new { Year = g.Key.Year, Month = g.Key.Month, Status = statusTexts[g.Key.status], Count = g.Count() };

                    var monthsStatusesCounts = monthsQuery.ToArray();

                    List<List<DateCount>> countsPerStatus = new List<List<DateCount>>();
                    foreach (var status in statuses)
                    {
                        // Matching goes through the localized text, so two statuses sharing one
                        // resource string would merge into both series; countsPerStatus[i] stays
                        // aligned with statuses[i] by construction.
                        var data = (from s in monthsStatusesCounts
                                    where s.Status == statusTexts[status]
                                    select new DateCount
                                    {
                                        dt = new DateTime(s.Year, s.Month, 1),
                                        count = s.Count
                                    }).ToList();

                        countsPerStatus.Add(data);
                    }

                    // TRY TO FILL IN MISSING POINTS
                    var dates = monthsStatusesCounts.Select(s => new DateTime(s.Year, s.Month, 1)).Distinct();
                    // Every series gets a point for each month seen in any series; a missing month
                    // is added with count left at its default. Example: status A has rows in
                    // months M1 and M2 and B only in M2, so B gets an M1 point.
                    foreach (var date in dates)
                        foreach (var counts in countsPerStatus)
                            if (!counts.Contains(new DateCount { dt = date }, new LambdaComparer<DateCount>((DateCount x, DateCount y) => x.dt == y.dt)))
                                counts.Add(new DateCount { dt = date });

                    for (int i = 0; i < statuses.Count; i++)
                    {
                        var series = PrepareStackedColumnChartSeries();
                        seriesList.Add(series);

                        series.LegendText = statusTexts[statuses[i]];

                        // Points are sorted by date after gap filling, because added months go to
                        // the end of each list.
                        countsPerStatus[i].Sort((DateCount x, DateCount y) => x.dt.CompareTo(y.dt));
                        series.Points.DataBind(countsPerStatus[i], "dt", "count", string.Empty);
                    }
                    // After gap filling all lists cover the same months, so the first and last
                    // points of list 0 span the whole range; the axis is widened by one month on
                    // each side, as OLE Automation dates.
                    if (countsPerStatus.Count != 0)
                    {
                        chart.ChartAreas[0].AxisX.Minimum = countsPerStatus[0][0].dt.AddMonths(-1).ToOADate();
                        chart.ChartAreas[0].AxisX.Maximum = countsPerStatus[0].Last().dt.AddMonths(1).ToOADate();
                    }

                    seriesList.ForEach(s => chart.Series.Add(s));
                });
        }
        else
        {
            Series series = PrepareColumnChartSeries();
            IEnumerable data = Database.Call(
                (db) =>
                {
                    // Only start times are needed, since this branch counts integrations per month
                    // and ignores their status.
                    int[] times =
                        (from ih in db.IntegrationHistories
                         where ih.ProjectId == Parameter1
                         select ih.StartTime).ToArray();


                    var monthsGroups =
                        from t in times
                        let t1 = UnixDateTime.SecondsToDateTime(t)
                        group t1 by new { t1.Year, t1.Month } into g
                        select new { Year = g.Key.Year, Month = g.Key.Month, Count = g.Count() };

                    // Months with no integrations produce no point, so gaps in time are not shown
                    // as zero columns.
                    var monthsCounts =
                        from mg in monthsGroups
                        orderby mg.Year, mg.Month
                        select new DateCount { dt = new DateTime(mg.Year, mg.Month, 1), count = mg.Count };

                    return monthsCounts.ToArray();
                });

            series.Points.DataBind(data, "dt", "count", string.Empty);
            chart.Series.Add(series);
        }


        MultiView1.SetActiveView(id3View);
        if (Page.User.IsInRole("Managers") && !Page.User.IsInRole("Developers"))
            projects.ForEach(p => DropDownList2.Items.Add(new ListItem(p.BussinessName, p.ProjectId.ToString())));
        else
            projects.ForEach(p => DropDownList2.Items.Add(new ListItem(p.Name, p.ProjectId.ToString())));

        // If Parameter1 matches no project, IndexOf returns -1 and no item is selected.
        DropDownList2.SelectedIndex = DropDownList2.Items.IndexOf(DropDownList2.Items.FindByValue(Parameter1.ToString()));
    }
    protected void DropDownList2_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The current chart type is carried into the redirect, so picking another project keeps
        // the same chart type.
        string url = Url.AddToQueryString(HyperLink3.NavigateUrl, string.Format("type={0}", (int)ChartType));
        Response.Redirect(Url.AddToQueryString(url, string.Format("param1={0}", int.Parse(DropDownList2.SelectedValue))));
    }
    protected void DropDownList3_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Parameter1 is read again from this postback's query string; if the page had no param1 it
        // is 0, and the next load picks the first project again.
        string url = Url.AddToQueryString(HyperLink3.NavigateUrl, string.Format("param1={0}", Parameter1));
        Response.Redirect(Url.AddToQueryString(url, string.Format("type={0}", int.Parse(DropDownList3.SelectedValue))));
    }

    void PrepareBuildServerUtilisationChart(Chart chart)
    {
        List<BuildServer> servers = BuildServer.GetList(null);
        if (Parameter1 == 0)
            parameter1 = servers.Count != 0 ? servers[0].ServerId : 0;

        chart.Titles[0].Text = string.Format((string)GetLocalResourceObject("id4Title"), servers.Where(s => s.ServerId == Parameter1).Select(s => s.Name).FirstOrDefault());


        Series series = PreparePieChartSeries();

        // The window is the last 30 days in UTC, in Unix seconds, which is 2,592,000 seconds long.
        DateTime now = DateTime.UtcNow;
        DateTime prevDate = now.AddDays(-30);
        int startTime = UnixDateTime.DateTimeToSeconds(prevDate);
        int endTime = UnixDateTime.DateTimeToSeconds(now);


        int boundsLen = Database.Call(
            (db) =>
            {
                // Each integration on the selected server that starts inside the window counts
                // with its full EndTime minus StartTime, even if it ends after now.
                var totalBounds =
                    from ih in db.IntegrationHistories
                    where ih.Project.BuildServerId == Parameter1
                        && ih.StartTime >= startTime && ih.StartTime < endTime
                    select ih.EndTime - ih.StartTime;

                // Sum is taken only when there is at least one row, and a window with none counts
                // as 0 busy seconds.
                if (totalBounds.Count() != 0)
                    return totalBounds.Sum();
                return 0;
            });


        ArrayList values = new ArrayList();
        // Idle time is the window length minus the busy seconds. Example: 648,000 busy seconds out
        // of 2,592,000 gives slices of 25% utilized and 75% unutilized.
        values.Add(new { time = (endTime - startTime) - boundsLen, legend = (string)GetLocalResourceObject("unutilized"), label = "#PERCENT" });
        values.Add(new { time = boundsLen, legend = (string)GetLocalResourceObject("utilized"), label = "#PERCENT" });

        series.Points.DataBind(values, string.Empty, "time", "LegendText=legend, Label=label");
        chart.Series.Add(series);



        MultiView1.SetActiveView(id4View);
        servers.ForEach(s => DropDownList4.Items.Add(new ListItem(s.Name, s.ServerId.ToString())));
        DropDownList4.SelectedIndex = DropDownList4.Items.IndexOf(DropDownList4.Items.FindByValue(Parameter1.ToString()));
    }
    protected void DropDownList4_SelectedIndexChanged(object sender, EventArgs e)
    {
        Response.Redirect(Url.AddToQueryString(HyperLink4.NavigateUrl, string.Format("param1={0}", int.Parse(DropDownList4.SelectedValue))));
    }

    void PrepareAllBuildServersUtilisationChart(Chart chart)
    {
        // Parameter1 is resolved only for the title's server name; the query below has no server
        // filter.
        List<BuildServer> servers = BuildServer.GetList(null);
        if (Parameter1 == 0)
            parameter1 = servers.Count != 0 ? servers[0].ServerId : 0;

        chart.Titles[0].Text = string.Format((string)GetLocalResourceObject("id5Title"), servers.Where(s => s.ServerId == Parameter1).Select(s => s.Name).FirstOrDefault());

        Series series = PreparePieChartSeries();

        DateTime now = DateTime.UtcNow;
        DateTime prevDate = now.AddDays(-30);
        int startTime = UnixDateTime.DateTimeToSeconds(prevDate);
        int endTime = UnixDateTime.DateTimeToSeconds(now);

        int boundsLen = Database.Call(
            (db) =>
            {
                // Durations from every server are added together and compared with a single 30-day
                // window.
                var totalBounds =
                    from ih in db.IntegrationHistories
                    where ih.StartTime >= startTime && ih.StartTime < endTime
                    select ih.EndTime - ih.StartTime;

                if (totalBounds.Count() != 0)
                    return totalBounds.Sum();
                return 0;
            });
        ArrayList values = new ArrayList();
        values.Add(new { time = (endTime - startTime) - boundsLen, legend = (string)GetLocalResourceObject("unutilized"), label = "#PERCENT" });
        values.Add(new { time = boundsLen, legend = (string)GetLocalResourceObject("utilized"), label = "#PERCENT" });

        series.Points.DataBind(values, string.Empty, "time", "LegendText=legend, Label=label");
        chart.Series.Add(series);
    }

    protected void LinkButton1_Click(object sender, EventArgs e)
    {
        // Redirecting to the same URL turns the postback into a fresh GET, so Page_Load builds the
        // chart again.
        Response.Redirect(Request.Url.ToString());
    }

    /// <summary>
    /// Palette colours are applied first because points have no colour of their own before
    /// rendering, and the alpha needs a base colour to work on.
    /// </summary>
    void SetChartTransparency(Chart chart, byte alpha)
    {
        chart.ApplyPaletteColors();
        foreach (Series ser in chart.Series)
            foreach (DataPoint point in ser.Points)
                point.Color = Color.FromArgb(alpha, point.Color);
    }
}
