/*
 * Holds one date-time value paired with an integer count, both freely settable.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.DataVisualization.Charting;

public class DateCount
{
    public DateTime  dt { get; set; }
    public int count { get; set; }


}
