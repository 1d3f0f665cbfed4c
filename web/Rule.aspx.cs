/*
 * Lists, searches, pages, sorts, exports, adds, edits and deletes rules held in rule_master, each
 * with child rows in rule_conditions and rule_actions. The id of the rule being edited lives in
 * txtUerId, with -1 for a new one, and lblmode decides whether the save or the update button
 * shows. The condition and action grids are backed by DataTables kept in ViewState. Each grid
 * event copies the grid's inputs back into its table, changes the table, stores it again and
 * rebinds, so unsaved edits survive postbacks. Saving writes the parent row first and then
 * replaces every child row for that id.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Data;
using System.Text;

/// <summary>
/// Uses TableName, TableOrderBy, dtTemp, dtSubTable, FunctionClassObj, FillGrid, the
/// UpdateDtWithGridView helpers, PopulatePager, SortGridview and ExportData from MyDataPage, and
/// overrides its ClearData and DisplayData.
/// </summary>
public class Rule : MyDataPage
{
    protected TextBox txtsearchrulename;
    protected Button btnsearchrecord;
    protected LinkButton lnkexporttoexcel;
    protected DropDownList ddlpagesize;
    protected GridView GvSearchRecord;
    protected HtmlGenericControl spanstartpage;
    protected HtmlGenericControl spanendpage;
    protected HtmlGenericControl spantotalentries;
    protected Repeater rptPager;
    protected Label lblcpage;
    protected AjaxControlToolkit.TabPanel TabPanelList;
    protected TextBox txtrulename;
    protected RadioButton rdbmatchanyofthebelow;
    protected RadioButton rdbmatchallofthebelow;
    protected TextBox txtorderno;
    protected GridView Gvconditions;
    protected LinkButton lnkaddnewrowconditions;
    protected GridView GvActions;
    protected LinkButton lnkactionsaddnewrow;
    protected Button btnsave;
    protected Button btnupate;
    protected AjaxControlToolkit.TabPanel TabPanel1;
    protected AjaxControlToolkit.TabContainer TabContainer1;
    protected UpdatePanel updatpannel1;
    protected TextBox txtUerId;
    protected Label lblmode;
    protected Label lblAddRight;
    protected Label lblDelRight;
    protected Label lblEditRight;
    protected Label lblExportToExcel;
    protected UpdateProgress UpdateProgress2;

    /// <summary>
    /// Hides the inherited Master with a cast to MasterPage, so registerpostback, SuccessMessage
    /// and ErrorMessage can be called on it.
    /// </summary>
    public new MasterPage Master
    {
        get
        {
            return (MasterPage)base.Master;
        }
    }

    /// <summary>
    /// TableName and TableOrderBy are set on every request before any event handler runs, because
    /// search, save, delete and export all build their SQL from them.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        TableName = "rule_master";
        TableOrderBy = "order_no";
        if (!IsPostBack)
        {
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);
            // The first Company_Setup row holds the page sizes as one comma-separated string; a
            // value of "10,25,50" gives three dropdown items.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',');
            ddlpagesize.DataBind();
            SearchRecords(1);
        }
        // Runs on every request, not only the first, so the export link is registered on each
        // postback too.
        Master.registerpostback(lnkexporttoexcel);
    }
    #region for Conditions 

    /// <summary>
    /// Loads the conditions of the rule in txtUerId into ViewState and the grid. An id with no rows
    /// still yields a table with the three columns that the add, remove and save code index by
    /// name.
    /// </summary>
    private void conditions()
    {
        ViewState["conditions"] = dtTemp = FunctionClassObj.GetData("select evaluate_on,operator,evaluate_value from rule_conditions where rule_id=" + FunctionClassObj.StringToInt(txtUerId.Text));
        FillGrid(ref Gvconditions, dtTemp);
    }

    protected void lnkaddnewrowconditions_Click(object sender, EventArgs e)
    {
        // The grid is copied into the table before the new row is added, so values typed since the
        // last bind are kept. Conditions use UpdateDtWithGridView1, actions use
        // UpdateDtWithGridView.
        dtTemp = (DataTable)ViewState["conditions"];
        UpdateDtWithGridView1(Gvconditions, dtTemp);
        // The new row has DBNull in every column and shows as a blank line once the grid is
        // rebound.
        DataRow dr = dtTemp.NewRow();
        dtTemp.Rows.Add(dr);
        ViewState["conditions"] = dtTemp;
        FillGrid(ref Gvconditions, dtTemp);
    }

    protected void Gvconditions_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "removerow")
        {
            // Grid rows and table rows are in the same order after the sync below, so the clicked
            // row's RowIndex is also the index of its table row.
            GridViewRow gvrow = (GridViewRow)((LinkButton)e.CommandSource).NamingContainer;
            int RowIndex = gvrow.RowIndex;
            dtTemp = (DataTable)ViewState["conditions"];
            UpdateDtWithGridView1(Gvconditions, dtTemp);
            dtTemp.Rows.RemoveAt(RowIndex);
            // Marks the remaining rows unchanged before the table goes back into ViewState.
            dtTemp.AcceptChanges();
            ViewState["conditions"] = dtTemp;
            FillGrid(ref Gvconditions, dtTemp);
        }
    }
    /// <summary>
    /// Syncs the grid into the table, deletes every stored condition of the rule and reinserts all
    /// current rows with one INSERT ... SELECT ... UNION ALL SELECT statement. Values go in by
    /// position, so they must match the column order of rule_conditions. With two rows for rule 5
    /// the tail reads SELECT 5,'a','b','c' UNION ALL SELECT 5,'d','e','f'. An empty table still
    /// runs the delete, which clears all conditions, and then shows no message.
    /// </summary>
    private void SaveConditions()
    {

        dtTemp = (DataTable)ViewState["conditions"];
        UpdateDtWithGridView1(Gvconditions, dtTemp);
        ViewState["conditions"] = dtTemp;
        FillGrid(ref Gvconditions, dtTemp);

        // Runs before the rows are read, so an emptied grid removes every condition of the rule.
        FunctionClassObj.ExecuteCommand("DELETE rule_conditions  WHERE rule_id= " + FunctionClassObj.StringToInt(txtUerId.Text));

        dtSubTable = (DataTable)ViewState["conditions"];
        if (dtSubTable.Rows.Count > 0)
        {
            string Query = "";
            for (int i = 0; i < dtSubTable.Rows.Count; i++)
            {
                if (Query == "")
                {
                    // Single quotes are doubled so each value stays inside its SQL string literal;
                    // Convert.ToString turns a DBNull cell into an empty string.
                    Query = " SELECT " + FunctionClassObj.StringToInt(txtUerId.Text) + ",'" + Convert.ToString(dtSubTable.Rows[i]["evaluate_on"]).Replace("'", "''") + "','" + Convert.ToString(dtSubTable.Rows[i]["operator"]).Replace("'", "''") + "','" + Convert.ToString(dtSubTable.Rows[i]["evaluate_value"]).Replace("'", "''") + "'";
                }
                else
                {
                    Query += " UNION ALL SELECT " + FunctionClassObj.StringToInt(txtUerId.Text) + ",'" + Convert.ToString(dtSubTable.Rows[i]["evaluate_on"]).Replace("'", "''") + "','" + Convert.ToString(dtSubTable.Rows[i]["operator"]).Replace("'", "''") + "','" + Convert.ToString(dtSubTable.Rows[i]["evaluate_value"]).Replace("'", "''") + "'";
                }
            }
            if (Query != "")
            {
                FunctionClassObj.ExecuteCommand("INSERT INTO rule_conditions "
                    + Query + "");
            }
            // The success message comes from here, and only when the rule has at least one
            // condition.
            Master.SuccessMessage("Record Saved Successfully.");

        }
    }


    #endregion


    #region for Actions
    /// <summary>
    /// Same as conditions() for actions. Stores the table in ViewState before FillGrid binds,
    /// because GvActions_RowDataBound reads the stored table by row index.
    /// </summary>
    private void actions()
    {
        ViewState["actions"] = dtTemp = FunctionClassObj.GetData("select action_name,action_value from rule_actions where rule_id=" + FunctionClassObj.StringToInt(txtUerId.Text));
        FillGrid(ref GvActions, dtTemp);
    }

    protected void lnkactionsaddnewrow_Click(object sender, EventArgs e)
    {
        dtTemp = (DataTable)ViewState["actions"];
        // Actions sync through UpdateDtWithGridView, not the ...1 variant that conditions use.
        UpdateDtWithGridView(GvActions, dtTemp);
        DataRow dr = dtTemp.NewRow();
        dtTemp.Rows.Add(dr);
        ViewState["actions"] = dtTemp;
        FillGrid(ref GvActions, dtTemp);
    }

    protected void GvActions_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "removerow")
        {
            GridViewRow gvrow = (GridViewRow)((LinkButton)e.CommandSource).NamingContainer;
            int RowIndex = gvrow.RowIndex;
            dtTemp = (DataTable)ViewState["actions"];
            UpdateDtWithGridView(GvActions, dtTemp);
            dtTemp.Rows.RemoveAt(RowIndex);
            dtTemp.AcceptChanges();
            ViewState["actions"] = dtTemp;
            FillGrid(ref GvActions, dtTemp);
        }
    }
    /// <summary>
    /// For each data row, fills the action_value list from the query chosen by that row's
    /// action_name and then restores the saved value. It reads the ViewState table, so every caller
    /// must store the table before binding. If the action has no query, the value list is left as
    /// it is.
    /// </summary>
    protected void GvActions_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        dtTemp = (DataTable)ViewState["actions"];
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DropDownList ddl = (DropDownList)e.Row.FindControl("action_value");
            DropDownList ddlactions = (DropDownList)e.Row.FindControl("action_name");
            string strs = GetActionQuery(ddlactions.SelectedValue);

            if (ddl != null && strs != "")
            {
                FunctionClassObj.BindDropDown(ref ddl, strs);
                // The saved value has to be one of the values just bound, or the dropdown rejects
                // it during binding.
                ddl.SelectedValue = dtTemp.Rows[e.Row.RowIndex]["action_value"].ToString();
            }
        }
    }

    /// <summary>
    /// Rebinds only the value list of the row whose action changed, dropping its earlier choice.
    /// The ViewState table isn't touched; the next grid sync picks up the new selection.
    /// </summary>
    protected void action_name_SelectedIndexChanged(object sender, EventArgs e)
    {
        DropDownList ddlactions = (DropDownList)sender;
        string actionname = ddlactions.SelectedValue;

        GridViewRow gvrow = (GridViewRow)ddlactions.NamingContainer;
        DropDownList ddl = (DropDownList)gvrow.FindControl("action_value");
        string strs = GetActionQuery(actionname);

        if (ddl != null && strs != "")
        {
            FunctionClassObj.BindDropDown(ref ddl, strs);
        }
    }
    /// <summary>
    /// Maps an action name, compared in lower case, to a two-column query for its value list. "Set
    /// Status As" and "set status as" give the same query, and any unknown name gives "", which
    /// callers treat as no list.
    /// </summary>
    private string GetActionQuery(string actionname)
    {
        string strs = "";
        switch (actionname.ToLower())
        {
            case "set priority as":
                strs = "select priority_id,name from priority_master order by order_no";
                break;
            case "set sub category as":
                strs = "select subcategory_id,name from subcategory_master order by 2";
                break;
            case "set status as":
                strs = "select status_id,status from status_master order by 2 ";
                break;
            case "assigned to agent":
                strs = "select user_id,user_name,user_type from user_master a join UserType_Master b on a.user_type=b.id where b.UserType='agent' order by 2 ";
                break;
            case "move to junk":
                // Fixed Yes/No list with "1" and "0" as values, used for both this case and the
                // next.
                strs = "select '1' col1,'Yes' col2 union all select '0' col1,'No' col2";
                break;
            case "delete ticket":
                strs = "select '1' col1,'Yes' col2 union all select '0' col1,'No' col2";
                break;
        }
        return strs;
    }


    /// <summary>
    /// Same delete-then-insert scheme as SaveConditions, for action_name and action_value in that
    /// column order; the message again appears only when there is at least one row.
    /// </summary>
    private void SaveActions()
    {

        dtTemp = (DataTable)ViewState["actions"];
        UpdateDtWithGridView(GvActions, dtTemp);
        ViewState["actions"] = dtTemp;
        FillGrid(ref GvActions, dtTemp);

        FunctionClassObj.ExecuteCommand("DELETE rule_actions  WHERE rule_id= " + FunctionClassObj.StringToInt(txtUerId.Text));

        dtSubTable = (DataTable)ViewState["actions"];
        if (dtSubTable.Rows.Count > 0)
        {
            string Query = "";
            for (int i = 0; i < dtSubTable.Rows.Count; i++)
            {
                if (Query == "")
                {
                    Query = " SELECT " + FunctionClassObj.StringToInt(txtUerId.Text) + ",'" + Convert.ToString(dtSubTable.Rows[i]["action_name"]).Replace("'", "''") + "','" + Convert.ToString(dtSubTable.Rows[i]["action_value"]).Replace("'", "''") + "'";
                }
                else
                {
                    Query += " UNION ALL SELECT " + FunctionClassObj.StringToInt(txtUerId.Text) + ",'" + Convert.ToString(dtSubTable.Rows[i]["action_name"]).Replace("'", "''") + "','" + Convert.ToString(dtSubTable.Rows[i]["action_value"]).Replace("'", "''") + "'";
                }
            }
            if (Query != "")
            {
                FunctionClassObj.ExecuteCommand("INSERT INTO rule_actions "
                    + Query + "");
            }
            Master.SuccessMessage("Record Saved Successfully.");

        }
    }

    #endregion
    /// <summary>
    /// Resets the form for a new rule. Setting the id to -1 before conditions() and actions() makes
    /// both grids load by that id, and the buttons switch to save mode directly, whatever lblmode
    /// says.
    /// </summary>
    public override void ClearData()
    {
        txtUerId.Text = "-1";
        txtrulename.Text = txtorderno.Text = "";
        rdbmatchallofthebelow.Checked = true;
        conditions();
        actions();
        btnupate.Attributes.CssStyle.Add("display", "none");
        btnsave.Attributes.CssStyle.Add("display", "block");
    }
    /// <summary>
    /// Loads the rule whose id is in txtUerId into the form and reloads both grids. If no row is
    /// found, nothing changes, including the grids and the buttons.
    /// </summary>
    public override void DisplayData()
    {
        dtTemp = FunctionClassObj.GetData("select rule_name,match_any_condition,match_all_condition,order_no  from " + TableName
                     + " with(NoLock) where rule_id=" + FunctionClassObj.StringToInt(txtUerId.Text));
        if (dtTemp.Rows.Count > 0)
        {
            txtrulename.Text = Convert.ToString(dtTemp.Rows[0]["rule_name"]);
            txtorderno.Text = Convert.ToString(dtTemp.Rows[0]["order_no"]);

            // Both flags are read on their own, so the radio buttons show whatever pair was
            // stored.
            rdbmatchanyofthebelow.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["match_any_condition"]));
            rdbmatchallofthebelow.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["match_all_condition"]));
            ButtonShowHide();

            conditions();
            actions();

        }
    }
    /// <summary>
    /// Only a mode of "edit", in any case, shows the update button; "New" or any other text shows
    /// save. The buttons are hidden only through CSS display.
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

    #region for Search
    /// <summary>
    /// Builds one page of rule_master rows, with an optional rule-name filter, using OFFSET/FETCH.
    /// It fills the grid, the pager and the "start to end of total" spans. The filter text is kept
    /// in ViewState so export uses the same rows.
    /// </summary>
    void SearchRecords(int pageindex)
    {
        int strat, end;
        StringBuilder strsql = new StringBuilder();
        StringBuilder strwhere = new StringBuilder();
        strsql.Append("select rule_id,rule_name,order_no from " + TableName
            + " where 1=1");


        #region For Search
        if (txtsearchrulename.Text.Trim() != "")
        {
            strwhere.Append(" and rule_name like'%" + txtsearchrulename.Text.Trim().Replace("'", "''") + "%'");
        }

        ViewState["WhereCondition"] = strwhere;

        #endregion

        #region for Paging
        strsql.Append(strwhere.ToString());
        // Works out the first row number of the page: page 3 with size 10 gives (3-1)*10+1 = 21,
        // and the OFFSET below is 20.
        int endrow = (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1;
        strat = endrow;
        // SQL Server allows OFFSET/FETCH only after an ORDER BY, which is why order_no from
        // TableOrderBy is always appended.
        strsql.Append(" order by " + TableOrderBy + " offset " + (endrow - 1) + " rows fetch next " + ddlpagesize.SelectedValue + " rows only");
        #endregion

        dtTemp = FunctionClassObj.GetData(strsql.ToString());
        // Holds only the current page, so grid sorting reorders that page alone.
        ViewState["sortingdata"] = dtTemp;
        if (dtTemp.Rows.Count > 0)
        {
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
            // Counts with the same filter but without paging, to get the total for the pager and
            // the spans.
            int totalrows = FunctionClassObj.ExecuteScalar("select count(1) from " + TableName + " where 1=1 "
               + strwhere.ToString());

            base.PopulatePager(totalrows, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            // The last row number is the page's last slot capped at the total: with 25 rows, page
            // 3 and size 10, 21+10-1 = 30 is more than 25, so end is 25.
            end = ((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1) + int.Parse(ddlpagesize.SelectedValue) - 1 > totalrows ? totalrows : (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1;

            spanstartpage.InnerText = strat.ToString();
            spanendpage.InnerText = end.ToString();
            spantotalentries.InnerText = totalrows.ToString();
        }
        else
        {
            // With no rows the pager is built for zero records, all three spans show 0 and the
            // grid is still bound to the empty table.
            base.PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = spanendpage.InnerText = spantotalentries.InnerText = "0";
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
        }

    }
    #endregion

    /// <summary>
    /// Runs the checks in order and stops at the first failure, showing its message. The add right
    /// is checked only when the mode is exactly "New". The grid rows are read directly, not the
    /// ViewState tables. The duplicate check gets two name filters, and the second excludes the
    /// current id so a rule can keep its own name.
    /// </summary>
    private bool SaveCheck()
    {

        if (lblAddRight.Text == "False" && lblmode.Text == "New")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }

        if (txtrulename.Text.Trim() == "")
        {
            Master.ErrorMessage("Rule Name is Required.");
            return false;
        }
        foreach (GridViewRow gvrow in Gvconditions.Rows)
        {
            DropDownList ddlevaluateon = (DropDownList)gvrow.FindControl("evaluate_on");
            if (ddlevaluateon.SelectedValue == "")
            {
                Master.ErrorMessage("Evaluate on is Required.");
                ddlevaluateon.Focus();
                return false;
            }
            DropDownList ddloperator = (DropDownList)gvrow.FindControl("operator");
            if (ddloperator.SelectedValue == "")
            {
                Master.ErrorMessage("Operator is Required.");
                ddloperator.Focus();
                return false;
            }
            TextBox txtevaluatevalue = (TextBox)gvrow.FindControl("evaluate_value");
            if (txtevaluatevalue.Text.Trim() == "")
            {
                Master.ErrorMessage("Evaluate Value is Required.");
                txtevaluatevalue.Focus();
                return false;
            }
        }

        foreach (GridViewRow gvrow in GvActions.Rows)
        {
            DropDownList ddlactionname = (DropDownList)gvrow.FindControl("action_name");
            if (ddlactionname.SelectedValue == "")
            {
                Master.ErrorMessage("Action Name is Required.");
                return false;
            }
            DropDownList ddlactionvalue = (DropDownList)gvrow.FindControl("action_value");
            // For action values, a value of "0" counts as nothing chosen.
            if (ddlactionvalue.SelectedValue == "0")
            {
                Master.ErrorMessage("Action Value is Required.");
                return false;
            }
        }

        if (FunctionClassObj.IfExits(btnupate, btnsave, TableName, "rule_name ='" + txtrulename.Text.Trim().Replace("'", "''") + "' "
            , "rule_name ='" + txtrulename.Text.Trim().Replace("'", "''") + "' and rule_id!=" + FunctionClassObj.StringToInt(txtUerId.Text) + " "))
        {
            Master.ErrorMessage("Record Already Exists.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Inserts the parent row and reads the new id back with SCOPE_IDENTITY into txtUerId, so the
    /// child saves use it. Then it writes conditions and actions and resets the form. The boolean
    /// flags are written as the text 'True' or 'False'.
    /// </summary>
    protected void btnsave_Click(object sender, EventArgs e)
    {
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        if (!SaveCheck())
        {
            return;
        }
        txtUerId.Text = FunctionClassObj.ExecuteScalarString("INSERT INTO " + TableName + "(rule_name,match_any_condition,match_all_condition,order_no,created_date,created_by)Values('" + txtrulename.Text.Trim().Replace("'", "''") + "','" + rdbmatchanyofthebelow.Checked + "','" + rdbmatchallofthebelow.Checked + "','" + FunctionClassObj.StringToInt(txtorderno.Text.Trim().Replace("'", "")) + "',GETDATE(),'" + Session["user_id"] + "');SELECT SCOPE_IDENTITY()");
        // If no id comes back, the child rows aren't written and the form keeps its contents.
        if (txtUerId.Text != "")
        {
            SaveConditions();
            SaveActions();
            ClearData();
        }
    }
    /// <summary>
    /// Updates the parent row and rewrites both child sets whenever an id is present, even when no
    /// parent row was updated. The message and the form reset happen only when the update changed
    /// at least one row.
    /// </summary>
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
        int isupdated = FunctionClassObj.ExecuteCommand("UPDATE " + TableName
            + " set rule_name='" + txtrulename.Text.Trim().Replace("'", "''") + "',match_any_condition='" + rdbmatchanyofthebelow.Checked + "',match_all_condition='" + rdbmatchallofthebelow.Checked + "',order_no='" + FunctionClassObj.StringToInt(txtorderno.Text) + "', modified_date=getdate()"
            + ",modified_by=" + Session["user_id"]
            + " where rule_id=" + FunctionClassObj.StringToInt(txtUerId.Text.Trim()) + "");
        if (txtUerId.Text.Trim() != "")
        {
            SaveConditions();
            SaveActions();
        }
        if (isupdated > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            ClearData();
        }
    }
    /// <summary>
    /// The clicked pager link carries its page number in CommandArgument. It is stored in lblcpage
    /// before the search so that pager binding can mark it, and so switching back to the list
    /// returns to it.
    /// </summary>
    protected void Page_Changed(object sender, EventArgs e)
    {
        int pageIndex = int.Parse((sender as LinkButton).CommandArgument);
        lblcpage.Text = pageIndex.ToString();
        SearchRecords(pageIndex);
    }

    /// <summary>
    /// Marks the pager item whose link text equals the page in lblcpage by giving its p1 element
    /// the class "active".
    /// </summary>
    protected void rptPager_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        string pageNo = ((LinkButton)e.Item.FindControl("lnkPage")).Text;
        if (pageNo == lblcpage.Text)
        {
            ((HtmlGenericControl)e.Item.FindControl("p1")).Attributes.Add("class", "active");
        }
    }
    /// <summary>
    /// Exports all rows that match the last search filter, not just the current page, through a
    /// grid built only for the export.
    /// </summary>
    protected void lnkexporttoexcel_Click(object sender, EventArgs e)
    {
        if (lblExportToExcel.Text == "False")
        {
            Master.ErrorMessage("Access Denied.");
            return;
        }
        GridView exceldata = new GridView();
        exceldata.DataSource = FunctionClassObj.GetData("select rule_name,order_no from " + TableName + " where 1=1 "
            + Convert.ToString(ViewState["WhereCondition"]));
        exceldata.DataBind();
        ExportData(exceldata, "Rule.xls", "Excel");
    }

    #region for Gridview Events
    /// <summary>
    /// Both commands read the rule id from the first cell of the clicked row, so that column has to
    /// show rule_id as plain text. The id goes into txtUerId before the rights check. An edit loads
    /// the rule and opens tab 1; a delete removes the rule_master row and reloads page 1.
    /// </summary>
    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "editrecord")
        {
            GridViewRow gvrow = (GridViewRow)((LinkButton)e.CommandSource).NamingContainer;
            int RowIndex = gvrow.RowIndex;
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
            GridViewRow gvrow = (GridViewRow)((LinkButton)e.CommandSource).NamingContainer;
            int RowIndex = gvrow.RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[RowIndex].Cells[0].Text;
            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }
            FunctionClassObj.ExecuteCommand("delete from " + TableName + " where rule_id=" + FunctionClassObj.StringToInt(txtUerId.Text) + "");
            SearchRecords(1);
        }
    }
    #endregion

    /// <summary>
    /// Tab 1 is the form: it is cleared and set to New mode. Any other tab reloads the list at the
    /// page in lblcpage and sets Edit mode, so a rule opened from the list next shows the update
    /// button.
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
    #region for search Buttons
    protected void btnsearchrecord_Click(object sender, EventArgs e)
    {
        SearchRecords(1);
    }
    /// <summary>
    /// Goes back to page 1 because the old page number may be past the end at the new size.
    /// </summary>
    protected void ddlpagesize_SelectedIndexChanged(object sender, EventArgs e)
    {
        lblcpage.Text = "1";
        SearchRecords(1);
    }
    #endregion
    #region for Sorting
    /// <summary>
    /// In the header row, adds an ascending or descending arrow image after the sort link whose
    /// CommandArgument equals CurrentSortField. Nothing is added unless both sort attributes are
    /// set on the grid.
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
                        LinkButton sortLinkButton = null;
                        if (tableCell.Controls[0] is LinkButton)
                        {
                            sortLinkButton = (LinkButton)tableCell.Controls[0];
                        }

                        if (sortLinkButton != null && (GvSearchRecord.Attributes["CurrentSortField"] == sortLinkButton.CommandArgument))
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

                            tableCell.Controls.Add(new LiteralControl("&nbsp;"));
                            tableCell.Controls.Add(sortImage);
                        }
                    }
                }
            }
        }
    }



    /// <summary>
    /// SortGridview works out the direction and field. The stored page in sortingdata is then
    /// reordered through a DataView and rebound, with no database call, so the pager and spans stay
    /// as they were.
    /// </summary>
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        SortDirection direction = SortDirection.Ascending;
        string sortField = string.Empty;
        SortGridview((GridView)sender, e, ref direction, ref sortField);
        string sortDirection = direction == SortDirection.Ascending ? "ASC" : "DESC";
        DataView dataview = new DataView((DataTable)ViewState["sortingdata"]);
        dataview.Sort = e.SortExpression + " " + sortDirection;
        GvSearchRecord.DataSource = dataview;
        GvSearchRecord.DataBind();
    }
    #endregion


}
