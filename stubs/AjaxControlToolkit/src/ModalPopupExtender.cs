// Stand-in for the AJAX Control Toolkit's ModalPopupExtender: the popup panel shows in the middle
// of the window over a cover that blocks the page, when the target control is clicked or when the
// server calls Show(); the OK and Cancel controls close it.
using System;
using System.Web.UI;

namespace AjaxControlToolkit
{
	public class ModalPopupExtender : PopupExtenderControl
	{
		private bool shown;

		public string BackgroundCssClass
		{
			get { return (string)ViewState["BackgroundCssClass"] ?? string.Empty; }
			set { ViewState["BackgroundCssClass"] = value; }
		}

		public string OkControlID
		{
			get { return (string)ViewState["OkControlID"] ?? string.Empty; }
			set { ViewState["OkControlID"] = value; }
		}

		public string CancelControlID
		{
			get { return (string)ViewState["CancelControlID"] ?? string.Empty; }
			set { ViewState["CancelControlID"] = value; }
		}

		/// <summary>
		/// Shows the popup when the page is rendered.
		/// </summary>
		public void Show()
		{
			shown = true;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			string close = string.Empty;
			foreach (string id in new[] { OkControlID, CancelControlID })
				if (FindById(id) != null)
					close += "var c=document.getElementById(" + Quote(ClientIdOf(id)) + ");if(c)c.addEventListener('click',function(e){hide();e.preventDefault();});";
			string target = FindById(TargetControlID) == null ? string.Empty :
				"var t=document.getElementById(" + Quote(ClientIdOf(TargetControlID)) + ");if(t)t.addEventListener('click',function(e){show();e.preventDefault();});";
			RenderScript(writer,
				"var p=document.getElementById(" + Quote(ClientIdOf(PopupControlID)) + ");" +
				"var bg=document.createElement('div');bg.className=" + Quote(BackgroundCssClass) + ";" +
				"bg.style.cssText='position:fixed;left:0;top:0;width:100%;height:100%;z-index:999;display:none;';" +
				"if(!bg.className)bg.style.background='rgba(0,0,0,0.4)';document.body.appendChild(bg);" +
				"var show=function(){bg.style.display='block';p.style.display='block';p.style.position='fixed';p.style.zIndex=1000;" +
				"p.style.left=Math.max(0,(window.innerWidth-p.offsetWidth)/2)+'px';p.style.top=Math.max(0,(window.innerHeight-p.offsetHeight)/2)+'px';};" +
				"var hide=function(){bg.style.display='none';p.style.display='none';};" +
				target + close +
				(shown ? "if(document.readyState=='loading')document.addEventListener('DOMContentLoaded',show);else show();" : string.Empty));
		}
	}
}
