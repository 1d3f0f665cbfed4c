/*
 * Lists, searches, adds, edits, deletes and exports rows of the status_master table from one
 * ASP.NET Web Forms page with a list tab and an add/edit tab. Page_Load sets the table name,
 * passes the right labels by ref to IsAuthenticatedUser, fills the page-size list and shows page
 * 1. SearchRecords builds paged SQL from the search boxes and keeps both the filter and the
 * fetched rows in ViewState, where the export and sort handlers read them back. State passes
 * between postbacks through controls: txtUerId holds the selected status_id, lblmode holds "New"
 * or "Edit", lblcpage holds the current page, and each right label holds "False" when that right
 * is denied.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using System.Text;
using System.Data;


/// <summary>
/// Uses inherited members TableName, TableOrderBy, dtTemp, FunctionClassObj, PopulatePager,
/// SortGridview and ExportData, and overrides ClearData and DisplayData.
/// </summary>
public class Status : MyDataPage
{
    #region Controls

    protected global::System.Web.UI.WebControls.TextBox txtsearchstatus;
    protected global::System.Web.UI.WebControls.TextBox txtsearchstatustype;
    protected global::System.Web.UI.WebControls.Button btnsearchrecord;
    protected global::System.Web.UI.WebControls.LinkButton lnkexporttoexcel;
    protected global::System.Web.UI.WebControls.DropDownList ddlpagesize;
    protected global::System.Web.UI.WebControls.GridView GvSearchRecord;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanstartpage;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanendpage;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl spantotalentries;
    protected global::System.Web.UI.WebControls.Repeater rptPager;
    protected global::System.Web.UI.WebControls.Label lblcpage;
    protected global::AjaxControlToolkit.TabPanel TabPanelList;
    protected global::System.Web.UI.WebControls.TextBox txtstatus;
    protected global::System.Web.UI.WebControls.DropDownList ddlstatustype;
    protected global::System.Web.UI.WebControls.TextBox txtorderno;
    protected global::System.Web.UI.WebControls.Button btnsave;
    protected global::System.Web.UI.WebControls.Button btnupate;
    protected global::AjaxControlToolkit.TabPanel TabPanelAdd;
    protected global::AjaxControlToolkit.TabContainer TabContainer1;
    protected global::System.Web.UI.UpdatePanel updatpannel1;
    protected global::System.Web.UI.UpdateProgress UpdateProgress1;
    protected global::System.Web.UI.WebControls.TextBox txtUerId;
    protected global::System.Web.UI.WebControls.Label lblmode;
    protected global::System.Web.UI.WebControls.Label lblAddRight;
    protected global::System.Web.UI.WebControls.Label lblDelRight;
    protected global::System.Web.UI.WebControls.Label lblEditRight;
      protected global::System.Web.UI.WebControls.Label lblExportToExcel;
      protected global::System.Web.UI.WebControls.TextBox txtStatusColor;
    protected global::System.Web.UI.UpdateProgress UpdateProgress2;
    #endregion
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(Context.Profile));
        }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(Context.ApplicationInstance));
        }
    }

    /// <summary>
    /// Hides the base Master with a typed cast so ErrorMessage, SuccessMessage and registerpostback
    /// can be called; the cast throws if the page runs under a different master type.
    /// </summary>
    public new MasterPage Master
    {
        get
        {
            return ((MasterPage)(base.Master));
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Set on every request, not only the first, because the click and row handlers that run
        // after Page_Load build their SQL from TableName.
        TableName = "status_master";
        TableOrderBy = "order_no";
        if (!IsPostBack)
        {
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);
            // Paging holds comma-separated sizes, so a value such as "10,25,50" yields three
            // items; the first one is selected by default and SearchRecords parses the selected
            // value as an int.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',').ToArray();
            ddlpagesize.DataBind();
            SearchRecords(1);
        }
        // Runs on every request, outside the first-load block.
        Master.registerpostback(lnkexporttoexcel);
    }

    /// <summary>
    /// Puts the form back into new-record state; "-1" in txtUerId makes StatusId() return -1.
    /// </summary>
    public override void ClearData()
    {
        txtUerId.Text = "-1";
        txtstatus.Text = txtorderno.Text  = "";
        ddlstatustype.SelectedIndex = 0;
        btnupate.Attributes.CssStyle.Add("display", "none");
        btnsave.Attributes.CssStyle.Add("display", "block");
    }

    public override void DisplayData()
    {
        // StatusId() always yields an integer, 0 when the text is not a number, so only digits are
        // added to the SQL.
        dtTemp = FunctionClassObj.GetData("select status,Color,order_no,status_type from " + TableName + " with(NoLock) where status_id=" + StatusId() + "");
        if (dtTemp.Rows.Count > 0)
        {
            txtstatus.Text = Convert.ToString(dtTemp.Rows[0]["status"]);
            txtorderno.Text = Convert.ToString(dtTemp.Rows[0]["order_no"]);
            txtStatusColor.Text = Convert.ToString(dtTemp.Rows[0]["Color"]);
            FunctionClassObj.SelectDropDown(ref ddlstatustype, Convert.ToString(dtTemp.Rows[0]["status_type"]));

            // Shows the update or save button according to whatever lblmode currently says.
            ButtonShowHide();
        }
    }

    /// <summary>
    /// int.TryParse sets id to 0 on failure, so "" or "abc" gives 0, while " 12 " gives 12 after
    /// Trim.
    /// </summary>
    private int StatusId()
    {
        int id;
        int.TryParse(txtUerId.Text.Trim(), out id);
        return id;
    }

    #region find controls
    private void ButtonShowHide()
    {
        // ToLower makes "Edit" and "edit" both match; any other text, including "New", shows the
        // save button.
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
    /// <summary>
    /// Runs the checks in order, shows only the first failing message, and returns true only if
    /// every check passes.
    /// </summary>
    private bool SaveCheck()
    {
        // The add right is checked here only when lblmode is exactly "New"; the update handler
        // checks the edit right itself before calling this.
        if ((lblAddRight.Text == "False") && lblmode.Text =="New")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }
        if (txtstatus.Text.Trim() == "")
        {
            Master.ErrorMessage("Name is Required.");
            return false;
        }
        if (txtStatusColor.Text.Trim() == "")
        {
            Master.ErrorMessage("Color is Required.");
            return false;
        }
        try
        {
            // Used only for validation: text that ColorTranslator.FromHtml cannot parse throws and
            // is reported as an invalid color, while "#ff0000" passes. The same parse runs again
            // when the grid row is drawn.
            System.Drawing.ColorTranslator.FromHtml(txtStatusColor.Text.Trim());
        }
        catch (Exception)
        {
            Master.ErrorMessage("Invalid Color.");
            return false;
        }
        // Index 0 is treated as the placeholder entry, not a real status type.
        if (ddlstatustype.SelectedIndex  == 0)
        {
            Master.ErrorMessage("Status Type is Required.");
            return false;
        }
        if (txtorderno.Text.Trim() == "")
        {
            Master.ErrorMessage("Order No is Required.");
            return false;
        }
        // Quotes are doubled so a name such as O'Neil stays inside the SQL literal; the second
        // filter leaves out the row whose status_id is StatusId(), so an edited record is not
        // matched against itself.
        if (FunctionClassObj.IfExits(btnupate, btnsave, TableName, "status ='" + txtstatus.Text.Trim().Replace("'", "''") + "' ", "status ='" + txtstatus.Text.Trim().Replace("'", "''") + "' and status_id!=" + StatusId() + " "))
        {
            Master.ErrorMessage("Record Already Exists.");
            return false;
        }
        return true;
    }
    #endregion


    #region Search Methods
    /// <summary>
    /// pageindex is 1-based; the pager, page-change, delete and tab handlers all call this.
    /// </summary>
    private void SearchRecords(int pageindex)
    {
        int startpage;
        int end;
        StringBuilder strsql = new StringBuilder();
        StringBuilder sb = new StringBuilder();
        // "where 1=1" lets each optional filter begin with " and".
        strsql.Append(@"select status_id,status_master.status,status_master.Color,order_no,status_type from status_master where 1=1");

        if (txtsearchstatus.Text.Trim() != "")
        {
            sb.Append(" and status like'%" + txtsearchstatus.Text.Trim().Replace("'", "''") + "%'");
        }
        if (txtsearchstatustype.Text.Trim() != "")
        {
            sb.Append(" and status_type like'%" + txtsearchstatustype.Text.Trim().Replace("'", "''") + "%'");
        }

        // The StringBuilder itself is stored; the export handler turns it back into text with
        // Convert.ToString and reuses the same filter.
        ViewState["WhereCondition"] = sb;
        strsql.Append(sb.ToString());
        // First row number on the page, e.g. page 3 with size 10 gives (3-1)*10+1 = 21, so the
        // OFFSET is 20 and rows 21–30 are fetched; SQL Server requires the ORDER BY before
        // OFFSET/FETCH.
        startpage = (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1;
        strsql.Append(" order by order_no offset " + (startpage - 1) + " rows fetch next " + ddlpagesize.SelectedValue + " rows only");
        dtTemp = FunctionClassObj.GetData(strsql.ToString());
        // Only the rows of the current page are cached, so sorting later reorders just this page.
        ViewState["sortingdata"] = dtTemp;
        if (dtTemp.Rows.Count > 0)
        {
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
            // Counts every row matching the same filter, with no paging, to drive the pager and
            // the totals.
            int totalrecord = FunctionClassObj.ExecuteScalar("select count(1) from " + TableName + " where 1=1 " + sb.ToString() + "");
            PopulatePager(totalrecord, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            // end is the smaller of startpage+size-1 and the total, e.g. page 3, size 10, 25 rows
            // gives 30 > 25, so end is 25 and the labels read 21, 25, 25.
            end = (((((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue)) + 1) + int.Parse(ddlpagesize.SelectedValue)) - 1) > totalrecord ? totalrecord : (((((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue)) + 1) + int.Parse(ddlpagesize.SelectedValue)) - 1);

            spanstartpage.InnerText = startpage.ToString();
            spanendpage.InnerText = end.ToString();
            spantotalentries.InnerText = totalrecord.ToString();
        }
        else
        {
            // With no rows, the pager is built for zero records and all three counters show 0.
            PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = spanendpage.InnerText = spantotalentries.InnerText = "0";
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
        }
    }
    #endregion

    #region Event for Page
    protected void Page_Changed(object sender, EventArgs e)
    {
        // The pager link's CommandArgument carries the page number; lblcpage is set before
        // searching so rptPager_ItemDataBound, which runs during that search, highlights the new
        // page.
        int pageIndex = int.Parse((sender as LinkButton).CommandArgument);
        lblcpage.Text = pageIndex.ToString();
        SearchRecords(pageIndex);
    }

    protected void rptPager_ItemDataBound(Object sender, RepeaterItemEventArgs e)
    {
        // Marks the pager entry whose text equals lblcpage by giving its p1 element the class
        // "active".
        string pageno = ((LinkButton)e.Item.FindControl("lnkPage")).Text;
        if (pageno == lblcpage.Text)
        {
            ((HtmlGenericControl)e.Item.FindControl("p1")).Attributes.Add("class", "active");
        }
    }

    protected void btnsave_Click(object sender, EventArgs e)
    {
        // The add right is checked here whatever lblmode says.
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        if (!SaveCheck())
        {
            return;
        }
        // The order number goes through StringToInt, status_type stores the selected item's text
        // rather than its value, and created_by comes from Session["user_id"].
        int rowsAffected = FunctionClassObj.ExecuteCommand("INSERT INTO " + TableName + "(status,Color,order_no,status_type,created_date,created_by)Values('" + txtstatus.Text.Trim().Replace("'", "''") + "','" + txtStatusColor.Text.Trim().Replace("'", "''") + "','" + FunctionClassObj.StringToInt(txtorderno.Text.Trim().Replace("'", "''"))  + "', '" + ddlstatustype.SelectedItem.Text + "',GETDATE()," + Convert.ToString(Session["user_id"]) + ")");
        if (rowsAffected > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            // The form is cleared only after a row was written; if no row is affected, no message
            // is shown.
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
        if (!SaveCheck())
        {
            return;
        }
        // Updates the row identified by StatusId(); SaveCheck has already run the duplicate-name
        // test excluding that row.
        int rowsAffected = FunctionClassObj.ExecuteCommand("UPDATE " + TableName + " set status='" + txtstatus.Text.Trim().Replace("'", "''") + "',Color='" + txtStatusColor.Text.Trim().Replace("'", "''") + "',order_no='" + FunctionClassObj.StringToInt(txtorderno.Text.Trim().Replace("'", "''")) + "',status_type ='" + ddlstatustype.SelectedItem.Text + "',modified_date=getdate(),modified_by=" + Session["user_id"] + " where status_id=" + StatusId() + "");
        if (rowsAffected > 0)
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

        GridView gv = new GridView();
        // Reuses the filter saved by the last search but applies no paging, so every matching row
        // is exported, with three columns only.
        gv.DataSource = FunctionClassObj.GetData(@"select status,order_no,status_type from status_master where 1=1 " + Convert.ToString(ViewState["WhereCondition"]) + "");
        gv.DataBind();
        ExportData(gv, "Status.xls", "Excel");

    }

    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "editrecord")
        {
            // The clicked link's NamingContainer is its grid row, and the row's first cell holds
            // the status_id that is copied into txtUerId.
            GridViewRow selectedRow = (GridViewRow)((LinkButton)e.CommandSource).NamingContainer;
            int index = selectedRow.RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[index].Cells[0].Text;
            if (lblEditRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Edit Record.");
                return;
            }
            DisplayData();
            // Tab index 1 is the add/edit tab.
            TabContainer1.ActiveTabIndex = 1;
        }
        if (e.CommandName == "deleterecord")
        {
            GridViewRow selectedRow = (GridViewRow)((LinkButton)e.CommandSource).NamingContainer;
            int index = selectedRow.RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[index].Cells[0].Text;
            if (lblDelRight.Text  == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }
           
            // Deletes by StatusId() and then reloads page 1.
            FunctionClassObj.ExecuteCommand("delete from " + TableName + " where status_id=" + StatusId() + "");
            SearchRecords(1);
        }
    }
    #endregion

    #region Control Events
    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        // Switching to the add/edit tab starts a new record; switching back to the list sets
        // lblmode to "Edit", so a later grid edit, which does not set the mode itself, shows the
        // update button.
        if (TabContainer1.ActiveTabIndex == 1)
        {
            ClearData();
            lblmode.Text = "New";
        }
        else
        {
            // lblcpage must hold an integer here, because Convert.ToInt32 throws on other text.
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
        // Resets to page 1 because the old page number may be past the end with the new page size.
        lblcpage.Text = "1";
        SearchRecords(1);
    }


    protected void GvSearchRecord_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            string Color = DataBinder.Eval(e.Row.DataItem, "Color").ToString();
            // Cell 5 is painted with the row's stored color and given white text; FromHtml throws
            // if the stored value cannot be parsed.
            e.Row.Cells[5].BackColor = System.Drawing.ColorTranslator.FromHtml(Color);
            e.Row.Cells[5].ForeColor = System.Drawing.ColorTranslator.FromHtml("#ffffff");
        }
    }

    protected void GvSearchRecord_RowCreated(object sender, GridViewRowEventArgs e)
    {
        // Adds an arrow only when both sort attributes are set, and only to the header cell whose
        // first control is a LinkButton whose CommandArgument equals CurrentSortField.
        if (GvSearchRecord.Attributes["CurrentSortField"] != null && GvSearchRecord.Attributes["CurrentSortDirection"] != null)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {

                foreach (TableCell tableCell in e.Row.Cells)
                {
                    if (tableCell.HasControls())
                    {
                        LinkButton linkButton = null;

                        if (tableCell.Controls[0] is LinkButton)
                        {
                            linkButton = (LinkButton)tableCell.Controls[0];
                        }

                        if (linkButton != null && GvSearchRecord.Attributes["CurrentSortField"] == linkButton.CommandArgument)
                        {
                            Image image = new Image();

                            if (GvSearchRecord.Attributes["CurrentSortDirection"] == "ASC")
                            {
                                // "ASC" gives the up image; any other direction text gives the
                                // down image.
                                image.ImageUrl = "~/Images/asc.png";
                            }
                            else
                            {
                                image.ImageUrl = "~/Images/desc.png";
                            }

                            tableCell.Controls.Add(new LiteralControl("&nbsp;"));
                            tableCell.Controls.Add(image);
                        }
                    }
                }
            }
        }
    }
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        // SortGridview fills the direction and expression through the ref arguments, starting from
        // ascending and empty.
        SortDirection sortingDirection = SortDirection.Ascending;
        string sortingExpression = string.Empty;
        SortGridview((GridView)sender, e, ref sortingDirection, ref sortingExpression);
        string sortDirection = sortingDirection == SortDirection.Ascending ? "ASC" : "DESC";
        // Sorts only the cached page rows from ViewState, e.g. a sort expression "status" with
        // descending direction gives "status DESC"; no new query is run.
        DataView dataView = new DataView((DataTable)ViewState["sortingdata"]);
        dataView.Sort = e.SortExpression + " " + sortDirection;
        GvSearchRecord.DataSource = dataView;
        GvSearchRecord.DataBind();
    }
    #endregion
}
