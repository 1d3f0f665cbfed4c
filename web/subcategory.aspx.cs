/*
 * Manages sub-category records, each tied to a category, on a page with a list tab and an entry
 * tab. Page_Load sets the table name and sort order, then on the first request loads the rights
 * labels, the category and page-size lists, and page one of the list. SearchRecords builds a
 * filtered, paged SQL query and fills the grid, pager and entry counters. It also stores the
 * filter and the page's rows in ViewState so export and sorting can reuse them. lblmode, lblcpage
 * and txtUerId carry the mode, current page and selected record id between postbacks.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.IO;
using System.Data.OleDb;
using System.Drawing.Printing;
using System.Text;


public partial class Subcategory : MyDataPage
{

    protected void Page_Load(object sender, EventArgs e)
    {
        // These are set on every request, before any event handler runs, so the queries built from
        // TableName and TableOrderBy below always see them.
        TableName = "subcategory_master";
        // The sort column comes from the joined category table, so it only works in queries that
        // join category_master, as SearchRecords does.
        TableOrderBy = "category_master.name";


        if (!(IsPostBack))
        {

            // The four right labels are passed by ref, and handlers below treat a label Text of
            // "False" as a denied right.
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);
                 
            FunctionClassObj.BindDropDown(ref  ddlcategory, "select category_id,name from category_master order by 2");

            // The setting is split on commas, so a value such as "10,25,50" gives three page
            // sizes; the first is selected by default and used by SearchRecords(1).
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',').ToArray();
            ddlpagesize.DataBind();

            SearchRecords(1);
          

        
        }

        // Runs on every request, postbacks included, not only on the first load.
        Master.registerpostback(lnkexporttoexcel);
    }

    public override void ClearData()
    {
        // "-1" marks that no stored record is loaded into the entry form.
        txtUerId.Text = "-1";
        


        txtsubcategory.Text = "";

        ddlcategory.SelectedIndex = 0;


        btnupate.Attributes.CssStyle.Add("display", "none");
        btnsave.Attributes.CssStyle.Add("display", "block");


    }

    /// <summary>
    /// Loads the record whose id is in txtUerId into the form; if no row matches, the form is left
    /// unchanged.
    /// </summary>
    public override void DisplayData()
    {
        dtTemp = FunctionClassObj.GetData("select subcategory_id,name,category_id from " + TableName + " with(NoLock) where subcategory_id=" + FunctionClassObj.StringToInt(txtUerId.Text));

        if (dtTemp.Rows.Count > 0)
        {

            // The category list is bound again before selecting, so the record's category can be
            // selected even if the list was changed since the first load.
            FunctionClassObj.BindDropDown(ref ddlcategory, "select category_id,name from category_master order by 2");
       
            FunctionClassObj.SelectDropDown(ref ddlcategory, Convert.ToString(dtTemp.Rows[0]["category_id"]));
            
            txtsubcategory.Text = Convert.ToString(dtTemp.Rows[0]["name"]);


            ButtonShowHide();
        }
    }

    #region function
    /// <summary>
    /// lblmode decides which button shows: "edit" in any letter case shows Update and hides Save;
    /// any other mode does the reverse.
    /// </summary>
    private void ButtonShowHide()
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

    /// <summary>
    /// Runs the checks in order and stops at the first failure with an error message, so only one
    /// message shows per attempt.
    /// </summary>
    private bool SaveCheck()
    {
        if (lblAddRight.Text == "False" && lblmode.Text == "New")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }

        if (ddlcategory.SelectedIndex == 0)
        {
            Master.ErrorMessage("Category is Required.");
            return false;
        }

        if (txtsubcategory.Text.Trim() == "")
        {
            Master.ErrorMessage("Sub Category is Required.");
            return false;
        }

        // This duplicate check applies only in "New" mode: a name counts as a duplicate only
        // within the same category, so one name may exist under different categories.
        if (FunctionClassObj.ExecuteScalar("SELECT COUNT(1) from " + TableName + " where category_id=" + FunctionClassObj.StringToInt(ddlcategory.SelectedValue) + " and name='" + txtsubcategory.Text.Trim().Replace("'", "''") + "'") > 0 && lblmode.Text == "New")
        {
            Master.ErrorMessage("Sub Category is Already Exists.");
            return false;
        }



        // IfExits is given both buttons and two conditions: one matching name and category, and
        // one that also excludes the current subcategory_id, so a record being edited is not
        // matched against itself.
        if (FunctionClassObj.IfExits(btnupate, btnsave, TableName, "name ='" + txtsubcategory.Text.Trim().Replace("'", "''") + "' and category_id=" + FunctionClassObj.StringToInt(ddlcategory.SelectedValue) + " ", "name ='" + txtsubcategory.Text.Trim().Replace("'", "''") + "' and subcategory_id!=" + FunctionClassObj.StringToInt(txtUerId.Text) + " and category_id=" + FunctionClassObj.StringToInt(ddlcategory.SelectedValue) + " "))
        {
            Master.ErrorMessage("Record Already Exists.");
            return false;
        }



        return true;

    }


    /// <summary>
    /// Fills the grid with one page of results and updates the pager and the "first to last of
    /// total" counters.
    /// </summary>
    private void SearchRecords(int pageindex)
    {
     
        int _firstrecord;
        int _lastrecord;
        int _totalrows;

        StringBuilder _searchbuilder = new StringBuilder();
        StringBuilder _wherecondition = new StringBuilder();

        // "where 1=1" lets each optional filter below be appended as " and ..." without checking
        // whether it is the first.
        _searchbuilder.Append("select subcategory_id,category_master.name [Category Name],subcategory_master.name[Sub Category Name] from " + TableName + "  with(NoLock) left join category_master with(nolock) on subcategory_master.category_id=category_master.category_id" + " where 1=1");

        if (txtsearchcategory.Text.Trim() != "")
        {
            _wherecondition.Append(" and category_master.name like '%" + txtsearchcategory.Text.Trim().Replace("'", "''") + "%'");
        }
        if (txtsearchsubcategory.Text.Trim() != "")
        {
            _wherecondition.Append(" and subcategory_master.name like'%" + txtsearchsubcategory.Text.Trim().Replace("'", "''") + "%'");
        }
        
        // Saved so the Excel export uses the same filters as the last search, even after the
        // search boxes change.
        ViewState["WhereCondition"] = _wherecondition.ToString();

        _searchbuilder.Append(_wherecondition.ToString());

        // For page 3 with a page size of 10 this gives 21; the offset below is then 20 and the
        // query fetches 10 rows.
        _firstrecord = ((pageindex - 1) * (int.Parse(ddlpagesize.SelectedValue))) + 1;

        _searchbuilder.Append(" order by " + TableOrderBy + " offset " + (_firstrecord - 1) + " rows fetch next " + ddlpagesize.SelectedValue + " rows only");

        dtTemp = FunctionClassObj.GetData(_searchbuilder.ToString());
        // Only the current page's rows are stored, so grid sorting reorders just this page.
        ViewState["sortingdata"] = dtTemp;

        if (dtTemp.Rows.Count > 0)
        {

            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();

            // The count uses the same join and filter but no paging, so it gives the total across
            // all pages.
            _totalrows = FunctionClassObj.ExecuteScalar("select count(1) from subcategory_master left join category_master with(nolock) on subcategory_master.category_id=category_master.category_id" + "  where 1=1 " + _wherecondition.ToString());

            PopulatePager(_totalrows, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);

            // The last shown record is capped at the total: with first record 21, size 10 and
            // total 25, it shows 25 rather than 30.
            _lastrecord = (_firstrecord + int.Parse(ddlpagesize.SelectedValue) - 1) > _totalrows ? _totalrows : (_firstrecord + int.Parse(ddlpagesize.SelectedValue) - 1);

            spanstartpage.InnerText = _firstrecord.ToString();
            spanendpage.InnerText = _lastrecord.ToString();
            spantotalentries.InnerText = _totalrows.ToString();



        }
        else
        {
            // With no rows the pager gets zero records and page zero.
            PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);

            spanstartpage.InnerText = "0";
            spanendpage.InnerText = "0";
            spantotalentries.InnerText = "0";

            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
        }


    }

  
    #endregion


    /// <summary>
    /// The clicked pager link's CommandArgument holds the page number.
    /// </summary>
    protected void Page_Changed(object sender, EventArgs e)
    {
        var _pageindex = int.Parse((sender as LinkButton).CommandArgument);
        // lblcpage is set before binding so rptPager_ItemDataBound can mark this page active, and
        // so a later tab change reloads the same page.
        lblcpage.Text = _pageindex.ToString();
        SearchRecords(_pageindex);


    }


    protected void rptPager_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Each pager item's link text is compared with the stored current page, and the matching
        // item's container gets the "active" class.
        var _currentpage = ((LinkButton)e.Item.FindControl("lnkPage")).Text;
        if (_currentpage == lblcpage.Text)
        {

            ((HtmlGenericControl)e.Item.FindControl("p1")).Attributes.Add("class", "active");

        }

    }

    protected void btnsave_Click(object sender, EventArgs e)
    {
        // The add right is checked here whatever the mode; SaveCheck checks it again only for
        // "New".
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        if (!SaveCheck())
            return;
        // The session user id is written as created_by and the database time as created_date.
        int _result = FunctionClassObj.ExecuteCommand("INSERT INTO " + TableName + "(category_id,name,created_date,created_by)Values('" + FunctionClassObj.StringToInt(ddlcategory.SelectedValue) + "','" + txtsubcategory.Text.Trim().Replace("'", "''") + "', GETDATE()," + Convert.ToString(Session["user_id"]) + ")");

        if (_result > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            // Only a successful insert clears the form; lblmode is left unchanged.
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
            return;
        // The row to update is the one whose id was loaded into txtUerId by the grid's edit
        // command.
        int _result = FunctionClassObj.ExecuteCommand("UPDATE " + TableName + " set category_id='" + FunctionClassObj.StringToInt(ddlcategory.SelectedValue) + "',name='" + txtsubcategory.Text.Trim().Replace("'", "''") + "', modified_date=getdate(),modified_by=" + Convert.ToString(Session["user_id"]) + " where subcategory_id=" + FunctionClassObj.StringToInt(txtUerId.Text.Trim()));


        if (_result > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            ClearData();
        }
    }
    /// <summary>
    /// Exports all rows matching the last search filter, not just the shown page, without the id
    /// column.
    /// </summary>
    protected void lnkexporttoexcel_Click(object sender, EventArgs e)
    {
        if (lblExportToExcel.Text == "False")
        {
            Master.ErrorMessage("Access Denied.");
            return;
        }

        GridView gv = new GridView();
        gv.DataSource = FunctionClassObj.GetData("select category_master.name [Category Name],subcategory_master.name[Sub Category Name] from " + TableName + "  with(NoLock) left join category_master with(nolock) on subcategory_master.category_id=category_master.category_id" + " where 1=1 "+ Convert.ToString(ViewState["WhereCondition"]));
        gv.DataBind();
        ExportData(gv, TableName + ".xls", "Excel");
    }
    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        // Edit and delete both read the record id from the grid row's first cell, which holds
        // subcategory_id because the search query selects it first.
        if (e.CommandName == "editrecord")
        {
            if (lblEditRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Edit Record.");
                return;
            }


            int _inedx = ((GridViewRow)((e.CommandSource) as LinkButton).NamingContainer).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[_inedx].Cells[0].Text;

            // lblmode is not changed here; after the user has viewed the list tab it is "Edit", so
            // DisplayData shows the Update button.
            DisplayData();
            TabContainer1.ActiveTabIndex = 1;

        }

        if (e.CommandName == "deleterecord")
        {
            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }


            int _inedx = ((GridViewRow)(e.CommandSource as LinkButton).NamingContainer).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[_inedx].Cells[0].Text;

            // Deletes without confirmation, then reloads page one of the list.
            FunctionClassObj.ExecuteCommand("delete from " + TableName + " where subcategory_id=" + FunctionClassObj.StringToInt(txtUerId.Text));
            SearchRecords(1);
            Master.SuccessMessage("Record Deleted Successfully.");

        }
    }
    /// <summary>
    /// Opening the entry tab (index 1) clears the form and switches to "New". Any other tab reloads
    /// the stored current page and sets "Edit", so an edit started from the list then updates the
    /// record.
    /// </summary>
    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {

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
        // The page is reset to 1 because the old page number may not exist under the new page
        // size.
        lblcpage.Text = "1";
        SearchRecords(1);
    }
    /// <summary>
    /// When both sort attributes are set on the grid, the header cell whose sort link's
    /// CommandArgument matches the current sort field gets an up or down arrow image after a space.
    /// </summary>
    protected void GvSearchRecord_RowCreated(object sender, GridViewRowEventArgs e)
    {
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
                        if (linkButton != null)
                        {
                            if (GvSearchRecord.Attributes["CurrentSortField"] == linkButton.CommandArgument)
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
                                tableCell.Controls.Add(new LiteralControl("&nbsp;"));
                                tableCell.Controls.Add(sortImage);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// SortGridview fills the direction by ref; the stored rows of the current page are then sorted
    /// by the clicked column in memory and rebound, with no new database query.
    /// </summary>
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        SortDirection sd = SortDirection.Ascending;
        string sortField = string.Empty;
        SortGridview((GridView)sender, e, ref sd, ref sortField);


        string sortDirection = (sd == SortDirection.Ascending) ? "ASC" : "DESC";
        DataView dv = new DataView((DataTable)ViewState["sortingdata"]);
        dv.Sort = e.SortExpression + " " + sortDirection;
        GvSearchRecord.DataSource = dv;
        GvSearchRecord.DataBind();

    }
}
