/*
 * A user control for choosing a build task type from a drop-down and editing that type's settings
 * in the matching view of a multi-view. TaskType and TypeSettings can be assigned before the
 * control loads. Their values wait in fields until Page_Load puts the "initialized" marker in
 * ViewState, then reach the drop-down and the child settings control. After that, reads come from
 * the drop-down index and the matching child control. Changing the selection switches the view and
 * raises TaskTypeChanged. The code assumes the drop-down positions, the integer values of
 * BuildTaskTypeEnum and the view order all line up.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using CI.DAL;
using MSTestSettings = Controls.MSTestSettings;

public class TaskSettings : System.Web.UI.UserControl
{
    protected Literal Literal1;
    protected DropDownList ProjectTypeDropDownList;
    protected VS2003Settings vs2003Settings;
    protected View VS2003View;
    protected VS2005Settings vs2005Settings;
    protected View VS2005View;
    protected VS2008Settings vs2008Settings;
    protected View VS2008View;
    protected AspNet2_0Settings aspNet2_0Settings;
    protected View AspNet2_0View;
    protected StaticDataSettings staticDataSettings;
    protected View StaticDataView;
    protected CustomSettings customSettings;
    protected View CustomView;
    protected NUnitSettings nunitSettings;
    protected View NUnitView;
    protected MSTestSettings mstestSettings;
    protected View MSTestView;
    protected MultiView ProjectTypeMultiView;

    /// <summary>
    /// Holds the assigned type until initialization; after that the getter refreshes it from the
    /// drop-down.
    /// </summary>
    private BuildTaskTypeEnum taskType;
    private CI.DAL.TaskSettings.TaskSettings typeSettings;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs on first load, and also on a postback whose ViewState lacks the marker, so a
        // control created afresh still gets its stored values applied.
        if (!Page.IsPostBack || ViewState["initialized"] == null)
        {
            ViewState["initialized"] = "true";

            // The marker was set just above, so these setters now call SetView and fill the child
            // control. TaskType must come first because the TypeSettings setter branches on the
            // taskType field.
            TaskType = this.taskType;
            TypeSettings = this.typeSettings;
        }
        else
            // Mono's Page hands control state out by registration position, so a pane the accordion
            // rebuilt in another order can get another pane's active view: the posted type chooses.
            SetView(ProjectTypeDropDownList.SelectedIndex);
    }

    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    public BuildTaskTypeEnum TaskType
    {
        get
        {
            // Once initialized, the drop-down is the source of truth: selected index 2 is cast to
            // the enum member whose value is 2.
            if (ViewState["initialized"] != null) taskType = (BuildTaskTypeEnum)ProjectTypeDropDownList.SelectedIndex;
            return taskType;
        }
        set
        {
            taskType = value;

            if (ViewState["initialized"] != null) SetView((int)taskType);
        }
    }

    public event EventHandler TaskTypeChanged;

    protected void OnTaskTypeChanged()
    {
        // Copying the delegate first means a handler removed between the check and the call cannot
        // leave a null to invoke.
        EventHandler handler = TaskTypeChanged;
        if (handler != null) handler(this, EventArgs.Empty);
    }


    public CI.DAL.TaskSettings.TaskSettings TypeSettings
    {
        get
        {
            // Any index not matched below, including 7 or -1, falls through to the MSTest
            // settings.
            if (ViewState["initialized"] != null)
                if (ProjectTypeDropDownList.SelectedIndex == 0) typeSettings = vs2003Settings.Settings;
                else if (ProjectTypeDropDownList.SelectedIndex == 1) typeSettings = vs2005Settings.Settings;
                    else if (ProjectTypeDropDownList.SelectedIndex == 2) typeSettings = vs2008Settings.Settings;
                    else if (ProjectTypeDropDownList.SelectedIndex == 3) typeSettings = aspNet2_0Settings.Settings;
                    else if (ProjectTypeDropDownList.SelectedIndex == 4) typeSettings = staticDataSettings.Settings;
                    else if (ProjectTypeDropDownList.SelectedIndex == 5) typeSettings = customSettings.Settings;
                    else if (ProjectTypeDropDownList.SelectedIndex == 6) typeSettings = nunitSettings.Settings;
                    else typeSettings = mstestSettings.Settings;
            return typeSettings;
        }
        set
        {
            typeSettings = value;

            // Dispatches on the taskType field rather than the drop-down, so settings go to the
            // pane of the last assigned type. The "as" cast gives the child null when the object
            // is of another settings type.
            if (ViewState["initialized"] != null)
                if (taskType == BuildTaskTypeEnum.Vs2003) vs2003Settings.Settings = typeSettings as CI.DAL.TaskSettings.VS2003Settings;
                else if (taskType == BuildTaskTypeEnum.Vs2005) vs2005Settings.Settings = typeSettings as CI.DAL.TaskSettings.VS2005Settings;
                    else if (taskType == BuildTaskTypeEnum.Vs2008) vs2008Settings.Settings = typeSettings as CI.DAL.TaskSettings.VS2008Settings;
                    else if (taskType == BuildTaskTypeEnum.AspNet2_0) aspNet2_0Settings.Settings = typeSettings as CI.DAL.TaskSettings.AspNet2_0Settings;
                    else if (taskType == BuildTaskTypeEnum.StaticData) staticDataSettings.Settings = typeSettings as CI.DAL.TaskSettings.StaticDataSettings;
                    else if (taskType == BuildTaskTypeEnum.Custom) customSettings.Settings = typeSettings as CI.DAL.TaskSettings.CustomSettings;
                    else if (taskType == BuildTaskTypeEnum.NUnit) nunitSettings.Settings = typeSettings as CI.DAL.TaskSettings.NUnitSettings;
                    else mstestSettings.Settings = typeSettings as CI.DAL.TaskSettings.MSTestSettings;
        }
    }

    public string ValidationGroup
    {
        // Only the first pane is read, because the setter gives every pane the same value.
        get { return vs2003Settings.ValidationGroup; }
        set
        {
            vs2003Settings.ValidationGroup = value;
            vs2005Settings.ValidationGroup = value;
            vs2008Settings.ValidationGroup = value;
            aspNet2_0Settings.ValidationGroup = value;
            staticDataSettings.ValidationGroup = value;
            customSettings.ValidationGroup = value;
            nunitSettings.ValidationGroup = value;
            mstestSettings.ValidationGroup = value;
        }
    }

    /// <summary>
    /// Keeps the drop-down selection and the active view in step. Every index other than 0 to 6
    /// shows the MSTest view.
    /// </summary>
    private void SetView(int index)
    {
        ProjectTypeDropDownList.SelectedIndex = index;

        if (index == 0) ProjectTypeMultiView.SetActiveView(VS2003View);
        else if (index == 1) ProjectTypeMultiView.SetActiveView(VS2005View);
            else if (index == 2) ProjectTypeMultiView.SetActiveView(VS2008View);
            else if (index == 3) ProjectTypeMultiView.SetActiveView(AspNet2_0View);
            else if (index == 4) ProjectTypeMultiView.SetActiveView(StaticDataView);
            else if (index == 5) ProjectTypeMultiView.SetActiveView(CustomView);
            else if (index == 6) ProjectTypeMultiView.SetActiveView(NUnitView);
            else ProjectTypeMultiView.SetActiveView(MSTestView);
    }

    protected void ProjectTypeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The view switches before listeners are told, so a handler reading TaskType or
        // TypeSettings sees the new selection.
        SetView(ProjectTypeDropDownList.SelectedIndex);

        OnTaskTypeChanged();
    }
}
