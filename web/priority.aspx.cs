/*
 * Code-behind for a page that lists, searches, pages, sorts, adds, edits, deletes and exports rows
 * of the priority_master table. Each row has a name, an HTML colour and an order number. The grid
 * tab loads one page of rows through SearchRecords, and the current page number is kept in
 * lblcpage. A grid edit command copies the row's id into txtUerId, and DisplayData then fills the
 * form tab. The save and update handlers call SaveCheck before writing. lblmode ("New" or "Edit")
 * decides which of the two buttons is visible. The search filter and the loaded page of rows are
 * kept in ViewState, so the export and sort handlers can reuse them.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Drawing;

public partial class Priority : MyDataPage
{


    protected void Page_Load(object sender, EventArgs e)
    {
        // These are set on every request, before any event handler runs, because the inherited
        // paging, export and lookup code builds its queries from them.
        TableName = "priority_master";
        TableOrderBy = "order_no";
        if (!Page.IsPostBack)
        {
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);
            // Company_Setup holds the page-size choices as one comma-separated string, for example
            // "10,25,50", which becomes three dropdown items.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',').ToArray();
            ddlpagesize.DataBind();
            SearchRecords(1);
        }
        // Runs on every request, not only on the first load, so the export link stays registered
        // across postbacks.
        Master.registerpostback(lnkexporttoexcel);
    }

    public override void ClearData()
    {
        // "-1" marks the form as holding no existing record. ToSqlId turns it into -1, so the
        // id-based queries match no row.
        txtUerId.Text = "-1";
        txtpriority.Text = txtPriorityColor.Text = txtorderno.Text = "";
        btnupate.Attributes.CssStyle.Add("display", "none");
        btnsave.Attributes.CssStyle.Add("display", "block");

    }
    public override void DisplayData()
    {
        // Only the first row returned is used. An id that cannot be parsed becomes 0 through
        // ToSqlId.
        dtTemp = FunctionClassObj.GetData("select name,Color,order_no from " + TableName + " with(NoLock) where priority_id=" + ToSqlId(txtUerId.Text));
        if (dtTemp.Rows.Count > 0)
        {
            txtpriority.Text = Convert.ToString(dtTemp.Rows[0]["name"]);
            txtorderno.Text = Convert.ToString(dtTemp.Rows[0]["order_no"]);
            txtPriorityColor.Text = Convert.ToString(dtTemp.Rows[0]["Color"]);
            ButtonShowHide();

        }
    }
    /// <summary>
    /// Returns the trimmed text if it is a whole number, otherwise "0". For example, " 12 " gives
    /// "12" and "abc" gives "0".
    /// </summary>
    string ToSqlId(string text)
    {
        int id;
        return int.TryParse(text.Trim(), out id) ? id.ToString() : "0";
    }
    void ButtonShowHide()
    {
        // The compare ignores case, so "Edit" and "edit" both show the update button. Any other
        // mode shows the save button.
        if (lblmode.Text.ToLower() == "edit")
        {
            btnupate.Attributes.CssStyle.Add("display", "block");
            btnsave.Attributes.CssStyle.Add("display", "none");

        }
        else
        {
            btnupate.Attributes.CssStyle.Add("display", "none");
            btnsave.Attributes.CssStyle.Add("display", "block");
        }
    }
    bool SaveCheck()
    {
        // The add right is checked here only in New mode, so an update in Edit mode is gated only
        // by the edit right in btnupate_Click.
        if (lblAddRight.Text == "False" && lblmode.Text == "New")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }
        if (txtpriority.Text.Trim() == "")
        {
            Master.ErrorMessage("Priority is Required.");
            return false;
        }
        if (txtPriorityColor.Text.Trim() == "")
        {
            Master.ErrorMessage("Color is Required.");
            return false;
        }
        try
        {
            // Used only as a validator: FromHtml throws on text it cannot read as a colour, and
            // the parsed result is thrown away.
            ColorTranslator.FromHtml(txtPriorityColor.Text.Trim());
        }
        catch (Exception)
        {
            Master.ErrorMessage("Invalid Color.");
            return false;
        }
        if (txtorderno.Text.Trim() == "")
        {
            Master.ErrorMessage("Order No. is Required.");
            return false;
        }
        // Duplicates are detected by name. Quotes are doubled to keep the text inside the SQL
        // literal. The second condition leaves out the record being edited, so it can keep its own
        // name.
        if (FunctionClassObj.IfExits(btnupate, btnsave, TableName, "name ='" + txtpriority.Text.Trim().Replace("'", "''") + "' ", "name ='" + txtpriority.Text.Trim().Replace("'", "''") + "' and priority_id!=" + ToSqlId(txtUerId.Text) + " "))
        {
            Master.ErrorMessage("Record Already Exists.");
            return false;
        }

        return true;
    }
    void SearchRecords(int pageindex)
    {
        StringBuilder SqlCmd = new StringBuilder();
        StringBuilder SqlWhereString = new StringBuilder();
        SqlCmd.Append("select priority_id,name,Color,order_no from " + TableName + "  with(NoLock) where 1=1");

        if (txtsearchpriority.Text.Trim() != "")
        {
            SqlWhereString.Append(" and name like'%" + txtsearchpriority.Text.Trim().Replace("'", "''") + "%'");
        }
        // Stores the filter without the ORDER BY or paging clauses, so the export can reuse it
        // over the whole result and not one page.
        this.ViewState["WhereCondition"] = SqlWhereString;
        SqlCmd.Append(SqlWhereString.ToString());// to get Where Condition in Export Global function
        // This is the 1-based number of the first row on the page. With page 3 and size 10 it is
        // 21, and the OFFSET below then skips 20 rows and fetches 10.
        int fromlimit = (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1;
        SqlCmd.Append(" order by " + TableOrderBy + "  offset " + (fromlimit - 1) + " rows fetch next " + ddlpagesize.SelectedValue + " rows only");

        dtTemp = FunctionClassObj.GetData(SqlCmd.ToString());
        // The loaded page of rows is kept so that sorting can reorder it in memory without
        // querying again.
        this.ViewState["sortingdata"] = dtTemp;
        if (dtTemp.Rows.Count > 0)
        {
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
            // The count uses the same filter but no paging, so the pager and the totals cover
            // every matching row.
            int count = FunctionClassObj.ExecuteScalar("select count(1) from " + TableName + " where 1=1 " + SqlWhereString.ToString());
            PopulatePager(count, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            // The last row number is capped at the total. With page 3, size 10 and 25 matches, 21
            // + 10 - 1 = 30 becomes 25.
            int tolimit = (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1 > count ? count : (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1;

            spanstartpage.InnerText = fromlimit.ToString();
            spanendpage.InnerText = tolimit.ToString();
            spantotalentries.InnerText = count.ToString();
        }
        else
        {
            // With no rows, the pager is built for zero records, and all three counters show 0.
            PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = spanendpage.InnerText = spantotalentries.InnerText = "0";
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
        }
    }
    protected void Page_Changed(object sender, EventArgs e)
    {
        int pageindex = int.Parse((sender as LinkButton).CommandArgument);
        // The page number is stored so that rptPager_ItemDataBound can highlight it and the grid
        // tab can reload the same page later.
        lblcpage.Text = pageindex.ToString();
        SearchRecords(pageindex);
    }
    protected void rptPager_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        string str = ((LinkButton)(e.Item.FindControl("lnkPage"))).Text;
        // The link text is compared with lblcpage, so only the link for the current page gets the
        // active class.
        if (str == lblcpage.Text)
        {
            ((HtmlGenericControl)(e.Item.FindControl("p1"))).Attributes.Add("class", "active");
        }
    }
    protected void btnsave_Click(object sender, EventArgs e)
    {
        // The add right is checked here before SaveCheck, regardless of the mode.
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        if (SaveCheck() == false)
        {
            return;
        }
        // created_by is taken from the session user id. After a successful insert, ClearData
        // resets the form to a new record.
        int response = FunctionClassObj.ExecuteCommand("INSERT INTO " + TableName + "(name,Color,order_no,created_date,created_by)Values('" + txtpriority.Text.Trim().Replace("'", "''") + "','" + txtPriorityColor.Text.Trim().Replace("'", "''") + "','" + FunctionClassObj.StringToInt(txtorderno.Text.Trim().Replace("'", "''")) + "',GETDATE()," + Convert.ToString(Session["user_id"]) + ")");
        if (response > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            ClearData();
        }

    }
    protected void btnupate_Click(object sender, EventArgs e)
    {
        if (lblEditRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Edit Record.");
            return;
        }
        if (SaveCheck() == false)
        {
            return;
        }
        // The target row comes from txtUerId. If it holds no valid id, ToSqlId gives 0 and no row
        // is updated, so response is 0 and no message is shown.
        int response = FunctionClassObj.ExecuteCommand("UPDATE " + TableName + " set name='" + txtpriority.Text.Trim().Replace("'", "''") + "', Color='" + txtPriorityColor.Text.Trim().Replace("'", "''") + "',order_no='" + FunctionClassObj.StringToInt(txtorderno.Text.Trim().Replace("'", "''")) + "',modified_date=getdate(),modified_by=" + Convert.ToString(Session["user_id"]) + " where priority_id=" + ToSqlId(txtUerId.Text) + "");
        if (response > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            ClearData();
        }


    }
    protected void lnkexporttoexcel_Click(object sender, EventArgs e)
    {
        if (lblExportToExcel.Text == "False")
        {
            Master.ErrorMessage("Access Denied.");
            return;

        }
        GridView gvExport = new GridView();
        // Only the name column is exported. The saved search filter is applied, but there is no
        // paging, so every matching row is included.
        gvExport.DataSource = FunctionClassObj.GetData("select name  from " + TableName + "  with(NoLock) where 1=1 " + Convert.ToString(ViewState["WhereCondition"]));
        gvExport.DataBind();
        ExportData(gvExport, TableName + ".xls", "Excel");

    }
    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "editrecord")
        {
            int rowindex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex; // Finding the rowindex
            // Cell 0 must hold the priority_id, because both the edit and delete commands read the
            // record id from it.
            txtUerId.Text = GvSearchRecord.Rows[rowindex].Cells[0].Text; // Finding the text value of the first cell(0) coloumn of particular row

            // The id is copied before the edit right is checked, so a refused edit still leaves
            // that id in txtUerId.
            if (lblEditRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Edit Record.");
                return;
            }
            DisplayData();
            // Tab 1 is the entry form. Switching to it here shows the record that DisplayData just
            // loaded.
            TabContainer1.ActiveTabIndex = 1;



        }
        if (e.CommandName == "deleterecord")
        {
            int rowindex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex; // Finding the rowindex
            txtUerId.Text = GvSearchRecord.Rows[rowindex].Cells[0].Text; // Finding the text value of the first cell(0) coloumn of particular row

            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }
            FunctionClassObj.ExecuteCommand("delete from " + TableName + " where priority_id=" + ToSqlId(txtUerId.Text) + "");
            // After a delete the grid goes back to page 1. This avoids showing a page that may no
            // longer exist.
            SearchRecords(1);
            Master.SuccessMessage("Record Delted successfully");



        }
    }

    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        // Opening the form tab starts a new record. Going back to the list reloads the page number
        // stored in lblcpage, which must hold an integer, and sets the mode to Edit.
        if (TabContainer1.ActiveTabIndex == 1)
        {
            ClearData();
            lblmode.Text = "New";
        }
        else
        {
            SearchRecords(Convert.ToInt32(lblcpage.Text));
            lblmode.Text = "Edit";
        }
        ButtonShowHide();



    }
    protected void btnsearchrecord_Click(object sender, EventArgs e)
    {
        SearchRecords(1);

    }
    protected void ddlpagesize_SelectedIndexChanged(object sender, EventArgs e)
    {
        // A new page size changes where each page starts, so the list restarts from page 1.
        lblcpage.Text = "1";
        SearchRecords(1);
    }
    protected void GvSearchRecord_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            string color = DataBinder.Eval(e.Row.DataItem, "Color").ToString();
            // Cell 4 shows the row's stored colour as its background, with white text over it. The
            // colour was checked by SaveCheck when it was saved.
            e.Row.Cells[4].BackColor = ColorTranslator.FromHtml(color);
            e.Row.Cells[4].ForeColor = ColorTranslator.FromHtml("#ffffff");

        }
    }
    protected void GvSearchRecord_RowCreated(object sender, GridViewRowEventArgs e)
    {
        // The arrow appears only after both sort attributes are set on the grid. Only header cells
        // whose first control is a link button are considered.
        if (GvSearchRecord.Attributes["CurrentSortField"] != null && GvSearchRecord.Attributes["CurrentSortDirection"] != null)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                foreach (TableCell tc in e.Row.Cells)
                {
                    if (tc.HasControls())
                    {

                        LinkButton lnkbtn = null;
                        if (tc.Controls[0] is LinkButton)
                        {
                            lnkbtn = (LinkButton)tc.Controls[0];
                        }

                        // Only the column whose sort link's CommandArgument matches the current
                        // sort field gets an arrow. The arrow points up for ASC and down for
                        // anything else.
                        if (lnkbtn != null && GvSearchRecord.Attributes["CurrentSortField"] == lnkbtn.CommandArgument)
                        {

                            System.Web.UI.WebControls.Image sortImage = new System.Web.UI.WebControls.Image();
                            if (GvSearchRecord.Attributes["CurrentSortDirection"] == "ASC")
                            {
                                sortImage.ImageUrl = "~/Images/asc.png";


                            }
                            else
                            {

                                sortImage.ImageUrl = "~/Images/desc.png";

                            }
                            tc.Controls.Add(new LiteralControl("&nbsp;"));
                            tc.Controls.Add(sortImage);
                        }
                    }
                }
            }
        }


    }
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        SortDirection sortDirection = SortDirection.Ascending;
        string sortExpression = string.Empty;
        // SortGridview fills sortDirection and sortExpression through the ref arguments. Only the
        // direction is used below.
        SortGridview((GridView)sender, e, ref sortDirection, ref sortExpression);

        string sortdir = sortDirection == SortDirection.Ascending ? "ASC" : "DESC";
        // This sorts only the page of rows cached by SearchRecords, not the whole table. For
        // example, sorting page 2 reorders just those rows.
        DataView dataView = new DataView((DataTable)ViewState["sortingdata"]);
        dataView.Sort = e.SortExpression + " " + sortdir;
        GvSearchRecord.DataSource = dataView;
        GvSearchRecord.DataBind();

    }
}
