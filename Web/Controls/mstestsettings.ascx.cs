/*
 * A user control for editing an MSTest task's settings through one required text box. Before the
 * "initialized" view-state flag exists, Settings and ValidationGroup only store values in fields.
 * Page_Load sets the flag and then pushes those stored values into the text box and validator.
 * After that, both properties read and write the controls directly.
 */
namespace Controls {
	using System;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Web.UI.HtmlControls;
	public class MSTestSettings : System.Web.UI.UserControl {
		protected System.Web.UI.WebControls.Literal Literal1;
		protected System.Web.UI.WebControls.Literal Literal2;
		protected System.Web.UI.WebControls.TextBox TextBox1;
		protected System.Web.UI.WebControls.RequiredFieldValidator TextBox1Validator;
		private CI.DAL.TaskSettings.MSTestSettings settings = null;

		protected System.Web.Profile.DefaultProfile Profile {
			get {
				return (System.Web.Profile.DefaultProfile) base.Context.Profile;
			}
		}
		protected ASP.global_asax ApplicationInstance {
			get {
				return (ASP.global_asax) base.Context.ApplicationInstance;
			}
		}
		protected void Page_Load(object sender, System.EventArgs e) {
			// This also runs on a postback whose view state lacks the flag, so values assigned
			// earlier still reach the controls.
			if (!Page.IsPostBack || ViewState["initialized"] == null) {
				ViewState["initialized"] = "true";
				if (settings == null) {
					settings = DefaultSettings();
				}
				Settings = settings;
				ValidationGroup = validationGroup;
			}
		}
		public CI.DAL.TaskSettings.MSTestSettings Settings {
			get {
				if (ViewState["initialized"] != null) {
					// Each read after initialization builds a new object from the text box alone.
					// Other members of a previously assigned object are not carried over.
					settings = new CI.DAL.TaskSettings.MSTestSettings();
					settings.targetFileName = TextBox1.Text;
				}
				return settings;
			}
			set {
				settings = value != null? value: DefaultSettings();
				if (ViewState["initialized"] != null) {
					TextBox1.Text = settings.targetFileName;
				}
			}
		}
		private CI.DAL.TaskSettings.MSTestSettings DefaultSettings() {
			return new CI.DAL.TaskSettings.MSTestSettings();
		}
		public string ValidationGroup {
			get {
				if (ViewState["initialized"] != null) {
					// Once initialized, the validator holds the current group, so the field is
					// refreshed from it.
					validationGroup = TextBox1Validator.ValidationGroup;
				}
				return validationGroup;
			}
			set {
				validationGroup = value;
				if (ViewState["initialized"] != null) {
					TextBox1Validator.ValidationGroup = value;
				}
			}
		}
		private string validationGroup = String.Empty;
	}
}
