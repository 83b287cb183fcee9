/*
 * A user control for picking dependent projects. ListBox2 offers every project in the tree,
 * branches included, except those whose sub-project chain reaches the current ProjectId.
 * SelectButton copies the items selected in ListBox2 into ListBox1 and raises
 * DependentProjectsChanged. The tree is loaded once, by whichever of Page_Load or the ProjectId
 * setter runs first. Items stores its value in a field until Page_Load sets initialized; after
 * that it reads from and writes to ListBox1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

public class DependentProjects : System.Web.UI.UserControl
{
    public class DependentProject
    {
        public int ProjectId { get; set; }
        public string Name { get; set; }
    }

    protected ListBox ListBox1;
    protected ListBox ListBox2;
    protected Button SelectButton;
    protected Panel Panel1;
    protected AjaxControlToolkit.PopupControlExtender PopupControlExtender1;

    private DependentProject[] items = new DependentProject[0];
    /// <summary>
    /// Set only in Page_Load. Until then, Items neither reads nor fills ListBox1.
    /// </summary>
    private bool initialized = false;
    private List<CI.DAL.Project> projectList;
    private int projectId;

    protected void Page_Load(object sender, EventArgs e)
    {
        initialized = true;

        if (!Page.IsPostBack)
        {
            if (projectList == null)
            {
                projectList = CI.DAL.Project.GetTree();
            }

            ListBox2.Items.Clear();
            ListBox2.Items.AddRange(GetNotDependingProjects(projectList).ToArray());

            Items = items;
        }
    }

    /// <summary>
    /// Lists all qualifying projects at this level first, then recurses into each project's
    /// BranchList.
    /// </summary>
    private List<ListItem> GetNotDependingProjects(List<CI.DAL.Project> projectList)
    {
        var result = (from p in projectList where !DependOn(ProjectId, p) select new ListItem(p.Name, p.ProjectId.ToString())).ToList();

        foreach (CI.DAL.Project p in projectList)
        {
            result.AddRange(GetNotDependingProjects(p.BranchList));
        }

        return result;
    }

    /// <summary>
    /// Walks SubProjectList depth-first. For example, if A has sub-project B and ProjectId is B, A
    /// is excluded, and so is B itself.
    /// </summary>
    private bool DependOn(int projectId, CI.DAL.Project project)
    {
        if (projectId == project.ProjectId)
        {
            return true;
        }

        foreach (CI.DAL.Project p in project.SubProjectList)
        {
            if (DependOn(projectId, p))
            {
                return true;
            }           
        }

        return false;
    }


    public int ProjectId
    {
        get
        {
            return projectId;
        }
        set
        {
            projectId = value;

            if (projectList == null)
            {
                projectList = CI.DAL.Project.GetTree();
            }

            ListBox2.Items.Clear();
            ListBox2.Items.AddRange(GetNotDependingProjects(projectList).ToArray());

            // Pushes the stored items into ListBox1, but only once initialized is set.
            Items = items;
        }
    }

    public DependentProject[] Items
    {
        get
        {
            if (initialized)
            {
                // Values come from ProjectId.ToString(), so Int32.Parse gets numeric text.
                items = (from item in ListBox1.Items.Cast<ListItem>() select new DependentProject { ProjectId = Int32.Parse(item.Value), Name = item.Text }).ToArray();
            }

            return items;
        }
        set
        {
            items = value;

            if (initialized)
            {
                ListBox1.Items.Clear();

                var lbi = (from i in items select new ListItem(i.Name, i.ProjectId.ToString())).ToArray();

                ListBox1.Items.AddRange(lbi);
            }
        }
    }

    protected void SelectButton_Click(object sender, EventArgs e)
    {
        ListBox1.Items.Clear();
        // Replaces rather than appends, so the current ListBox2 selection becomes the whole
        // dependency list.
        ListBox1.Items.AddRange((from item in ListBox2.Items.Cast<ListItem>() where item.Selected select item).ToArray());
        ListBox1.SelectedIndex = -1;

        OnDependentProjectsChanged();
    }

    public event EventHandler DependentProjectsChanged;

    protected void OnDependentProjectsChanged()
    {
        if (DependentProjectsChanged != null)
        {
            DependentProjectsChanged(this, EventArgs.Empty);
        }
    }
}
