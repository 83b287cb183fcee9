// Stand-in for the AJAX Control Toolkit's extender base: an extender names the control it works on
// (TargetControlID) and, for the popup extenders, the panel it shows (PopupControlID); it renders a
// short script after itself that joins the two in the browser.
using System.Web;
using System.Web.UI;

namespace AjaxControlToolkit
{
	public abstract class ExtenderControl : Control
	{
		public string TargetControlID
		{
			get { return (string)ViewState["TargetControlID"] ?? string.Empty; }
			set { ViewState["TargetControlID"] = value; }
		}

		/// <summary>
		/// Looks the id up in this control's naming container, then in the containers above it.
		/// </summary>
		protected Control FindById(string id)
		{
			if (string.IsNullOrEmpty(id))
				return null;
			for (Control container = NamingContainer; container != null; container = container.NamingContainer)
			{
				Control found = container.FindControl(id);
				if (found != null)
					return found;
			}
			return null;
		}

		protected string ClientIdOf(string id)
		{
			Control control = FindById(id);
			if (control == null)
				throw new HttpException(string.Format("The control '{0}' named by extender '{1}' was not found.", id, ID));
			return control.ClientID;
		}

		protected static string Quote(string s)
		{
			return System.Web.HttpUtility.JavaScriptStringEncode(s ?? string.Empty, true);
		}

		protected void RenderScript(HtmlTextWriter writer, string script)
		{
			writer.Write("<script type=\"text/javascript\">");
			writer.Write("(function(){");
			writer.Write(script);
			writer.Write("})();");
			writer.Write("</script>");
		}
	}

	public abstract class PopupExtenderControl : ExtenderControl
	{
		public string PopupControlID
		{
			get { return (string)ViewState["PopupControlID"] ?? string.Empty; }
			set { ViewState["PopupControlID"] = value; }
		}

		/// <summary>
		/// The popup panel is hidden from the start; the extender's script shows it.
		/// </summary>
		protected override void OnPreRender(System.EventArgs e)
		{
			base.OnPreRender(e);
			var popup = FindById(PopupControlID) as System.Web.UI.WebControls.WebControl;
			if (popup != null && (Visible))
				popup.Style["display"] = "none";
		}
	}
}
