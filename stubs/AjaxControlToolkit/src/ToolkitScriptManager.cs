// Stand-in for the AJAX Control Toolkit's script manager: the framework's ScriptManager, which the
// toolkit's extends; it gives the page its partial updates and page methods.
namespace AjaxControlToolkit
{
	public class ToolkitScriptManager : System.Web.UI.ScriptManager
	{
	}
}
