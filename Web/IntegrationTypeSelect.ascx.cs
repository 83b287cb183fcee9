/*
 * A user control for choosing an integration mode and its number, through a drop-down whose four
 * entries select the Continuous, Nightly, Periodicaly or Manually view of a MultiView. Property
 * values set before Page_Load are held in private fields and copied onto the child controls on the
 * first load. After that, getters read straight from the controls and setters write to them.
 * IntegrationValue means something different in each mode: a one-based interval index, an hour, a
 * whole number, or zero.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using CI.DAL;

public class IntegrationTypeSelect : System.Web.UI.UserControl
{
    protected DropDownList DropDownList1;
    protected Literal Literal1;
    protected DropDownList ContinuousCheckInterval;
    protected View Continuous;
    protected Literal Literal2;
    protected TextBox NightlyHourTextBox;
    protected CustomValidator NightlyHourTextBoxValidator;
    protected View Nightly;
    protected Literal Literal3;
    protected TextBox SpecificIntervalTextBox;
    protected RangeValidator SpecificIntervalTextBoxValidator;
    protected View Periodicaly;
    protected View Manually;
    protected MultiView MultiView1;

    protected string validationGroup = string.Empty;
    /// <summary>
    /// Until Page_Load sets this, the property setters only store values in the backing fields
    /// below.
    /// </summary>
    bool initialized = false;
    IntegrationType integrationType;
    int integrationValue;

    protected void Page_Load(object sender, EventArgs e)
    {
        // This is set before the post-back check, so on post-backs the properties read live
        // control values.
        initialized = true;

        if (!Page.IsPostBack)
        {
            // Set default values
            ContinuousCheckInterval.SelectedIndex = 4;
            // new DateTime() is midnight, so the nightly default is 00:00 in the current culture's
            // short time format.
            NightlyHourTextBox.Text = (new DateTime()).ToShortTimeString();
            SpecificIntervalTextBox.Text = "0";
            // Fills the validator's message format with that default time.
            NightlyHourTextBoxValidator.ErrorMessage = string.Format(NightlyHourTextBoxValidator.ErrorMessage, NightlyHourTextBox.Text);

            // Transfer pre init values to controls
            this.IntegrationType = integrationType;
            // Order matters: IntegrationType sets the drop-down first, and IntegrationValue then
            // switches on that index to pick which control gets the stored value.
            this.IntegrationValue = integrationValue;
            this.ValidationGroup = validationGroup;
        }
    }

    public IntegrationType IntegrationType
    {
        get
        {
            if (initialized)
                integrationType = (IntegrationType)DropDownList1.SelectedIndex;

            return integrationType;
        }
        set
        {
            integrationType = value;
            if (initialized == true)
                SetView((int)integrationType);
        }
    }

    public int IntegrationValue
    {
        get
        {
            if (initialized)
                switch (DropDownList1.SelectedIndex)
                {
                    case 0:
                        // Example: the default index 4 returns 5; the setter subtracts one to go
                        // back.
                        return ContinuousCheckInterval.SelectedIndex + 1;
                    case 1:
                        // Only the hour is kept; NightlyHourTextBox_ServerValidate accepts only
                        // times with zero minutes and seconds.
                        return DateTime.Parse(NightlyHourTextBox.Text).Hour;
                    case 2:
                        return int.Parse(SpecificIntervalTextBox.Text);
                    case 3:
                        return 0;
                }

            // Before initialization, or for an index outside 0–3, the stored field is returned.
            return integrationValue;
        }
        set
        {
            integrationValue = value;
            if (initialized == true)
                switch (DropDownList1.SelectedIndex)
                {
                    case 0:
                        // Reverses the one-based mapping; 0 (no value set) keeps the default.
                        if (integrationValue > 0)
                            ContinuousCheckInterval.SelectedIndex = (integrationValue-1);
                        break;
                    case 1:
                        // January 1 of year 1 only carries the hour; the DateTime constructor
                        // throws unless integrationValue is 0–23.
                        NightlyHourTextBox.Text = (new DateTime(1, 1, 1, integrationValue, 0, 0)).ToShortTimeString();
                        break;
                    case 2:
                        SpecificIntervalTextBox.Text = integrationValue.ToString();
                        break;
                }
        }
    }

    public string ValidationGroup
    {
        get
        {
            if (initialized)
                validationGroup = NightlyHourTextBoxValidator.ValidationGroup;

            return validationGroup;
        }
        set
        {
            validationGroup = value;
            if (initialized == true)
            {
                NightlyHourTextBoxValidator.ValidationGroup = value;
                SpecificIntervalTextBoxValidator.ValidationGroup = value;
            }
        }
    }

    private void SetView(int index)
    {
        // Keeps the drop-down in step when called from the IntegrationType setter; for an index
        // outside 0–3 the switch changes no view.
        DropDownList1.SelectedIndex = index;

        switch (index)
        {
            case 0:
                MultiView1.SetActiveView(Continuous);
                break;
            case 1:
                MultiView1.SetActiveView(Nightly);
                break;
            case 2:
                MultiView1.SetActiveView(Periodicaly);
                break;
            case 3:
                MultiView1.SetActiveView(Manually);
                break;
        }
    }

    protected void NightlyHourTextBox_ServerValidate(object source, ServerValidateEventArgs args)
    {
        try
        {
            DateTime date = DateTime.Parse(NightlyHourTextBox.Text);
            // Example: "02:00" passes and "02:30" fails, so only whole hours are valid.
            if (date.Minute == 0 && date.Second == 0)
                args.IsValid = true;
            else
                args.IsValid = false;
        }
        catch
        {
            // Unparseable text is reported as invalid instead of throwing.
            args.IsValid = false;
        }
    }

    protected void DropDownList1_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Changing the mode on post-back shows the view that matches the new selection.
        SetView(DropDownList1.SelectedIndex);
    }
}
