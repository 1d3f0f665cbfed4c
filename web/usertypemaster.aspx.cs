/*
 * Manages user types and the per-form rights attached to each type in a tabbed Web Forms page
 * backed by SQL queries. The list tab pages, filters and sorts UserType_Master rows. The add/edit
 * tab saves a type name after permission and duplicate checks. The rights tab shows one checkbox
 * row per menu form and writes the ticked rights to UserTypeRights, then copies them to
 * Rights_Master for every user of that type. State shared across postbacks lives in hidden labels
 * and text boxes (mode, current page, selected id, the viewer's own rights), plus ViewState and
 * Session.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Text;
using System.IO;
using System.Web.Services;
using System.Web.Profile;

public class UserTypeMaster : MyDataPage, System.Web.SessionState.IRequiresSessionState
{
    #region [Declaration_Area]
    /// <summary>
    /// Filter text; an exact UserType match, not a partial one.
    /// </summary>
    protected TextBox txtUserTypeSearch;
    protected Button btnsearchrecord;
    protected LinkButton lnkexporttoexcel;
    protected DropDownList ddlpagesize;
    protected GridView GvSearchRecord;
    /// <summary>
    /// These three spans show the "from–to of total" counts for the current page.
    /// </summary>
    protected HtmlGenericControl spanstartpage;
    protected HtmlGenericControl spanendpage;
    protected HtmlGenericControl spantotalentries;
    protected Repeater rptPager;
    protected Label lblcpage;
    protected AjaxControlToolkit.TabPanel TabPanelList;
    protected GridView GvUserPermission;
    protected Button btnRightsUpdate;
    protected AjaxControlToolkit.TabPanel TabPanel1;
    protected TextBox txtUserType;
    protected Button btnsave;
    protected Button btnupate;
    protected AjaxControlToolkit.TabPanel TabPanelAdd;
    protected AjaxControlToolkit.TabContainer TabContainer1;
    protected UpdatePanel updatpannel1;
    protected UpdateProgress UpdateProgress1;
    /// <summary>
    /// Id of the type being edited or whose rights are shown; ClearData sets it to "-1" so that
    /// lookups by it find no row.
    /// </summary>
    protected TextBox txtTypeID;
    /// <summary>
    /// "New" or "Edit"; read by ButtonShowHide and SaveCheck to choose which button shows and which
    /// permission applies.
    /// </summary>
    protected Label lblmode;
    /// <summary>
    /// The three right labels are filled through ref by IsAuthenticatedUser, and the handlers
    /// compare their text to "False" to refuse an action.
    /// </summary>
    protected Label lblAddRight;
    protected Label lblDelRight;
    protected Label lblEditRight;
    protected Label lblExportToExcel;
    /// <summary>
    /// These three members hide the base ones with typed casts, so the page can call site-specific
    /// master methods such as ErrorMessage.
    /// </summary>
    protected new DefaultProfile Profile { get { return (DefaultProfile)base.Context.Profile; } }
    protected new ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)base.Context.ApplicationInstance; } }
    public new MasterPage Master { get { return (MasterPage)base.Master; } }
    #endregion [Declaration_Area]
    protected void Page_Load(object sender, EventArgs e)
    {
        // Authorization, page-size options and the first data load happen only on the first
        // request, because later postbacks keep these values in control state.
        if (!IsPostBack)
        {
            IsAuthenticatedUser(Path.GetFileName(System.Web.HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(System.Web.HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight);
            // Company_Setup.Paging holds a comma-separated list, e.g. "10,25,50", and each entry
            // becomes one page-size option.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',').ToArray();
            ddlpagesize.DataBind();
            SearchRecords(1);
            DisplayData();
        }
        // Runs on every request, including postbacks, so the export link is registered each time
        // the page is built.
        Master.registerpostback(lnkexporttoexcel);
    }
    #region [Validation_Methods]
    /// <summary>
    /// Returns false and shows a message on the first failed rule; callers stop the save when it
    /// does.
    /// </summary>
    bool SaveCheck()
    {
        // The add right is checked only in New mode, so an edit of an existing row is not blocked
        // by a missing add right.
        if (lblAddRight.Text == "False" && lblmode.Text == "New")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }
        if (txtUserType.Text.Trim() == "")
        {
            Master.ErrorMessage("User Type is Required.");
            return false;
        }
        // Gives two duplicate conditions: one matches any row with this name, and the other
        // excludes the row whose id is in txtTypeID, so a renamed row does not clash with itself.
        // Single quotes are doubled so the name stays inside the SQL literal.
        if (FunctionClassObj.IfExits(btnupate, btnsave, "UserType_Master", "UserType ='" + txtUserType.Text.Trim().Replace("'", "''") + "' ", "UserType ='" + txtUserType.Text.Trim().Replace("'", "''") + "' and id!=" + FunctionClassObj.StringToInt(txtTypeID.Text) + " "))
        {
            Master.ErrorMessage("Record Already Exists.");
            return false;
        }
        return true;
    }
    #endregion [Validation_Methods]
    #region [SearchRecord_Methods]
    /// <summary>
    /// pageindex is 1-based. The same filter is used by both the page query and the count query, so
    /// the totals match the rows shown.
    /// </summary>
    private void SearchRecords(int pageindex)
    {
        int start;
        StringBuilder sb = new StringBuilder(), sb1 = new StringBuilder();
        // The admin type is always left out of the list and the count.
        sb.Append("select id,UserType from UserType_Master with(NoLock) where UserType!='admin'");
        if (txtUserTypeSearch.Text.Trim() != "")
        {
            sb1.Append(" and UserType='" + txtUserTypeSearch.Text.Trim().Replace("'", "''") + "'");
        }
        // Keeps the filter text in ViewState across postbacks; nothing in this page reads it back.
        ViewState["WhereCondition"] = sb1;
        sb.Append(sb1.ToString());
        // First row number of the page, e.g. page 3 with size 10 gives start 21 and OFFSET 20.
        start = (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1;
        sb.Append(" order by UserType offset " + (start - 1) + " rows fetch next " + ddlpagesize.SelectedValue + " rows only");
        dtTemp = FunctionClassObj.GetData(sb.ToString());
        // Only the current page's rows are cached, and GvSearchRecord_Sorting sorts this cache
        // instead of querying again.
        ViewState["sortingdata"] = dtTemp;
       
        if (dtTemp.Rows.Count > 0)
        {
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();

            int rowcount = FunctionClassObj.ExecuteScalar("select count(1) from UserType_Master with(NoLock) where UserType!='admin' " + sb1.ToString());
            PopulatePager(rowcount, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            // Last row number is start + size − 1, capped at the total. For example, page 3, size
            // 10 and 25 rows gives min(30, 25) = 25.
            int end = (((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1) > rowcount ? rowcount : (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1);
            spanstartpage.InnerText = start.ToString();
            spanendpage.InnerText = end.ToString();
            spantotalentries.InnerText = rowcount.ToString();
        }
        else
        {
            // An empty result still binds the grid and pager so that rows from earlier searches
            // are cleared, and all counts read 0.
            PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = spanendpage.InnerText = spantotalentries.InnerText = "0";
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
        }
    }
    /// <summary>
    /// Resets the form for a new entry and shows Save instead of Update.
    /// </summary>
    public override void ClearData()
    {
        txtTypeID.Text = "-1";
        txtUserType.Text = string.Empty;
        btnupate.Attributes.CssStyle.Add("display", "none");
        btnsave.Attributes.CssStyle.Add("display", "block");
    }
    protected void ddlpagesize_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Goes back to page 1, because the old page number may be past the last page at the new
        // size.
        lblcpage.Text = "1";
        SearchRecords(1);
    }
    //for sorting
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        SortDirection sortDirection = SortDirection.Ascending;
        string sortExpression = string.Empty;
        // The base helper fills in the direction to use. The chosen column and direction are then
        // applied as a DataView sort over the cached page, so only the rows already on screen are
        // reordered.
        base.SortGridview((GridView)sender, e, ref sortDirection, ref sortExpression);
        string sortDir = sortDirection == SortDirection.Ascending ? "ASC" : "DESC";
        var resultTable = new DataView((System.Data.DataTable)ViewState["sortingdata"]);
        resultTable.Sort = e.SortExpression + " " + sortDir;
        GvSearchRecord.DataSource = resultTable;
        GvSearchRecord.DataBind();
    }
    protected void GvSearchRecord_RowCreated(object sender, GridViewRowEventArgs e)
    {
        // Adds an up or down arrow after the header link whose CommandArgument matches the stored
        // sort field. If either grid attribute is missing, headers stay plain.
        if (GvSearchRecord.Attributes["CurrentSortField"] != null && GvSearchRecord.Attributes["CurrentSortDirection"] != null)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                foreach (TableCell tableCell in e.Row.Cells)
                {
                    if (tableCell.HasControls())
                    {
                        LinkButton sortLink = null;
                        if (tableCell.Controls[0] is LinkButton)
                        {
                            sortLink = (LinkButton)tableCell.Controls[0];
                        }
                        if (sortLink != null && GvSearchRecord.Attributes["CurrentSortField"] == sortLink.CommandArgument)
                        {
                            System.Web.UI.WebControls.Image image = new System.Web.UI.WebControls.Image();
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
    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "editrecord")
        {
            int rowindex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            // Column 0 holds the type id. It is copied into txtTypeID before the permission check,
            // so it stays set even when the edit is refused.
            txtTypeID.Text = GvSearchRecord.Rows[rowindex].Cells[0].Text;
            if (lblEditRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Edit Record.");
                return;
            }
            // DisplayData calls ButtonShowHide, which relies on lblmode already being "Edit" (set
            // when the list tab was shown) for the Update button to appear.
            DisplayData();
            TabContainer1.ActiveTabIndex = 2;
        }
        if (e.CommandName == "deleterecord")
        {
            int rowindex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            txtTypeID.Text = GvSearchRecord.Rows[rowindex].Cells[0].Text;
            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }
            // Deletes by id only. After this the list reloads from page 1, whatever page was shown
            // before.
            FunctionClassObj.ExecuteCommand("delete from UserType_Master where id=" + FunctionClassObj.StringToInt(txtTypeID.Text));
            SearchRecords(1);
            Master.SuccessMessage("Record Deleted Successfully.");
        }
    }
    protected void Page_Changed(object sender, EventArgs e)
    {
        // The pager link carries its page number in CommandArgument. It is stored in lblcpage
        // before the rebind so that rptPager_ItemDataBound can mark that page active.
        int pageIndex = int.Parse((sender as LinkButton).CommandArgument);
        lblcpage.Text = pageIndex.ToString();
        SearchRecords(pageIndex);
    }
    /// <summary>
    /// Called for each pager item while PopulatePager binds; the item whose text equals lblcpage
    /// gets the "active" class.
    /// </summary>
    protected void rptPager_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        string pageno = ((LinkButton)e.Item.FindControl("lnkPage")).Text;
        if (pageno == lblcpage.Text)
        {
            ((HtmlGenericControl)e.Item.FindControl("p1")).Attributes.Add("class", "active");
        }
    }
    #endregion [SearchRecord_Methods]
    #region [Form Validation & ClearData]
    private void ButtonShowHide()
    {
        // The comparison ignores case, so "Edit" and "edit" both show Update.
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
    #endregion [Form Validation & ClearData]
    #region [Tabcontainer_Event]
    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        // Tab 2 is the add/edit form, tab 1 the rights grid, and any other tab the list. Going to
        // the list reloads the page in lblcpage and sets mode to Edit, ready for a row's edit
        // command.
        if (TabContainer1.ActiveTabIndex == 2)
        {
            ClearData();
            lblmode.Text = "New";
        }
        else if (TabContainer1.ActiveTabIndex == 1)
        {
            UserRights();
        }
        else
        {
            SearchRecords(Convert.ToInt32(lblcpage.Text));
            lblmode.Text = "Edit";
        }
        ButtonShowHide();
    }
    #endregion [Tabcontainer_Event]
    #region [DispayRecord_Methods]
    /// <summary>
    /// Loads the row for txtTypeID into the form. When no row matches (e.g. id "-1"), the fields
    /// keep their current values. Errors are shown as a message, not thrown.
    /// </summary>
    public override void DisplayData()
    {
        try
        {
            dtTemp = FunctionClassObj.GetData("select id,UserType from UserType_Master with(NoLock) where id=" + FunctionClassObj.StringToInt(txtTypeID.Text));
            if (dtTemp.Rows.Count > 0)
            {
                txtTypeID.Text = Convert.ToString(dtTemp.Rows[0]["id"]);
                txtUserType.Text = Convert.ToString(dtTemp.Rows[0]["UserType"]);
                ButtonShowHide();
            }
        }
        catch (Exception ex)
        {
            Master.ErrorMessage(ex.Message);
        }
    }
    //for User Right
    public void UserRights()
    {
        try
        {
            // The first half gives an all-'False' row for each form with a real URL that has no
            // rights row for this type. The second half returns stored rights for active forms,
            // with NULL turned into 0. Together they give one row per form, sorted by display
            // name.
            string str = "SELECT Form_Id,Menu_Name Form_Desc,'False' Form_Open,'False' Form_Update,'False' Form_Insert,'False' Form_Delete,'False' exportto_excel FROM Menu_master WHERE " +
            " Form_Id NOT IN (SELECT Form_Id FROM UserTypeRights WHERE UserType_Id='" + FunctionClassObj.StringToInt(txtTypeID.Text) + "') and form_url!='#' "
            + " UNION "
            + " SELECT m.Form_Id,m.Menu_Name Form_Desc,isnull(r.Form_Open,0)Form_Open,isnull(r.Form_Update,0)Form_Update,isnull(r.Form_Insert,0)Form_Insert, " +
            " isnull(r.Form_Delete,0)Form_Delete,isnull(r.exportto_excel,0)exportto_excel" +
            " FROM UserTypeRights r " +
            " JOIN Menu_master m ON r.Form_Id = m.Form_Id " +
            " WHERE  r.UserType_Id ='" + FunctionClassObj.StringToInt(txtTypeID.Text) + "' and m.isactive=1 ORDER BY Form_Desc";

            DataTable dt = new DataTable();
            // The same table is kept in Session for InserRight to read back later.
            Session["UserRights"] = dt = FunctionClassObj.GetData(str);

            if (dt.Rows.Count > 0)
            {
                GvUserPermission.DataSource = dt;
                GvUserPermission.DataBind();


                // A header "select all" box is ticked only when the count of True rows for this
                // type equals the total number of forms. For example, 12 forms and 12 Form_Open =
                // 'True' rows tick chkopenall, while 11 rows leave it clear.
                int rowcount = FunctionClassObj.ExecuteScalar("SELECT Count(Form_Id)  totalForm FROM Menu_master where form_url!='#'");

                int openys = FunctionClassObj.ExecuteScalar("SELECT Count(Form_Open) openRights FROM UserTypeRights WHERE Form_Open = 'True' and UserType_Id = '" + FunctionClassObj.StringToInt(txtTypeID.Text) + "'");
                if (rowcount == openys) { ((CheckBox)GvUserPermission.HeaderRow.FindControl("chkopenall")).Checked = true; }

                int insertRights = FunctionClassObj.ExecuteScalar("SELECT Count(Form_Insert) insertRights FROM UserTypeRights WHERE Form_Insert = 'True' AND UserType_Id = '" + FunctionClassObj.StringToInt(txtTypeID.Text) + "'");
                if (rowcount == insertRights) { ((CheckBox)GvUserPermission.HeaderRow.FindControl("chkinsertall")).Checked = true; }

                int UpdateRights = FunctionClassObj.ExecuteScalar("SELECT Count(Form_Update) updateRights FROM UserTypeRights WHERE Form_Update = 'True' AND UserType_Id = '" + FunctionClassObj.StringToInt(txtTypeID.Text) + "'");
                if (rowcount == UpdateRights) { ((CheckBox)GvUserPermission.HeaderRow.FindControl("chkupdateall")).Checked = true; }

                int DeleteRights = FunctionClassObj.ExecuteScalar("SELECT Count(Form_Delete) deleteRights FROM UserTypeRights WHERE Form_Delete = 'True' AND UserType_Id = '" + FunctionClassObj.StringToInt(txtTypeID.Text) + "'");
                if (rowcount == DeleteRights) { ((CheckBox)GvUserPermission.HeaderRow.FindControl("chkdeleteall")).Checked = true; }

                int exporttoExcelRights = FunctionClassObj.ExecuteScalar("SELECT Count(exportto_excel) exporttoExcelRights FROM UserTypeRights WHERE exportto_excel = 'True' AND UserType_Id = '" + FunctionClassObj.StringToInt(txtTypeID.Text) + "'");
                if (rowcount == exporttoExcelRights) { ((CheckBox)GvUserPermission.HeaderRow.FindControl("chkexporttoexcelall")).Checked = true; }
            }
        }
        catch (Exception ex)
        {
            Master.ErrorMessage(ex.Message);
        }
    }
    /// <summary>
    /// Rewrites this type's rights from the table in Session["UserRights"]. If UserRights has not
    /// stored one, the Rows access throws and the catch shows the message.
    /// </summary>
    private void InserRight()
    {
        try
        {
            FunctionClassObj.ExecuteCommand("DELETE UserTypeRights WHERE Type_ID = " + FunctionClassObj.StringToInt(txtTypeID.Text));
            dtSubTable = (DataTable)Session["UserRights"];
            for (int i = 0; i < dtSubTable.Rows.Count; i++)
            {
                FunctionClassObj.ExecuteCommand("INSERT INTO UserTypeRights" +
                "(Form_id,UserType_Id,Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel" +
                ")Values(" + dtSubTable.Rows[i]["Form_Id"] + "," + FunctionClassObj.StringToInt(txtTypeID.Text) + ",'" + dtSubTable.Rows[i]["Form_Open"] + "'," +
                "'" + dtSubTable.Rows[i]["Form_Insert"] + "'," +
                "'" + dtSubTable.Rows[i]["Form_Update"] + "'," +
                "'" + dtSubTable.Rows[i]["Form_Delete"] + "'," +
                "'" + dtSubTable.Rows[i]["exportto_excel"] + "')");
            }
        }
        catch (Exception ex)
        {
            Master.ErrorMessage(ex.Message);
        }
    }
    #endregion [DispayRecord_Methods]
    #region [Save_Methods]
    protected void btnsave_Click(object sender, EventArgs e)
    {
        // Checks the add right whatever the mode; SaveCheck then applies its own rules.
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        if (!SaveCheck())
        {
            return;
        }
        // The INSERT and SCOPE_IDENTITY run in one batch, so the scalar returned is the new row's
        // id. When it is not positive, no message is shown and the form is kept.
        int id = FunctionClassObj.ExecuteScalar("INSERT INTO UserType_Master(UserType,created_date,created_by)Values('"
         + txtUserType.Text.Trim().Replace("'", "''") + "',GETDATE(),"+Session["user_id"]+");SELECT SCOPE_IDENTITY()");
        if (id > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            ClearData();
        }
    }
    protected void btnupate_Click(object sender, EventArgs e)
    {
        // Because SaveCheck skips the add-right rule in Edit mode, only the edit right is needed
        // here.
        if (lblEditRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Edit Record.");
            return;
        }
        if (!SaveCheck())
        {
            return;
        }
        if (txtTypeID.Text != "")
        {
            // Shows success and clears the form only when at least one row changed, e.g. not when
            // the id matches no row.
            int rowsAffected = FunctionClassObj.ExecuteCommand("Update UserType_Master set UserType='" + txtUserType.Text.Trim().Replace("'", "''")
              + "' where id='" + FunctionClassObj.StringToInt(txtTypeID.Text) + "'");
            if (rowsAffected > 0)
            {
                Master.SuccessMessage("Record Saved Successfully.");
                ClearData();
            }
        }

    }
    protected void btnRightsUpdate_Click(object sender, EventArgs e)
    {
        if (lblEditRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Edit Record.");
            return;
        }
        // Every row is checked before any write, and the first row with insert, update, delete or
        // export ticked but open unticked aborts the save. Cell 1 supplies the form name for the
        // message.
        foreach (GridViewRow gr in GvUserPermission.Rows)
        {
            if (((((CheckBox)gr.FindControl("chkupdate")).Checked) || ((CheckBox)gr.FindControl("chkinsert")).Checked || ((CheckBox)gr.FindControl("chkdelete")).Checked ||
                ((CheckBox)gr.FindControl("chkexporttoexcel")).Checked)
                && !((CheckBox)gr.FindControl("chkopen")).Checked)
            {
                Master.ErrorMessage("Open rights are must for Insert/Update/Delete rights for <b>" + gr.Cells[1].Text + "</b>");
                return;
            }
        }

        // "-1" and "0" mean no type is selected, so nothing is deleted or written.
        if (txtTypeID.Text != "-1" && txtTypeID.Text != "0")
        {
            // Existing rights are removed first so that the following insert leaves exactly one
            // row per grid row.
            FunctionClassObj.ExecuteCommand("DELETE UserTypeRights WHERE UserType_Id=" + FunctionClassObj.StringToInt(txtTypeID.Text));
            string strQuery = "";
            foreach (GridViewRow gr in GvUserPermission.Rows)
            {
                if (strQuery == "")
                {
                    // Each grid row becomes one SELECT of literals joined by UNION ALL. Checked
                    // renders as 'True' or 'False', e.g. " SELECT 5,3,'True','False',...". The
                    // cells are read in the order open(2), insert(4), update(3), delete(5),
                    // export(6).
                    strQuery = " SELECT " + gr.Cells[0].Text + "," + FunctionClassObj.StringToInt(txtTypeID.Text) + ",'" + ((CheckBox)gr.Cells[2].FindControl("chkopen")).Checked + "','"
                                              + ((CheckBox)gr.Cells[4].FindControl("chkinsert")).Checked + "','" + ((CheckBox)gr.Cells[3].FindControl("chkupdate")).Checked + "'," +
                        "'" + ((CheckBox)gr.Cells[5].FindControl("chkdelete")).Checked + "'," +
                        "'" + ((CheckBox)gr.Cells[6].FindControl("chkexporttoexcel")).Checked + "'";
                }
                else
                {
                    strQuery = strQuery + " UNION ALL SELECT " + gr.Cells[0].Text + "," + FunctionClassObj.StringToInt(txtTypeID.Text) + ",'" + ((CheckBox)gr.Cells[2].FindControl("chkopen")).Checked + "','"
                                               + ((CheckBox)gr.Cells[4].FindControl("chkinsert")).Checked + "','" + ((CheckBox)gr.Cells[3].FindControl("chkupdate")).Checked + "'," +
                        "'" + ((CheckBox)gr.Cells[5].FindControl("chkdelete")).Checked + "'," +
                        "'" + ((CheckBox)gr.Cells[6].FindControl("chkexporttoexcel")).Checked + "'";
                }
            }
            if (strQuery != "")
            {
                // There is no column list, so the SELECT values are matched to UserTypeRights by
                // its column order.
                FunctionClassObj.ExecuteCommand("INSERT INTO UserTypeRights" + strQuery);
            }

            // Resets each user of this type: their Rights_Master rows are deleted and then
            // recopied from the type's new UserTypeRights rows, in one batch.
            FunctionClassObj.ExecuteCommand("delete  Rights_Master where User_Id in (select User_Id from User_master  where User_Type='" + FunctionClassObj.StringToInt(txtTypeID.Text) + "') " +
                " insert into Rights_Master(User_Id, Form_Id, Form_Delete, Form_Insert, Form_Open, Form_Update,exportto_excel)" +
               " select user_id, Form_Id, Form_Delete, Form_Insert, Form_Open, Form_Update,exportto_excel from User_master u join UserTypeRights r on u.User_Type = r.UserType_Id" +
               " where User_Type = '" + FunctionClassObj.StringToInt(txtTypeID.Text) + "'");
            Master.SuccessMessage("Record Saved Successfully.");
        }
    }
    #endregion
    protected void btnsearchrecord_Click(object sender, EventArgs e)
    {
        // A new search always starts from page 1.
        SearchRecords(1);
    }
}
