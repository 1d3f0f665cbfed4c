/*
 * Maintains categories, each linked to a queue, through a list tab and an edit tab. The list tab
 * has paging, search, sorting and Excel export; the edit tab adds and updates records, and the
 * list handles deletes. Page_Load sets TableName and TableOrderBy, which every query here uses,
 * then passes the rights labels by reference to IsAuthenticatedUser; the handlers compare those
 * labels with the text "False". lblmode ("New" or "Edit") is set on tab change and drives
 * ButtonShowHide and SaveCheck. txtUerId carries the chosen category id from the grid to the form,
 * and ViewState keeps the search filter and the current page's rows for export and sorting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;

public partial class Category : MyDataPage, System.Web.SessionState.IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        TableName = "category_master";
        // The QM alias only exists in the SearchRecords query, which joins queue_master as QM, so
        // this ordering suits only that query.
        TableOrderBy = "QM.name,category_master.name";
        if (!IsPostBack)
        {
            IsAuthenticatedUser(System.IO.Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), System.IO.Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);
            // Paging is read as a comma-separated list, so "10,25,50" gives three page sizes; with
            // nothing selected, SelectedValue returns the first item, which SearchRecords uses.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',').ToArray();
            ddlpagesize.DataBind();
            // User id "1" sees every queue; other users get only the queue ids held in
            // Session["queueids"], which are placed directly in the IN list.
            if (Session["user_id"].ToString() == "1")
            {
                FunctionClassObj.BindDropDown(ref ddlQueue, "select queue_id,name from queue_master order by 2");
            }
            else
            {
                FunctionClassObj.BindDropDown(ref ddlQueue, "select queue_id,name from queue_master where queue_id in(" + Convert.ToString(Session["queueids"]) + ") order by 2");
            }
            SearchRecords(1);
        }
        // This sits outside the IsPostBack check, so the export link is registered on every
        // request.
        Master.registerpostback(lnkexporttoexcel);
    }
    public override void ClearData()
    {
        // "-1" marks that no record is loaded, so an update with this id changes no row.
        txtUerId.Text = "-1";
        txtcategory.Text = "";
        // Index 0 counts as no queue in SaveCheck, so a cleared form fails validation until a
        // queue is picked.
        ddlQueue.SelectedIndex = 0;
    }
    public override void DisplayData()
    {
        int categoryId;
        // If parsing fails, categoryId stays 0 and the query normally finds no row, leaving the
        // form as it was.
        int.TryParse(txtUerId.Text.Trim(), out categoryId);
        dtTemp = FunctionClassObj.GetData("select isnull(Queue_Id,0)Queue_Id,name from " + TableName + " with(NoLock) where category_id=" + categoryId + "");
        if (dtTemp.Rows.Count > 0)
        {
            FunctionClassObj.SelectDropDown(ref ddlQueue, Convert.ToString(dtTemp.Rows[0]["Queue_Id"]));
            txtcategory.Text = Convert.ToString(dtTemp.Rows[0]["name"]);
            ButtonShowHide();
        }
    }
    /// <summary>
    /// Both buttons are always rendered and only hidden through inline display, so each click
    /// handler checks rights again on the server.
    /// </summary>
    void ButtonShowHide()
    {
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
    //----------checkvalidation--------------
    bool SaveCheck()
    {
        // The checks run in order and stop at the first failure; the duplicate check only applies
        // when lblmode is "New".
        if (lblAddRight.Text == "False" && lblmode.Text == "New")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }
        int queueId;
        if (ddlQueue.SelectedIndex < 1 || !int.TryParse(ddlQueue.SelectedValue, out queueId))
        {
            Master.ErrorMessage("Queue Required.");
            return false;
        }
        if (txtcategory.Text.Trim() == "")
        {
            Master.ErrorMessage("Category is Required.");
            return false;
        }
        // The count matches name and queue together, so the same name may exist under different
        // queues; quotes are doubled before being placed in the SQL text.
        if (FunctionClassObj.ExecuteScalar("SELECT COUNT(1) from " + TableName + " where name='" + txtcategory.Text.Trim().Replace("'", "''") + "' and Queue_Id=" + queueId + "") > 0 && lblmode.Text == "New")
        {
            Master.ErrorMessage("Category is Already Exists.");
            return false;
        }
        return true;
    }
    //-----------search--------------
    private void SearchRecords(int pageindex)
    {
        StringBuilder sbQueryFilter = new StringBuilder();
        StringBuilder sbQuery = new StringBuilder();
        // "where 1=1" lets each filter start with "and"; the left join keeps categories with no
        // queue, whose Queue column is then null.
        sbQuery.Append("select category_id,category_master.name,QM.name[Queue] from " + TableName + "  with(NoLock) left join queue_master QM on category_master.Queue_Id=QM.queue_id where 1=1");
        if (txtsearchcategory.Text.Trim() != "")
        {
            sbQueryFilter.Append(" and category_master.name like'%" + txtsearchcategory.Text.Trim().Replace("'", "''") + "%'");
        }
        // The filter is kept so that export uses the same search even if the search box changes
        // later.
        this.ViewState["WhereCondition"] = sbQueryFilter;
        sbQuery.Append(sbQueryFilter.ToString());
        // Example: page 3 with page size 25 gives fromnum 51, so the query skips 50 rows.
        int fromnum = (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1;
        sbQuery.Append(" order by " + TableOrderBy + " offset " + (fromnum - 1) + " rows fetch next " + int.Parse(ddlpagesize.SelectedValue) + " rows only");
        dtTemp = FunctionClassObj.GetData(sbQuery.ToString());
        // Only the current page is stored, so sorting reorders rows within this page and does not
        // query again.
        this.ViewState["sortingdata"] = dtTemp;
        if (dtTemp.Rows.Count > 0)
        {
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
            int totalrecord = FunctionClassObj.ExecuteScalar("select count(1) from " + TableName + " where 1=1 " + sbQueryFilter.ToString());
            PopulatePager(totalrecord, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            // This is the smaller of fromnum + size - 1 and the total; with a total of 60, page 3
            // and size 25, 75 is capped to 60.
            int toent = (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1 > totalrecord ? totalrecord : (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1;
            spanstartpage.InnerText = fromnum.ToString();
            spanendpage.InnerText = toent.ToString();
            spantotalentries.InnerText = totalrecord.ToString();
        }
        else
        {
            PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = spanendpage.InnerText = (spantotalentries.InnerText = "0");
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
        }
    }
    protected void Page_Changed(object sender, EventArgs e)
    {
        // CommandArgument holds the page number, and lblcpage keeps it for pager highlighting and
        // for returning from the edit tab.
        int pageIndex = int.Parse((sender as LinkButton).CommandArgument);
        lblcpage.Text = pageIndex.ToString();
        SearchRecords(pageIndex);
    }
    protected void rptPager_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // The pager item whose link text equals the remembered page gets its "p1" element marked
        // active.
        string pageNo = ((LinkButton)e.Item.FindControl("lnkPage")).Text;
        if (pageNo == lblcpage.Text)
        {
            HtmlGenericControl pageItem = (HtmlGenericControl)e.Item.FindControl("p1");
            pageItem.Attributes.Add("class", "active");
        }
    }
    protected void btnsave_Click(object sender, EventArgs e)
    {
        // Add rights are checked here whatever the mode; SaveCheck checks them again only in "New"
        // mode.
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        if (!SaveCheck()) return;
        int res;
        int queueId = int.Parse(ddlQueue.SelectedValue);
        res = FunctionClassObj.ExecuteCommand("INSERT INTO " + TableName + "(Queue_Id,name,created_date,created_by)Values(" + queueId + ",'" + txtcategory.Text.Trim().Replace("'", "''") + "', GETDATE()," + Convert.ToString(Session["user_id"]) + ")");
        // The list is not refreshed here; it reloads when the user goes back to the list tab.
        if (res > 0) Master.SuccessMessage("Record Saved Successfully.");
    }
    protected void btnupate_Click(object sender, EventArgs e)
    {
        if (lblEditRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Edit Record.");
            return;
        }
        if (!SaveCheck()) return;
        int categoryId;
        // The id comes from a grid edit, or stays "-1" after ClearData, in which case no row is
        // updated.
        int.TryParse(txtUerId.Text.Trim(), out categoryId);
        int res;
        int queueId = int.Parse(ddlQueue.SelectedValue);
        res = FunctionClassObj.ExecuteCommand("UPDATE " + TableName + " set Queue_Id=" + queueId + " , name='" + txtcategory.Text.Trim().Replace("'", "''") + "', modified_date=getdate(),modified_by=" + Convert.ToString(Session["user_id"]) + " where category_id=" + categoryId + "");
        if (res > 0) Master.SuccessMessage("Record Saved Successfully.");
    }
    protected void lnkexporttoexcel_Click(object sender, EventArgs e)
    {
        if (lblExportToExcel.Text == "False")
        {
            Master.ErrorMessage("Access Denied.");
            return;
        }
        GridView newgv = new GridView();
        // This exports only the name column for every matching row, not just the current page; if
        // no filter was stored, a null ViewState value adds nothing to the string.
        newgv.DataSource = FunctionClassObj.GetData("select name  from " + TableName + "  with(NoLock) where 1=1 " + this.ViewState["WhereCondition"]);
        newgv.DataBind();
        ExportData(newgv, TableName + ".xls", "Excel");
    }
    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "editrecord")
        {
            int index = ((GridViewRow)(((LinkButton)e.CommandSource).NamingContainer)).RowIndex;
            // The first cell's text is used as the id, and it is written before the rights check.
            txtUerId.Text = GvSearchRecord.Rows[index].Cells[0].Text;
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
            int index = ((GridViewRow)(((LinkButton)e.CommandSource).NamingContainer)).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[index].Cells[0].Text;
            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }
            int categoryId;
            int.TryParse(txtUerId.Text.Trim(), out categoryId);
            // After a delete the list reloads at page 1.
            FunctionClassObj.ExecuteCommand("delete from " + TableName + " where category_id=" + categoryId + "");
            SearchRecords(1);
            Master.SuccessMessage("Record Deleted Successfully.");
        }
    }
    #region "Tab Control"
    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        // Tab 1 is the form: entering it clears the fields for a new record. Leaving it reloads
        // the remembered page and sets mode to "Edit", so a later grid edit calls DisplayData and
        // shows the update button.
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
    #endregion
    protected void btnsearchrecord_Click(object sender, EventArgs e)
    {
        SearchRecords(1);
    }
    protected void ddlpagesize_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Resets to page 1 because the old page number may be past the last page at the new size.
        lblcpage.Text = "1";
        SearchRecords(1);
    }
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        SortDirection direction = SortDirection.Ascending;
        string sExpr = string.Empty;
        // SortGridview fills in the direction through its ref argument; the sort then applies to
        // the stored page only.
        SortGridview((GridView)sender, e, ref direction, ref sExpr);
        string sortDir = (direction == SortDirection.Ascending) ? "ASC" : "DESC";
        DataView myDataView = new DataView((DataTable)ViewState["sortingdata"]);
        myDataView.Sort = e.SortExpression + ' ' + sortDir;
        GvSearchRecord.DataSource = myDataView;
        GvSearchRecord.DataBind();
    }
    protected void GvSearchRecord_RowCreated(object sender, GridViewRowEventArgs e)
    {
        // The header arrow is drawn only when both sort attributes are set, and only on the column
        // whose sort link CommandArgument equals CurrentSortField.
        if (GvSearchRecord.Attributes["CurrentSortField"] != null && GvSearchRecord.Attributes["CurrentSortDirection"] != null)
            if (e.Row.RowType == DataControlRowType.Header)
            {
                foreach (TableCell tableCell in e.Row.Cells)
                {
                    if (tableCell.HasControls())
                    {
                        LinkButton sortLinkButton = null;
                        if (tableCell.Controls[0] is LinkButton)
                        {
                            sortLinkButton = (LinkButton)tableCell.Controls[0];
                        }
                        if (sortLinkButton != null && GvSearchRecord.Attributes["CurrentSortField"] == sortLinkButton.CommandArgument)
                        {
                            Image sortImage = new Image();
                            if (GvSearchRecord.Attributes["CurrentSortDirection"] == "ASC")
                            {
                                sortImage.ImageUrl = "~/Images/asc.png";
                            }
                            else
                            {
                                sortImage.ImageUrl = "~/Images/desc.png";
                            }
                            // The non-breaking space separates the sort link from the arrow image.
                            tableCell.Controls.Add(new LiteralControl("&nbsp;"));
                            tableCell.Controls.Add(sortImage);
                        }
                    }
                }
            }
    }
}
