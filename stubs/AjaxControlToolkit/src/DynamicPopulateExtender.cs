// Stand-in for the AJAX Control Toolkit's DynamicPopulateExtender: when the page has loaded, the
// browser calls the page method ServiceMethod (or the one at ServicePath) with { contextKey } and
// puts the HTML it returns into the target control.
using System.Globalization;
using System.Web.UI;

namespace AjaxControlToolkit
{
	public class DynamicPopulateExtender : ExtenderControl
	{
		public string ServiceMethod
		{
			get { return (string)ViewState["ServiceMethod"] ?? string.Empty; }
			set { ViewState["ServiceMethod"] = value; }
		}

		/// <summary>
		/// The page or web service that holds the method; the current page if not set.
		/// </summary>
		public string ServicePath
		{
			get { return (string)ViewState["ServicePath"] ?? string.Empty; }
			set { ViewState["ServicePath"] = value; }
		}

		/// <summary>
		/// Sent as the method's contextKey; if not set, the culture the page is shown in.
		/// </summary>
		public string ContextKey
		{
			get { return (string)ViewState["ContextKey"] ?? CultureInfo.CurrentUICulture.Name; }
			set { ViewState["ContextKey"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			string path = string.IsNullOrEmpty(ServicePath) ? Page.Request.Path : ResolveUrl(ServicePath);
			RenderScript(writer,
				"var target=document.getElementById(" + Quote(ClientIdOf(TargetControlID)) + ");" +
				"var populate=function(){var x=new XMLHttpRequest();" +
				"x.open('POST'," + Quote(path + "/" + ServiceMethod) + ",true);" +
				"x.setRequestHeader('Content-Type','application/json; charset=utf-8');" +
				"x.onload=function(){if(x.status==200){var r=JSON.parse(x.responseText);target.innerHTML=(r&&r.d!==undefined)?r.d:r;}};" +
				"x.send(JSON.stringify({contextKey:" + Quote(ContextKey) + "}));};" +
				"if(document.readyState=='loading')document.addEventListener('DOMContentLoaded',populate);else populate();");
		}
	}
}
