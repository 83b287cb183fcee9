// Stand-in for the AJAX Control Toolkit's Accordion: a list of panes, each a header over a content
// part; a click on a header opens its content and closes the others. Bound to a data source, it
// makes one pane per item from HeaderTemplate and ContentTemplate, and makes the same panes again
// on a postback so that the controls in them keep their state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
	[ParseChildren(true)]
	[PersistChildren(false)]
	public class Accordion : WebControl
	{
		private readonly List<AccordionPane> panes = new List<AccordionPane>();

		public Accordion()
			: base(HtmlTextWriterTag.Div)
		{
		}

		[Browsable(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(AccordionContentPanel))]
		public ITemplate HeaderTemplate { get; set; }

		[Browsable(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(AccordionContentPanel))]
		public ITemplate ContentTemplate { get; set; }

		public object DataSource { get; set; }

		public string HeaderCssClass
		{
			get { return (string)ViewState["HeaderCssClass"] ?? string.Empty; }
			set { ViewState["HeaderCssClass"] = value; }
		}

		public string ContentCssClass
		{
			get { return (string)ViewState["ContentCssClass"] ?? string.Empty; }
			set { ViewState["ContentCssClass"] = value; }
		}

		/// <summary>
		/// The open pane.
		/// </summary>
		public int SelectedIndex
		{
			get { return (int)(ViewState["SelectedIndex"] ?? 0); }
			set { ViewState["SelectedIndex"] = value; }
		}

		public IList<AccordionPane> Panes
		{
			get
			{
				EnsureChildControls();
				return panes;
			}
		}

		private int PaneCount
		{
			get { return (int)(ViewState["PaneCount"] ?? 0); }
			set { ViewState["PaneCount"] = value; }
		}

		public override void DataBind()
		{
			OnDataBinding(EventArgs.Empty);
			Controls.Clear();
			ClearChildViewState();
			panes.Clear();
			int index = 0;
			if (DataSource != null)
				foreach (object item in (IEnumerable)DataSource)
				{
					AddPane(index++, item, true);
				}
			PaneCount = index;
			ChildControlsCreated = true;
		}

		/// <summary>
		/// The panes of the last request are made again as soon as their number is known, so that
		/// the posted values and the events of the controls in them reach those controls.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);
			ChildControlsCreated = false;
			EnsureChildControls();
		}

		protected override void CreateChildControls()
		{
			Controls.Clear();
			panes.Clear();
			for (int i = 0; i < PaneCount; i++)
				AddPane(i, null, false);
		}

		private AccordionPane AddPane(int index, object dataItem, bool bind)
		{
			var pane = new AccordionPane(index, dataItem, bind) { ID = "Pane" + index };
			if (HeaderTemplate != null)
				HeaderTemplate.InstantiateIn(pane.Header);
			if (ContentTemplate != null)
				ContentTemplate.InstantiateIn(pane.Content);
			pane.Header.CssClass = HeaderCssClass;
			pane.Content.CssClass = ContentCssClass;
			panes.Add(pane);
			Controls.Add(pane);
			return pane;
		}

		/// <summary>
		/// The pane the user opened in the browser stays open after a postback.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			int open;
			if (Page.IsPostBack && int.TryParse(Page.Request.Form[OpenFieldName], out open))
				SelectedIndex = open;
		}

		private string OpenFieldName
		{
			get { return UniqueID + "$open"; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			foreach (AccordionPane pane in panes)
				pane.Content.Style["display"] = pane.Index == SelectedIndex ? "block" : "none";
			base.RenderContents(writer);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
			writer.Write("<input type=\"hidden\" name=\"" + OpenFieldName + "\" value=\"" + SelectedIndex + "\" />");
			writer.Write("<script type=\"text/javascript\">(function(){var a=document.getElementById(" +
				System.Web.HttpUtility.JavaScriptStringEncode(ClientID, true) + ");var open=a.nextSibling;" +
				"var panes=a.children;for(var i=0;i<panes.length;i++)(function(pane,i){pane.children[0].addEventListener('click',function(){open.value=i;" +
				"for(var j=0;j<panes.length;j++)panes[j].children[1].style.display=panes[j]==pane?'block':'none';});})(panes[i],i);})();</script>");
		}
	}

	/// <summary>
	/// One pane; its controls are found by id in its header and in its content.
	/// </summary>
	public class AccordionPane : WebControl, INamingContainer
	{
		private readonly bool bind;

		public AccordionPane(int index, object dataItem, bool bind)
			: base(HtmlTextWriterTag.Div)
		{
			this.bind = bind;
			Index = index;
			Header = new AccordionContentPanel(dataItem, index);
			Content = new AccordionContentPanel(dataItem, index);
			Controls.Add(Header);
			Controls.Add(Content);
		}

		public int Index { get; private set; }

		public AccordionContentPanel Header { get; private set; }

		public AccordionContentPanel Content { get; private set; }

		/// <summary>
		/// A pane made from a data item binds its controls as soon as it is initialized, before they
		/// load, also when it is made after the page has loaded: each control then takes all its
		/// bound values before its Load uses them, whatever order they are set in.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			if (bind)
				DataBind();
		}

		/// <summary>
		/// Also finds the controls at the top of the header and of the content, which name their
		/// own controls as data item containers. (Their FindControl would ask this pane again.)
		/// </summary>
		public override Control FindControl(string id)
		{
			return base.FindControl(id) ?? TopControl(Header, id) ?? TopControl(Content, id);
		}

		private static Control TopControl(Control panel, string id)
		{
			foreach (Control control in panel.Controls)
				if (control.ID == id)
					return control;
			return null;
		}
	}

	/// <summary>
	/// The header or the content of a pane, and the data item its templates are bound to.
	/// </summary>
	public class AccordionContentPanel : WebControl, IDataItemContainer
	{
		private readonly object dataItem;
		private readonly int index;

		public AccordionContentPanel(object dataItem, int index)
			: base(HtmlTextWriterTag.Div)
		{
			this.dataItem = dataItem;
			this.index = index;
		}

		public object DataItem { get { return dataItem; } }

		public int DataItemIndex { get { return index; } }

		public int DisplayIndex { get { return index; } }
	}
}
