// Stand-in for the chart control for ASP.NET: instead of drawing an image it writes the chart's
// titles and, for each series, its points (legend text or X value, Y values, label) as a table,
// each row in the colour the palette gave it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace System.Web.UI.DataVisualization.Charting
{
	/// <summary>
	/// Four of the library's chart types, with the library's numeric values.
	/// </summary>
	public enum SeriesChartType
	{
		Point = 0,
		Column = 10,
		StackedColumn100 = 12,
		Pie = 17
	}

	[ParseChildren(true)]
	[PersistChildren(false)]
	public class Chart : WebControl
	{
		private static readonly Color[] palette = {
			Color.FromArgb(65, 140, 240), Color.FromArgb(252, 180, 65), Color.FromArgb(224, 64, 10),
			Color.FromArgb(5, 100, 146), Color.FromArgb(191, 191, 191), Color.FromArgb(26, 59, 105),
			Color.FromArgb(255, 227, 130), Color.FromArgb(18, 156, 221), Color.FromArgb(202, 107, 75),
			Color.FromArgb(0, 92, 219) };

		private readonly TitleCollection titles = new TitleCollection();
		private readonly ChartAreaCollection chartAreas = new ChartAreaCollection();
		private readonly SeriesCollection series = new SeriesCollection();

		public Chart()
			: base(HtmlTextWriterTag.Div)
		{
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public TitleCollection Titles { get { return titles; } }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ChartAreaCollection ChartAreas { get { return chartAreas; } }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public SeriesCollection Series { get { return series; } }

		/// <summary>
		/// Gives each point of a pie, or each series of another chart, the next colour of the palette,
		/// where no colour is set.
		/// </summary>
		public void ApplyPaletteColors()
		{
			int next = 0;
			foreach (Series s in series)
			{
				bool perPoint = s.ChartType == SeriesChartType.Pie;
				if (!perPoint && s.Color.IsEmpty)
					s.Color = palette[next++ % palette.Length];
				foreach (DataPoint point in s.Points)
					if (point.Color.IsEmpty)
						point.Color = perPoint ? palette[next++ % palette.Length] : s.Color;
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			foreach (Title title in titles)
				writer.Write("<h3>{0}</h3>", HttpUtility.HtmlEncode(title.Text));
			foreach (Series s in series)
			{
				writer.Write("<table class=\"chartSeries\"><caption>{0}</caption>", HttpUtility.HtmlEncode(s.LegendText ?? s.Name));
				double total = s.Points.Sum(p => p.YValues.Length == 0 ? 0 : p.YValues[0]);
				foreach (DataPoint point in s.Points)
				{
					double y = point.YValues.Length == 0 ? 0 : point.YValues[0];
					string color = point.Color.IsEmpty ? string.Empty : string.Format(" style=\"background-color:{0}\"", ColorTranslator.ToHtml(Color.FromArgb(point.Color.R, point.Color.G, point.Color.B)));
					// Only #PERCENT is replaced, and always as a whole percentage; the library's
					// other label keywords, such as #VALY, stay as written.
					string label = (point.Label ?? string.Empty).Replace("#PERCENT", total == 0 ? "0 %" : (y / total).ToString("P0", CultureInfo.CurrentCulture));
					writer.Write("<tr><td{0}>&nbsp;&nbsp;</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>", color,
						HttpUtility.HtmlEncode(point.LegendText ?? point.XText),
						HttpUtility.HtmlEncode(string.Join(", ", point.YValues.Select(v => v.ToString(CultureInfo.CurrentCulture)))),
						HttpUtility.HtmlEncode(label));
				}
				writer.Write("</table>");
			}
		}
	}

	public class Title
	{
		public string Text { get; set; }
	}

	public class TitleCollection : List<Title>
	{
	}

	public class Axis
	{
		public double Minimum { get; set; } = double.NaN;

		public double Maximum { get; set; } = double.NaN;
	}

	public class ChartArea
	{
		public string Name { get; set; }

		/// <summary>
		/// RenderContents never reads ChartAreas or these axis limits, while the library scales its
		/// plot with them.
		/// </summary>
		public Axis AxisX { get; } = new Axis();

		public Axis AxisY { get; } = new Axis();
	}

	public class ChartAreaCollection : List<ChartArea>
	{
	}

	public class SeriesCollection : List<Series>
	{
	}

	public class Series
	{
		private readonly Dictionary<string, string> customProperties = new Dictionary<string, string>();

		public Series()
		{
			Points = new DataPointCollection();
		}

		public string Name { get; set; }

		public SeriesChartType ChartType { get; set; }

		public Color Color { get; set; }

		public Color BorderColor { get; set; }

		public int BorderWidth { get; set; }

		public Font Font { get; set; }

		public string AxisLabel { get; set; }

		public string LegendText { get; set; }

		public DataPointCollection Points { get; private set; }

		/// <summary>
		/// The series' custom properties, such as PointWidth.
		/// </summary>
		public string this[string name]
		{
			get { string value; return customProperties.TryGetValue(name, out value) ? value : null; }
			set { customProperties[name] = value; }
		}
	}

	public class DataPoint
	{
		public object XValue { get; set; }

		public double[] YValues { get; set; } = new double[0];

		public string LegendText { get; set; }

		public string Label { get; set; }

		public Color Color { get; set; }

		internal string XText
		{
			get { return XValue is DateTime ? ((DateTime)XValue).ToString("d", CultureInfo.CurrentCulture) : Convert.ToString(XValue, CultureInfo.CurrentCulture); }
		}
	}

	public class DataPointCollection : List<DataPoint>
	{
		/// <summary>
		/// One point per item: X from xField (the item's position if empty), Y from the comma-separated
		/// yFields, and point properties from otherFields ("LegendText=Field, Label=Field").
		/// </summary>
		public void DataBind(IEnumerable dataSource, string xField, string yFields, string otherFields)
		{
			var others = (otherFields ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(pair => pair.Split('='))
				.Select(pair => new { Property = pair[0].Trim(), Field = pair[1].Trim() })
				.ToList();
			int index = 0;
			foreach (object item in dataSource)
			{
				var point = new DataPoint();
				point.XValue = string.IsNullOrEmpty(xField) ? (object)index : DataBinder.Eval(item, xField);
				point.YValues = yFields.Split(',').Select(f => Convert.ToDouble(DataBinder.Eval(item, f.Trim()), CultureInfo.InvariantCulture)).ToArray();
				foreach (var other in others)
				{
					string value = Convert.ToString(DataBinder.Eval(item, other.Field), CultureInfo.CurrentCulture);
					// Only LegendText and Label are bound; the library also binds other point
					// properties, such as ToolTip, which this stub skips without error.
					if (other.Property == "LegendText")
						point.LegendText = value;
					else if (other.Property == "Label")
						point.Label = value;
				}
				Add(point);
				index++;
			}
		}
	}
}
