/*
 * Answers an HTTP request with an RSS 2.0 document for one project, chosen by the projectid query
 * string. A missing, non-numeric or non-positive id, or one that GetFlatProject does not resolve,
 * ends with status 404 and no body. Otherwise it writes a channel with the project's name and
 * bussiness name, then one item per entry of IntegrationHistory.GetList(project, 0, Items). Every
 * link is built against the request URL, so the feed points at pages in its own folder.
 */
using System;
using System.Text;
using System.Web;
using System.Xml;
using CI;
using CI.DAL;

/// <summary>
/// The RSS feed behind the project page's feed link (Feed.ashx?projectid=): the project's last
/// builds, newest first, each linking to its details page.
/// </summary>
public class ProjectFeed : IHttpHandler
{
    private const int Items = 20;

    /// <summary>
    /// Returning true is possible because the handler has no per-request fields, so one instance
    /// may serve many requests.
    /// </summary>
    public bool IsReusable
    {
        get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
        int projectId;
        // A failed parse leaves projectId at 0, which the next line treats the same as an unknown
        // project.
        int.TryParse(context.Request.QueryString["projectid"], out projectId);
        Project project = projectId > 0 ? Project.GetFlatProject(projectId, null) : null;
        if (project == null)
        {
            context.Response.StatusCode = 404;
            return;
        }

        context.Response.ContentType = "application/rss+xml";
        context.Response.ContentEncoding = Encoding.UTF8;
        using (XmlWriter writer = XmlWriter.Create(context.Response.Output, new XmlWriterSettings { Indent = true }))
        {
            writer.WriteStartElement("rss");
            writer.WriteAttributeString("version", "2.0");
            writer.WriteStartElement("channel");
            writer.WriteElementString("title", project.Name);
            writer.WriteElementString("link", new Uri(context.Request.Url, "ProjectDetails.aspx?projectid=" + project.ProjectId).ToString());
            writer.WriteElementString("description", project.BussinessName);
            foreach (CI.DAL.IntegrationHistory build in CI.DAL.IntegrationHistory.GetList(project, 0, Items))
            {
                string link = new Uri(context.Request.Url, "IntegrationDetails.aspx?historyid=" + build.HistoryId).ToString();
                writer.WriteStartElement("item");
                writer.WriteElementString("title", string.Format("{0} {1}: {2}", project.Name, build.Version, Types.IntegrationStatus.Display(build.IntegrationStatus)));
                writer.WriteElementString("link", link);
                writer.WriteElementString("description", string.IsNullOrEmpty(build.Tag) ? build.Revision : build.Tag);
                // An EndTime of 0 falls back to StartTime. The Unix seconds then become a
                // DateTime, written in the "R" (RFC 1123) pattern that RSS pubDate uses.
                writer.WriteElementString("pubDate", UnixDateTime.SecondsToDateTime(build.EndTime == 0 ? build.StartTime : build.EndTime).ToString("R"));
                writer.WriteElementString("guid", link);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
