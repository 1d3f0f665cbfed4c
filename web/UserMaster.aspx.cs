/*
 * Drives a user administration page with a paged, filterable grid of users and an add/edit tab
 * with first, previous, next and last navigation. On the first request Page_Load loads the
 * caller's rights into hidden labels, fills the dropdowns according to the session user's id and
 * type, and runs the first search. SearchRecords saves its filter fragment, ordered variants of it
 * and the highest row number in ViewState. DisplayData, the navigation handlers and the Excel
 * export reuse those values, so a search has to run before them. txtUerId holds the current
 * record's id, and lblmode ("New" or "Edit") decides which save button shows and which navigation
 * links are enabled.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Text;

public partial class UserMaster : MyDataPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Dropdowns are bound only on the first request; later postbacks rely on view state to
        // keep their items and selections, and rebinding them would reset the chosen values.
        if (IsPostBack == false)
        {
            // The page's file name, its name without extension and the session user id are passed
            // with the four right labels by ref; every later permission check compares one of
            // these labels' text to "False".
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);
            // Session user id "1" gets unrestricted lists: every user type, and every non-agent
            // user as a possible manager.
            if (Convert.ToString(Session["user_id"]) == "1")
            {
                // Agent-type users and the id currently in txtUerId are left out of the manager
                // candidates; "order by 2" sorts by user_name.
                FunctionClassObj.BindDropDown(ref ddlmanager, "select user_id,user_name from user_Master UM join UserType_Master UTM on UM.user_type=UTM.id where usertype!='agent' AND UM.user_id!='" + txtUerId.Text + "' order by 2");
                FunctionClassObj.BindDropDown(ref ddlusertype, "select id,UserType from UserType_Master order by UserType");

            }
            else
            {
                // Any other caller can only assign themself as manager.
                FunctionClassObj.BindDropDown(ref ddlmanager, "select user_id,user_name from user_Master where user_Id='" + Convert.ToString(Session["user_id"]) + "'");

                // Each caller type can only create types below it: admin excludes admin, manager
                // excludes admin and manager, supervisor excludes all three. For any other type no
                // type query runs here.
                if (Convert.ToString(Session["user_type"]).ToLower() == "admin")
                {
                    FunctionClassObj.BindDropDown(ref ddlusertype, "select id,UserType from UserType_Master where usertype!='admin' order by UserType");
                }
                else if (Convert.ToString(Session["user_type"]).ToLower() == "manager")
                {
                    FunctionClassObj.BindDropDown(ref ddlusertype, "select id,UserType from UserType_Master where usertype not in('admin','manager') order by UserType");
                }
                else if (Convert.ToString(Session["user_type"]).ToLower() == "supervisor")
                {
                    FunctionClassObj.BindDropDown(ref ddlusertype, "select id,UserType from UserType_Master where usertype not in('admin','manager','supervisor') order by UserType");
                }
            }
            // Only shifts with isactive = 1 are listed, and a NULL isactive counts as inactive.
            // Style 108 gives hh:mi:ss and VARCHAR(5) keeps hh:mi, so an item reads like "Morning
            // (09:00 - 17:00)".
            FunctionClassObj.BindDropDown(ref DDLShift,"SELECT id,ShiftName+' ('+CONVERT(VARCHAR(5),TimeFrom,108)+' - '+CONVERT(VARCHAR(5),TimeTo,108)+')' FROM Shift_Master where ISNULL(isactive,0)=1 order by shiftname");
            // The page-size choices come from the comma-separated Paging value of the first
            // Company_Setup row; for example "10,25,50" yields three items, and the first one is
            // the size SearchRecords uses until the user picks another.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',').ToArray();
            ddlpagesize.DataBind();
            // This first search seeds ViewState["WhereCondition"], which DisplayData and the
            // navigation handlers call ToString on.
            SearchRecords(1);
            DispalyActions();
            DisplayQueue();

        }
        // Runs on every request, outside the first-load branch.
        Master.registerpostback(lnkexporttoexcel);
    }

    /// <summary>
    /// Turns txtUerId into a number for SQL: " 42 " gives "42", while "" or "abc" gives "-1". No
    /// user has id -1, so "-1" also marks a record that is not saved yet.
    /// </summary>
    string SqlUserId()
    {
        int userId;
        return int.TryParse(txtUerId.Text.Trim(), out userId) ? userId.ToString() : "-1";
    }

    bool SaveCheck()
    {
        // Blocks a new record when the add right is off; update mode passes this check.
        if (lblAddRight.Text == "False" && lblmode.Text == "New")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }
        if (txtname.Text.Trim() == "")
        {
            Master.ErrorMessage("Name is Required.");
            return false;
        }

        // Email is optional, but when it is filled in it must pass IsValidEmail.
        if (txtemail.Text.Trim() != "" && !FunctionClassObj.IsValidEmail(txtemail.Text.Trim()))
        {
            Master.ErrorMessage("Invalid Email.");
            return false;
        }
        if (txtusername.Text.Trim() == "")
        {
            Master.ErrorMessage("User Name is Required.");
            return false;
        }
        // Excluding the current id lets an edited user keep their own name. A new record compares
        // against id -1, so every existing user is checked. Single quotes are doubled to keep the
        // SQL literal intact.
        if (FunctionClassObj.ExecuteScalar("SELECT COUNT(1) from user_master where user_name='" + txtusername.Text.Trim().Replace("'", "''") + "' and user_id!=" + SqlUserId()) > 0)
        {
            Master.ErrorMessage("User Name is Already Exists.");
            return false;
        }
        // An edited user's password is not sent to the page; left empty, the stored one stays.
        if (txtpassword.Text.Trim() == "" && SqlUserId() == "-1")
        {
            Master.ErrorMessage("Password is Required.");
            return false;
        }
        // Index 0 is treated as no selection.
        if (ddlusertype.SelectedIndex <= 0)
        {
            Master.ErrorMessage("User Type is Required.");
            return false;
        }

        return true;
    }
    /// <summary>
    /// Builds the filtered user query, fetches one page with OFFSET/FETCH, binds the grid and
    /// pager, and fills the "showing X to Y of Z" spans. It also stores the filter, its ordered
    /// forms, the highest row number and the fetched rows in ViewState for the other handlers.
    /// </summary>
    void SearchRecords(int pageindex)
    {

        int rno;

        int endpageno;
        StringBuilder SQuery = new StringBuilder();
        StringBuilder WhereClause = new StringBuilder();
        // The grid never lists the session user or the 'admin' account. Session["user_id"] must be
        // set, because ToString on a null session value throws.
        SQuery.Append("select user_id,name,user_name,email,usertype user_type" +
           ",phoneno,active from user_master a with(NoLock) join UserType_Master b " +
           " on a.user_type=b.id where user_id!=" + Session["user_id"].ToString() + " AND user_name!='admin'");

        if (txtsearchusername.Text.Trim() != "")
        {
            // User name matches on a substring, while email and phone below must match exactly.
            WhereClause.Append(" and user_name like'%" + txtsearchusername.Text.Trim().Replace("'", "''") + "%'");
        }
        if (txtsearchemail.Text.Trim() != "")
        {
            WhereClause.Append(" and email='" + txtsearchemail.Text.Trim().Replace("'", "''") + "'");
        }
        if (txtsearchphone.Text.Trim() != "")
        {
            WhereClause.Append(" and Phoneno='" + txtsearchphone.Text.Trim().Replace("'", "''") + "'");
        }

        // Callers other than user "1" who have a non-empty Session["childs"] only see users whose
        // ids are in that list, which is inserted as is into an IN (...) clause.
        if (Convert.ToString(Session["user_id"]) != "1" && Session["childs"] != null && !string.IsNullOrEmpty(Convert.ToString(Session["childs"])))
        {
            WhereClause.Append(" and user_id in(" + Convert.ToString(Session["childs"]) + ")");
        }
        // Saved so that the row-number lookups, navigation and export apply the same filter as the
        // grid.
        ViewState["WhereCondition"] = WhereClause;
        SQuery.Append(WhereClause.ToString());
        // rno is the 1-based number of the first row on the page: page 3 with size 10 gives
        // (3-1)*10+1 = 21.
        rno = ((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue)) + 1;

        //Used for paging
        SQuery.Append(" order by user_name ");
        // First and last navigation take TOP 1 from these ascending and descending forms.
        ViewState["WhereOrderAsc"] = WhereClause + " order by user_name ";
        ViewState["WhereOrderDesc"] = WhereClause + " order by user_name desc";
        // With rno 21 this skips 20 rows and fetches the next page-size rows.
        SQuery.Append(" offset " + (rno - 1) + " rows " +
                    " fetch next " + ddlpagesize.SelectedValue + " rows only");

        //Used For edit, Delete, First Back, Back, First , Forward
        ViewState["MRno"] = FunctionClassObj.ExecuteScalarString("select MAX(Sno)Sno from " +
         " (select Row_Number() over(order by user_name)Sno,user_id from user_master a with(NoLock) join UserType_Master b " +
         " on a.user_type=b.id where user_name != 'admin'  " + ViewState["WhereCondition"].ToString() + " )t");


        // The fetched page is kept in ViewState so that sorting can re-sort these rows without
        // querying again.
        dtTemp = FunctionClassObj.GetData(SQuery.ToString());
        ViewState["sortingdata"] = dtTemp;
        if (dtTemp.Rows.Count > 0)
        {
            // After each search the first row on the page becomes the current record.
            txtUerId.Text = dtTemp.Rows[0]["user_id"].ToString();
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
            // The total count queries user_master without the join, and the WhereClause filters
            // use only user_master columns.
            int totalcount = FunctionClassObj.ExecuteScalar("select count(1) from user_master with(NoLock)" +
                                              " where user_name!='admin' " + WhereClause.ToString());
            base.PopulatePager(totalcount, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            // endpageno is the smaller of the page's last row number and the total: page 3, size
            // 10, total 25 gives 30 > 25, so 25.
            endpageno = (((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue))
                        + 1 + int.Parse(ddlpagesize.SelectedValue)) - 1 > totalcount ?
                        totalcount : (((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue))
                        + 1 + int.Parse(ddlpagesize.SelectedValue)) - 1;

            spanstartpage.InnerText = rno.ToString();
            spanendpage.InnerText = endpageno.ToString();
            spantotalentries.InnerText = totalcount.ToString();
        }
        else
        {
            // With no rows the pager is built for zero records and all three counters show "0".
            base.PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = spanendpage.InnerText = spantotalentries.InnerText = "0";
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();

        }


    }
    /// <summary>
    /// Resets the form for a new record. Setting txtUerId to "-1" makes SqlUserId treat the form as
    /// unsaved, and the password's value attribute is cleared along with its Text.
    /// </summary>
    public override void ClearData()
    {
        txtUerId.Text = "-1";

        txtname.Text = txtemail.Text = txtphoneno.Text = txtusername.Text = "";
        ddlusertype.SelectedIndex = 0;
        ddlmanager.SelectedIndex = 0;
        txtpassword.Text = string.Empty;
      
        txtsignature.Content=string.Empty;
        txtpassword.Attributes.Add("value", string.Empty);
        cbAssignUpperLevel.Checked = false;
        cbAutoAssign.Checked = false;
        ddlAction.SelectedIndex = 0;
        ddlQueue.SelectedIndex = 0;
        DDLShift.SelectedIndex = 0;
        User_Profile_Pic.ImageUrl = "~/UserProfile/default-user.png";
    }
    /// <summary>
    /// Loads the user in txtUerId into the form. It first looks up that user's row number within
    /// the last search filter (ViewState["Rno"]), which Back and Forward step from. Queue and
    /// action rights are preselected by a client script, because they are multi-value selections.
    /// </summary>
    public override void DisplayData()
    {
        //to get current row no of selected UserId
        ViewState["Rno"] = FunctionClassObj.ExecuteScalarString("select Sno from " +
        " (select Row_Number() over(order by user_name)Sno,user_id from user_master a with(NoLock) join UserType_Master b " +
        " on a.user_type=b.id where user_name != 'admin'  " + ViewState["WhereCondition"].ToString() + " )t " +
        " where user_id=" + SqlUserId() + "");

        // The stored password is decrypted in this query with DECRYPTBYPASSPHRASE, but the field
        // is emptied below.
        dtTemp = FunctionClassObj.GetData("select Shift_id,User_Profile,isnull(manager_id,0)manager_id,user_id,Assign_Upper_Level,name,user_name,email,user_type,phoneno,active" +
        ",CONVERT(varchar(100), DECRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER',password)) password,signature,AutoAssign from user_master with(NoLock) where user_id=" + SqlUserId());
        if (dtTemp.Rows.Count > 0)
        {
            txtname.Text = Convert.ToString(dtTemp.Rows[0]["name"]);
            txtemail.Text = Convert.ToString(dtTemp.Rows[0]["email"]);
            txtphoneno.Text = Convert.ToString(dtTemp.Rows[0]["phoneno"]);
            txtusername.Text = Convert.ToString(dtTemp.Rows[0]["user_name"]);
            txtpassword.Text = string.Empty;
            FunctionClassObj.SelectDropDown(ref ddlusertype, Convert.ToString(dtTemp.Rows[0]["user_type"]));
            FunctionClassObj.SelectDropDown(ref ddlmanager, Convert.ToString(dtTemp.Rows[0]["manager_id"]));
            // The active bit maps to the dropdown values "1" and "0".
            FunctionClassObj.SelectDropDown(ref ddlisactive, Convert.ToBoolean(dtTemp.Rows[0]["active"]) ? "1" : "0");
            // The signature is stored HTML-encoded by save and update, so it is decoded before it
            // goes back into the editor.
            txtsignature.Content = Server.HtmlDecode(Convert.ToString(dtTemp.Rows[0]["signature"]));
            cbAutoAssign.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["AutoAssign"]));
            cbAssignUpperLevel.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["Assign_Upper_Level"]));

            // One batch builds two comma lists with COALESCE concatenation, the viewable queue ids
            // and the viewable action ids; for example queues 3, 7 and 9 give "3,7,9". A list is
            // NULL when the user has no such rights.
            DataTable dtRights = FunctionClassObj.GetData(" declare @queue varchar(100),@action varchar(100) select @queue=COALESCE(@queue + ',', '') + CAST(queue_id AS VARCHAR(5)) from queuerights_master where user_id=" + Convert.ToString(dtTemp.Rows[0]["user_id"]) + " and queue_view=1 select @action=COALESCE(@action + ',', '') + CAST(action_id AS VARCHAR(5)) from actionrights_master where user_id=" + Convert.ToString(dtTemp.Rows[0]["user_id"]) + " and action_view=1 select @queue queue,@action action ");

            // An empty User_Profile falls back to the default picture.
            string strfile = dtTemp.Rows[0]["User_Profile"].ToString()==""? "default-user.png" : dtTemp.Rows[0]["User_Profile"].ToString();
            User_Profile_Pic.ImageUrl = "~/UserProfile/" + strfile;

            FunctionClassObj.SelectDropDown(ref DDLShift, Convert.ToString(dtTemp.Rows[0]["shift_id"]));

            ButtonShowHide();
            // jQuery's val with an array selects several options at once. A NULL list becomes ""
            // and then [""], which selects nothing. The selectors hard-code client ids built from
            // the container names, so renaming ContentPlaceHolder1, TabContainer1, TabPanelAdd,
            // ddlQueue or ddlAction stops the preselection.
            string JavaScript = "<script>var queue='" + dtRights.Rows[0]["queue"].ToString() + "'.split(','); $('#ContentPlaceHolder1_TabContainer1_TabPanelAdd_ddlQueue').val(queue); var action='" + dtRights.Rows[0]["action"].ToString() + "'.split(','); $('#ContentPlaceHolder1_TabContainer1_TabPanelAdd_ddlAction').val(action);</script>";
            
            // The key "script" is registered only once per request for this type, so a second
            // DisplayData in the same request would not add its script.
            System.Web.UI.ScriptManager.RegisterClientScriptBlock(Page, this.GetType(), "script", JavaScript, false);

        }
    }
    /// <summary>
    /// Shows the update button when lblmode is "edit" in any case; any other mode shows the save
    /// button.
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
    /// <summary>
    /// The page number arrives in CommandArgument. It is stored in lblcpage before the search so
    /// that rptPager_ItemDataBound can highlight that page and tab changes and deletes can return
    /// to it.
    /// </summary>
    protected void Page_Changed(Object sender, EventArgs e)
    {
        int pageindex = int.Parse((sender as LinkButton).CommandArgument);
        lblcpage.Text = pageindex.ToString();
        SearchRecords(pageindex);
    }
    /// <summary>
    /// Marks the pager item whose link text equals lblcpage as active.
    /// </summary>
    protected void rptPager_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        LinkButton lnkPage = (LinkButton)e.Item.FindControl("lnkPage");
        if (lnkPage.Text == lblcpage.Text)
        {
            HtmlGenericControl p1 = (HtmlGenericControl)e.Item.FindControl("p1");
            p1.Attributes.Add("class", "active");
        }
    }
    /// <summary>
    /// Unlike SaveCheck, this checks the add right whatever the mode is.
    /// </summary>
    protected void btnsave_Click(object sender, EventArgs e)
    {
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        if (SaveCheck() == false)
        {
            return;
        }
        // SCOPE_IDENTITY returns the new user's id into i. The manager value is inserted unquoted,
        // so it must be numeric.
        int i = FunctionClassObj.ExecuteScalar("INSERT INTO User_Master(name,email,phoneno,user_name,password,user_type,active" +
        ",created_date,created_by,signature,AutoAssign,manager_id)Values('" + txtname.Text.Trim().Replace("'", "''") +
        "','" + txtemail.Text.Trim().Replace("'", "''") + "','" + txtphoneno.Text.Trim().Replace("'", "''") +
        "','" + txtusername.Text.Trim().Replace("'", "''") +
        "', ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER','" + txtpassword.Text.Trim().Replace("'", "''") + "')" +
        ",'" + ddlusertype.SelectedValue + "','" + ddlisactive.SelectedValue + "',GETDATE()," + Session["user_id"] + ",'" + Server.HtmlEncode(txtsignature.Content) + "','" + cbAutoAssign.Checked.ToString() + "'," + ddlmanager.SelectedValue + ");SELECT SCOPE_IDENTITY()");

        // Agent users get InsertAgentRight called with the new id; this runs before the i > 0
        // check.
        if (ddlusertype.SelectedItem.Text.ToUpper() == "AGENT")
        {
            FunctionClassObj.ExecuteCommand("InsertAgentRight  " + i);
        }

        // A positive id counts as success and clears the form for the next entry.
        if (i > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            ClearData();
        }

    }
    /// <summary>
    /// Updates the user in txtUerId. A blank password writes "password=password", which keeps the
    /// stored value; otherwise the new one is encrypted.
    /// </summary>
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
        // A non-numeric id becomes -1 through SqlUserId and updates no rows.
        if (txtUerId.Text != "")
        {
            int i = FunctionClassObj.ExecuteCommand("Update User_Master set manager_id=" + ddlmanager.SelectedValue + ", name='" + txtname.Text.Trim().Replace("'", "''") +
            "',email='" + txtemail.Text.Trim().Replace("'", "''") + "',phoneno='" + txtphoneno.Text.Trim().Replace("'", "''") +
            "',user_name='" + txtusername.Text.Trim().Replace("'", "''") + "',password=" + (txtpassword.Text.Trim() == "" ? "password" : "ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER','" + txtpassword.Text.Trim().Replace("'", "''") + "')") +
            ",user_type='" + ddlusertype.SelectedValue + "',active='" + ddlisactive.SelectedValue +
            "',modified_by=" + Session["user_id"] + ",modified_date=GETDATE(),signature='" + Server.HtmlEncode(txtsignature.Content)
             + "',AutoAssign='" + cbAutoAssign.Checked.ToString() + "'" +
            " where user_id=" + SqlUserId());


            // i is taken as the number of rows changed; zero shows no message.
            if (i > 0)
            {
                Master.SuccessMessage("Record Updated Successfully.");
            }
        }
    }
    protected void btnsearchrecord_Click(object sender, EventArgs e)
    {
        SearchRecords(1);
    }
    /// <summary>
    /// The user id is read from the text of the row's first cell, so the grid's first column must
    /// be user_id.
    /// </summary>
    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "editrecord")
        {
            //Get the Selected Row
            int rowindex = (((LinkButton)e.CommandSource).NamingContainer as GridViewRow).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[rowindex].Cells[0].Text;
            if (lblEditRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Edit Record.");
                return;
            }
            DisplayData();
            TabContainer1.ActiveTabIndex = 1;
        }
        // Removes the user and then that user's Rights_Master rows, and reloads page 1.
        if (e.CommandName == "deleterecord")
        {

            //Get the Selected Row
            int rowindex = (((LinkButton)e.CommandSource).NamingContainer as GridViewRow).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[rowindex].Cells[0].Text;
            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }

            FunctionClassObj.ExecuteCommand("delete from user_master where user_id=" + SqlUserId());
            FunctionClassObj.ExecuteCommand("delete from Rights_Master where user_id=" + SqlUserId());

            SearchRecords(1);
            Master.SuccessMessage("Record Deleted Successfully.");
        }
        // Runs after every command and uses whatever lblmode already holds.
        EnableDisableFunctionList();
    }

    /// <summary>
    /// Tab 1 is the entry tab. Entering it starts a new record and remembers the previous id in
    /// txtLastId so that Cancel can return to it. Leaving it reloads the current grid page and
    /// switches to Edit.
    /// </summary>
    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        if (TabContainer1.ActiveTabIndex == 1)
        {
            //Add New
            txtLastId.Text = txtUerId.Text;
            ClearData();
            lblmode.Text = "New";
            EnableDisableFunctionList();

        }
        else
        {
            // lblcpage must hold an integer here; Convert.ToInt32 throws a FormatException on "".
            SearchRecords(Convert.ToInt32(lblcpage.Text));
            lblmode.Text = "Edit";

        }
        ButtonShowHide();
    }
    /// <summary>
    /// Just rebinds the action list.
    /// </summary>
    protected void ddlUserAction_SelectedIndexChanged(object sender, EventArgs e)
    {
        DispalyActions();
    }

    /// <summary>
    /// Lists every action sorted by name; DisplayQueue does the same for queues.
    /// </summary>
    private void DispalyActions()
    {
        string sqlstr = "";

        sqlstr = " SELECT action_id,name actionview FROM Action_master";
        sqlstr = sqlstr + " ORDER BY name";

        FunctionClassObj.BindDropDown(ref ddlAction, sqlstr);

    }
    private void DisplayQueue()
    {
        string sqlstr = "";
        sqlstr = " SELECT queue_id,name queueview FROM queue_master";
        sqlstr = sqlstr + " ORDER BY name";

        FunctionClassObj.BindDropDown(ref ddlQueue, sqlstr);

    }
    /// <summary>
    /// Exports all rows that match the last search's filter, not just the current page. The query
    /// has no join, so user_type comes out as the type id.
    /// </summary>
    protected void lnkexporttoexcel_Click(object sender, EventArgs e)
    {
        if (lblExportToExcel.Text == "False")
        {
            Master.ErrorMessage("Access Denied.");
            return;
        }
        GridView GridView1 = new GridView();
        GridView1.DataSource = FunctionClassObj.GetData("select name,user_name,email,user_type,phoneno,active from user_master where user_name!='admin' " + Convert.ToString(ViewState["WhereCondition"]));
        GridView1.DataBind();
        ExportData(GridView1, "AllUsers.xls", "Excel");
    }
    /// <summary>
    /// Going back to page 1 avoids asking for a page that the new size no longer has.
    /// </summary>
    protected void ddlpagesize_SelectedIndexChanged(object sender, EventArgs e)
    {
        lblcpage.Text = "1";
        SearchRecords(1);

    }

    //For sorting
    protected void GvSearchRecord_RowCreated(object sender, GridViewRowEventArgs e)
    {
        // Runs only for the header row, and only when both sort attributes are set. It adds an up
        // or down arrow image after the header link whose CommandArgument equals the current sort
        // field.
        if (GvSearchRecord.Attributes["CurrentSortField"] != null && GvSearchRecord.Attributes["CurrentSortDirection"] != null &&
            e.Row.RowType == DataControlRowType.Header)
        {
            foreach (TableCell tableCell in e.Row.Cells)
            {
                if (tableCell.HasControls())
                {
                    LinkButton dataControl = null;
                    if (tableCell.Controls[0] is LinkButton)
                    {
                        dataControl = (LinkButton)tableCell.Controls[0];
                    }


                    if (dataControl != null && this.GvSearchRecord.Attributes["CurrentSortField"] == dataControl.CommandArgument)
                    {
                        Image image = new Image();
                        if (this.GvSearchRecord.Attributes["CurrentSortDirection"] == "ASC")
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
    /// <summary>
    /// Sorts only the rows fetched for the current page, taken from ViewState["sortingdata"]; other
    /// pages are not included.
    /// </summary>
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        SortDirection sortOrder = SortDirection.Ascending;
        string field = string.Empty;
        //Common Grid View Sorting 
        base.SortGridview(((GridView)sender), e, ref sortOrder, ref field);

        //Bind Latest Record for Grid
        string sortdirection = sortOrder == SortDirection.Ascending ? "ASC" : "DESC";
        DataView dv = new DataView((DataTable)ViewState["sortingdata"]);
        dv.Sort = e.SortExpression + " " + sortdirection;
        GvSearchRecord.DataSource = dv;
        GvSearchRecord.DataBind();

    }
    #region Record Navigation
    /// <summary>
    /// Starts a new record in place and keeps the shown id so that Cancel can reload it.
    /// </summary>
    protected void lbtnNew_Click(object sender, EventArgs e)
    {
        txtLastId.Text = txtUerId.Text;
        ClearData();
        lblmode.Text = "New";
        EnableDisableFunctionList();
    }
    /// <summary>
    /// Reloads the remembered record. If txtLastId holds "-1", SqlUserId finds no user and the form
    /// is not filled.
    /// </summary>
    protected void lbtnCancel_Click(object sender, EventArgs e)
    {
        txtUerId.Text = txtLastId.Text;
        DisplayData();
        lblmode.Text = "Edit";
        EnableDisableFunctionList();
    }
    /// <summary>
    /// Deletes the current record, then reloads the page number held in lblcpage.
    /// </summary>
    protected void lbtnDelete_Click(object sender, EventArgs e)
    {
        if (lblDelRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Delete Record.");
            return;
        }
        FunctionClassObj.ExecuteCommand("delete from user_master where user_id=" + SqlUserId());
        FunctionClassObj.ExecuteCommand("delete from Rights_Master where user_id=" + SqlUserId());
        Master.SuccessMessage("Record Deleted Successfully.");
        SearchRecords(Convert.ToInt32(lblcpage.Text));
    }

    /// <summary>
    /// Loads the first user in user_name order under the saved filter, then disables the links that
    /// would move back further.
    /// </summary>
    protected void lbtnFBack_Click(object sender, EventArgs e)
    {
        string sqlstr = "select top 1 user_id from user_master a with(NoLock) join UserType_Master b " +
        " on a.user_type=b.id where user_name!='admin'" + ViewState["WhereOrderAsc"].ToString();
        txtUerId.Text = FunctionClassObj.ExecuteScalarString(sqlstr);
        DisplayData();
        lblmode.Text = "Edit";
        EnableDisableFunctionList();
        lbtnFBack.Enabled = false;
        lbtnBack.Enabled = false;
    }
    /// <summary>
    /// Rno comes from the last DisplayData. At row 1 the back links are disabled and nothing loads;
    /// otherwise row rno-1 is read with the same ROW_NUMBER ordering.
    /// </summary>
    protected void lbtnBack_Click(object sender, EventArgs e)
    {
        int rno = Convert.ToInt32(ViewState["Rno"]);
        if (rno == 1)
        {
            EnableDisableFunctionList();
            lbtnBack.Enabled = false;
            lbtnFBack.Enabled = false;
            return;
        }
        string sqlstr = "select user_id from (select Row_Number() over(order by user_name)Sno,user_id "+
        "from user_master a with(NoLock) join UserType_Master b  on a.user_type=b.id where user_name != 'admin'  " 
        + ViewState["WhereCondition"].ToString() + " )t where Sno=" + (rno - 1) + "";

        txtUerId.Text = FunctionClassObj.ExecuteScalarString(sqlstr);
        DisplayData();
        lblmode.Text = "Edit";
        EnableDisableFunctionList();

    }
    /// <summary>
    /// MRno is the highest row number stored by the last search; reaching it disables the forward
    /// links.
    /// </summary>
    protected void lbtnFor_Click(object sender, EventArgs e)
    {
        int rno = Convert.ToInt32(ViewState["Rno"]);
        int Mrno = Convert.ToInt32(ViewState["MRno"]);
        if (rno == Mrno)
        {
            EnableDisableFunctionList();
            lbtnFor.Enabled = false;
            lbtnFFor.Enabled = false;
            return;

        }
        string sqlstr = "select user_id from (select Row_Number() over(order by user_name)Sno,user_id from "+
        " user_master a with(NoLock) join UserType_Master b  on a.user_type=b.id where user_name != 'admin'  " 
        + ViewState["WhereCondition"].ToString() + " )t where Sno=" + (rno + 1) + "";
        txtUerId.Text = FunctionClassObj.ExecuteScalarString(sqlstr);
        DisplayData();
        lblmode.Text = "Edit";
        EnableDisableFunctionList();
    }
    /// <summary>
    /// The descending filter's TOP 1 gives the last user by user_name.
    /// </summary>
    protected void lbtnFFor_Click(object sender, EventArgs e)
    {
        string sqlstr = "select top 1 user_id from "+
                        "user_master a with(NoLock) join UserType_Master b  on a.user_type=b.id "+
                        "where user_name!='admin'" + ViewState["WhereOrderDesc"].ToString();
        txtUerId.Text = FunctionClassObj.ExecuteScalarString(sqlstr);
        DisplayData();
        lblmode.Text = "Edit";
        EnableDisableFunctionList();
        lbtnFFor.Enabled = false;
        lbtnFor.Enabled = false;
    }

    /// <summary>
    /// In New mode only Cancel is enabled. In every other mode all links are enabled, and the
    /// navigation handlers then disable the ones at either end.
    /// </summary>
    void EnableDisableFunctionList()
    {
        if (lblmode.Text == "New")
        {
            lbtnNew.Enabled = false;
            lbtnCancel.Enabled = true;
            lbtnDelete.Enabled = false;
            lbtnFBack.Enabled = false;
            lbtnBack.Enabled = false;
            lbtnFor.Enabled = false;
            lbtnFFor.Enabled = false;
        }
        else
        {
            lbtnNew.Enabled = true;
            lbtnCancel.Enabled = false;
            lbtnDelete.Enabled = true;
            lbtnFBack.Enabled = true;
            lbtnBack.Enabled = true;
            lbtnFor.Enabled = true;
            lbtnFFor.Enabled = true;
        }
    }
    #endregion
}
