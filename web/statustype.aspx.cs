/*
 * Maintains the rows of statustype_master through two tabs: a list tab that searches, pages,
 * sorts, exports, edits and deletes status types, and an add tab that inserts or updates a single
 * status type. On the first request, Page_Load stores the user's add, edit, delete and export
 * rights as text in four labels, and each handler treats "False" as denied. Between postbacks the
 * page keeps its state in controls and ViewState. txtUerId holds the selected record id, lblmode
 * holds "New" or "Edit", and lblcpage holds the current list page. ViewState keeps the last search
 * filter for export and the last page of rows for sorting.
 */
using System;
using System.Web.UI;
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Web;
using System.Linq;
using System.Web.SessionState;

#pragma warning disable CS0108    
/// <summary>
/// TableName, TableOrderBy, dtTemp and FunctionClassObj are not declared here, so they come from
/// the base class MyDataPage.
/// </summary>
public class Statustype: MyDataPage, System.Web.SessionState.IRequiresSessionState
{
    protected TextBox txtsearchstatustype;
    protected Button btnsearchrecord;
    protected LinkButton lnkexporttoexcel;
    protected DropDownList ddlpagesize;
    protected GridView GvSearchRecord;
    protected HtmlGenericControl spanstartpage;
    protected HtmlGenericControl spanendpage;
    protected HtmlGenericControl spantotalentries;
    protected Repeater rptPager;
    /// <summary>
    /// Holds the current list page number, which rptPager_ItemDataBound and the return to the list
    /// tab read back.
    /// </summary>
    protected Label lblcpage;
    protected AjaxControlToolkit.TabPanel TabPanelList;
    protected TextBox txtstatustype;
    protected Button btnsave;
    protected Button btnupate;
    protected AjaxControlToolkit.TabPanel TabPanelAdd;
    protected AjaxControlToolkit.TabContainer TabContainer1;
    protected UpdatePanel updatpannel1;
    protected UpdateProgress UpdateProgress1;
    /// <summary>
    /// Holds the id of the record being edited; "-1" means no record is selected.
    /// </summary>
    protected TextBox txtUerId;
    /// <summary>
    /// Holds "New" or "Edit"; ButtonShowHide compares it case-insensitively, but SaveCheck compares
    /// it exactly.
    /// </summary>
    protected Label lblmode;
    /// <summary>
    /// The right labels only block an action when their text is exactly "False"; any other text
    /// lets the action through.
    /// </summary>
    protected Label lblAddRight;
    protected Label lblDelRight;
    protected Label lblEditRight;
    protected Label lblExportToExcel;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)Context.Profile;
        }
    }


    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)(Context.ApplicationInstance);
        }
    }

    public new MasterPage Master
    {
        get
        {
            return ((MasterPage)(base.Master));
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // These are set on every request, postbacks included, because the event handlers that
        // build SQL from them run after Page_Load.
        TableName = "statustype_master";
        TableOrderBy = "status_type";

        if (!IsPostBack)
        {
            // Rights are checked once, on the first request; later postbacks read the labels
            // instead of checking again.
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);
            // The page-size choices come from the comma-separated Paging value of the first
            // Company_Setup row, so "10,25,50" gives three options, and the first becomes the
            // selected size.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',').ToArray();
            ddlpagesize.DataBind();
            SearchRecords(1);
        }
        Master.registerpostback(lnkexporttoexcel);
    }

    #region Methods


    public override void ClearData()
    {
        // "-1" marks that no record is selected, so the update and duplicate checks that use
        // RecordId point at id -1.
        txtUerId.Text = "-1";
        txtstatustype.Text = "";
        // Both buttons stay on the page, and only their CSS display changes.
        btnupate.Attributes.CssStyle.Add("display", "none");
        btnsave.Attributes.CssStyle.Add("display", "block");     
    }


    public override void DisplayData()
    {
        // RecordId guarantees a number in the query; a non-numeric id becomes -1, which finds no
        // row and leaves the form unchanged.
        dtTemp = FunctionClassObj.GetData("select status_TYPE from " + TableName + " with(NoLock) where statustype_id=" + RecordId());
        if (dtTemp.Rows.Count > 0)
        {
            txtstatustype.Text = Convert.ToString(dtTemp.Rows[0]["status_type"]);
            ButtonShowHide();
        }
    }

    private string RecordId()
    {
        long id;
        // For example, " 42 " gives "42", while "abc" or an empty box gives "-1".
        return long.TryParse(txtUerId.Text.Trim(), out id) ? id.ToString() : "-1";
    }

    private void ButtonShowHide()
    {
        // Any mode other than edit, including an empty label, shows the save button.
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

    #endregion


    #region Save
  

    /// <summary>
    /// Checks the add right in New mode; the save and update buttons check their own right first.
    /// Also rejects an empty name and a name that already exists.
    /// </summary>
    private bool SaveCheck()
    {
        if (lblAddRight.Text == "False" && lblmode.Text == "New")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }

        if (txtstatustype.Text.Trim() == "")
        {
            Master.ErrorMessage("Status Type is Required.");
            return false;
        }
        // Two filters are passed: one matches the name anywhere, and the other also excludes the
        // current record id. Single quotes are doubled, so O'Neil becomes O''Neil.
        if (FunctionClassObj.IfExits(btnupate, btnsave, TableName, "status_type ='" + txtstatustype.Text.Trim().Replace("'", "''") + "' ", "status_type ='" + txtstatustype.Text.Trim().Replace("'", "''") + "' and statustype_id!=" + RecordId() + " "))
        {
            Master.ErrorMessage("Record Already Exists.");
            return false;
        }       
        return true;
    }
    #endregion

   

    #region <<Search/Deletion Part>>

    private void SearchRecords(int pageindex)
    {
        int startpage;
        int lastpage;
        StringBuilder sb = new StringBuilder();
        StringBuilder wherecondition = new StringBuilder();
        sb.Append("select statustype_id,status_type from " + TableName + "  with(NoLock) where 1=1");



        if (txtsearchstatustype.Text.Trim() != "")
        {
            // Wrapping the text in % makes this a substring match, so "pen" finds "Pending".
            wherecondition.Append(" and status_type like'%" + txtsearchstatustype.Text.Trim().Replace("'", "''") + "%'");
        }
        // The filter is saved so that lnkexporttoexcel_Click exports the same rows the last search
        // found.
        this.ViewState["WhereCondition"] = wherecondition;
        sb.Append(wherecondition.ToString());

        // Worked example: page 3 with page size 10 gives startpage 21 and an OFFSET of 20 rows.
        startpage = ((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue)) + 1;

        // OFFSET/FETCH requires an ORDER BY, which TableOrderBy supplies.
        sb.Append(" order by " + TableOrderBy + " offset " + (startpage - 1) + " rows fetch next " + ddlpagesize.SelectedValue + " rows only");
       
        dtTemp = FunctionClassObj.GetData(sb.ToString());

        // Only the current page's rows are cached, and GvSearchRecord_Sorting sorts this copy.
        this.ViewState["sortingdata"] = dtTemp;
        if (dtTemp.Rows.Count > 0)
        {
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();

            // The count uses the same filter without paging, so the pager gets the total number of
            // matching rows.
            int TotalRows = FunctionClassObj.ExecuteScalar("select count(1) from " + TableName + " where 1=1 " + wherecondition.ToString());
            PopulatePager(TotalRows, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);

            // The last row shown is start plus size minus one, capped at the total; page 3 with
            // size 10 and 25 rows gives 30, capped to 25.
            lastpage = ((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue)) + 1 + (int.Parse(ddlpagesize.SelectedValue) - 1) > TotalRows ? TotalRows : ((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue)) + 1 + (int.Parse(ddlpagesize.SelectedValue) - 1);

            spanstartpage.InnerText = startpage.ToString();
            spanendpage.InnerText = lastpage.ToString();
            spantotalentries.InnerText = TotalRows.ToString();
        }
        else
        {
            // With no rows, the pager is built for zero rows and all three counters show 0.
            PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = spanendpage.InnerText = spantotalentries.InnerText = "0";
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
        }
    }

    protected void Page_Changed(object sender, EventArgs e)
    {
        // The page number is stored before the search so that the pager's highlight check compares
        // against the new page.
        int pageIndex = int.Parse((sender as LinkButton).CommandArgument);
        lblcpage.Text = pageIndex.ToString();
        SearchRecords(pageIndex);
    }

    protected void rptPager_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // The match is on the link's text, so only the item whose text equals lblcpage gets the
        // active class.
        string pageText = ((LinkButton)e.Item.FindControl("lnkPage")).Text;
        if (pageText == lblcpage.Text)
        {
            ((HtmlGenericControl)e.Item.FindControl("p1")).Attributes.Add("class", "active");
        }
    }


    #endregion

    #region Button Methods

    protected void btnsave_Click(object sender, EventArgs e)
    {
        // The add right is checked here unconditionally, while SaveCheck checks it again only in
        // New mode.
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        if (SaveCheck())
        {
            // created_by comes from the session's user_id, and quotes in the name are doubled.
            int ReturnResult = FunctionClassObj.ExecuteCommand("INSERT INTO " + TableName + "(status_type,created_date,created_by)" +
            "Values('" + txtstatustype.Text.Trim().Replace("'", "''") + "', GETDATE()," + Session["user_id"] + ")");
            if (ReturnResult > 0)
            {
                Master.SuccessMessage("Record Saved Successfully.");
                // The form is cleared only when at least one row was inserted.
                ClearData();
            }
        }
    }


    protected void btnupate_Click(object sender, EventArgs e)
    {
        if (lblEditRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Edit Record.");
            return;
        }
        if (SaveCheck())
        {
            // RecordId restricts the update to the selected id; with -1, no row changes and no
            // message is shown.
            int ReturnResult = FunctionClassObj.ExecuteCommand("UPDATE " + TableName + " set status_type='" + txtstatustype.Text.Trim().Replace("'", "''") + "', " +
                "modified_date=getdate(),modified_by=" + Session["user_id"] + " where statustype_id=" + RecordId() + "");
            if (ReturnResult > 0)
            {
                Master.SuccessMessage("Record Saved Successfully.");
                ClearData();
            }
        }
    }
    protected void lnkexporttoexcel_Click(object sender, EventArgs e)
    {

        if (lblExportToExcel.Text == "False")
        {
            Master.ErrorMessage("Access Denied.");
            return;
        }
        
        // A temporary grid exports every matching row, not just the current page, with only the
        // status_type column.
        GridView ds = new GridView();
        ds.DataSource = FunctionClassObj.GetData("select status_type  from " + TableName + "  with(NoLock) where 1=1 " + Convert.ToString(this.ViewState["WhereCondition"]));
        ds.DataBind();
        ExportData(ds, "StatusType.xls", "Excel");


    }


    #endregion


    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "editrecord")
        {
            // The clicked row is found through the LinkButton's NamingContainer, and its first
            // cell's text is taken as the record id.
            int RowIndex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            // The id is written before the rights check, so a denied edit still leaves this id
            // selected.
            txtUerId.Text = GvSearchRecord.Rows[RowIndex].Cells[0].Text;

            if (lblEditRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Edit Record.");
                return;
            }
            DisplayData();
            TabContainer1.ActiveTabIndex = 1;
        }
        if (e.CommandName == "deleterecord")
        {

            int RowIndex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[RowIndex].Cells[0].Text;

            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }
            // After the delete, the list reloads at page 1.
            FunctionClassObj.ExecuteCommand("delete from " + TableName + " where statustype_id=" + RecordId());
            SearchRecords(1);
        }

    }


    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        // Tab index 1 is the add tab: the form is cleared and mode becomes New. Returning to the
        // list refreshes the current page and sets mode to Edit, so the next row edit shows the
        // update button.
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
        // The page resets to 1 because the old page number may not exist at the new size.
        lblcpage.Text = "1";
        SearchRecords(1);
    }

    protected void GvSearchRecord_RowCreated(object sender, GridViewRowEventArgs e)
    {
        // A sort arrow is drawn only when both sort attributes on the grid hold values.
        if (GvSearchRecord.Attributes["CurrentSortField"] != null
        && GvSearchRecord.Attributes["CurrentSortDirection"] != null)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                foreach (TableCell cell in e.Row.Cells)
                {
                    if (cell.HasControls())
                    {
                        LinkButton lnkbtn = null;
                        if (cell.Controls[0] is LinkButton)
                        {
                            lnkbtn = (LinkButton)cell.Controls[0];
                        }
                        // Only the header whose link CommandArgument equals the current sort field
                        // gets the arrow.
                        if (
                            lnkbtn != null && (GvSearchRecord.Attributes["CurrentSortField"]) == lnkbtn.CommandArgument
                            )
                        {
                            System.Web.UI.WebControls.Image sortImage = new System.Web.UI.WebControls.Image();

                            // Any direction value other than "ASC" shows the descending image.
                            if (GvSearchRecord.Attributes["CurrentSortDirection"] == "ASC")
                            {
                                sortImage.ImageUrl = "~/Images/asc.png";
                            }
                            else
                            {
                                sortImage.ImageUrl = "~/Images/desc.png";
                            }
                            cell.Controls.Add(new LiteralControl("&nbsp;"));
                            cell.Controls.Add(sortImage);
                        }
                    }
                }
            }
        }
    }


    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        SortDirection sortDir = SortDirection.Ascending;

        string sortField = string.Empty;
        // SortGridview returns the direction through sortDir by ref.
        SortGridview(((GridView)(sender)), e, ref sortDir, ref sortField);

        string sortExp = (sortDir == SortDirection.Ascending) ? "ASC" : "DESC";

        // Sorting reorders the cached page from ViewState without a new query, so on page 2 of
        // size 10 only those 10 rows are reordered.
        var dataView = new DataView((DataTable)this.ViewState["sortingdata"]);
        dataView.Sort = (e.SortExpression + " " + sortExp);

        GvSearchRecord.DataSource = dataView;
        GvSearchRecord.DataBind();
    }
}
