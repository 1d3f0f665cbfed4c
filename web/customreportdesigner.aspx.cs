/*
 * Edits custom report definitions: a master row in Custom_Report_Master, plus its join rows, field
 * rows, search-field rows and per-user grants. Each of the three child grids is backed by a
 * DataTable kept in session under Report_Tables, Report_Details or Report_Search. Every grid event
 * first copies the grid's current input back into that table, then changes rows, renumbers
 * Order_No and rebinds. MyRefresh handles the toolbar commands. On Save it writes the master row,
 * deletes and reinserts all child rows from the session tables, and, unless Custom_Query is
 * checked, builds the report's SELECT with ReportQuery. The page also has a record search tab,
 * export of the search grid, a scratch query runner and an .rdlc file upload.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Data.SqlClient;
using AjaxControlToolkit;


public partial class CustomReportDesigner : MyDataPage
{
    /// <summary>
    /// Bracketed database name, read when the page object is built and prefixed with ".dbo." before
    /// every table that ReportQuery writes into FROM and JOIN. For example, an app setting of Sales
    /// gives "[Sales].dbo.Orders".
    /// </summary>
    string sDatabaseName = "[" + ConfigurationManager.AppSettings["sDatabaseName"].ToString() + "]";

    #region MyCode

    /// <summary>
    /// Runs on every request. TableName and TableOrderBy are set each time because the inherited
    /// record-navigation members read them. The current record position travels between postbacks
    /// in lblCurrentPosition and is read back here before anything uses it.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            TableName = "Custom_Report_Master";
            TableOrderBy = "Report_Name";
            // Convert.ToInt32 throws on non-numeric label text; the catch below turns that into an
            // error message, and the rest of the load is skipped.
            currentPosition = Convert.ToInt32(lblCurrentPosition.Text);
            if (!IsPostBack)
            {
                // The page file name, the name without extension and the session user id go to the
                // rights check. The three rights labels are passed by ref, and later handlers
                // compare their Text with "False" to refuse Add, Edit or Copy.
                IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["User_Id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight);
                FunctionClassObj.BindDropDown(ref CustomReportList, "SELECT Report_Id,Report_Name FROM Custom_Report_Master ORDER BY Report_Name");
                // DisplayData reads dtMain, so it has to run after GetData. An empty dtMain sends
                // it to ClearData instead.
                GetData();
                DisplayData();
                // With no report records, the mode is blanked, so ButtonEnableDisable falls to its
                // default: only Add looks enabled.
                if (dtMain.Rows.Count <= 0)
                {
                    lblMode.Text = "";
                }
            }
            // Appends the name from the first Company_setup row to the page title.
            Title = Title + " " + FunctionClassObj.ExecuteScalarString("SELECT TOP 1 Company_Name FROM Company_setup");

            TabContainer1.Tabs[3].Enabled = true;
            Master.registerpostback(printExcel);
            Master.registerpostback(printWord);
            Master.registerpostback(btnUpload);
            // Button styling is recomputed on every request from the mode label, so the label
            // alone decides what the toolbar shows.
            ButtonEnableDisable(lblMode.Text);
        }
        catch (Exception ex)
        {
            Master.ErrorMessage(ex.Message);
        }
    }

    /// <summary>
    /// Copies row 0 of dtMain into the header controls, then reloads all three child tables from
    /// the database into session. Any unsaved grid edits in session are replaced by the stored
    /// rows. Every child query is filtered by the Report_Id just written into lblReportId, so that
    /// assignment has to come first.
    /// </summary>
    public override void DisplayData()
    {
        try
        {
            if (dtMain.Rows.Count > 0)
            {
                lblReportId.Text = dtMain.Rows[0]["Report_Id"].ToString();
                FunctionClassObj.SelectValue(ref CustomReportList, dtMain.Rows[0]["Report_Id"].ToString());
                txtReportName.Text = dtMain.Rows[0]["Report_Name"].ToString();
                txtRDLCReport.Text = dtMain.Rows[0]["Rdlc_Report"].ToString();
                // SelectValue is called with the checkbox Custom_Query and with the stored text of
                // that column. The same helper is used below for Allow_Export.
                FunctionClassObj.SelectValue(ref Custom_Query, dtMain.Rows[0]["Custom_Query"].ToString());

                Report_Query.Text = dtMain.Rows[0]["Report_Query"].ToString();
                lblRowId.Text = dtMain.Rows[0]["row_id"].ToString();
                FunctionClassObj.SelectValue(ref Allow_Export, dtMain.Rows[0]["Allow_Export"].ToString());

                // The chained assignment puts the same DataTable instance in session and in
                // dtTemp. Grid handlers later change that instance in place and store it back.
                // This query has no ORDER BY, unlike the details and search queries.
                Session["Report_Tables"] = dtTemp = FunctionClassObj.GetData("SELECT LEFT_TABLE_NAME,Left_Column_Name,Join_Name,Right_Table_Name,Right_Column_Name,Order_No FROM Custom_Report_Tables WHERE Report_Id=" + lblReportId.Text);
                gvReporttables.DataSource = dtTemp;
                gvReporttables.DataBind();
                // Sorted by Order_No so that row position matches sequence numbers; the up/down
                // handlers rely on that.
                Session["Report_Details"] = dtTemp = FunctionClassObj.GetData(@"SELECT Field_Name,Function_Name,Order_By,Field_Type,Field_Formula,Display_Name,Criteria,Visible_Field,Field_Serial_No,Order_No,Grand_Total,Group_By FROM Custom_Report_Details WHERE Report_Id = " + lblReportId.Text + " order BY Order_No");
                gvDetails.DataSource = dtTemp;
                gvDetails.DataBind();
                Session["Report_Search"] = dtTemp = FunctionClassObj.GetData("SELECT Click_Value,By_On_Click,Search_Field,Display_Field,Default_Value,Allow_Null,By_Other_Db,Control_Type,Combo_Value,Default_Operator,Order_No,Parameter FROM Custom_report_SearchFields  WHERE Report_Id = " + lblReportId.Text + " ORDER BY Order_No");
                gvSearchFields.DataSource = dtTemp;
                gvSearchFields.DataBind();
                // Builds the grant checklist from two halves. Users without a grant for this
                // report come with IsChecked 'False', users with one come with 'True', sorted by
                // name. User_Id 1 is left out of the first half. For example, users 2 and 3 with
                // only 3 granted give (2,'False') and (3,'True').
                string strQuery = "SELECT User_Master.User_Id,User_Master.User_Name,'False' IsChecked" +
                    " FROM User_Master" +
                    " WHERE User_Id != 1  and User_Id NOT IN (SELECT User_Id FROM Custom_Report_User" +
                    " WHERE Report_Id = '" + lblReportId.Text + "')" +
                    " UNION" +
                    " SELECT User_Master.User_Id,User_Master.User_Name,'True'  IsChecked" +
                    " FROM User_Master,Custom_Report_User" +
                    " WHERE User_Master.User_Id = Custom_Report_User.User_Id AND Custom_Report_User.Report_Id = '" + lblReportId.Text + "' ORDER BY User_Name";

                dtTemp = FunctionClassObj.GetData(strQuery);
                dlUsers.DataSource = dtTemp;
                dlUsers.DataBind();


            }
            else
            {
                ClearData();
            }
        }
        catch (Exception ex)
        {
            Master.ErrorMessage(ex.Message);
        }
    }

    /// <summary>
    /// Resets the form for a report that does not exist yet. Each child query asks for Report_Id
    /// -1, which returns no rows but still brings back the column layout. That gives the add-row
    /// handlers empty tables with the right columns to insert into. The user list is rebuilt with
    /// every user except User_Id 1 unchecked.
    /// </summary>
    public override void ClearData()
    {
        try
        {
            // txtRDLCReport, lblRowId and the report dropdown are not reset here.
            txtReportName.Text = lblReportId.Text = Report_Query.Text = string.Empty;
            Allow_Export.Checked = Custom_Query.Checked = false;
            Session["Report_Details"] = dtTemp = FunctionClassObj.GetData("SELECT Field_Name,Function_Name,Order_By,Field_Type,Field_Formula,Display_Name,Criteria,Visible_Field,Field_Serial_No,Order_No,Grand_Total,Group_By FROM Custom_Report_Details WHERE Report_Id = -1");
            gvDetails.DataSource = dtTemp;
            gvDetails.DataBind();
            Session["Report_Tables"] = dtTemp = FunctionClassObj.GetData("SELECT LEFT_TABLE_NAME,Left_Column_Name,Join_Name,Right_Table_Name,Right_Column_Name,Order_No FROM Custom_Report_Tables WHERE Report_Id= -1");
            gvReporttables.DataSource = dtTemp;
            gvReporttables.DataBind();
            Session["Report_Search"] = dtTemp = FunctionClassObj.GetData("SELECT Click_Value,By_On_Click,Search_Field,Display_Field,Default_Value,Allow_Null,By_Other_Db,Control_Type,Combo_Value,Default_Operator,Order_No,Parameter FROM Custom_report_SearchFields  WHERE Report_Id = -1");
            gvSearchFields.DataSource = dtTemp;
            gvSearchFields.DataBind();
            dtTemp = FunctionClassObj.GetData("SELECT User_Master.User_Id,User_Master.User_Name,'False' IsChecked FROM User_Master WHERE User_Id != 1 ");
            dlUsers.DataSource = dtTemp;
            dlUsers.DataBind();
        }
        catch (Exception ex)
        {
            Master.SuccessMessage(ex.Message);
        }
    }

    /// <summary>
    /// Dispatches the toolbar commands that the click handlers below pass through MyButtonClick.
    /// ButtonEnableDisable sits after the try/catch, so it still runs after a caught exception. The
    /// early return statements inside the switch skip it.
    /// </summary>
    public override void MyRefresh(string command)
    {
        try
        {
            switch (command)
            {
                case "Add":
                    // A rights label holding "False" means the user lacks that right. cancel() is
                    // called before leaving so the page does not stay in a half-entered Add state.
                    if (lblAddRight.Text == "False")
                    {
                        Master.ErrorMessage("Access Denied.");
                        cancel();
                        return;
                    }
                    // Add only switches the mode and moves to the first tab. This branch clears no
                    // fields, which is what lets the Copy button keep a loaded report's settings.
                    lblMode.Text = "Add";
                    TabContainer1.ActiveTabIndex = 0;
                    txtReportName.Focus();
                    break;
                case "Save":
                    // Save does nothing when no mode is set, which is the state with no records
                    // and Add not pressed.
                    if (lblMode.Text == "")
                        return;
                    if (!SaveCheck())
                        return;
                    // In Add mode the INSERT batch ends with SELECT SCOPE_IDENTITY(), and the new
                    // key goes into lblReportId. Every child insert below uses that label, so it
                    // has to be set before them. Booleans are written through bool.ToString as
                    // 'True' or 'False'. Apostrophes are doubled in the name and RDLC fields but
                    // removed from Report_Query.
                    if (lblMode.Text == "Add")
                        lblReportId.Text = FunctionClassObj.ExecuteScalarString(" INSERT INTO " + TableName + " (Report_Name,Report_Query,Allow_Export,Custom_Query,Rdlc_Report) VALUES('" + txtReportName.Text.Trim().Replace("'", "''") + "','" + Report_Query.Text.Replace("'", "").Trim() + "','" + Allow_Export.Checked + "','" + Custom_Query.Checked + "','" + txtRDLCReport.Text.Replace("'", "''") + "');SELECT SCOPE_IDENTITY()");
                    else
                        FunctionClassObj.ExecuteCommand("UPDATE " + TableName + " SET Rdlc_Report='" + txtRDLCReport.Text.Replace("'", "''") + "',Report_Name = '" + txtReportName.Text.Trim().Replace("'", "''") + "',Report_Query = '" + Report_Query.Text.Replace("'", "").Trim() + "',Allow_Export ='" + Allow_Export.Checked + "',Custom_Query = '" + Custom_Query.Checked + "' WHERE Report_Id = " + lblReportId.Text);



                    // Each child table is replaced wholesale: the stored rows for this report are
                    // deleted, then the session table, synced with the grid first, is inserted row
                    // by row.
                    FunctionClassObj.ExecuteCommand("DELETE Custom_Report_Tables WHERE Report_Id = " + lblReportId.Text);
                    dtTemp = (DataTable)Session["Report_Tables"];
                    UpdateDtWithGridView1(gvReporttables, dtTemp);
                    for (int i = 0; i < dtTemp.Rows.Count; i++)
                    {
                        FunctionClassObj.ExecuteCommand("INSERT INTO Custom_Report_Tables" +
                            "(Report_Id,LEFT_TABLE_NAME,Left_Column_Name,Join_Name,Right_Table_Name,Right_Column_Name,Order_No)" +
                            " VALUES(" +
                            lblReportId.Text + ",'" +
                            dtTemp.Rows[i]["LEFT_TABLE_NAME"].ToString() + "','" +
                            dtTemp.Rows[i]["Left_Column_Name"].ToString().Replace("'", "''") + "','" +
                            dtTemp.Rows[i]["Join_Name"].ToString() + "','" +
                            dtTemp.Rows[i]["Right_Table_Name"].ToString() + "','" +
                            dtTemp.Rows[i]["Right_Column_Name"].ToString() + "','" +
                            dtTemp.Rows[i]["Order_No"].ToString() + "')");
                    }
                    FunctionClassObj.ExecuteCommand("DELETE Custom_Report_Details WHERE Report_Id = " + lblReportId.Text);


                    // Details rows whose Field_Name is still "0", the value given to the
                    // "--Select--" entry, are skipped. Field_Serial_No takes the loop index, so
                    // skipped rows still use up numbers. Rows 0 (placeholder), 1 and 2 are saved
                    // with serials 1 and 2.
                    dtTemp = (DataTable)Session["Report_Details"];
                    UpdateDtWithGridView1(gvDetails, dtTemp);
                    for (int i = 0; i < dtTemp.Rows.Count; i++)
                    {
                        if (dtTemp.Rows[i]["Field_Name"].ToString() != "0")
                        {
                            FunctionClassObj.ExecuteCommand("INSERT INTO Custom_Report_Details" +
                                "(Report_Id,Field_Name,Field_Formula,Field_Type,Function_Name,Display_Name,Order_By,Criteria,Visible_Field,Field_Serial_No,Order_No,Grand_Total,group_By)" +
                                " VALUES(" +
                                lblReportId.Text + ",@Field_Name,@Field_Formula,@Field_Type,@Function_Name,@Display_Name,'" +
                                  dtTemp.Rows[i]["Order_By"].ToString() + "',@Criteria,'" +
                                  dtTemp.Rows[i]["Visible_Field"].ToString() + "'," +
                                 i + "," +
                                  FunctionClassObj.StringToInt(dtTemp.Rows[i]["Order_No"].ToString()) + ",@Grand_Total,'" +
                               dtTemp.Rows[i]["Group_By"].ToString() + "')",
                                new SqlParameter("@Field_Name", dtTemp.Rows[i]["Field_Name"].ToString()),
                                new SqlParameter("@Field_Formula", dtTemp.Rows[i]["Field_Formula"].ToString()),
                                new SqlParameter("@Field_Type", dtTemp.Rows[i]["Field_Type"].ToString()),
                                new SqlParameter("@Function_Name", dtTemp.Rows[i]["Function_Name"].ToString()),
                                new SqlParameter("@Display_Name", dtTemp.Rows[i]["Display_Name"].ToString()),
                                new SqlParameter("@Criteria", dtTemp.Rows[i]["Criteria"].ToString()),
                                new SqlParameter("@Grand_Total", dtTemp.Rows[i]["Grand_Total"].ToString()));

                        }
                    }

                    FunctionClassObj.ExecuteCommand("DELETE Custom_Report_SearchFields WHERE Report_Id = " + lblReportId.Text);
                    // Search rows with Search_Field "0" are skipped for the same reason. Order_No
                    // goes through StringToInt before being written.
                    dtTemp = (DataTable)Session["Report_Search"];
                    UpdateDtWithGridView1(gvSearchFields, dtTemp);
                    for (int i = 0; i < dtTemp.Rows.Count; i++)
                    {
                        if (dtTemp.Rows[i]["Search_Field"].ToString() != "0")
                        {
                            FunctionClassObj.ExecuteCommand(@"INSERT INTO [Custom_report_SearchFields](
                       [Click_Value]
                      ,[By_On_Click]
                      ,[Report_Id]
                      ,[Search_Field]
                      ,[Display_Field]
                      ,[Default_Value]
                      ,[Allow_Null]
                      ,[By_Other_Db]
                      ,[Control_Type]
                      ,[Combo_Value]
                      ,[Default_Operator],
                      [Order_No],
                      [Parameter]
                      ) VALUES(@Click_Value,'" +
                                                dtTemp.Rows[i]["By_On_Click"].ToString() + "'," +
                                                lblReportId.Text + ",@Search_Field,@Display_Field,@Default_Value,'" +
                                              dtTemp.Rows[i]["Allow_Null"].ToString() + "','" +
                                             dtTemp.Rows[i]["By_Other_Db"].ToString() + "',@Control_Type,@Combo_Value,@Default_Operator,'" +
                                          FunctionClassObj.StringToInt(dtTemp.Rows[i]["Order_No"].ToString()) + "',@Parameter)",
                                          new SqlParameter("@Click_Value", dtTemp.Rows[i]["Click_Value"].ToString()),
                                          new SqlParameter("@Search_Field", dtTemp.Rows[i]["Search_Field"].ToString()),
                                          new SqlParameter("@Display_Field", dtTemp.Rows[i]["Display_Field"].ToString()),
                                          new SqlParameter("@Default_Value", dtTemp.Rows[i]["Default_Value"].ToString()),
                                          new SqlParameter("@Control_Type", dtTemp.Rows[i]["Control_Type"].ToString()),
                                          new SqlParameter("@Combo_Value", dtTemp.Rows[i]["Combo_Value"].ToString()),
                                          new SqlParameter("@Default_Operator", dtTemp.Rows[i]["Default_Operator"].ToString()),
                                          new SqlParameter("@Parameter", dtTemp.Rows[i]["Parameter"].ToString()));
                        }
                    }

                    // Grants are rebuilt from the checklist, with each checkbox's ToolTip holding
                    // the User_Id. User_Id 1 is never listed, so any grant row for it is removed
                    // by this delete and not written again.
                    FunctionClassObj.ExecuteCommand("DELETE Custom_Report_User WHERE Report_Id  = " + lblReportId.Text);

                    foreach (DataListItem userItem in dlUsers.Items)
                    {
                        CheckBox chkSelect = (CheckBox)userItem.FindControl("UserName");

                        if (chkSelect.Checked)
                        {
                            FunctionClassObj.ExecuteCommand("INSERT INTO Custom_Report_User(Report_Id,User_Id) Values(" + lblReportId.Text + "," + chkSelect.ToolTip + ")");
                        }
                    }


                    // Unless Custom_Query is checked, the SQL is regenerated from the session
                    // tables, which were synced from the grids earlier in this save. The UPDATE
                    // below then replaces the Report_Query written by the first INSERT or UPDATE,
                    // this time with apostrophes doubled.
                    if (!Custom_Query.Checked)
                    {
                        Report_Query.Text = ReportQuery((DataTable)Session["Report_Tables"], (DataTable)Session["Report_Details"]);
                    }
                    FunctionClassObj.ExecuteCommand("UPDATE " + TableName + " SET Report_Query = '" + Report_Query.Text.Replace("'", "''") + "' WHERE Report_Id =" + lblReportId.Text);

                    Master.SuccessMessage("Record saved sucessfully!!");

                    // Finds the saved report's 1-based position under the Report_Name ordering,
                    // looked up by name. SaveCheck has ruled out a duplicate name, so the lookup
                    // hits one row. GetData then loads that record, and the page switches to Edit
                    // on it.
                    currentPosition = FunctionClassObj.ExecuteScalar("SELECT Row_No FROM (SELECT *,Row_Number() OVER (ORDER BY " + TableOrderBy + @") AS Row_No FROM " + TableName +
                       ") AS " + TableName + " WHERE Report_Name = '" + txtReportName.Text.Replace("'", "''") + "'");
                    lblCurrentPosition.Text = Convert.ToString(currentPosition);
                    lblMode.Text = "Edit";
                    GetData();
                    DisplayData();
                    break;
                // Cancel does not reload any data. It only puts the mode back to Edit, or to blank
                // when no records exist.
                case "Cancel":
                    if (dtMain.Rows.Count > 0)
                    {
                        lblMode.Text = "Edit";
                    }
                    else
                    {
                        lblMode.Text = "";
                    }
                    break;
                case "Delete":
                    // Detail and join rows are deleted first, by Report_Id. The master row is then
                    // removed by the base Delete, using the row_id held in lblRowId.
                    FunctionClassObj.ExecuteCommand("DELETE Custom_Report_Details WHERE Report_Id  = " + lblReportId.Text);
                    FunctionClassObj.ExecuteCommand("DELETE Custom_Report_Tables WHERE Report_Id =" + lblReportId.Text);
                    rowId = Convert.ToInt32(lblRowId.Text);
                    base.MyRefresh("Delete");
                    Master.SuccessMessage("Record deleted sucessfully!!");
                    // After the base delete, an empty dtMain resets the mode, row id and position
                    // labels so the next request starts with nothing selected.
                    if (dtMain.Rows.Count == 0)
                    {
                        lblMode.Text = "";
                        lblRowId.Text = "0";
                        lblCurrentPosition.Text = "0";
                        Master.ErrorMessage("No more record to delete.");
                    }
                    break;
                // For the navigation commands, currentPosition is copied into the label so the
                // next request's Page_Load starts from it.
                case "First":
                case "Next":
                case "Previous":
                case "Last":
                    lblCurrentPosition.Text = Convert.ToString(currentPosition);
                    break;
            }
        }
        catch (Exception ex)
        {
            Master.ErrorMessage("Error :" + ex.Message);
        }
        ButtonEnableDisable(lblMode.Text);
    }

    /// <summary>
    /// Returns false and shows a message at the first rule that fails, in this order: a concurrent
    /// change, a duplicate name, join rows, search field names, then report query keywords. The
    /// join and search checks run only when their tab is the active one at save time.
    /// </summary>
    private bool SaveCheck()
    {
        rowId = Convert.ToInt32(lblRowId.Text);
        // In Edit mode, CheckTimeStamp compares the stored row against rowId, which is the
        // time_stamp converted to int when the record was loaded.
        if (lblMode.Text == "Edit" && !FunctionClassObj.CheckTimeStamp(TableName, rowId))
        {
            Master.ErrorMessage("Record already Edited/Deleted by some other user.");
            return false;
        }
        // The duplicate-name test receives the current mode and rowId along with the Report_Name
        // filter.
        if (FunctionClassObj.CheckExisting(TableName, "Report_Name = '" + txtReportName.Text.Trim().Replace("'", "''") + "'", lblMode.Text, rowId))
        {
            Master.ErrorMessage("Report Name already Exists");
            txtReportName.Focus();
            return false;
        }


        if (TabContainer1.ActiveTabIndex == 0)
        {
            dtTemp = (DataTable)Session["Report_Tables"];
            UpdateDtWithGridView1(gvReporttables, dtTemp);

            for (int i = 0; dtTemp.Rows.Count > i; i++)
            {

                // A join from a table to itself is rejected. Row numbers in messages are 1-based,
                // so the third row is reported as 3.
                if (dtTemp.Rows[i]["Left_Table_Name"].ToString() == dtTemp.Rows[i]["Right_Table_Name"].ToString())
                {
                    Master.ErrorMessage("Left and Right Table Name can't be same at row no :" + (i + 1));
                    txtReportName.Focus();
                    return false;
                }
                // Compares each row with every earlier one on left table, left column, right table
                // and right column; Join_Name is not compared. If rows 1 and 3 match on all four,
                // the message is "Row 3 already entered in Row 1".
                for (int j = 0; j < i; j++)
                {
                    if (dtTemp.Rows[j]["Left_Table_Name"].ToString() == dtTemp.Rows[i]["Left_Table_Name"].ToString()
                    && dtTemp.Rows[j]["Right_Table_Name"].ToString() == dtTemp.Rows[i]["Right_Table_Name"].ToString()
                    && dtTemp.Rows[j]["Right_Column_Name"].ToString() == dtTemp.Rows[i]["Right_Column_Name"].ToString()
                    && dtTemp.Rows[j]["Left_Column_Name"].ToString() == dtTemp.Rows[i]["Left_Column_Name"].ToString())
                    {
                        Master.ErrorMessage("Row " + (i + 1) + " already entered in Row " + (j + 1));
                        return false;
                    }
                }

                // The "--Select--" checks run only from the second row on. There they re-check row
                // 0 and then the current row, so a table with a single join row skips them
                // entirely.
                if (i > 0)
                {
                    if (dtTemp.Rows[0]["Left_Column_Name"].ToString() == "--Select--")
                    {
                        Master.ErrorMessage("Select Left Column row No :" + 1);
                        return false;
                    }
                    if (dtTemp.Rows[0]["Join_Name"].ToString() == "--Select--")
                    {
                        Master.ErrorMessage("Select Join row No :" + 1);
                        return false;
                    }
                    if (dtTemp.Rows[0]["Right_Table_Name"].ToString() == "--Select--")
                    {
                        Master.ErrorMessage("Select Right Table row No :" + 1);
                        return false;
                    }
                    if (dtTemp.Rows[0]["Right_Column_Name"].ToString() == "--Select--")
                    {
                        Master.ErrorMessage("Select Right Column row No :" + 1);
                        return false;
                    }

                    if (dtTemp.Rows[i]["Left_Column_Name"].ToString() == "--Select--")
                    {
                        Master.ErrorMessage("Select Left Column row No :" + (i + 1));
                        return false;
                    }
                    if (dtTemp.Rows[i]["Join_Name"].ToString() == "--Select--")
                    {
                        Master.ErrorMessage("Select Join row No :" + (1 + i));
                        return false;
                    }
                    if (dtTemp.Rows[i]["Right_Table_Name"].ToString() == "--Select--")
                    {
                        Master.ErrorMessage("Select Right Table row No :" + (i + 1));
                        return false;
                    }
                    if (dtTemp.Rows[i]["Right_Column_Name"].ToString() == "--Select--")
                    {
                        Master.ErrorMessage("Select Right Column row No :" + (1 + i));
                        return false;
                    }

                }
            }
        }

        if (TabContainer1.ActiveTabIndex == 2)
        {
            dtTemp = (DataTable)Session["Report_Search"];
            UpdateDtWithGridView1(gvSearchFields, dtTemp);
            for (int i = 0; dtTemp.Rows.Count > i; i++)
            {
                // Builds a key from Search_Field plus Display_Field with spaces turned into
                // underscores, then compares it with every later row. "Orders.[Qty]" with "Net
                // Qty" gives "Orders.[Qty]Net_Qty"; a later row with the same pair is rejected.
                string Name1 = dtTemp.Rows[i]["Search_Field"].ToString().Replace(" ", "_") + dtTemp.Rows[i]["Display_Field"].ToString().Replace(" ", "_");
                for (int j = i + 1; j < dtTemp.Rows.Count; j++)
                {
                    String Name2 = dtTemp.Rows[j]["Search_Field"].ToString().Replace(" ", "_") + dtTemp.Rows[j]["Display_Field"].ToString().Replace(" ", "_");
                    if (Name1 == Name2)
                    {
                        Master.ErrorMessage("Display Name alredy Exist " + dtTemp.Rows[j]["Display_Field"].ToString());
                        return false;
                    }
                }
            }
        }
        // A plain substring test on the lowercased query for each listed keyword followed by a
        // space. Any such text anywhere in the query, including inside a longer identifier, stops
        // the save.
        if (Report_Query.Text.ToLower().Contains("insert ")
            || Report_Query.Text.ToLower().Contains("update ")
             || Report_Query.Text.ToLower().Contains("delete ")
              || Report_Query.Text.ToLower().Contains("drop ")
               || Report_Query.Text.ToLower().Contains("truncate ")
                || Report_Query.Text.ToLower().Contains("alter "))
        {
            Master.ErrorMessage("Only select statements are allowed in report query.");
            Report_Query.Focus();
            return false;
        }

        return true;
    }



    /// <summary>
    /// Each toolbar handler passes its command name to MyButtonClick, which leads to MyRefresh.
    /// </summary>
    protected void imgBtnAdd_Click(Object sender, EventArgs e)
    {
        MyButtonClick("Add");
    }
    protected void imgBtnSave_Click(Object sender, EventArgs e)
    {
        MyButtonClick("Save");
    }
    protected void imgBtnCancel_Click(Object sender, EventArgs e)
    {
        MyButtonClick("Cancel");
    }
    protected void imgBtnDelete_Click(Object sender, EventArgs e)
    {
        MyButtonClick("Delete");
    }
    protected void imgBtnFirst_Click(Object sender, EventArgs e)
    {
        MyButtonClick("First");
    }
    protected void imgBtnPrevious_Click(Object sender, EventArgs e)
    {
        MyButtonClick("Previous");
    }
    protected void imgBtnNext_Click(Object sender, EventArgs e)
    {
        MyButtonClick("Next");
    }
    protected void imgBtnLast_Click(Object sender, EventArgs e)
    {
        MyButtonClick("Last");
    }





    /// <summary>
    /// Toggles the search panel. Opening it switches to the search tab (index 5) and runs an
    /// unfiltered search at once.
    /// </summary>
    protected void ImageSearch_Click(object sender, EventArgs e)
    {
        if (SearchForm.Visible)
        {
            SearchForm.Visible = false;
        }
        else
        {
            SearchForm.Visible = true;
            TabContainer1.ActiveTabIndex = 5;
            searchRecords();
        }
    }
    protected void BtnSearch_Click(object sender, EventArgs e)
    {
        searchRecords();
    }

    /// <summary>
    /// The validator for the second condition is turned on only while a second search field is
    /// chosen.
    /// </summary>
    protected void ddSearch1_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (ddSearch1.SelectedValue != "--Select--")
        {
            RequiredFieldValidator2.Enabled = true;
        }
        else
        {
            RequiredFieldValidator2.Enabled = false;
        }
    }
    /// <summary>
    /// Tab 5 clears the search text and lists every report. Tab 7 fills the upload dropdown with
    /// the non-empty Rdlc_Report names, using each name as both text and value.
    /// </summary>
    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        if (TabContainer1.ActiveTabIndex == 5)
        {
            txtSearch.Text = string.Empty;
            searchRecords();
        }

        if (TabContainer1.ActiveTabIndex == 7)
        {
            FunctionClassObj.BindDropDown(ref ddlRDLCReport, "select Rdlc_Report,Rdlc_Report from Custom_Report_Master where ISNULL(Rdlc_Report,'') <>'' order by 1");
        }
    }

    /// <summary>
    /// Each ddSearch item value is a one-character type prefix followed by a column expression.
    /// Substring(1) strips the prefix, and a prefix of "n" marks a numeric column. All
    /// non-placeholder items together make up the select list, so the grid shows every searchable
    /// column.
    /// </summary>
    public void searchRecords()
    {
        try
        {
            string selectFields = string.Empty;
            int Count = 0;
            int i = 0;
            for (i = 0; i < ddSearch.Items.Count; i++)
            {

                if (ddSearch.Items[i].Value != "--Select--")
                {
                    if (selectFields == string.Empty)
                    {
                        selectFields = ddSearch.Items[i].Value.Substring(1);
                    }
                    else
                    {
                        selectFields = selectFields + ", " + ddSearch.Items[i].Value.Substring(1);
                    }
                    Count = Count + 1;
                }
            }
            // With columns Report_Id and Report_Name this becomes: SELECT * FROM (SELECT
            // row_number() OVER(ORDER BY Report_Name) SrNo, Report_Id, Report_Name FROM
            // Custom_Report_Master) Custom_Report_Master. SrNo matches the position numbering the
            // navigation uses.
            string selectQuery = "SELECT * FROM (SELECT " +
                " row_number() OVER(ORDER BY " + TableOrderBy + ") SrNo, " + selectFields + " FROM " + TableName + ") " + TableName + "";
            // A filter is added only when there is search text and a field is chosen. Otherwise
            // every record is listed.
            if (txtSearch.Text != string.Empty && ddSearch.SelectedValue != "--Select--")
            {
                selectQuery = selectQuery + " WHERE " + ddSearch.SelectedValue.Substring(1);
                // For numeric fields, non-decimal text is refused. The current record is reloaded
                // so the form stays filled, and the search stops.
                if (ddSearch.SelectedValue.Substring(0, 1) == "n")
                {
                    if (!FunctionClassObj.IsDecimal(txtSearch.Text.Trim()))
                    {
                        Master.ErrorMessage("Search Value should be Numeric");
                        currentPosition = Convert.ToInt32(lblCurrentPosition.Text);
                        GetData();
                        DisplayData();
                        txtSearch.Focus();
                        return;
                    }
                }
                // "Start With" becomes LIKE 'x%', "End With" becomes LIKE '%x' and "Like" becomes
                // LIKE '%x%'. Any other operator value is appended as it is, so "=" with abc gives
                // Report_Name= 'abc'. Apostrophes are removed from the search text.
                if (Search_Opr1.SelectedValue == "Start With")
                {
                    selectQuery = selectQuery + " Like '" + txtSearch.Text.Trim().Replace("'", "") + "%' ";
                }
                else if (Search_Opr1.SelectedValue == "End With")
                {
                    selectQuery = selectQuery + " Like '%" + txtSearch.Text.Trim().Replace("'", "") + "' ";
                }
                else if (Search_Opr1.SelectedValue == "Like")
                {
                    selectQuery = selectQuery + " Like '%" + txtSearch.Text.Trim().Replace("'", "") + "%' ";
                }
                else
                {
                    selectQuery = selectQuery + Search_Opr1.SelectedValue + " '" + txtSearch.Text.Trim().Replace("'", "") + "' ";
                }

                // The second condition is joined with the radio list's value, placed between the
                // first condition and the second field.
                if (ddSearch1.SelectedValue != "--Select--")
                {
                    selectQuery = selectQuery + RadioButtonList1.SelectedValue + " " + ddSearch1.SelectedValue.Substring(1);
                    if (ddSearch1.SelectedValue.Substring(0, 1) == "n")
                    {
                        if (!FunctionClassObj.IsDecimal(txtSearch1.Text.Trim()))
                        {
                            Master.ErrorMessage("Search Value should be Numeric");
                            currentPosition = Convert.ToInt32(lblCurrentPosition.Text);
                            GetData();
                            DisplayData();
                            txtSearch.Focus();
                            return;
                        }
                    }
                    if (Search_Opr2.SelectedValue == "Start With")
                    {
                        selectQuery = selectQuery + " Like '" + txtSearch1.Text.Trim().Replace("'", "") + "%' ";
                    }
                    else if (Search_Opr2.SelectedValue == "End With")
                    {
                        selectQuery = selectQuery + " Like '%" + txtSearch1.Text.Trim().Replace("'", "") + "' ";
                    }
                    else if (Search_Opr2.SelectedValue == "Like")
                    {
                        selectQuery = selectQuery + " Like '%" + txtSearch1.Text.Trim().Replace("'", "") + "%' ";
                    }
                    else
                    {
                        selectQuery = selectQuery + Search_Opr2.SelectedValue + " '" + txtSearch1.Text.Trim().Replace("'", "") + "' ";
                    }
                }
            }
            // Sorting by TableOrderBy keeps the hits in SrNo order.
            dtTemp = FunctionClassObj.GetData(selectQuery + " Order BY " + TableOrderBy);

            // With no hits the grid is not rebound, so it still shows the previous results, and
            // the position is left unchanged.
            if (dtTemp.Rows.Count == 0)
            {
                Master.ErrorMessage("No Record Found.");
            }
            else
            {
                // The first hit's SrNo becomes the current position, so the form shows the first
                // matching report.
                lblCurrentPosition.Text = dtTemp.Rows[0]["SrNo"].ToString();
                lblMode.Text = "Edit";
                dgvSearchGrid.DataSource = dtTemp;
                dgvSearchGrid.DataBind();
            }
            currentPosition = Convert.ToInt32(lblCurrentPosition.Text);
            GetData();
            DisplayData();
            TabContainer1.ActiveTabIndex = 5;
        }
        catch (Exception ex)
        {
            Master.ErrorMessage(ex.Message);
        }
    }
    #endregion


    /// <summary>
    /// The Edit command reads the row's SrNo from cell 1, loads that position and returns to the
    /// first tab.
    /// </summary>
    protected void dgvSearchGrid_ItemCommand(object source, DataGridCommandEventArgs e)
    {
        if (e.CommandName == "Edit")
        {
            lblCurrentPosition.Text = e.Item.Cells[1].Text;
            currentPosition = Convert.ToInt32(lblCurrentPosition.Text);
            GetData();
            DisplayData();
            TabContainer1.ActiveTabIndex = 0;
        }
    }
    /// <summary>
    /// Hides column 0, renders the grid to HTML and stores it in Session["PrintMe"]. It then
    /// registers a client call to PrintOpen.
    /// </summary>
    protected void printButton_Click(object sender, EventArgs e)
    {
        dgvSearchGrid.Columns[0].Visible = false;
        System.IO.StringWriter stw = new System.IO.StringWriter();
        HtmlTextWriter htextw = new HtmlTextWriter(stw);
        dgvSearchGrid.RenderControl(htextw);
        Session["PrintMe"] = stw.ToString();
        ScriptManager.RegisterClientScriptBlock(this, GetType(), "", "PrintOpen()", true);
    }

    /// <summary>
    /// Column 0 is hidden before the grid is handed to ExportData, the same as for printing.
    /// </summary>
    protected void printExcel_Click(object sender, EventArgs e)
    {
        dgvSearchGrid.Columns[0].Visible = false;
        ExportData(dgvSearchGrid, "AllReports.xls", "Excel");
    }

    protected void printWord_Click(object sender, EventArgs e)
    {
        dgvSearchGrid.Columns[0].Visible = false;
        ExportData(dgvSearchGrid, "AllReports.doc", "Word");
    }
    /// <summary>
    /// Only the CSS class changes: "disabled" is added to the buttons that should look inactive.
    /// Add mode leaves Save and Cancel active, Edit leaves all four active, and any other mode
    /// leaves only Add active.
    /// </summary>
    public void ButtonEnableDisable(string Mode)
    {
        switch (Mode)
        {
            case "Add":
                imgBtnSave.Attributes.Add("class", "btn btn-app");
                imgBtnCancel.Attributes.Add("class", "btn btn-app");
                imgBtnAdd.Attributes.Add("class", "btn btn-app disabled");
                imgBtnDelete.Attributes.Add("class", "btn btn-app disabled");
                break;
            case "Edit":
                imgBtnSave.Attributes.Add("class", "btn btn-app");
                imgBtnCancel.Attributes.Add("class", "btn btn-app");
                imgBtnAdd.Attributes.Add("class", "btn btn-app");
                imgBtnDelete.Attributes.Add("class", "btn btn-app");
                break;
            default:
                imgBtnSave.Attributes.Add("class", "btn btn-app disabled");
                imgBtnCancel.Attributes.Add("class", "btn btn-app disabled");
                imgBtnAdd.Attributes.Add("class", "btn btn-app");
                imgBtnDelete.Attributes.Add("class", "btn btn-app disabled");
                break;
        }
    }
    /// <summary>
    /// The grid's Edit command is used to insert a blank row above the clicked row, and e.Cancel
    /// stops the grid from entering edit mode. Clicking Edit on the second of three rows puts the
    /// new row at index 1, and Order_No becomes 1 to 4.
    /// </summary>
    protected void gvDetails_RowEditing(object sender, GridViewEditEventArgs e)
    {
        dtTemp = (DataTable)Session["Report_Details"];
        UpdateDtWithGridView1(gvDetails, dtTemp);
        Session["Report_Details"] = dtTemp;
        DataRow dtRow = dtTemp.NewRow();

        // "0" matches the value of the "--Select--" entry added in RowDataBound, so the blank row
        // shows as unselected and is skipped on save until a field is picked.
        dtRow["Field_Name"] = dtRow["Function_Name"] = "0";
        dtRow["Field_Formula"] = "";
        dtRow["Display_Name"] = "";
        dtRow["Field_Type"] = "";
        dtRow["Order_By"] = false;
        dtRow["Group_By"] = false;
        dtRow["Visible_Field"] = true;
        dtRow["Grand_Total"] = "";
        dtTemp.Rows.InsertAt(dtRow, e.NewEditIndex);
        for (int v1 = 0; v1 < dtTemp.Rows.Count; v1++)
        {
            dtTemp.Rows[v1]["Order_No"] = (v1 + 1);
        }
        // AcceptChanges leaves every row Unchanged before the table is stored back in session and
        // rebound.
        dtTemp.AcceptChanges();
        Session["Report_Details"] = dtTemp;
        FillGrid(dtTemp, ref gvDetails);
        e.Cancel = true;

    }


    /// <summary>
    /// Removes the clicked row, then renumbers Order_No from 1 so it stays equal to row position
    /// plus one.
    /// </summary>
    protected void gvDetails_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        dtTemp = (DataTable)Session["Report_Details"];
        UpdateDtWithGridView1(gvDetails, dtTemp);
        dtTemp.Rows.RemoveAt(e.RowIndex);
        dtTemp.AcceptChanges();
        for (int v1 = 0; v1 < dtTemp.Rows.Count; v1++)
        {
            dtTemp.Rows[v1]["Order_No"] = (v1 + 1);
        }
        dtTemp.AcceptChanges();
        gvDetails.DataSource = dtTemp;
        gvDetails.DataBind();
        Session["Report_Details"] = dtTemp;
    }
    /// <summary>
    /// Appends a blank field row at the end with the same defaults as RowEditing, except that
    /// Field_Formula and Display_Name are not set.
    /// </summary>
    protected void LinkButtonAddLink_Click(object sender, EventArgs e)
    {
        dtTemp = (DataTable)Session["Report_Details"];
        UpdateDtWithGridView1(gvDetails, dtTemp);
        Session["Report_Details"] = dtTemp;
        DataRow dtRow = dtTemp.NewRow();

        dtRow["Field_Name"] = dtRow["Function_Name"] = "0";
        dtRow["Field_Type"] = "";
        dtRow["Order_By"] = false;
        dtRow["Group_By"] = false;
        dtRow["Visible_Field"] = true;
        dtRow["Grand_Total"] = "";
        dtTemp.Rows.Add(dtRow);
        for (int v1 = 0; v1 < dtTemp.Rows.Count; v1++)
        {
            dtTemp.Rows[v1]["Order_No"] = (v1 + 1);
        }
        dtTemp.AcceptChanges();
        Session["Report_Details"] = dtTemp;
        FillGrid(dtTemp, ref gvDetails);
    }
    /// <summary>
    /// Runs for each grid row. The table row is looked up by the grid's RowIndex, so the two orders
    /// must stay the same. GetFields queries the schema again for every data row.
    /// </summary>
    protected void gvDetails_RowDataBound(object sender, GridViewRowEventArgs e)
    {


        // infomation Schema All Name from Database pupulate
        dtTemp = (DataTable)Session["Report_Details"];

        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DropDownList chkField_Name = (DropDownList)e.Row.FindControl("Field_Name");
            DropDownList chkGrand_Total = (DropDownList)e.Row.FindControl("Grand_Total");
            DropDownList chkFunction_Name = (DropDownList)e.Row.FindControl("Function_Name");
            TextBox txtField_Type = (TextBox)e.Row.FindControl("Field_Type");
            DataTable dtdbStructure = GetFields();
            if (chkField_Name != null)
            {
                // Field choices are "table.[column]" names from the joined tables only. Index 0 is
                // "--Select--" with value "0", and index 1 is "--Formula", which ReportQuery
                // treats as a raw formula.
                chkField_Name.DataSource = dtdbStructure;
                chkField_Name.DataTextField = "Name";
                chkField_Name.DataValueField = "Name";
                chkField_Name.DataBind();
                chkField_Name.Items.Insert(0, "--Select--");
                chkField_Name.Items[0].Value = "0";
                chkField_Name.Items.Insert(1, "--Formula");
                chkField_Name.Items[1].Value = "--Formula";
                FunctionClassObj.SelectValue(ref chkField_Name, dtTemp.Rows[e.Row.RowIndex]["Field_Name"].ToString());
            }
            // Function and grand-total choices are restored only when the stored value is
            // non-empty; otherwise the dropdown keeps its own default.
            if (chkFunction_Name != null && dtTemp.Rows[e.Row.RowIndex]["Function_Name"].ToString() != string.Empty)
            {
                FunctionClassObj.SelectValue(ref chkFunction_Name, dtTemp.Rows[e.Row.RowIndex]["Function_Name"].ToString());
            }

            if (chkGrand_Total != null && dtTemp.Rows[e.Row.RowIndex]["Grand_Total"].ToString() != string.Empty)
            {
                FunctionClassObj.SelectValue(ref chkGrand_Total, dtTemp.Rows[e.Row.RowIndex]["Grand_Total"].ToString());
            }


        }
    }


    /// <summary>
    /// Deletes the join row, renumbers Order_No from 1 and rebinds through FillGrid.
    /// </summary>
    protected void gvReporttables_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        dtTemp = (DataTable)Session["Report_Tables"];
        UpdateDtWithGridView1(gvReporttables, dtTemp);
        dtTemp.Rows.RemoveAt(e.RowIndex);
        dtTemp.AcceptChanges();
        for (int v1 = 0; v1 < dtTemp.Rows.Count; v1++)
        {
            dtTemp.Rows[v1]["Order_No"] = (v1 + 1);
        }
        dtTemp.AcceptChanges();
        Session["Report_Tables"] = dtTemp;
        FillGrid(dtTemp, ref gvReporttables);
    }
    /// <summary>
    /// Inserts an empty join row, with every column null, above the clicked row, then renumbers.
    /// e.Cancel keeps the grid out of edit mode.
    /// </summary>
    protected void gvReporttables_RowEditing(object sender, GridViewEditEventArgs e)
    {
        dtTemp = (DataTable)Session["Report_Tables"];
        UpdateDtWithGridView1(gvReporttables, dtTemp);
        Session["Report_Tables"] = dtTemp;
        DataRow dtRow = dtTemp.NewRow();
        dtTemp.Rows.InsertAt(dtRow, e.NewEditIndex);
        for (int v1 = 0; v1 < dtTemp.Rows.Count; v1++)
        {
            dtTemp.Rows[v1]["Order_No"] = (v1 + 1);
        }
        dtTemp.AcceptChanges();
        Session["Report_Tables"] = dtTemp;
        FillGrid(dtTemp, ref gvReporttables);
        e.Cancel = true;
    }
    /// <summary>
    /// Fills the table lists from every table in INFORMATION_SCHEMA.COLUMNS, and each column list
    /// from the table selected in the same row. When the table is "--Select--", "0" is used as the
    /// name, so the column list gets no rows from the query. Each table dropdown's ToolTip stores
    /// its row index for the change handlers below.
    /// </summary>
    protected void gvReporttables_RowDataBound(object sender, GridViewRowEventArgs e)
    {


        // infomation Schema All Name from Database pupulate
        dtTemp = (DataTable)Session["Report_Tables"];

        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DropDownList chkLeft_Table_Name = (DropDownList)e.Row.FindControl("Left_Table_Name");
            DropDownList chkLeft_Column_Name = (DropDownList)e.Row.FindControl("Left_Column_Name");
            DropDownList chkRight_Table_Name = (DropDownList)e.Row.FindControl("Right_Table_Name");
            DropDownList chkRight_Column_Name = (DropDownList)e.Row.FindControl("Right_Column_Name");
            DropDownList chkJoin_Name = (DropDownList)e.Row.FindControl("Join_Name");

            if (chkLeft_Table_Name != null && chkLeft_Column_Name != null && chkRight_Table_Name != null && chkRight_Column_Name != null && chkJoin_Name != null)
            {
                FunctionClassObj.BindDropDown(ref chkLeft_Table_Name, " select distinct table_name,table_name from INFORMATION_SCHEMA.COLUMNS order by 1 ");
                FunctionClassObj.SelectValue(ref chkLeft_Table_Name, dtTemp.Rows[e.Row.RowIndex]["Left_Table_Name"].ToString());
                chkLeft_Table_Name.ToolTip = e.Row.RowIndex.ToString();
                FunctionClassObj.BindDropDown(ref chkLeft_Column_Name, "select distinct COLUMN_NAME,COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS where table_name ='" + (chkLeft_Table_Name.SelectedValue == "--Select--" ? "0" : chkLeft_Table_Name.SelectedValue) + "' ORDER BY 1");
                FunctionClassObj.SelectValue(ref chkLeft_Column_Name, dtTemp.Rows[e.Row.RowIndex]["Left_Column_Name"].ToString());
                FunctionClassObj.BindDropDown(ref chkRight_Table_Name, "select distinct table_name,table_name from INFORMATION_SCHEMA.COLUMNS order by 1 ");
                FunctionClassObj.SelectValue(ref chkRight_Table_Name, dtTemp.Rows[e.Row.RowIndex]["Right_Table_Name"].ToString());
                chkRight_Table_Name.ToolTip = e.Row.RowIndex.ToString();
                FunctionClassObj.BindDropDown(ref chkRight_Column_Name, "select distinct COLUMN_NAME,COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS where table_name ='" + (chkRight_Table_Name.SelectedValue == "--Select--" ? "0" : chkRight_Table_Name.SelectedValue) + "' ORDER BY 1");
                FunctionClassObj.SelectValue(ref chkRight_Column_Name, dtTemp.Rows[e.Row.RowIndex]["Right_Column_Name"].ToString());
                FunctionClassObj.SelectValue(ref chkJoin_Name, dtTemp.Rows[e.Row.RowIndex]["Join_Name"].ToString());
            }
        }
    }
    protected void LinkButtonAddReportTable_Click(object sender, EventArgs e)
    {
        dtTemp = (DataTable)Session["Report_Tables"];
        UpdateDtWithGridView1(gvReporttables, dtTemp);
        Session["Report_Tables"] = dtTemp;
        DataRow dtRow = dtTemp.NewRow();
        dtTemp.Rows.Add(dtRow);
        for (int v1 = 0; v1 < dtTemp.Rows.Count; v1++)
        {
            dtTemp.Rows[v1]["Order_No"] = (v1 + 1);
        }
        dtTemp.AcceptChanges();
        Session["Report_Tables"] = dtTemp;
        FillGrid(dtTemp, ref gvReporttables);
    }
    /// <summary>
    /// Finds the sibling column dropdown through the row index kept in the sender's ToolTip, then
    /// rebinds it with the chosen table's columns.
    /// </summary>
    protected void Left_Table_Name_SelectedIndexChanged(object sender, EventArgs e)
    {
        DropDownList chkLeft_Column_Name = (DropDownList)gvReporttables.Rows[FunctionClassObj.StringToInt(((DropDownList)sender).ToolTip)].FindControl("Left_Column_Name");
        FunctionClassObj.BindDropDown(ref chkLeft_Column_Name, "select COLUMN_NAME,COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS where table_name ='" + (((DropDownList)sender).SelectedValue == "--Select--" ? "0" : ((DropDownList)sender).SelectedValue) + "' ORDER BY 1");
    }
    protected void Right_Table_Name_SelectedIndexChanged(object sender, EventArgs e)
    {
        DropDownList chkRight_Column_Name = (DropDownList)gvReporttables.Rows[FunctionClassObj.StringToInt(((DropDownList)sender).ToolTip)].FindControl("Right_Column_Name");
        FunctionClassObj.BindDropDown(ref chkRight_Column_Name, "select distinct COLUMN_NAME,COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS where table_name ='" + (((DropDownList)sender).SelectedValue == "--Select--" ? "0" : ((DropDownList)sender).SelectedValue) + "' ORDER BY 1");
    }




    /// <summary>
    /// Search fields draw on the same GetFields list, filtered by the current join rows, with
    /// "--Select--" valued "0". Control type and default operator are then restored from the
    /// session row.
    /// </summary>
    protected void gvSearchFields_RowDataBound(object sender, GridViewRowEventArgs e)
    {


        // infomation Schema All Name from Database pupulate
        dtTemp = (DataTable)Session["Report_Search"];

        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DropDownList chkSearch_Field = (DropDownList)e.Row.FindControl("Search_Field");
            DropDownList chkControl_Type = (DropDownList)e.Row.FindControl("Control_Type");
            DropDownList chkDefault_Operator = (DropDownList)e.Row.FindControl("Default_Operator");

            if (chkControl_Type != null && chkSearch_Field != null)
            {
                DataTable dtdbStructure = GetFields();
                chkSearch_Field.DataSource = dtdbStructure;
                chkSearch_Field.DataTextField = "Name";
                chkSearch_Field.DataValueField = "Name";
                chkSearch_Field.DataBind();
                chkSearch_Field.Items.Insert(0, "--Select--");
                chkSearch_Field.Items[0].Value = "0";
                FunctionClassObj.SelectValue(ref chkSearch_Field, dtTemp.Rows[e.Row.RowIndex]["Search_Field"].ToString());
                FunctionClassObj.SelectValue(ref chkControl_Type, dtTemp.Rows[e.Row.RowIndex]["Control_Type"].ToString());
            }
            if (chkDefault_Operator != null)
            {
                FunctionClassObj.SelectValue(ref chkDefault_Operator, dtTemp.Rows[e.Row.RowIndex]["Default_Operator"].ToString());
            }
        }
    }


    /// <summary>
    /// Deletes the row and renumbers Order_No, then stores the table and rebinds.
    /// </summary>
    protected void gvSearchFields_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        dtTemp = (DataTable)Session["Report_Search"];
        UpdateDtWithGridView1(gvSearchFields, dtTemp);
        dtTemp.Rows.RemoveAt(e.RowIndex);
        dtTemp.AcceptChanges();
        for (int v1 = 0; v1 < dtTemp.Rows.Count; v1++)
        {
            dtTemp.Rows[v1]["Order_No"] = (v1 + 1);
        }
        Session["Report_Search"] = dtTemp;
        FillGrid(dtTemp, ref gvSearchFields);
    }
    /// <summary>
    /// Inserts a blank search row above the clicked row with the three flags set to false, then
    /// renumbers. e.Cancel stops the grid from entering edit mode.
    /// </summary>
    protected void gvSearchFields_RowEditing(object sender, GridViewEditEventArgs e)
    {
        dtTemp = (DataTable)Session["Report_Search"];
        UpdateDtWithGridView1(gvSearchFields, dtTemp);
        Session["Report_Search"] = dtTemp;
        DataRow dtRow = dtTemp.NewRow();
        dtRow["By_On_Click"] = dtRow["Allow_Null"] = dtRow["By_Other_Db"] = false;
        dtTemp.Rows.InsertAt(dtRow, e.NewEditIndex);
        dtTemp.AcceptChanges();
        for (int v1 = 0; v1 < dtTemp.Rows.Count; v1++)
        {
            dtTemp.Rows[v1]["Order_No"] = (v1 + 1);
        }
        Session["Report_Search"] = dtTemp;
        FillGrid(dtTemp, ref gvSearchFields);
        e.Cancel = true;
    }
    /// <summary>
    /// Appends a blank search row with the three flags set to false and renumbers Order_No.
    /// </summary>
    protected void LinkButton1_Click(object sender, EventArgs e)
    {
        dtTemp = (DataTable)Session["Report_Search"];
        UpdateDtWithGridView1(gvSearchFields, dtTemp);
        Session["Report_Search"] = dtTemp;
        DataRow dtRow = dtTemp.NewRow();
        dtRow["By_On_Click"] = dtRow["Allow_Null"] = dtRow["By_Other_Db"] = false;
        dtTemp.Rows.Add(dtRow);
        dtTemp.AcceptChanges();
        for (int v1 = 0; v1 < dtTemp.Rows.Count; v1++)
        {
            dtTemp.Rows[v1]["Order_No"] = (v1 + 1);
        }
        Session["Report_Search"] = dtTemp;
        FillGrid(dtTemp, ref gvSearchFields);
    }
    /// <summary>
    /// Returns "table.[column]" names for every column whose table is on either side of a current
    /// join row. The join grid is synced first so unsaved choices count. Select() returns a
    /// separate array of rows, so rows can be marked deleted inside the loop, and AcceptChanges
    /// then removes them. With a join Orders–Customers, only Orders.[…] and Customers.[…] names
    /// stay.
    /// </summary>
    public DataTable GetFields()
    {
        DataTable dtReturn = new DataTable();
        DataTable dtTables = (DataTable)Session["Report_Tables"];
        UpdateDtWithGridView1(gvReporttables, dtTables);
        dtReturn = FunctionClassObj.GetData(@"select table_name+'.['+COLUMN_NAME+']' Name,table_name+'.['+COLUMN_NAME+']' Name,table_name from INFORMATION_SCHEMA.COLUMNS ORDER BY 1");
        foreach (DataRow dr in dtReturn.Select())
        {
            if (dtTables.Select("Left_Table_Name='" + dr["table_name"] + "' OR Right_Table_Name='" + dr["table_name"] + "'").Length == 0)
            {
                dr.Delete();
            }
        }
        dtReturn.AcceptChanges();
        return dtReturn;
    }

    /// <summary>
    /// CommandArgument carries the clicked row's Order_No. The swap partner is found by row index
    /// (i-1 or i+1), which works because Order_No is kept equal to index plus one. Moving Order_No
    /// 3 up gives index 2 the value 2 and index 1 the value 3, and the sort then reorders the rows.
    /// UP at 1 or DOWN at the last row does nothing.
    /// </summary>
    protected void lnkUpDownMaster_Click(object sender, EventArgs e)
    {
        LinkButton linkButton = (LinkButton)(sender);
        dtTemp = (DataTable)Session["Report_Details"];
        UpdateDtWithGridView(gvDetails, dtTemp);
        int Order_NowAgaint = FunctionClassObj.StringToInt(linkButton.CommandArgument);
        if (linkButton.Text == "UP")
        {
            if (!(Order_NowAgaint > 1))
            {
                return;
            }
            for (int i = 0; i < dtTemp.Rows.Count; i++)
            {
                if (FunctionClassObj.StringToInt(dtTemp.Rows[i]["Order_No"].ToString()) == Order_NowAgaint)
                {
                    dtTemp.Rows[i]["Order_No"] = Order_NowAgaint - 1;
                    dtTemp.Rows[i - 1]["Order_No"] = Order_NowAgaint;
                    dtTemp.AcceptChanges();
                    break;
                }
            }
        }
        else
        {
            if (!(Order_NowAgaint < dtTemp.Rows.Count))
            {
                return;
            }
            for (int i = 0; i < dtTemp.Rows.Count; i++)
            {
                if (FunctionClassObj.StringToInt(dtTemp.Rows[i]["Order_No"].ToString()) == Order_NowAgaint)
                {
                    dtTemp.Rows[i]["Order_No"] = Order_NowAgaint + 1;
                    dtTemp.Rows[i + 1]["Order_No"] = Order_NowAgaint;
                    dtTemp.AcceptChanges();
                    break;
                }
            }
        }
        // The sorted table from SortDataTable replaces the session copy, so later saves see the
        // new order.
        dtTemp = FunctionClassObj.SortDataTable(dtTemp, "Order_No");
        Session["Report_Details"] = dtTemp;
        gvDetails.DataSource = dtTemp;
        gvDetails.DataBind();
    }

    /// <summary>
    /// Same swap-and-sort as lnkUpDownMaster_Click, here for the join rows in Report_Tables.
    /// </summary>
    protected void lnkBtnUP_Click(object sender, EventArgs e)
    {
        LinkButton linkButton = (LinkButton)(sender);
        dtTemp = (DataTable)Session["Report_Tables"];
        UpdateDtWithGridView(gvReporttables, dtTemp);
        int Order_NowAgaint = FunctionClassObj.StringToInt(linkButton.CommandArgument);
        if (linkButton.Text == "UP")
        {
            if (!(Order_NowAgaint > 1))
            {
                return;
            }
            for (int i = 0; i < dtTemp.Rows.Count; i++)
            {
                if (FunctionClassObj.StringToInt(dtTemp.Rows[i]["Order_No"].ToString()) == Order_NowAgaint)
                {
                    dtTemp.Rows[i]["Order_No"] = Order_NowAgaint - 1;
                    dtTemp.Rows[i - 1]["Order_No"] = Order_NowAgaint;
                    dtTemp.AcceptChanges();
                    break;
                }
            }
        }
        else
        {
            if (!(Order_NowAgaint < dtTemp.Rows.Count))
            {
                return;
            }
            for (int i = 0; i < dtTemp.Rows.Count; i++)
            {
                if (FunctionClassObj.StringToInt(dtTemp.Rows[i]["Order_No"].ToString()) == Order_NowAgaint)
                {
                    dtTemp.Rows[i]["Order_No"] = Order_NowAgaint + 1;
                    dtTemp.Rows[i + 1]["Order_No"] = Order_NowAgaint;
                    dtTemp.AcceptChanges();
                    break;
                }
            }
        }
        dtTemp = FunctionClassObj.SortDataTable(dtTemp, "Order_No");
        Session["Report_Tables"] = dtTemp;
        gvReporttables.DataSource = dtTemp;
        gvReporttables.DataBind();
    }

    /// <summary>
    /// Same swap-and-sort for the search rows in Report_Search.
    /// </summary>
    protected void lnkUpDownSearch_Click(object sender, EventArgs e)
    {
        LinkButton linkButton = (LinkButton)(sender);
        dtTemp = (DataTable)Session["Report_Search"];
        UpdateDtWithGridView(gvSearchFields, dtTemp);
        int Order_NowAgaint = FunctionClassObj.StringToInt(linkButton.CommandArgument);
        if (linkButton.Text == "UP")
        {
            if (!(Order_NowAgaint > 1))
            {
                return;
            }
            for (int i = 0; i < dtTemp.Rows.Count; i++)
            {
                if (FunctionClassObj.StringToInt(dtTemp.Rows[i]["Order_No"].ToString()) == Order_NowAgaint)
                {
                    dtTemp.Rows[i]["Order_No"] = Order_NowAgaint - 1;
                    dtTemp.Rows[i - 1]["Order_No"] = Order_NowAgaint;
                    dtTemp.AcceptChanges();
                    break;
                }
            }
        }
        else
        {
            if (!(Order_NowAgaint < dtTemp.Rows.Count))
            {
                return;
            }
            for (int i = 0; i < dtTemp.Rows.Count; i++)
            {
                if (FunctionClassObj.StringToInt(dtTemp.Rows[i]["Order_No"].ToString()) == Order_NowAgaint)
                {
                    dtTemp.Rows[i]["Order_No"] = Order_NowAgaint + 1;
                    dtTemp.Rows[i + 1]["Order_No"] = Order_NowAgaint;
                    dtTemp.AcceptChanges();
                    break;
                }
            }
        }
        dtTemp = FunctionClassObj.SortDataTable(dtTemp, "Order_No");
        Session["Report_Search"] = dtTemp;
        gvSearchFields.DataSource = dtTemp;
        gvSearchFields.DataBind();
    }
    /// <summary>
    /// Binds the table whether it has rows or not. A null table leaves the grid as it was.
    /// </summary>
    public void FillGrid(DataTable paraDt, ref GridView gv)
    {
        if (paraDt != null)
        {
            if (paraDt.Rows.Count > 0)
            {
                gv.DataSource = paraDt;
                gv.DataBind();
            }
            else
            {
                gv.DataSource = paraDt;
                gv.DataBind();
            }
        }
    }

    /// <summary>
    /// Builds the report SELECT from the session tables. Visible detail rows supply the columns,
    /// GROUP BY items and ORDER BY ordinals. Any row's Criteria, visible or not, adds a WHERE
    /// group, and the join rows make up FROM. Result shape: SELECT cols FROM joins WHERE 1=1 [AND
    /// groups] [GROUP BY …] [Order By …].
    /// </summary>
    protected string ReportQuery(DataTable dtTables, DataTable dtReportField)
    {
        string qry = "";
        string Group_By = "";
        string Order_By = "";
        string Criteria = "";
        string Criteria_Temp = "";
        string Join_Statements = "";
        string column = "";
        int columnNo = 0;
        // With no detail rows at all this starts "SELECT *", and the column list stays empty.
        if (dtReportField.Rows.Count == 0)
        {
            qry = "SELECT * ";
        }
        else
        {
            qry = "SELECT ";
        }
        for (int v1 = 0; v1 < dtReportField.Rows.Count; v1++)
        {
            // Hidden rows add nothing to the select list, grouping or ordering, and they do not
            // advance columnNo. Their Criteria is still applied below.
            if (dtReportField.Rows[v1]["Visible_Field"].ToString().ToLower() == "true")
            {
                string Column_text = "";
                columnNo++;

                // A formula row contributes its Field_Formula text exactly as typed.
                if (dtReportField.Rows[v1]["Field_Name"].ToString() == "--Formula")
                {
                    Column_text += " " + dtReportField.Rows[v1]["Field_Formula"].ToString();
                }
                else if (dtReportField.Rows[v1]["Function_Name"].ToString() != "--Select--")
                {
                    // An aggregate wraps the field, and when no display name exists it gets an
                    // alias built from the field with dots and brackets removed. For example, SUM
                    // on Orders.[Qty] gives "SUM(Orders.[Qty]) OrdersQty_SUM".
                    Column_text += "" + dtReportField.Rows[v1]["Function_Name"].ToString() + "(" + dtReportField.Rows[v1]["Field_Name"].ToString() + ") ";
                    if (string.IsNullOrEmpty(dtReportField.Rows[v1]["Display_Name"].ToString()))
                    {
                        Column_text += "" + dtReportField.Rows[v1]["Field_Name"].ToString().Replace(".", "").Replace("[", "").Replace("]", "") + "_" + dtReportField.Rows[v1]["Function_Name"].ToString() + "";
                    }
                }
                else
                {
                    Column_text += "" + dtReportField.Rows[v1]["Field_Name"].ToString();
                }

                // A non-blank display name becomes a bracketed alias, for example "Orders.[Qty]
                // [Quantity]".
                if (!string.IsNullOrEmpty(dtReportField.Rows[v1]["Display_Name"].ToString().Trim()))
                {
                    Column_text += " [" + dtReportField.Rows[v1]["Display_Name"].ToString() + "]";
                }
                if (string.IsNullOrEmpty(column))
                {
                    column = Column_text;
                }
                else
                {
                    column = column + "," + Column_text;
                }
                // Convert.ToBoolean needs "True" or "False" text here, and empty text throws a
                // FormatException. Grouping uses the formula text for formula rows and the field
                // name otherwise.
                if (Convert.ToBoolean(dtReportField.Rows[v1]["Group_By"].ToString()))
                {
                    if (string.IsNullOrEmpty(Group_By))
                    {
                        Group_By += dtReportField.Rows[v1]["Field_Name"].ToString() == "--Formula" ? dtReportField.Rows[v1]["Field_Formula"].ToString() : dtReportField.Rows[v1]["Field_Name"].ToString();
                    }
                    else
                    {
                        Group_By = Group_By + "," + (dtReportField.Rows[v1]["Field_Name"].ToString() == "--Formula" ? dtReportField.Rows[v1]["Field_Formula"].ToString() : dtReportField.Rows[v1]["Field_Name"].ToString());
                    }
                }
                // Ordering is by output position. If the second visible column is flagged, the
                // clause is "Order By 2".
                if (Convert.ToBoolean(dtReportField.Rows[v1]["Order_By"].ToString()))
                {
                    if (string.IsNullOrEmpty(Order_By))
                    {
                        Order_By += "" + columnNo;
                    }
                    else
                    {
                        Order_By = Order_By + "," + columnNo;
                    }
                }
            }
            // Criteria text is uppercased, including literal values, and split around " OR " and "
            // AND ". Parts without a comparison get " = ". For Orders.[Type], "'a' or >5" becomes
            // ( Orders.[Type] = 'A' OR Orders.[Type] >5 ). A second field's group is appended with
            // AND. Formula rows are skipped.
            if (!string.IsNullOrEmpty(dtReportField.Rows[v1]["Criteria"].ToString().Trim()) && dtReportField.Rows[v1]["Field_Name"].ToString() != "--Formula")
            {
                Criteria_Temp = dtReportField.Rows[v1]["Criteria"].ToString().ToUpper();
                Criteria_Temp = Criteria_Temp.Replace(" OR ", "#OR#").Replace(" AND ", "#AND#");
                string[] criteriaParts = Criteria_Temp.Split('#');
                if (string.IsNullOrEmpty(Criteria))
                {
                    Criteria += " ( ";
                }
                else
                {
                    Criteria += " AND ( ";
                }
                for (int v2 = 0; v2 < criteriaParts.Length; v2++)
                {
                    if (criteriaParts[v2].ToLower().Trim() != "or" && criteriaParts[v2].ToLower().Trim() != "and")
                    {
                        if ((criteriaParts[v2].Contains(">") || criteriaParts[v2].Contains("<")) || criteriaParts[v2].Contains("="))
                        {
                            Criteria += " " + dtReportField.Rows[v1]["Field_Name"].ToString() + " " + criteriaParts[v2];
                        }
                        else
                        {
                            Criteria += " " + dtReportField.Rows[v1]["Field_Name"].ToString() + " = " + criteriaParts[v2];
                        }
                    }
                    else
                        Criteria += " " + criteriaParts[v2] + "";
                }
                Criteria += " )";
            }
        }
        // The first join row's left table opens the FROM. Each row whose right table is not "0"
        // adds a JOIN: "Default" gives a plain JOIN, and another name such as LEFT gives "LEFT
        // JOIN". The ON clause uses bare table names, for example "[Sales].dbo.Orders JOIN
        // [Sales].dbo.Customers ON Customers.Id = Orders.CustId".
        for (int v1 = 0; dtTables.Rows.Count > v1; v1++)
        {
            if (v1 == 0)
            {
                Join_Statements += sDatabaseName + ".dbo." + dtTables.Rows[v1]["Left_Table_Name"].ToString() + "";
            }
            if (dtTables.Rows[v1]["Right_Table_Name"].ToString() != "0")
            {
                Join_Statements += " " + (dtTables.Rows[v1]["Join_Name"].ToString() == "Default" ? "JOIN" : " " + dtTables.Rows[v1]["Join_Name"] + " JOIN") + " " + sDatabaseName + ".dbo." + dtTables.Rows[v1]["Right_Table_Name"].ToString() + " ON " + dtTables.Rows[v1]["Right_Table_Name"].ToString() + "." +
                                dtTables.Rows[v1]["Right_Column_Name"].ToString() + " = " + dtTables.Rows[v1]["Left_Table_Name"].ToString() + "." +
                                dtTables.Rows[v1]["Left_Column_Name"].ToString();
            }
        }
        // WHERE 1=1 is always written, so the criteria groups can follow with a leading AND.
        qry = qry +
            column +
            " FROM "
            + Join_Statements +
            (Criteria != "" ? " WHERE 1=1 AND " + Criteria : " WHERE 1=1 ") +
            (Group_By != "" ? " GROUP BY " + Group_By + "" : "") +
            (Order_By != "" ? " Order By " + Order_By + "" : "");

        return qry;
    }

    /// <summary>
    /// Sets every user checkbox to the state of the select-all box.
    /// </summary>
    protected void chkSelectAll_CheckedChanged(object sender, EventArgs e)
    {
        foreach (DataListItem item in dlUsers.Items)
        {
            ((CheckBox)(item.FindControl("UserName"))).Checked = chkSelectAll.Checked;
        }
    }
    /// <summary>
    /// Copy needs the edit right. It switches to Add mode and blanks the name while keeping the
    /// loaded settings and the session child tables. The next Save then inserts a new master row
    /// and writes the copied child rows under the new id.
    /// </summary>
    protected void btnCopy_Click(object sender, EventArgs e)
    {
        if (lblEditRight.Text == "False")
        {


            Master.SuccessMessage("Access Denied.");
            return;
        }
        lblMode.Text = "Add";
        txtReportName.Text = "";
    }
    /// <summary>
    /// The query text box is editable only for a custom query; otherwise Save regenerates it.
    /// </summary>
    protected void Custom_Query_CheckedChanged(object sender, EventArgs e)
    {
        if (Custom_Query.Checked)
        {
            Report_Query.Enabled = true;
        }
        else
        {
            Report_Query.Enabled = false;
        }
    }
    /// <summary>
    /// Index 0 is skipped as the placeholder. The chosen report is loaded straight into dtMain by
    /// Report_Id, through TableQuery when one is set, or else through a subquery that adds row_id
    /// from time_stamp and row_no. rowId is set here for the later timestamp check.
    /// </summary>
    protected void ProcessReportList_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (CustomReportList.SelectedIndex > 0)
        {
            string strQuery = "SELECT * FROM (";
            if (!string.IsNullOrEmpty(TableQuery))
            {
                strQuery += TableQuery;
            }
            else
            {
                strQuery += "SELECT *," + "Convert(int, time_stamp) as row_id, row_number() over (order by " + TableOrderBy + ") as row_no " + "from " + TableName + "";
            }
            strQuery += ") as " + TableName + " where Report_Id = " + CustomReportList.SelectedValue + "";
            dtMain = FunctionClassObj.GetData(strQuery);
            if (dtMain.Rows.Count > 0)
            {
                rowId = Convert.ToInt32(dtMain.Rows[0]["row_id"].ToString());
            }
            else
            {
                rowId = 0;
            }
            DisplayData();
        }
    }




    protected void btnExecuteQuery_Click(object sender, EventArgs e)
    {
        try
        {
            // The query is refused when its uppercased text contains any of these command words,
            // checked as plain substrings.
            if (!string.IsNullOrEmpty(txtExecuteQuery.Text))
            {
                if (txtExecuteQuery.Text.ToUpper().Contains("DELETE "))
                {
                    lblmsg.Text = "Do Not Use Delete Command";
                    return;
                }
                if (txtExecuteQuery.Text.ToUpper().Contains("DROP "))
                {
                    lblmsg.Text = "Do Not Use Drop Command";
                    return;
                }
                if (txtExecuteQuery.Text.ToUpper().Contains("TRUNCATE "))
                {
                    lblmsg.Text = "Do Not Use Truncate Command";
                    return;
                }
                if (txtExecuteQuery.Text.ToUpper().Contains("UPDATE "))
                {
                    lblmsg.Text = "Do Not Use Update Command";
                    return;
                }
                if (txtExecuteQuery.Text.ToUpper().Contains("ALTER "))
                {
                    lblmsg.Text = "Do Not Use Alter Command";
                    return;
                }
                if (txtExecuteQuery.Text.ToUpper().Contains("COMMIT") || txtExecuteQuery.Text.ToUpper().Contains("ROLLBACK"))
                {
                    lblmsg.Text = "Do Not Use Commit or Rollback Command";
                    return;
                }
                // All five result grids are cleared first, so results left from a previous run
                // never show beside new ones.
                GRDExecuteQuery.DataSource = null;
                GRDExecuteQuery.DataBind();
                GRDExecuteQuery1.DataSource = null;
                GRDExecuteQuery1.DataBind();
                GRDExecuteQuery2.DataSource = null;
                GRDExecuteQuery2.DataBind();
                GRDExecuteQuery3.DataSource = null;
                GRDExecuteQuery3.DataBind();
                GRDExecuteQuery4.DataSource = null;
                GRDExecuteQuery4.DataBind();

                // Whatever the query changes is rolled back: only its results are shown.
                DataSet ds = FunctionClassObj.GetDataSet("BEGIN TRANSACTION; " + txtExecuteQuery.Text.Trim() + Environment.NewLine + " ROLLBACK TRANSACTION");
                // Up to five result sets are shown, one per grid, in order; any beyond the fifth
                // are not displayed.
                if (ds.Tables.Count >= 1)
                {
                    GRDExecuteQuery.DataSource = ds.Tables[0];
                    GRDExecuteQuery.DataBind();
                }
                if (ds.Tables.Count >= 2)
                {
                    GRDExecuteQuery1.DataSource = ds.Tables[1];
                    GRDExecuteQuery1.DataBind();
                }
                if (ds.Tables.Count >= 3)
                {
                    GRDExecuteQuery2.DataSource = ds.Tables[2];
                    GRDExecuteQuery2.DataBind();
                }
                if (ds.Tables.Count >= 4)
                {
                    GRDExecuteQuery3.DataSource = ds.Tables[3];
                    GRDExecuteQuery3.DataBind();
                }
                if (ds.Tables.Count >= 5)
                {
                    GRDExecuteQuery4.DataSource = ds.Tables[4];
                    GRDExecuteQuery4.DataBind();
                }
                // The count is taken from the first result set. A batch that returns no result set
                // makes ds.Tables[0] throw, and the catch then shows that exception's message and
                // stack trace.
                lblmsg.Text = "Execute Successfull Total Record  :- " + ds.Tables[0].Rows.Count.ToString();
            }
        }
        catch (Exception ex)
        {
            lblmsg.Text = "Meaasge :- " + ex.Message + "   ,  Strack :- " + ex.StackTrace;
        }
    }



    protected void btnUpload_Click(object sender, EventArgs e)
    {
        try
        {

            // Index 0 of the dropdown is not a report, so an upload needs a real selection first.
            if (ddlRDLCReport.SelectedIndex <= 0)
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "dd", "alert('Please Select Report !')", true);
                return;
            }
            // Uploads go to the RDLCReports folder in the application, which is created if it does
            // not exist.
            string ServerPath = "~/RDLCReports";
            bool folderExists = Directory.Exists(Server.MapPath(ServerPath));
            if (!folderExists)
                Directory.CreateDirectory(Server.MapPath(ServerPath));

            // The extension test is case-sensitive, so "report.RDLC" is refused.
            if (FURDLCFile.HasFile && (Path.GetExtension(FURDLCFile.FileName) == ".rdlc"))
            {
                // The file is saved under the selected report's name rather than the uploaded
                // name, replacing any existing file. Choosing Sales and uploading x.rdlc writes
                // Sales.rdlc.
                string filename = Server.MapPath(ServerPath + "/" + ddlRDLCReport.SelectedItem.Text.Trim() + Path.GetExtension(FURDLCFile.FileName));
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                FURDLCFile.SaveAs(filename);
                ScriptManager.RegisterStartupScript(this, GetType(), "dd", "alert('File Upload Successfully')", true);
                ddlRDLCReport.SelectedIndex = 0;
            }
            else
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "dd", "alert('Please Select Only .rdlc File !')", true);
            }
        }
        catch (Exception ex)
        {
            // The exception message is placed inside the alert script's quotes as it is.
            ScriptManager.RegisterStartupScript(this, GetType(), "dd", "alert('" + ex.Message + "')", true);
        }
    }
}
