/*
 * A user control that edits a list of project directories through a repeater. Each row shows a
 * name, keeps the project id in a hidden field and takes the directory in a text box with a
 * required-field validator. Until Page_Load runs, Items and ValidationGroup only store their
 * values; afterwards they read from and write to the repeater rows. On the first request,
 * Page_Load pushes the stored values into the repeater.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class ProjectsDirectories : System.Web.UI.UserControl
{
    protected Repeater Repeater1;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return base.Context.Profile as System.Web.Profile.DefaultProfile; }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return base.Context.ApplicationInstance as ASP.global_asax; }
    }
    private bool initialized = false;
    protected void Page_Load(object sender, EventArgs e)
    {
        // This flag must be set before the assignments below, so that the setters act on the
        // repeater instead of only storing values.
        this.initialized = true;
        if (!Page.IsPostBack)
        {
            ValidationGroup = validationGroup;
            Items = items;
        }

    }

    public class ProjectDirectory
    {
        public int ProjectId { get; set; }
        public string Name { get; set; }
        public string Directory { get; set; }

        /// <summary>
        /// Equality and hash code use only ProjectId, so two entries with the same id but different
        /// names or directories count as equal, for example in List.Contains or as dictionary keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj as ProjectDirectory == null) return false;
            if ((obj as ProjectDirectory).ProjectId == this.ProjectId) return true;
            return false;
        }

        public override int GetHashCode()
        {
            return ProjectId.GetHashCode();
        }
    }
    private List<ProjectDirectory> items = new List<ProjectDirectory>();

    public List<ProjectsDirectories.ProjectDirectory> Items
    {
        get 
        {
            if (this.initialized)
            {
                // Each read rebuilds the list from the current rows, so it returns what the user
                // typed, and it clears and refills the same list object that was last assigned.
                // int.Parse throws if a hidden field does not hold an integer.
                items.Clear();
                foreach (RepeaterItem item in Repeater1.Items)
                {
                    Literal ltlName = item.FindControl("Literal1") as Literal;
                    HiddenField hfProjectId = item.FindControl("HiddenField1") as HiddenField;
                    TextBox txtDirectory = item.FindControl("TextBox1") as TextBox;
                    items.Add(new ProjectDirectory() { Name = ltlName.Text, ProjectId = int.Parse(hfProjectId.Value), Directory = txtDirectory.Text });
                }
            }
            return items; 
        }
        set 
        {
            items = value;
            if(this.initialized)
            {
                Repeater1.DataSource = items;
                Repeater1.DataBind();
            }
        }
    }

    protected string validationGroup = string.Empty;
    public string ValidationGroup
    {
        get
        {
            if (this.initialized)
            {
                // Returns the first row's validator group; with no rows it falls back to the
                // stored field.
                foreach (RepeaterItem item in Repeater1.Items)
                {
                    RequiredFieldValidator textBoxValidator = item.FindControl("TextBox1Validator") as RequiredFieldValidator;
                    return textBoxValidator.ValidationGroup;
                }
            }
            return validationGroup;
        }
        set
        {
            validationGroup = value;
            if (this.initialized)
            {
                // Only rows that already exist get the group here.
                foreach (RepeaterItem item in Repeater1.Items)
                {
                    RequiredFieldValidator textBoxValidator = item.FindControl("TextBox1Validator") as RequiredFieldValidator;
                    textBoxValidator.ValidationGroup = value;
                }
            }
        }
    }
}
