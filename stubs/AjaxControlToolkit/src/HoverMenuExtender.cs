// Stand-in for the AJAX Control Toolkit's HoverMenuExtender: the popup panel shows beside the target
// control while the mouse is over either of them.
using System.Web.UI;

namespace AjaxControlToolkit
{
	public enum HoverMenuPopupPosition
	{
		Center,
		Top,
		Left,
		Bottom,
		Right
	}

	public class HoverMenuExtender : PopupExtenderControl
	{
		public HoverMenuPopupPosition PopupPosition
		{
			get { return (HoverMenuPopupPosition)(ViewState["PopupPosition"] ?? HoverMenuPopupPosition.Right); }
			set { ViewState["PopupPosition"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// With PopupPosition Center, this stub places the popup's top-left corner on the
			// target's top-left corner, while the toolkit centers the popup over the target.
			RenderScript(writer,
				"var t=document.getElementById(" + Quote(ClientIdOf(TargetControlID)) + ");" +
				"var p=document.getElementById(" + Quote(ClientIdOf(PopupControlID)) + ");" +
				"var timer=null;p.style.position='absolute';p.style.zIndex=1000;" +
				"var show=function(){clearTimeout(timer);p.style.display='block';var r=t.getBoundingClientRect();" +
				"var x=r.left+window.scrollX,y=r.top+window.scrollY,pos=" + Quote(PopupPosition.ToString()) + ";" +
				"if(pos=='Right')x=r.right+window.scrollX;else if(pos=='Left')x-=p.offsetWidth;else if(pos=='Bottom')y=r.bottom+window.scrollY;else if(pos=='Top')y-=p.offsetHeight;" +
				"p.style.left=x+'px';p.style.top=y+'px';};" +
				"var hide=function(){timer=setTimeout(function(){p.style.display='none';},200);};" +
				"t.addEventListener('mouseover',show);t.addEventListener('mouseout',hide);" +
				"p.addEventListener('mouseover',show);p.addEventListener('mouseout',hide);");
		}
	}
}
