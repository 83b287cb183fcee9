/*
 * Serves a PNG tree diagram for a request. The query chooses either a project, with its
 * sub-projects, or one build, with the builds it recorded as dependencies. A Node tree is built
 * recursively, with a list of ancestor ids guarding against cycles. The tree is then flattened in
 * preorder into rows, and each row is drawn as an indented box linked to its parent. An unknown or
 * missing project or build answers 404 with no body.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using CI.DAL;

/// <summary>
/// The dependency diagram behind ProjectDependencies' image and link (DependencyDiagram.ashx): a PNG
/// of the project's sub-project tree, or, with historyId, of the builds that build recorded as its
/// dependencies. businessNames=true shows the business names.
/// </summary>
public class DependencyDiagram : IHttpHandler
{
    /// <summary>
    /// A node holds display text and child nodes; the whole tree is built before any drawing
    /// starts.
    /// </summary>
    private class Node
    {
        public string Text;
        public List<Node> Children = new List<Node>();
    }

    /// <summary>
    /// The handler keeps no instance fields, only locals and static methods, so one instance can
    /// serve many requests.
    /// </summary>
    public bool IsReusable
    {
        get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
        int projectId, historyId;
        // TryParse leaves 0 for a missing or malformed value, so 0 means "not given"; when both
        // ids are given, historyId wins.
        int.TryParse(context.Request.QueryString["projectid"], out projectId);
        int.TryParse(context.Request.QueryString["historyId"], out historyId);
        // Only the exact lowercase string "true" turns on business names.
        bool businessNames = context.Request.QueryString["businessNames"] == "true";

        Node root = null;
        if (historyId > 0)
        {
            CI.DAL.IntegrationHistory build = CI.DAL.IntegrationHistory.GetResult(historyId);
            if (build != null)
                root = BuildNode(build.ProjectId, build.HistoryId, build.Version, businessNames, new List<int>());
        }
        else if (projectId > 0)
        {
            Project project = Project.GetProject(projectId);
            if (project != null)
                root = ProjectNode(project, businessNames, new List<int>());
        }
        if (root == null)
        {
            context.Response.StatusCode = 404;
            return;
        }

        context.Response.ContentType = "image/png";
        using (MemoryStream png = Draw(root))
            png.WriteTo(context.Response.OutputStream);
    }

    /// <summary>
    /// BussinessName is used as the property stands.
    /// </summary>
    private static string Name(Project project, bool businessNames)
    {
        return businessNames ? project.BussinessName : project.Name;
    }

    /// <summary>
    /// The project and its current sub-projects; a project already on the path (a cycle) ends it.
    /// </summary>
    private static Node ProjectNode(Project project, bool businessNames, List<int> path)
    {
        var node = new Node { Text = string.Format("{0} {1}", Name(project, businessNames), project.Version) };
        // A project that is already an ancestor still gets a node, but as a leaf; for A→B→A the
        // rows are A, B, A.
        if (path.Contains(project.ProjectId))
            return node;
        path.Add(project.ProjectId);
        foreach (Project subProject in project.SubProjectList)
            node.Children.Add(ProjectNode(subProject, businessNames, path));
        // path holds only the current ancestors, so a sub-project shared by two parents is
        // expanded under each.
        path.RemoveAt(path.Count - 1);
        return node;
    }

    /// <summary>
    /// A build and the builds it recorded as dependencies, each with theirs.
    /// </summary>
    private static Node BuildNode(int projectId, int historyId, string version, bool businessNames, List<int> path)
    {
        Project project = Project.GetFlatProject(projectId, null);
        // When the project can't be found, its id is shown in its place.
        var node = new Node { Text = string.Format("{0} {1}", project == null ? projectId.ToString() : Name(project, businessNames), version) };
        // A dependency with history id 0 has no build record of its own to expand, so it stays a
        // leaf.
        if (historyId == 0 || path.Contains(historyId))
            return node;
        path.Add(historyId);
        foreach (CI.DAL.IntegrationHistory.DependencyResult dependency in CI.DAL.IntegrationHistory.GetDependencyList(new CI.DAL.IntegrationHistory { HistoryId = historyId }))
            node.Children.Add(BuildNode(dependency.ProjectId, dependency.HistoryId, dependency.Version, businessNames, path));
        path.RemoveAt(path.Count - 1);
        return node;
    }

    /// <summary>
    /// Sizes are in pixels. A row's box starts at x = Margin + depth × Indent and y = Margin + row
    /// × RowHeight; depth 2 at row 3 gives (58, 94).
    /// </summary>
    private const int Indent = 24, RowHeight = 28, BoxHeight = 20, Margin = 10;

    private class Row
    {
        public Node Node;
        public int Depth;
        /// <summary>
        /// The parent's index in the row list, or -1 for the root.
        /// </summary>
        public int Parent;
    }

    /// <summary>
    /// One row per node, indented by depth, each name in a box joined to its parent's box.
    /// </summary>
    private static MemoryStream Draw(Node root)
    {
        var rows = new List<Row>();
        Flatten(root, 0, -1, rows);

        using (var font = new Font(FontFamily.GenericSansSerif, 9))
        {
            float[] widths;
            // Widths are measured on a 1×1 bitmap, because the real image's size depends on them;
            // the extra 8 pads the text's 4-pixel offset on each side.
            using (var measure = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(measure))
                widths = rows.Select(r => g.MeasureString(r.Node.Text, font).Width + 8).ToArray();

            // The image is as wide as the furthest right box edge plus a margin.
            int width = (int)rows.Select((r, i) => Margin + r.Depth * Indent + widths[i]).Max() + Margin;
            var png = new MemoryStream();
            using (var bitmap = new Bitmap(width, rows.Count * RowHeight + Margin))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                for (int i = 0; i < rows.Count; i++)
                {
                    int x = Margin + rows[i].Depth * Indent, y = Margin + i * RowHeight;
                    g.DrawRectangle(Pens.Gray, x, y, widths[i], BoxHeight);
                    g.DrawString(rows[i].Node.Text, font, Brushes.Black, x + 4, y + 3);
                    if (rows[i].Parent >= 0)
                    {
                        // The connector runs down from the bottom of the parent's box, half an
                        // indent left of this box, then across to its middle. A depth-1 child at
                        // row 1 under the root gives px = 22, from y 30 down to 48.
                        int px = x - Indent / 2, py = Margin + rows[i].Parent * RowHeight + BoxHeight;
                        g.DrawLine(Pens.Gray, px, py, px, y + BoxHeight / 2);
                        g.DrawLine(Pens.Gray, px, y + BoxHeight / 2, x, y + BoxHeight / 2);
                    }
                }
                bitmap.Save(png, ImageFormat.Png);
            }
            // The stream is returned with its position at the end; the caller's WriteTo still
            // sends the whole buffer.
            return png;
        }
    }

    private static void Flatten(Node node, int depth, int parent, List<Row> rows)
    {
        // The index is taken before the row is added, so the children record it as their parent;
        // the preorder keeps each child below its parent.
        int index = rows.Count;
        rows.Add(new Row { Node = node, Depth = depth, Parent = parent });
        foreach (Node child in node.Children)
            Flatten(child, depth + 1, index, rows);
    }
}
