/*
 * Shows a read-only report for one record chosen by the TKT query-string value. Page_Load stores
 * three table names in page fields, then GetTicketDetails parses the value as a long and runs a
 * stored procedure. If a row comes back, DisplayDetails fills the labels from it and
 * GetConversationDetails binds the related conversation rows to a repeater, newest first. Each
 * query overwrites the inherited dtTemp field, so the details are displayed before the
 * conversation query replaces it.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class TmsLogReport : MyDataPage, System.Web.SessionState.IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string ticketid = "";

        // Without a TKT parameter nothing is set or queried, and the labels are left as they are.
        if (Request.QueryString["TKT"] != null)
        {
            ticketid = Request.QueryString["TKT"];

            // These are set before any query because GetConversationDetails reads _logtable.Value
            // to build its FROM clause.
            _mastertable.Value = "Ticket_Master";
            _logtable.Value = "conversation_master";
            _attachmenttable.Value = "conversation_attachements";
            GetTicketDetails(ticketid);
        }
    }
    private void GetTicketDetails(string ticketid)
    {
        long numericTicketId;
        // Text that is not a whole number within long range, such as "12a" or an empty string,
        // ends the lookup with no message.
        if (!long.TryParse(ticketid, out numericTicketId))
        {
            return;
        }
        // Rebuilding the text from the parsed number turns input like " 0042" into "42", so only
        // digits and an optional minus sign are joined into the SQL.
        ticketid = numericTicketId.ToString();

        dtTemp = FunctionClassObj.GetData("exec GetTicketDetails " + ticketid + "");
        // With zero rows, neither the details nor the conversation list is shown.
        if (dtTemp.Rows.Count > 0)
        {
            DisplayDetails(dtTemp);
            GetConversationDetails(ticketid);
        }
    }
    private void GetConversationDetails(string ticketid)
    {
        dtTemp = FunctionClassObj.GetData("Select conversation_id,[from],[To],Cc,bcc,conversation_date,subject from " + _logtable.Value + " where ticket_unique_id=" + ticketid+ " order by conversation_date desc");
        RptConversationDetails.DataSource = dtTemp;
        RptConversationDetails.DataBind();
    }
    /// <summary>
    /// Doubles every single quote so the value can sit inside a quoted SQL literal. For example,
    /// O'Neil becomes O''Neil, and a null value becomes an empty string.
    /// </summary>
    private static string SqlQuote(object value)
    {
        return Convert.ToString(value).Replace("'", "''");
    }
    protected void DisplayDetails(DataTable dt)
    {
        // Only the first row is read. Convert.ToString turns DBNull into an empty string, and
        // every value is HTML-encoded before display.
        lblTicketId.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["ticket_id"]));
        lblConversationMode.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["start_mode"]));
        lblTicketDetailsFrom.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["from"]));
        lblphoneNo.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["Phone_no"]));
        lblQueue.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["queue"]));
        lblassignedto.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["assigned_to"]));
        lblAssignedBy.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["assigned_by"]));
        lblAssignedOn.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["assigned_on"]));
        lblLastUpdatedBy.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["last_updated_by"]));
        lblUpdatedOn.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["last_updated_on"]));
        lblCustomername.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["customer_name"]));
        lblUniqueid.Text = HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[0]["unique_id"]));
        // Each of these four labels runs its own scalar query that maps a stored id to its display
        // name.
        lblCategory.Text = HttpUtility.HtmlEncode(FunctionClassObj.ExecuteScalarString("select name from category_master where category_id='" + SqlQuote(dt.Rows[0]["category_id"]) + "'"));
        lblSubcategory.Text = HttpUtility.HtmlEncode(FunctionClassObj.ExecuteScalarString("select name from subcategory_master where subcategory_id='" + SqlQuote(dt.Rows[0]["subcategory_id"]) + "'"));
        lblPriority.Text = HttpUtility.HtmlEncode(FunctionClassObj.ExecuteScalarString("select name from Priority_master where priority_id='" + SqlQuote(dt.Rows[0]["Priority_id"]) + "'"));
        lblStatus.Text = HttpUtility.HtmlEncode(FunctionClassObj.ExecuteScalarString("select status from status_master where status_id='" + SqlQuote(dt.Rows[0]["status_id"]) + "'"));
    }
    protected void RptConversationDetails_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Only Item and AlternatingItem rows carry a data item. Header, footer and separator rows
        // are skipped.
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            // A null or empty From value hides both lblFrom and lblFrom1 for this row. The To, Cc
            // and Bcc checks below follow the same pattern.
            if (Convert.ToString(DataBinder.Eval(e.Item.DataItem, "From")) == "")
            {
                ((Label)e.Item.FindControl("lblFrom")).Attributes.CssStyle.Add("Display", "none");
                ((Label)e.Item.FindControl("lblFrom1")).Attributes.CssStyle.Add("Display", "none");
            }
            if (Convert.ToString(DataBinder.Eval(e.Item.DataItem, "To")) == "")
            {
                ((Label)e.Item.FindControl("lblTo")).Attributes.CssStyle.Add("Display", "none");
                ((Label)e.Item.FindControl("lblTo1")).Attributes.CssStyle.Add("Display", "none");
            }
            if (Convert.ToString(DataBinder.Eval(e.Item.DataItem, "Cc")) == "")
            {
                ((Label)e.Item.FindControl("lblCc")).Attributes.CssStyle.Add("Display", "none");
                ((Label)e.Item.FindControl("lblCc1")).Attributes.CssStyle.Add("Display", "none");
            }
            if (Convert.ToString(DataBinder.Eval(e.Item.DataItem, "Bcc")) == "")
            {
                ((Label)e.Item.FindControl("lblBcc")).Attributes.CssStyle.Add("Display", "none");
                ((Label)e.Item.FindControl("lblBcc1")).Attributes.CssStyle.Add("Display", "none");
            }
        }
    }
}
