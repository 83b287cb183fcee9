/*
 * Lets a user edit an ordered list of build tasks, each shown as an accordion pane that holds a
 * TaskSettings control. Until Page_Load sets the initialized flag, the Tasks and ValidationGroup
 * properties only keep their values in fields. After that, reading Tasks rebuilds the list from
 * the panes, and writing it renumbers the tasks and rebinds the accordion. Command handlers take
 * the current list, reorder, remove or add items, and assign it back, which redraws the panes.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

using CI.DAL;

public partial class BuildTasks : System.Web.UI.UserControl
{

    #region Protected Methods

    /// <summary>
    /// Maps a task type to its localized heading text; any other type gives an empty string.
    /// </summary>
    protected string GetHeading(BuildTaskTypeEnum taskType)
    {
        switch (taskType)
        {
            case BuildTaskTypeEnum.VisualStudio2003Solution:
                return Resources.TaskSettings.VS2003Project;
            case BuildTaskTypeEnum.VisualStudio2005Project:
                return Resources.TaskSettings.VS2005Project;
            case BuildTaskTypeEnum.VisualStudio2008Project:
                return Resources.TaskSettings.VS2008Project;
            case BuildTaskTypeEnum.WebSite2:
                return Resources.TaskSettings.ASPNET20Project;
            case BuildTaskTypeEnum.CopyDirectory:
                return Resources.TaskSettings.CopyDirectoryProject;
            case BuildTaskTypeEnum.Custom:
                return Resources.TaskSettings.CustomProject;
            case BuildTaskTypeEnum.NUnit:
                return Resources.TaskSettings.NUnitProject;
            case BuildTaskTypeEnum.MSTest:
                return Resources.TaskSettings.MSTestProject;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Looks for "Literal1" two parent levels above the settings control that raised the event and
    /// shows the heading for its new type.
    /// </summary>
    protected void TaskSettings1_TaskTypeChanged(object sender, EventArgs e)
    {
        ((Literal)((TaskSettings)sender).Parent.Parent.FindControl("Literal1")).Text = GetHeading(((TaskSettings)sender).TaskType);
    }

    /// <summary>
    /// The command argument is the task's index as a string. For example, "Up" with index 2 swaps
    /// items 1 and 2. "Up" on the first item and "Down" on the last do nothing, and any other
    /// command name appends an empty task.
    /// </summary>
    protected void LinkButton_Command(object sender, CommandEventArgs e)
    {
        List<BuildTask> tasks = this.Tasks;

        if (e.CommandName == "Up")
        {
            int i = int.Parse((string)e.CommandArgument);

            if (i == 0)
                return;

            BuildTask m = tasks[i - 1];

            tasks[i - 1] = tasks[i];
            tasks[i] = m;
        }
        else if (e.CommandName == "Down")
        {
            int i = int.Parse((string)e.CommandArgument);

            if (i == tasks.Count - 1)
                return;

            BuildTask m = tasks[i + 1];

            tasks[i + 1] = tasks[i];
            tasks[i] = m;
        }
        else if (e.CommandName == "Remove")
        {
            int i = int.Parse((string)e.CommandArgument);

            tasks.RemoveAt(i);
        }
        else
        {
            tasks.Add(new BuildTask());
        }

        // Assigning the list back renumbers the task ids and rebinds the panes.
        this.Tasks = tasks;
    }

    #endregion Protected Methods

    #region Private Fields

    /// <summary>
    /// Holds the assigned list until the accordion is bound; once initialized, the getter refills
    /// it from the panes.
    /// </summary>
    private List<BuildTask> tasks = new List<BuildTask>();
    private bool initialized;
    /// <summary>
    /// Set by the Tasks setter so Page_Load still binds on a postback.
    /// </summary>
    private bool tasksAssigned;
    protected string validationGroup = string.Empty;

    #endregion Private Fields

    #region Public Properties

    public List<BuildTask> Tasks
    {
        get
        {
            if (initialized)
            {
                // Each read clears and refills this same list instance, so a list returned by an
                // earlier read changes as well.
                this.tasks.Clear();

                foreach (AjaxControlToolkit.AccordionPane e in Accordion1.Panes)
                {
                    TaskSettings ts = e.FindControl("TaskSettings1") as TaskSettings;

                    this.tasks.Add(new BuildTask { TaskType = ts.TaskType, TypeSettings = ts.TypeSettings });
                }
            }

            return this.tasks;
        }
        set
        {
            this.tasks = value;
            this.tasksAssigned = true;
            // TaskId follows list position, so three tasks get ids 0, 1 and 2.
            for (int i = 0; i < this.tasks.Count; i++)
            {
                this.tasks[i].TaskId = i;
            }

            // Before Page_Load the accordion is not bound yet; the list is kept and bound later in
            // Page_Load, also on a postback.
            if (initialized)
            {
                this.Accordion1.DataSource = this.tasks;
                this.Accordion1.DataBind();
            }
        }
    }

    public string ValidationGroup
    {
        get
        {
            if (initialized)
            {
                // Returns the first pane's group only; with no panes the result is empty even if a
                // group was stored.
                foreach (AjaxControlToolkit.AccordionPane e in Accordion1.Panes)
                {
                    TaskSettings ts = e.FindControl("TaskSettings1") as TaskSettings;

                    return ts.ValidationGroup;
                }

                return string.Empty;
            }
            else
                return this.validationGroup;
        }
        set
        {
            this.validationGroup = value;
            if (this.initialized)
            {
                foreach (AjaxControlToolkit.AccordionPane e in Accordion1.Panes)
                {
                    TaskSettings ts = e.FindControl("TaskSettings1") as TaskSettings;

                    ts.ValidationGroup = value;
                }
            }
        }
    }

    #endregion Public Properties

    #region Protected Methods

    protected void Page_Load(object sender, EventArgs e)
    {
        this.initialized = true;

        // Binding only on the first request, or when the host assigned tasks before this load,
        // keeps the panes and their edited values that are rebuilt from view state on postback.
        if (!this.Page.IsPostBack || this.tasksAssigned)
        {
            // Assigning the stored values again now goes through the initialized branches of the
            // setters, which push them into the panes.
            this.ValidationGroup = this.validationGroup;
            this.Tasks = this.tasks;
        }
    }

    #endregion Protected Methods
}
