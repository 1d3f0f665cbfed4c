/*
 * Runs a shift list page over the shift_master table, with a search tab and an entry tab. The
 * search tab lists paged, name-filtered rows in a grid, and the entry tab adds a row or edits the
 * one picked from the grid. Page_Load sets the table name and sort column first because every
 * query is built from them. The search text and the current page's rows are kept in ViewState, so
 * export reuses the filter and sorting needs no new query. txtUerId carries the selected id from
 * the grid to display, update and delete, and lblmode decides whether save or update is shown.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.IO;
using System.Text;

public partial class ShiftMaster : MyDataPage
{
    #region-----------------Page_Load--------------------

    protected void Page_Load(object sender, EventArgs e)
    {
        // Set on every request, postbacks included, before any event handler builds a query from
        // TableName or TableOrderBy.
        TableName = "shift_master";
        TableOrderBy = "Id";
        if (!IsPostBack)
        {
            // Fills the four right labels by ref from the page file name and the session user id;
            // handlers later deny an action when a label's text is "False".
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);

            // The Paging setting is split on commas, so "10,25,50" becomes three page-size items;
            // only the first Company_Setup row is read.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',');
            ddlpagesize.DataBind();

            SearchRecords(1);
        }
        // Runs on postbacks too, so the export link is registered with the master page on every
        // request.
        Master.registerpostback(lnkexporttoexcel);
    }

    #endregion----------------Page_Load--------------------

    #region-------------------COMMON FUNCTION----------------
    /// <summary>
    /// clear the data from control
    /// </summary>
    public override void ClearData()
    {
        // -1 is the cleared id; the update query and the duplicate check's id filter then match no
        // real row.
        txtUerId.Text = "-1";
        txtshift.Text = txtFromTime.Text = txtToTime.Text = "";

        btnupate.Attributes.CssStyle.Add("display", "none");
        btnsave.Attributes.CssStyle.Add("display", "block");

    }

    public override void DisplayData()
    {
        // ISNULL turns a null Isactive into 0 so Convert.ToBoolean gives false; when no row
        // matches, the form keeps its current values.
        dtTemp = FunctionClassObj.GetData("select ShiftName,TimeFrom,TimeTo,ISNULL(Isactive,0)Isactive from " + TableName + " with(NoLock) where Id=" + SafeId(txtUerId.Text));
        if (dtTemp.Rows.Count > 0)
        {
            txtshift.Text = Convert.ToString(dtTemp.Rows[0]["ShiftName"]);
            txtFromTime.Text =Convert.ToString(dtTemp.Rows[0]["TimeFrom"]);
            txtToTime.Text = Convert.ToString(dtTemp.Rows[0]["TimeTo"]);
            cbActive.Checked = Convert.ToBoolean(dtTemp.Rows[0]["Isactive"]);
            // Button visibility follows lblmode, not the row that was loaded.
            ButtonShowHide();
        }
    }

    private void ButtonShowHide()
    {
        // The mode is compared case-insensitively; any other value, "New" included, shows save and
        // hides update.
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

    private bool SaveCheck()
    {

         // Add rights are checked here in New mode; the save and update buttons check their own
         // right first.
         if ((lblAddRight.Text == "False") && (lblmode.Text == "New"))
         {
             Master.ErrorMessage("you don't have permission to Add Record.");
             return false;
         }



        // The checks run in order and stop at the first failure, so only one message is shown per
        // attempt.
        if (txtshift.Text.Trim() == "")
        {
            Master.ErrorMessage("Shift Name is Required.");
            return false;

        }

        if (txtFromTime.Text.Trim() == "")
        {
            Master.ErrorMessage("Time From is Required.");
            return false;

        }
        if (txtToTime.Text.Trim() == "")
        {
            Master.ErrorMessage("Time To is Required.");
            return false;

        }

         // Quotes in the name are doubled so a name with an apostrophe stays inside the literal;
         // the second condition leaves out the current id, so a row being edited is not counted as
         // its own duplicate.
         if (FunctionClassObj.IfExits(btnupate, btnsave, TableName, "ShiftName ='" + txtshift.Text.Trim().Replace("'", "''") + "' ", "ShiftName ='" + txtshift.Text.Trim().Replace("'", "''") + "' and id!=" + SafeId(txtUerId.Text) + " "))
         {
                Master.ErrorMessage("Record Already Exists.");
                return false;
         }
     
        return true;
    }

    /// <summary>
    /// returns the record id as a number so it can be placed in a query
    /// </summary>
    private string SafeId(string value)
    {
        long id;
        // Example: " 42 " gives "42", while "abc" or null gives "-1", so only digits reach the
        // query text.
        return long.TryParse((value ?? "").Trim(), out id) ? id.ToString() : "-1";
    }
    #endregion-------------------COMMON FUNCTION----------------

    #region----------------OTHER FUNCTION-------------
    void SearchRecords(int pageindex)
    {
        int iFirstrownm, iLastrownm;
        StringBuilder sbsqlquery = new StringBuilder(), sbsqlquerywhere = new StringBuilder();

        // "where 1=1" lets each added filter start with " and" whether or not it is the first.
        sbsqlquery.Append("select Id,ShiftName,TimeFrom,TimeTo from " + TableName + "  with(NoLock) where 1=1");

        string searchText = txtsearchshift.Text.Trim();
        sbsqlquerywhere.Append(ShiftNameCondition(searchText));


        // Keeps the raw search text, not the SQL, and export rebuilds the condition from it.
        ViewState["WhereCondition"] = searchText;


        sbsqlquery.Append(sbsqlquerywhere.ToString());

        // Example: page 3 with size 10 gives first row 21, and the offset below skips 20 rows.
        iFirstrownm = ((pageindex - 1) * int.Parse((ddlpagesize.SelectedValue))) + 1;

        sbsqlquery.Append(" order by " + TableOrderBy + " offset " + ((iFirstrownm) - 1) + " rows fetch next " + int.Parse(ddlpagesize.SelectedValue) + " rows only");

        // Only the current page is fetched, and that page's table is what the sorting handler
        // later reorders.
        dtTemp = FunctionClassObj.GetData(sbsqlquery.ToString());

        ViewState["sortingdata"] = dtTemp;

        if (dtTemp.Rows.Count > 0)
        {
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();


            int Totalrecords;

            // Uses the same filter without paging, so the pager and the totals cover every match,
            // not just this page.
            Totalrecords = FunctionClassObj.ExecuteScalar("select count(1) from " + TableName + " where 1=1 " + sbsqlquerywhere.ToString());

            base.PopulatePager(Totalrecords, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);

            // The last row is the first row plus size minus one, capped at the total: page 3, size
            // 10, total 25 gives min(30, 25) = 25.
            iLastrownm = ((pageindex - 1) * int.Parse((ddlpagesize.SelectedValue))) + 1 + (int.Parse(ddlpagesize.SelectedValue)) - 1 > Totalrecords ? Totalrecords : ((pageindex - 1) * int.Parse((ddlpagesize.SelectedValue))) + 1 + (int.Parse(ddlpagesize.SelectedValue)) - 1;
            spanstartpage.InnerText = iFirstrownm.ToString();
            spanendpage.InnerText = iLastrownm.ToString();
            spantotalentries.InnerText = Totalrecords.ToString();
        }
        else
        {
            // With no rows, the pager gets zero records, the counters show 0, and the empty table
            // is still bound so the grid clears its old rows.
            base.PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = spanendpage.InnerText = spantotalentries.InnerText = "0";

            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();



        }

    }

    /// <summary>
    /// builds the shift name filter for the given search text
    /// </summary>
    private string ShiftNameCondition(string searchText)
    {
        searchText = (searchText ?? "").Trim();
        // Example: "Night" gives " and ShiftName like'%Night%'", while blank text gives an empty
        // string, so no filter is added.
        return searchText != "" ? " and ShiftName like'%" + searchText.Replace("'", "''") + "%'" : "";
    }
    #endregion----------------OTHER FUNCTION-------------

    #region-----------------EVENTS-------------------

    protected void Page_Changed(object sender, EventArgs e)
    {
        // The pager link's CommandArgument holds the page number; lblcpage keeps it for
        // highlighting and for reloading when the tab changes.
        int pageIndex = int.Parse((sender as LinkButton).CommandArgument);
        lblcpage.Text = pageIndex.ToString();

        this.SearchRecords(pageIndex);
    }

    protected void rptPager_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {

        string pageno = ((LinkButton)e.Item.FindControl("lnkPage")).Text;
        // The link text is compared with lblcpage, so the link text must be the bare page number
        // for the active class to be set.
        if (pageno == lblcpage.Text)
        {
            ((HtmlGenericControl)e.Item.FindControl("p1")).Attributes.Add("class", "active");
        }

    }

    protected void btnsave_Click(object sender, EventArgs e)
    {
        // Checked before SaveCheck, which repeats the add-right test only when lblmode is "New".
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }

        if (!SaveCheck())
        {
            return;
        }

       

        // The checkbox is written as the text True or False, the creation time comes from the
        // database server's clock, and the user id comes from the session.
        int i = FunctionClassObj.ExecuteCommand("INSERT INTO " + TableName + "(ShiftName,TimeFrom,TimeTo,created_date,created_by,Isactive)Values('" + txtshift.Text.Trim().Replace("'", "''") +
            "','" + txtFromTime.Text.Trim().Replace("'", "''") + "','" + txtToTime.Text.Trim().Replace("'", "''") +
            "',GETDATE()," + Convert.ToString(Session["user_id"]) + ",'" + cbActive.Checked + "')");

        // The form is cleared only when a row was inserted; a zero result shows no message.
        if (i > 0)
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


        if (!SaveCheck())
        {
            return;
        }


        // The row is found through SafeId; an id of -1 changes no row, so i is 0 and nothing is
        // shown.
        int i = FunctionClassObj.ExecuteCommand("UPDATE " + TableName + " set Isactive='" + cbActive.Checked + "',ShiftName='" + txtshift.Text.Trim().Replace("'", "''") +
            "', TimeFrom='" + txtFromTime.Text.Trim().Replace("'", "''") + "',TimeTo='" + txtToTime.Text.Trim().Replace("'", "''") +
            "',modified_date=getdate(),modified_by=" + Convert.ToString(Session["user_id"]) + " where id=" + SafeId(txtUerId.Text));

        if (i > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");

            // After a successful update the form is cleared and the save button is shown again.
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

        // The filter comes from the saved search text, not the current textbox, and every matching
        // row is exported without paging.
        gv.DataSource = FunctionClassObj.GetData("select ShiftName,TimeFrom,TimeTo  from " + TableName + "  with(NoLock) where 1=1 " + ShiftNameCondition(Convert.ToString(ViewState["WhereCondition"])));
        gv.DataBind();
        // The file is named after the table, for example shift_master.xls.
        ExportData(gv, TableName + ".xls", "Excel");

    }
    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {




        if (e.CommandName == "editrecord")
        {
            // The row is found through the clicked link's naming container, and cell 0 is read as
            // the id, so Id must stay the first grid column.
            int index = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[index].Cells[0].Text;


            // The id is copied before the right check, so txtUerId keeps the chosen id even when
            // editing is refused.
            if (lblEditRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Edit Record.");
                return;
            }

            // The update button shows here because lblmode is set to "Edit" when the user returns
            // to the search tab.
            DisplayData();
            TabContainer1.ActiveTabIndex = 1;

        }



        if (e.CommandName == "deleterecord")
        {
            // As with edit, the id is read from cell 0 of the row whose link was clicked.
            int index = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[index].Cells[0].Text;

            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }

            FunctionClassObj.ExecuteCommand("delete from " + TableName + " where id=" + SafeId(txtUerId.Text));

            // The list is reloaded at page 1 after the delete.
            this.SearchRecords(1);

            Master.SuccessMessage("Record Delted successfully");


        }
    }

    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        // Tab 1 is the entry tab: opening it directly clears the form in New mode, while going
        // back to the list reloads the current page and sets Edit mode for the next grid pick.
        if (TabContainer1.ActiveTabIndex == 1)
        {
            ClearData();
            lblmode.Text = "New";

        }
        else
        {
            // lblcpage must hold an integer here, or Convert.ToInt32 throws.
            this.SearchRecords(Convert.ToInt32(lblcpage.Text));
            lblmode.Text = "Edit";
        }
        // Runs last so the buttons match the mode that was just set.
        ButtonShowHide();

    }
    protected void btnsearchrecord_Click(object sender, EventArgs e)
    {
        this.SearchRecords(1);
    }

    protected void ddlpagesize_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Goes back to page 1 because the old page number may lie past the end with the new page
        // size.
        lblcpage.Text = "1";
        this.SearchRecords(1);
    }

    protected void GvSearchRecord_RowDataBound(object sender, GridViewRowEventArgs e)
    {


    }
  

    #endregion-----------------EVENTS-------------------


    protected void GvSearchRecord_RowCreated(object sender, GridViewRowEventArgs e)
    {
        /*------------------diplay the arrow images while sorting --------*/
        if (GvSearchRecord.Attributes["CurrentSortField"] != null && GvSearchRecord.Attributes["CurrentSortDirection"] != null)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {

                foreach (TableCell tableCell in e.Row.Cells)
                {
                    if (tableCell.HasControls())
                    {

                        LinkButton lb = null;

                        if (tableCell.Controls[0] is LinkButton)
                        {
                            lb = (LinkButton)tableCell.Controls[0];
                        }

                        if (lb != null)
                        {
                            // The arrow goes after the header link whose CommandArgument matches
                            // the sort field; any direction other than "ASC" shows the descending
                            // image.
                            if (GvSearchRecord.Attributes["CurrentSortField"] == lb.CommandArgument)
                            {

                                Image image = new Image();
                                if (GvSearchRecord.Attributes["CurrentSortDirection"] == "ASC")
                                {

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
    }
    /// <summary>
    /// sorting the data of gridview while clicking on gridview header
    /// </summary>
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {

        SortDirection sortDirection = SortDirection.Ascending;
        string sortExpression = string.Empty;
        // SortGridview sets sortDirection by ref from the grid and the event.
        this.SortGridview((GridView)sender, e, ref sortDirection,
      ref sortExpression);

        string direction = sortDirection == SortDirection.Ascending ? "ASC" : "DESC";
        // Sorts only the stored rows of the current page; sorting on page 2 reorders those rows
        // and does not query the table again.
        DataView dataView = new DataView((DataTable)this.ViewState["sortingdata"]);
        dataView.Sort = e.SortExpression + " " + direction;
        GvSearchRecord.DataSource = dataView;
        GvSearchRecord.DataBind();

    }
   

}
