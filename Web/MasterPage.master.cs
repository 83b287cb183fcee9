/*
 * Code-behind for the site's master page: it shows a flag for the session's language, builds a
 * role-filtered top-level menu from the site map, and lists the application's available languages.
 * The menu and language repeaters are filled only on the first request, not on postbacks.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class MasterPage : System.Web.UI.MasterPage
{
    protected ContentPlaceHolder head;
    protected AjaxControlToolkit.ToolkitScriptManager ToolkitScriptManager1;
    protected Image dalmerixLogo;
    protected Image FlagImage1;
    protected Panel Panel5;
    protected AjaxControlToolkit.DynamicPopulateExtender DynamicPopulateExtender1;
    protected Image Image1;
    protected Panel Panel7;
    protected SiteMapDataSource SiteMapDataSource1;
    protected Repeater MenuRepeater;
    protected Repeater Repeater1;
    protected Panel Panel6;
    protected AjaxControlToolkit.HoverMenuExtender HoverMenuExtender1;
    protected LoginControl LoginView1;
    protected Panel Panel4;
    protected ContentPlaceHolder leftPanel;
    protected Panel Panel2;
    protected ContentPlaceHolder rightPanel;
    protected Panel Panel3;
    protected Panel Panel1;
    protected HtmlForm form1;
    protected Literal Literal2;

    protected void Page_Load(object sender, EventArgs e)
    {
        // If the session holds no language, the format below yields "~/Images/.gif".
        var language = (string)Session["language"];

        FlagImage1.ImageUrl = String.Format("~/Images/{0}.gif", language);
        FlagImage1.AlternateText = language;

        if (!this.Page.IsPostBack)
        {
            //build a list of those menu items available to the current user
            List<SiteMapNode> nodeList = new List<SiteMapNode>();
            // Only direct children of the site-map root are checked, so deeper nodes are not
            // filtered here.
            foreach (SiteMapNode node in SiteMapDataSource1.Provider.RootNode.ChildNodes)
            {
                // A node with no roles is never added.
                foreach (string role in node.Roles)
                {
                    // "*" admits every user; any other role must be held by the current user.
                    if (role == "*" || Page.User.IsInRole(role))
                    {
                        nodeList.Add(node);
                        // Stop at the first matching role so that a node matching several roles is
                        // added only once.
                        break;
                    }
                }
            }

            MenuRepeater.DataSource = nodeList;
            MenuRepeater.DataBind();

            Repeater1.DataSource = (string[])Application["AvailableLanguages"];
            Repeater1.DataBind();
        }

    }

}
