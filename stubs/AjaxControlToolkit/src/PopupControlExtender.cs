// Stand-in for the AJAX Control Toolkit's PopupControlExtender: a click on the target control shows
// the popup panel under it; a click elsewhere hides it.
using System.Web.UI;

namespace AjaxControlToolkit
{
	public class PopupControlExtender : PopupExtenderControl
	{
		protected override void Render(HtmlTextWriter writer)
		{
			RenderScript(writer,
				"var t=document.getElementById(" + Quote(ClientIdOf(TargetControlID)) + ");" +
				"var p=document.getElementById(" + Quote(ClientIdOf(PopupControlID)) + ");" +
				"p.style.position='absolute';p.style.zIndex=1000;" +
				"t.addEventListener('click',function(e){var r=t.getBoundingClientRect();p.style.left=(r.left+window.scrollX)+'px';" +
				"p.style.top=(r.bottom+window.scrollY)+'px';p.style.display='block';e.stopPropagation();});" +
				"p.addEventListener('click',function(e){e.stopPropagation();});" +
				"document.addEventListener('click',function(){p.style.display='none';});");
		}
	}
}
