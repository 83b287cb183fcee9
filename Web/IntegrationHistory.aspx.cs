/*
 * Shows one page of a signed-in user's integration history for a project. Page_Load reads the
 * project and page numbers from the query string, loads the project, clamps the page number into
 * range, and binds that page of records and the list of page numbers to repeaters. It also sets
 * the previous and next links. Both properties parse their query value once and cache it in a
 * field, and Page_Load may overwrite the cached page number before later reads.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using Types;
using CI.DAL;

public partial class IntegrationHistory : BasePage
{
    /// <summary>
    /// Reads "projectid" once; a missing or non-numeric value becomes 0, which Page_Load sends to
    /// PageNotFound.
    /// </summary>
    protected int ProjectId
    {
        get
        {
            if (projectId != int.MinValue)
                return projectId;

            string queryPId = Request.QueryString["projectid"];

            if (queryPId == null)
                projectId = 0;
            else
            {
                try
                {
                    projectId = int.Parse(queryPId);
                }
                catch
                {
                    projectId = 0;
                }
            }

            return projectId;
        }
    }
    /// <summary>
    /// Reads "pageid" with the same caching; 0 from a bad or missing value is later clamped to 1.
    /// </summary>
    protected int PageId
    {
        get
        {
            if (pageId != int.MinValue)
                return pageId;

            string queryPId = Request.QueryString["pageid"];

            if (queryPId == null)
                pageId = 0;
            else
            {
                try
                {
                    pageId = int.Parse(queryPId);
                }
                catch
                {
                    pageId = 0;
                }
            }

            return pageId;
        }
    }

    const int pageSize = 20;
    /// <summary>
    /// int.MinValue marks that the query string has not been read yet, so any parsed value, even 0,
    /// is cached.
    /// </summary>
    private int projectId = int.MinValue;
    private int pageId = int.MinValue;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!User.Identity.IsAuthenticated)
        {
            Response.Redirect("~/ProjectList.aspx");
        }

        if (!Page.IsPostBack)
        {
            if (ProjectId <= 0)
                Response.Redirect("~/PageNotFound.aspx");
            Project project = Project.GetProject(ProjectId);
            if (project == null)
                Response.Redirect("~/PageNotFound.aspx");
            // The caption's markup text is a format template; the project name fills {0} after
            // HTML encoding.
            projectCaption.Text = string.Format(projectCaption.Text, HttpUtility.HtmlEncode(project.Name));

            int count = CI.DAL.IntegrationHistory.GetCount(project);
            // Ceiling division: 45 records with pageSize 20 give 2, then 3 pages.
            int pageCount = count / pageSize;
            if (count % pageSize != 0)
                pageCount++;
            // Writes the fields directly because the properties have no setters. With zero records
            // pageCount is 0, so the page drops to 0 and the next check lifts it to 1.
            if (PageId > pageCount)
                pageId = pageCount;
            if (PageId < 1)
                pageId = 1;

            // GetList takes a zero-based page index, hence PageId - 1.
            List<CI.DAL.IntegrationHistory> IntegrationHistories = CI.DAL.IntegrationHistory.GetList(project, PageId - 1, pageSize);
            
            if (PageId == 1)
                previousHyperLink.Visible = false;
            else
            {
                previousHyperLink.NavigateUrl = Types.Url.AddToQueryString(previousHyperLink.NavigateUrl, string.Format("projectid={0}", ProjectId));
                previousHyperLink.NavigateUrl = Types.Url.AddToQueryString(previousHyperLink.NavigateUrl, string.Format("pageid={0}", PageId - 1));
            }
            // Using >= also hides the next link when there are no records (page 1, pageCount 0).
            if (PageId >= pageCount)
                nextHyperLink.Visible = false;
            else
            {
                nextHyperLink.NavigateUrl = Types.Url.AddToQueryString(nextHyperLink.NavigateUrl, string.Format("projectid={0}", ProjectId));
                nextHyperLink.NavigateUrl = Types.Url.AddToQueryString(nextHyperLink.NavigateUrl, string.Format("pageid={0}", PageId + 1));
            }

            resultsCaption.Text = string.Format(resultsCaption.Text, count);

            IntegrationHistoryRepeater.DataSource = IntegrationHistories;
            IntegrationHistoryRepeater.DataBind();

            // pageCount only sets the initial capacity; the loop adds the numbers 1 to pageCount.
            List<int> pageIds = new List<int>(pageCount);
            for (int p = 1; p <= pageCount; p++)
                pageIds.Add(p);

            pagingRepeater.DataSource = pageIds;
            pagingRepeater.DataBind();
        }
    }
}
