/*
 * Base page for ASP.NET Web Forms data-entry screens that keeps a one-record cursor over a
 * database table and moves it with toolbar commands. MyButtonClick changes currentPosition,
 * GetData loads the record whose row_number equals that position into dtMain and sets rowId from
 * it, and the virtual DisplayData, ClearData and MyRefresh hooks let a subclass show the record or
 * react to a command. GetData has to run before a Delete so that rowId belongs to the record on
 * screen. The rest are session-backed helpers for group, financial year and branch filters,
 * copying grid input into a DataTable, reading user rights into labels, logging, paging, sorting,
 * and exporting grids or tables as Excel, Word, CSV, text or PDF.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Data.SqlClient;
/// <summary>
/// All SQL in this class is sent as text through FunctionClassObj, and per-user values come from
/// Session, so a subclass instance only holds them for the current request.
/// </summary>
public class MyDataPage : System.Web.UI.Page
{
    /// <summary>
    /// Holds the one record fetched by GetData, and an empty table when the position has no row;
    /// navigation and Delete check its Rows.Count.
    /// </summary>
    public DataTable dtMain;
    /// <summary>
    /// Scratch table for helper queries, such as the MAX(row_no) lookup used by Delete and Last.
    /// </summary>
    public DataTable dtTemp;
    public DataTable dtSubTable;
    public DataTable dtUserRights;
    public DataTable dtUserID;

    /// <summary>
    /// The getter copies the session value into the GroupName field and returns that field. With no
    /// session value it returns whatever this instance last cached, which is null on a new page
    /// object. The setter writes only the session.
    /// </summary>
    public string Group_Name
    {
        get
        {           
            // The cache is refreshed only when the session holds a value, so clearing the session
            // does not clear GroupName on an instance that already read it.
            if (Session["Group_Name"] != null)
            {
                GroupName = Convert.ToString(Session["Group_Name"]);
            }
            return GroupName;
        }
        set
        {
            Session["Group_Name"] = value;
        }
    }

    /// <summary>
    /// The leading space lets these be appended straight onto a column name, e.g. "Name" +
    /// DESCENDING gives "Name DESC".
    /// </summary>
    public const string ASCENDING = " ASC";
    public const string DESCENDING = " DESC";

    /// <summary>
    /// currentPosition is the 1-based row_no of the record shown, matched against row_number() in
    /// GetData. rowId is the int form of that record's time_stamp, or 0 when there is no current
    /// record.
    /// </summary>
    public int currentPosition;
    public int rowId;
    /// <summary>
    /// TableOrderBy is pasted into "row_number() over (order by ...)" and decides record order.
    /// TableName is both the source table and the alias of the outer query. TableQuery, when set,
    /// replaces the inner SELECT and must itself yield row_no and row_id columns, because GetData
    /// filters on row_no and reads row_id.
    /// </summary>
    public string TableOrderBy;
    public string TableName;
    public string _Fin_Year;
    public string TableQuery;
    public string TableOrderBySearch;

    string _BranchIds;

    /// <summary>
    /// Returns the session Fin_Year. When it is missing, Redirect with true ends the response, so
    /// the "0" default is not handed back on that path.
    /// </summary>
    public string Fin_Year
    {
        get
        {
            _Fin_Year = "0";

            if (Session["Fin_Year"] != null)
            {
                _Fin_Year = Convert.ToString(Session["Fin_Year"]);
            }
            else
            {
                Response.Redirect("~/FinancialYear.aspx", true);
            }

            return _Fin_Year;
        }
    }

    bool _IsJobWork;
    public static string _finyear;

    string GroupName;
    /// <summary>
    /// Static, so it reads the session through HttpContext.Current instead of the page. Unlike
    /// Fin_Year it returns "0" rather than redirecting when no year is set.
    /// </summary>
    public static string finyear
    {
        get
        {
            // A request's own value: the shared field would be another request's between its
            // write and this return.
            string year = "0";

            if (System.Web.HttpContext.Current.Session["Fin_Year"] != null)
            {
                year = Convert.ToString(System.Web.HttpContext.Current.Session["Fin_Year"]);
            }

            return year;
        }

    }

    /// <summary>
    /// Builds a dd/MM/yyyy date from the first four characters of the Financial_Year session text.
    /// For "2023-2024" this gives "01/04/2023".
    /// </summary>
    public string pFin_Start_Date
    {
        get
        {
            if (Session["Financial_Year"] != null)
            {
                // A session value shorter than four characters makes Substring throw. Without a
                // session value the last cached FinStartDate is returned, which is null on a new
                // instance.
                FinStartDate = "01/04/" + Convert.ToString(Session["Financial_Year"]).Substring(0, 4);
            }

            return FinStartDate;
        }
    }

    /// <summary>
    /// Takes the four characters starting at index 5, so the value needs at least nine characters.
    /// For "2023-2024" this gives "31/03/2024".
    /// </summary>
    public string pFin_End_Date
    {
        get
        {
            if (Session["Financial_Year"] != null)
            {
                FinEndDate = "31/03/" + Convert.ToString(Session["Financial_Year"]).Substring(5, 4);
            }
            return FinEndDate;
        }
    }

    bool CompCheck;
    string FinStartDate;
    string FinEndDate;
    string _Type;
    string _BillAdjGp_Name;
    string _GrpPaymentReminder;
    public static string _billparty;
    public static string _partytable;


 
    /// <summary>
    /// Every query, command, scalar lookup and time-stamp check below goes through this object.
    /// </summary>
    public FunciotnClass FunctionClassObj = new FunciotnClass();
    public GetIPAddress getIPAddressObj = new GetIPAddress();
    /// <summary>
    /// Creating both tables up front means Rows.Count checks do not hit null before the first
    /// fetch.
    /// </summary>
    public MyDataPage()
    {
        this.dtMain = new DataTable();
        this.dtTemp = new DataTable();
    }

    /// <summary>
    /// Example: TableName "Item_Master", TableOrderBy "Item_Name", currentPosition 3 gives "SELECT
    /// * FROM (SELECT *,Convert(int, time_stamp) as row_id, row_number() over (order by Item_Name)
    /// as row_no from Item_Master) as Item_Master where row_no = 3".
    /// </summary>
    public virtual void GetData()
    {
        // The alias at the end needs TableName even when TableQuery supplies the inner query, so
        // an empty TableName stops here in both cases.
        if (TableName == "")
        {
            DisplayMessage("Provide Table Name or Table Query in form design");
            return;
        }
        string Query = "SELECT * FROM (";
        if (!string.IsNullOrEmpty(TableQuery))
        {
            Query += TableQuery;
        }
        else
        {
            // The time_stamp column converted to int becomes row_id, which Delete later uses both
            // to find the row and for the time-stamp check.
            Query += "SELECT *,Convert(int, time_stamp) as row_id, row_number() over (order by " + TableOrderBy + ") as row_no from " + TableName;
        }
        // Positions with no matching row_no, such as 0 or one past the last record, return an
        // empty table. Next and Previous rely on this to detect the ends.
        Query += ") as " + TableName + " where row_no = " + currentPosition.ToString();
        dtMain = FunctionClassObj.GetData(Query);
        if (dtMain.Rows.Count > 0)
        {
            // rowId follows the loaded record; 0 marks "no record", and Delete then does nothing.
            rowId = Convert.ToInt32(dtMain.Rows[0]["row_id"].ToString());
        }
        else
        {
            rowId = 0;
        }
    }
    /// <summary>
    /// Empty hooks. Navigation calls them after every fetch, so a subclass that does not override
    /// them shows nothing.
    /// </summary>
    public virtual void DisplayData()
    {
    }
    public virtual void ClearData()
    {
    }
    /// <summary>
    /// The base version acts only on "Delete". Every other command string, including Add, Edit,
    /// Save, First and the export command, passes through with no effect.
    /// </summary>
    public virtual void MyRefresh(string command)
    {
        switch (command)
        {
            case "Add":
                break;
            case "Edit":
                break;
            case "Delete":
                //Code for Delete the Record
                if (rowId > 0)
                {
                    // When CheckTimeStamp returns false, the method leaves before deleting, so the
                    // record and the screen stay as they were.
                    if (!FunctionClassObj.CheckTimeStamp(TableName, rowId))
                    {
                        return;
                    }
                    // Deletes by the converted time_stamp rather than by position. The GetData
                    // call that follows, at the same position, then loads the record that moved up
                    // into that row number.
                    FunctionClassObj.ExecuteCommand("DELETE " + TableName + " WHERE Convert(Int, time_stamp) = " + rowId.ToString());
                    //Get the data based on the current position.
                    GetData();
                    // An empty result means the deleted record was the last one. Example: with
                    // five records, deleting number 5 leaves position 5 empty, MAX returns 4, and
                    // record 4 is shown.
                    if (dtMain.Rows.Count > 0)
                    {
                        DisplayData();
                    }
                    else
                    {
                        //Get the max row number from the table
                        dtTemp = FunctionClassObj.GetData("SELECT MAX(Row_No) FROM (SELECT Row_Number() OVER (ORDER BY "+TableOrderBy+") AS Row_No FROM " + TableName + ") AS " + TableName);
                        // MAX over an empty table returns NULL, which arrives as DBNull, and
                        // DBNull.Value.ToString() is empty text. After deleting the only record,
                        // the position resets to 1 and the form is cleared.
                        if (dtTemp.Rows[0][0].ToString() == DBNull.Value.ToString())
                        {
                            currentPosition = 1;
                            ClearData();
                        }
                        else
                        {
                            //Set the total no of records row no to the current position
                            currentPosition = Convert.ToInt32(dtTemp.Rows[0][0].ToString());
                            //Get the data according to the current position
                            GetData();
                            DisplayData();
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Dispatches toolbar commands. Navigation commands move currentPosition, reload and redisplay,
    /// and then pass the same command to MyRefresh so that an override can follow up.
    /// </summary>
    public void MyButtonClick(string command)
    {
        switch (command)
        {
            // ClearData runs before MyRefresh, so an override sees an empty form when it handles
            // Add.
            case "Add":
                ClearData();
                MyRefresh("Add");
                break;
            case "Delete":
                MyRefresh("Delete");
                break;
            // Export and Save go straight to MyRefresh, which does nothing for them in the base
            // class.
            case "MexporttoExcel":
                MyRefresh("MexporttoExcel");
                break;
            case "Save":
                MyRefresh("Save");
                break;
            case "Cancel":
                cancel();
                break;
            case "First":
                currentPosition = 1;
                GetData();
                DisplayData();
                MyRefresh("First");
                break;
            // Steps forward, and if that row_no has no row, steps back and reloads, so the last
            // record stays shown. Example: on record 4 of 4, the position goes to 5, the fetch
            // comes back empty, and it returns to 4.
            case "Next":
                currentPosition = currentPosition + 1;
                GetData();
                if (dtMain.Rows.Count == 0)
                {
                    currentPosition = currentPosition - 1;
                    GetData();
                }
                // Keeps the position from staying negative if it was already below zero when Next
                // was pressed.
                if (currentPosition < 0)
                {
                    currentPosition = 0;
                }
                DisplayData();
                MyRefresh("Next");
                break;
            // At record 1 the position drops to 0, which has no row_no, so it goes back to 1 and
            // reloads the first record.
            case "Previous":
                currentPosition = currentPosition - 1;
                GetData();
                if (dtMain.Rows.Count == 0)
                {
                    currentPosition = currentPosition + 1;
                    GetData();
                }
                DisplayData();
                MyRefresh("Previous");
                break;
            // Uses the same MAX(row_no) query as Delete to jump to the final record.
            case "Last":
                dtTemp = FunctionClassObj.GetData("select max(row_no) from (select row_number() over (order by " + TableOrderBy + ") as row_no from " + TableName + ") as " + TableName);
                // On an empty table the form is cleared, but currentPosition is not changed and
                // MyRefresh("Last") is not called.
                if (dtTemp.Rows[0][0].ToString() == DBNull.Value.ToString())
                {
                    ClearData();
                }
                else
                {
                    currentPosition = Convert.ToInt32(dtTemp.Rows[0][0].ToString());
                    GetData();
                    DisplayData();
                    MyRefresh("Last");
                }
                break;
        }
    }
    /// <summary>
    /// Reloads the current record from the database, replacing whatever was typed on screen, and
    /// then notifies MyRefresh.
    /// </summary>
    public void cancel()
    {
        GetData();
        DisplayData();
        MyRefresh("Cancel");
    }

    /// <summary>
    /// Shows msg as a browser alert through ScriptManager, so it also works during partial
    /// postbacks.
    /// </summary>
    public virtual void DisplayMessage(string msg)
    {
        // Single quotes are removed because the message is placed inside the alert('...') string
        // literal. For example, "can't save" is shown as "cant save".
        msg = msg.Replace("'", "");
        ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "", "alert('" + msg + "')", true);
    }

    /// <summary>
    /// A null table is ignored. An empty table gets one blank row added before binding, so the grid
    /// renders one empty row instead of none.
    /// </summary>
    public void FillGrid(ref GridView gvPara, DataTable paraDt)
    {
        if (paraDt != null)
        {
            if (paraDt.Rows.Count > 0)
            {
                gvPara.DataSource = paraDt;
                gvPara.DataBind();
            }
            else
            {
                // The blank row is added to the caller's own DataTable, which afterwards has
                // Rows.Count 1.
                DataRow drNew;
                drNew = paraDt.NewRow();
                paraDt.Rows.Add(drNew);
                gvPara.DataSource = paraDt;
                gvPara.DataBind();
            }
        }
    }

    /// <summary>
    /// Rebuilds paraDt from grid input: it clears the rows, adds one row per grid row, and copies
    /// each cell's input control into the column whose name equals that control's ID. Each cell
    /// must have a child at index 1 that is the input control; a cell with fewer children throws,
    /// and this is not caught.
    /// </summary>
    public void UpdateDtWithGridView(GridView paraGV, DataTable paraDt)
    {
        string txtTypeName;
        string columnName;
        string currentValue;
        // Existing rows are dropped first, so row i of the table always matches row i of the grid.
        paraDt.Rows.Clear();
        if (paraGV.Rows.Count > 0)
        {

            for (int i = 0; i < paraGV.Rows.Count; i++)
            {
                // Because the table starts empty, this adds exactly one row on each pass.
                if (paraDt.Rows.Count < paraGV.Rows.Count)
                {
                    paraDt.Rows.Add(paraDt.NewRow());
                }
                for (int j = 0; j < paraGV.Rows[i].Controls.Count; j++)
                {
                    //// Getting type name of control
                    txtTypeName = paraGV.Rows[i].Controls[j].Controls[1].GetType().ToString();
                    // Only the class name after the last dot is kept, so
                    // "System.Web.UI.WebControls.TextBox" becomes "TextBox".
                    txtTypeName = txtTypeName.Substring(txtTypeName.LastIndexOf(".") + 1);
                    // The control ID selects the column, so template control IDs must match
                    // DataTable column names.
                    columnName = paraGV.Rows[i].Controls[j].Controls[1].ID;
                    ////Get the values of control according to control type.

                    currentValue = "";
                    // Any control that is not a TextBox, DropDownList or CheckBox leaves
                    // currentValue empty, and its cell is skipped.
                    if (txtTypeName == "TextBox")
                    {
                        // Text is kept as typed, as in UpdateDtWithGridView1; quotes are stripped in
                        // UpdateDtWithGridView2.
                        currentValue = ((TextBox)(paraGV.Rows[i].Controls[j].Controls[1])).Text.Trim();
                    }
                    else if (txtTypeName == "DropDownList")
                    {
                        currentValue = ((DropDownList)(paraGV.Rows[i].Controls[j].Controls[1])).SelectedValue;
                    }

                    else if (txtTypeName == "CheckBox")
                    {
                        // Stores "True" or "False", which the DataTable converts when the column
                        // is boolean.
                        currentValue = ((CheckBox)(paraGV.Rows[i].Controls[j].Controls[1])).Checked.ToString();
                    }

                    // str works as a check that the column exists: it stays empty when the lookup
                    // below throws.
                    string str = "";

                    try
                    {
                        // A new row holds DBNull in every column, so for an existing column str
                        // becomes "DBNull". A column name the table lacks throws, and the catch
                        // leaves str empty.
                        str = paraDt.Rows[i][columnName].GetType().ToString();
                        str = str.Substring(str.LastIndexOf(".") + 1);
                    }
                    catch (Exception)
                    {
                        //For some integer type column there is some errror, leaveit.
                    }


                    // Empty input is never written, so that column stays DBNull. A value the
                    // column type rejects is dropped by the catch below.
                    if (str != "" && currentValue != "")
                    {
                        try
                        {
                            paraDt.Rows[i][columnName] = currentValue;
                        }
                        catch (Exception)
                        {
                            //In some tables there is other columns in dttable and columns present on grid view
                            //Because of that there is some error, leave it
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Works like UpdateDtWithGridView, but it also removes single quotes from text and turns
    /// slash-containing input for DateTime columns into dates.
    /// </summary>
    public void UpdateDtWithGridView2(GridView paraGV, DataTable paraDt)
    {
        string txtTypeName;
        string columnName;
        string currentValue;
        paraDt.Rows.Clear();
        if (paraGV.Rows.Count > 0)
        {

            for (int i = 0; i < paraGV.Rows.Count; i++)
            {
                if (paraDt.Rows.Count < paraGV.Rows.Count)
                {
                    paraDt.Rows.Add(paraDt.NewRow());
                }
                for (int j = 0; j < paraGV.Rows[i].Controls.Count; j++)
                {
                    //// Getting type name of control
                    txtTypeName = paraGV.Rows[i].Controls[j].Controls[1].GetType().ToString();
                    txtTypeName = txtTypeName.Substring(txtTypeName.LastIndexOf(".") + 1);
                    columnName = paraGV.Rows[i].Controls[j].Controls[1].ID;
                    ////Get the values of control according to control type.

                    currentValue = "";
                    if (txtTypeName == "TextBox")
                    {
                        // Single quotes are stripped before storing, so "it's" is stored as "its".
                        currentValue = ((TextBox)(paraGV.Rows[i].Controls[j].Controls[1])).Text.Trim().Replace("'", "");
                    }
                    else if (txtTypeName == "DropDownList")
                    {
                        currentValue = ((DropDownList)(paraGV.Rows[i].Controls[j].Controls[1])).SelectedValue;
                    }

                    else if (txtTypeName == "CheckBox")
                    {
                        currentValue = ((CheckBox)(paraGV.Rows[i].Controls[j].Controls[1])).Checked.ToString();
                    }

                    string str = "";

                    try
                    {
                        // Same column-existence test: "DBNull" for a known column on a fresh row,
                        // empty text when the column is missing.
                        str = paraDt.Rows[i][columnName].GetType().ToString();
                        str = str.Substring(str.LastIndexOf(".") + 1);
                    }
                    catch
                    {
                        //For some integer type column there is some errror, leaveit.
                    }


                    // Both missing columns and failed conversions end in the silent catch, leaving
                    // the column DBNull.
                    if (str != "" && currentValue != "")
                    {
                        try
                        {
                            // A value containing "/" in a date column is treated as a date. ConvertMdy
                            // must turn it into MM/dd/yyyy text, which is then parsed with the
                            // invariant culture. A failed parse drops the value silently through the
                            // catch below.
                            if (currentValue.Contains("/") && paraDt.Columns[columnName].DataType == typeof(DateTime))
                            {
                                FunctionClassObj.ConvertMdyWithNull(currentValue);
                                paraDt.Rows[i][columnName] = DateTime.ParseExact(FunctionClassObj.ConvertMdy(currentValue), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                paraDt.Rows[i][columnName] = currentValue;
                            }
                        }
                        catch
                        {
                            //In some tables there is other columns in dttable and columns present on grid view
                            //Because of that there is some error, leave it
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same copy as UpdateDtWithGridView, except that the assignment is not wrapped in try. A value
    /// the column cannot take, such as "abc" in an int column, throws to the caller instead of
    /// being skipped.
    /// </summary>
    public void UpdateDtWithGridView1(GridView paraGV, DataTable paraDt)
    {
        string txtTypeName;
        string columnName;
        string currentValue;
        paraDt.Rows.Clear();
        if (paraGV.Rows.Count > 0)
        {

            for (int i = 0; i < paraGV.Rows.Count; i++)
            {
                if (paraDt.Rows.Count < paraGV.Rows.Count)
                {
                    paraDt.Rows.Add(paraDt.NewRow());
                }
                for (int j = 0; j < paraGV.Rows[i].Controls.Count; j++)
                {
                    //// Getting type name of control
                    txtTypeName = paraGV.Rows[i].Controls[j].Controls[1].GetType().ToString();
                    txtTypeName = txtTypeName.Substring(txtTypeName.LastIndexOf(".") + 1);
                    columnName = paraGV.Rows[i].Controls[j].Controls[1].ID;
                    ////Get the values of control according to control type.

                    currentValue = "";
                    if (txtTypeName == "TextBox")
                    {
                        currentValue = ((TextBox)(paraGV.Rows[i].Controls[j].Controls[1])).Text.Trim();
                    }
                    else if (txtTypeName == "DropDownList")
                    {
                        currentValue = ((DropDownList)(paraGV.Rows[i].Controls[j].Controls[1])).SelectedValue;
                    }

                    else if (txtTypeName == "CheckBox")
                    {
                        currentValue = ((CheckBox)(paraGV.Rows[i].Controls[j].Controls[1])).Checked.ToString();
                    }

                    string str = "";

                    try
                    {
                        str = paraDt.Rows[i][columnName].GetType().ToString();
                        str = str.Substring(str.LastIndexOf(".") + 1);
                    }
                    catch
                    {
                        //For some integer type column there is some errror, leaveit.
                    }


                    // Only columns that exist and inputs that are not empty reach this assignment.
                    if (str != "" && currentValue != "")
                    {
                        paraDt.Rows[i][columnName] = currentValue;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Looks up Form_Id from Menu_Master by page URL, then fills the four rights labels from
    /// Rights_Master for that form and user. Access is granted only when a rights row exists and
    /// Form_Open is not "False"; otherwise the request is redirected to unauthorize.aspx.
    /// </summary>
    public void IsAuthenticatedUser(string Form_Name, string Form_Desc, string User_Id, ref Label lblAddRight, ref Label lblEditRight, ref Label lblDelRight, ref Label lblexporttoExcelRight)
    {
        DataTable dtRights;
        // Quotes in the URL are doubled so the value stays inside the SQL string literal.
        int FormId = FunctionClassObj.ExecuteScalar("SELECT Form_Id FROM Menu_Master WHERE Form_Url = '" + (Form_Name ?? "").Replace("'", "''") + "'");

        // User id "1" gets every right set to "True" without querying Rights_Master.
        if (User_Id == "1")
        {
            lblAddRight.Text = lblEditRight.Text = lblDelRight.Text = lblexporttoExcelRight.Text = "True";
            Session["LastPage"] = Form_Name;
        }
        else
        {
            // Both the form id and the quoted user id narrow the lookup to a single form and user;
            // only the first returned row is read.
            dtRights = FunctionClassObj.GetData("SELECT Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel FROM Rights_Master WHERE Form_Id = " + FormId.ToString()
                                                + " AND User_Id = '" + (User_Id ?? "").Replace("'", "''") + "'");
            if (dtRights.Rows.Count > 0)
            {
                // The single-argument Redirect also ends the response, so the labels are not set
                // for a closed form.
                if (dtRights.Rows[0]["Form_Open"].ToString() == "False")
                {
                    Response.Redirect("unauthorize.aspx");
                }
                else
                {
                    lblAddRight.Text = dtRights.Rows[0]["Form_Insert"].ToString();
                    lblEditRight.Text = dtRights.Rows[0]["Form_Update"].ToString();
                    lblDelRight.Text = dtRights.Rows[0]["Form_Delete"].ToString();
                    lblexporttoExcelRight.Text = dtRights.Rows[0]["exportto_excel"].ToString();
                    Session["LastPage"] = Form_Name;
                }
            }
            else
            {
                // With no rights row at all, the request is redirected and ended, and
                // Session["LastPage"] is left unchanged.
                Response.Redirect("~//unauthorize.aspx", true);
            }
        }

    }
    /// <summary>
    /// Same as the overload above, but without the export-to-Excel right.
    /// </summary>
    public void IsAuthenticatedUser(string Form_Name, string Form_Desc, string User_Id, ref Label lblAddRight, ref Label lblEditRight, ref Label lblDelRight)
    {
        DataTable dtRights;
        int FormId = FunctionClassObj.ExecuteScalar("SELECT Form_Id FROM Menu_Master WHERE Form_Url = '" + (Form_Name ?? "").Replace("'", "''") + "'");

        if (User_Id == "1")
        {
            lblAddRight.Text = lblEditRight.Text = lblDelRight.Text = "True";
            Session["LastPage"] = Form_Name;
        }
        else
        {
            dtRights = FunctionClassObj.GetData("SELECT Form_Open,Form_Insert,Form_Update,Form_Delete FROM Rights_Master WHERE Form_Id = " + FormId.ToString()
                                                + " AND User_Id = '" + (User_Id ?? "").Replace("'", "''") + "'");
            if (dtRights.Rows.Count > 0)
            {
                if (dtRights.Rows[0]["Form_Open"].ToString() == "False")
                {
                    Response.Redirect("unauthorize.aspx");
                }
                else
                {
                    lblAddRight.Text = dtRights.Rows[0]["Form_Insert"].ToString();
                    lblEditRight.Text = dtRights.Rows[0]["Form_Update"].ToString();
                    lblDelRight.Text = dtRights.Rows[0]["Form_Delete"].ToString();
                    Session["LastPage"] = Form_Name;
                }
            }
            else
            {
                Response.Redirect("~//unauthorize.aspx", true);
            }
        }

    }

    /// <summary>
    /// Performs a DNS reverse lookup of the client address. This can be slow, and it throws if the
    /// lookup fails.
    /// </summary>
    public string ComputerName()
    {
        return System.Net.Dns.GetHostEntry(Request.ServerVariables["remote_addr"]).HostName;
    }

    /// <summary>
    /// Returns the first address in the DNS entry for the client address, which need not be the
    /// same text as remote_addr.
    /// </summary>
    public string ComputerIP()
    {
        return System.Net.Dns.GetHostEntry(Request.ServerVariables["remote_addr"]).AddressList[0].ToString();
    }

    /// <summary>
    /// Returns the raw client address with no DNS lookup.
    /// </summary>
    public string RequestingComputer()
    {
        return Convert.ToString(Request.ServerVariables["remote_addr"]);
    }

    /// <summary>
    /// Reads only the session, not the request. It returns "API CALL " (with a trailing space) when
    /// there is no session state, a single space when IPAddress has not been stored, and the stored
    /// value otherwise.
    /// </summary>
    public string MyIPAddress()
    {
        string ipAddress;
        if (System.Web.HttpContext.Current.Session == null)
        {
            return "API CALL ";
        }
        else
        {
            if (Session["IPAddress"] != null)
            {
                ipAddress = Session["IPAddress"].ToString();
            }
            else
            {
                ipAddress = " ";
            }
            return ipAddress;
        }
    }

    /// <summary>
    /// An empty override that lets RenderControl render a grid outside a server form without the
    /// exception Page would otherwise throw; the export methods depend on this.
    /// </summary>
    public override void VerifyRenderingInServerForm(Control control)
    {
    }


    /// <summary>
    /// Clears the response, sets an attachment header with fileName, and writes the grid in the
    /// chosen format. Any exception is shown as an alert through DisplayMessage.
    /// </summary>
    public void ExportData(GridView gridViewToExport, string fileName, string fileFormat)
    {
        try
        {
            System.IO.StringWriter sw = new System.IO.StringWriter();
            HtmlTextWriter hw = new HtmlTextWriter(sw);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Response.Clear();
            Response.AddHeader("content-disposition", "attachment;filename=" + fileName);
            Response.Charset = "";
            // Turning off view state keeps the hidden state field out of the rendered grid markup.
            this.Page.EnableViewState = false;


            int i, j, k;
            switch (fileFormat)
            {
                case "Excel":
                    // Excel receives the grid's HTML markup, labelled with the Excel content type.
                    Response.ContentType = "application/vnd.ms-excel";
                    gridViewToExport.RenderControl(hw);
                    Response.Write(sw.ToString());

                    // Flush, SuppressContent and CompleteRequest stop the page's own markup from
                    // being appended after the grid, without calling Response.End.
                    System.Web.HttpContext.Current.Response.Flush();
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    break;
                case "Word":
                    Response.ContentType = "application/vnd.word";
                    gridViewToExport.RenderControl(hw);
                    Response.Write(sw.ToString());
                    Response.End();
                    break;
                case "Power Point":
                    Response.ContentType = "application/vnd.ms-powerpoint";
                    gridViewToExport.RenderControl(hw);
                    Response.Write(sw.ToString());
                    Response.End();
                    break;
                // Only the content type is set for Text, and nothing is written in this branch.
                case "Text":
                    Response.ContentType = "application/vnd.text";
                    break;
                // The header line joins column headers with ",", and data rows join cell text with
                // ", ".
                case "CSV":
                    Response.ContentType = "application/vnd.text";
                    // Create the header record
                    for (i = 0; i <= gridViewToExport.Columns.Count - 1; i++)
                    {
                        // Blank header cells render as &nbsp;, which is turned back into a space.
                        sb.Append(gridViewToExport.Columns[i].HeaderText.ToString().Replace("&nbsp;", " "));
                        if (i != gridViewToExport.Columns.Count - 1)
                        {
                            sb.Append(",");
                        }
                    }
                    //Append new line
                    sb.Append(hw.NewLine);

                    // Loop through each row
                    for (j = 0; j <= gridViewToExport.Rows.Count - 1; j++)
                    {
                        //Loop through each column
                        for (k = 0; k <= gridViewToExport.Rows[j].Cells.Count - 1; k++)
                        {
                            // Cell Text is written as rendered. Template columns whose content
                            // lives in child controls come out empty.
                            sb.Append(gridViewToExport.Rows[j].Cells[k].Text);

                            //Add delimite if not the last
                            if (k != gridViewToExport.Rows[j].Cells.Count - 1)
                            {
                                sb.Append(", ");
                            }
                        }
                        //Append new line 
                        sb.Append(hw.NewLine);
                    }
                    hw = new HtmlTextWriter(sw);
                    // The new StringWriter wraps sb, so ToString returns the CSV text built above.
                    sw = new System.IO.StringWriter(sb);
                    Response.Write(sw.ToString());
                    Response.End();
                    break;
                case "PDF":
                    break;
                default:
                    DisplayMessage("No suitable file format found!!");
                    return;
            }
        }
        catch (Exception ex)
        {
            DisplayMessage(ex.Message);
        }
    }



    /// <summary>
    /// Builds a PDF with iTextSharp from a DataTable: one header cell per column name, then every
    /// row's values as text. The document is written to a file called fileName in the application's
    /// temp folder, and nothing is written into the response here.
    /// </summary>
    public void CreatePdfFile(DataTable dtpdf, string fileName, string fileFormat)
    {
        try
        {
            Response.Clear();
            Response.AddHeader("content-disposition", "attachment;filename=" + fileName);
            Response.Charset = "";
            this.Page.EnableViewState = false;


            //Create the pdf                    
            iTextSharp.text.Document doc = new iTextSharp.text.Document();
            // FileMode.Create replaces any existing file with the same name.
            System.IO.FileStream pdfFile = new System.IO.FileStream(Server.MapPath("temp") + "\\" + fileName, System.IO.FileMode.Create);
            iTextSharp.text.pdf.PdfWriter.GetInstance(doc, pdfFile);
            doc.Open();
            // The extra row leaves room for the header cells added first.
            iTextSharp.text.Table dataTable = new iTextSharp.text.Table(dtpdf.Columns.Count, dtpdf.Rows.Count + 1);
            dataTable.Cellpadding = 1;
            dataTable.Cellspacing = 1;
            for (int j = 0; j <= dtpdf.Columns.Count - 1; j++)
            {
                iTextSharp.text.Cell tableCell;
                tableCell = new iTextSharp.text.Cell(dtpdf.Columns[j].ColumnName);
                tableCell.Header = true;
                dataTable.AddCell(tableCell);
            }
            for (int i = 0; i <= dtpdf.Rows.Count - 1; i++)
            {
                for (int j = 0; j <= dtpdf.Columns.Count - 1; j++)
                {
                    dataTable.AddCell(new iTextSharp.text.Cell(dtpdf.Rows[i][j].ToString()));
                }
            }
            // The document has to be closed before the file stream so that the PDF is complete on
            // disk.
            doc.Add(dataTable);
            doc.Close();
            pdfFile.Close();
        }
        catch (Exception ex)
        {
            DisplayMessage(ex.Message);
        }
    }
    /// <summary>
    /// Opens web.config for this application and encrypts the named section with the given
    /// provider, then saves. A missing or already protected section is left alone, so a repeat call
    /// does not save again. Saving web.config restarts the ASP.NET application and needs write
    /// access to the file.
    /// </summary>
    public void ProtectConfigSection(string sectionName, string provider)
    {
        // Get the application configuration file.
        System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(Request.ApplicationPath);
        ConfigurationSection section = config.GetSection(sectionName);
        // Protect the section.
        if (section != null && !section.SectionInformation.IsProtected)
        {
            // ProtectSection only marks the section; the encrypted text reaches disk when
            // config.Save runs.
            section.SectionInformation.ProtectSection(provider);
            config.Save();
        }
    }

    /// <summary>
    /// Reverses ProtectConfigSection for the named section. The same restart applies when it saves.
    /// </summary>
    public void UnProtectConfigSection(string sectionName)
    {
        // Get the application configuration file.
        System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(Request.ApplicationPath);
        ConfigurationSection section = config.GetSection(sectionName);
        // Unprotect the section.
        if (section != null && section.SectionInformation.IsProtected)
        {
            // Decryption needs the same protection provider to be available on this machine.
            section.SectionInformation.UnprotectSection();
            config.Save();
        }
    }



    /// <summary>
    /// Returns a SQL fragment, starting with " AND ", that is meant to follow an existing WHERE
    /// clause and restrict Branch_Id using the session's BranchId list.
    /// </summary>
    public string BranchCondition(string tableName)
    {
        string Condition = string.Empty;
        // A non-empty tableName becomes a column prefix, e.g. "Sales" gives "Sales.Branch_Id".
        if (!string.IsNullOrEmpty(tableName))
        {
            tableName += ".";
        }
        // With no BranchId in the session, only branch 0 is allowed.
        if (Session["BranchId"] == null)
        {
            Condition = " AND " + tableName + "Branch_Id = 0";
        }
        else if (Convert.ToString(Session["BranchId"]) == string.Empty)
        {
            // An empty BranchId adds no branch filter at all.
            Condition = string.Empty;
        }
        else
        {
            // Example: BranchId "0,3,5" splits into three entries. Branch 0 is always included,
            // and the loop, starting at index 1, adds 3 and 5, giving " AND ( Branch_Id = 0 OR
            // Branch_Id = 3 OR Branch_Id = 5)".
            string[] ArrBranch = Convert.ToString(Session["BranchId"]).Split(',');
            Condition = " AND ( " + tableName + "Branch_Id = 0";
            // Entries are pasted in as they stand, so each one must be numeric SQL text.
            for (int i = 1; i < ArrBranch.Length; i++)
            {
                Condition += " OR " + tableName + "Branch_Id = " + ArrBranch[i];
            }
            Condition += ")";
        }
        return Condition;
    }



    /// <summary>
    /// Same filter with an unqualified Branch_Id column.
    /// </summary>
    public string BranchCondition()
    {
        return BranchCondition(string.Empty);
    }


    /// <summary>
    /// Records a log line for the session user with the database server's current time. A missing
    /// UserId becomes empty text through Convert.ToString; Log must not be null.
    /// </summary>
    public void AddUserLog(string Log)
    {
        FunctionClassObj.ExecuteCommand("INSERT INTO User_Log(User_Id,Log_Date,Log_Desc) values('" + Convert.ToString(Session["UserId"]).Replace("'", "''") + "',GetDate(),'" + Log.Replace("'", "''") + "')");

    }
    /// <summary>
    /// Ids go through StringToInt, and null action or detail text is stored as empty text.
    /// </summary>
    public void AddTicketActionLog(string ticketid, string loginid, string action, string Details)
    {
        FunctionClassObj.ExecuteCommand("INSERT INTO Ticket_Action_Log(log_date,ticket_id,login_id,log_Action,Action_Detail)values(GetDate()," + FunctionClassObj.StringToInt(ticketid) + "," + FunctionClassObj.StringToInt(loginid) + ",'" + (action ?? "").Replace("'", "''") + "','" + (Details ?? "").Replace("'", "''") + "')");
    }

    /// <summary>
    /// Counts matching rows in each listed table and reports whether any table uses the value.
    /// Table and field names are inserted unquoted; only fieldvalue is quoted.
    /// </summary>
    public bool UseTableRecord(List<string> lsttables, string field, string fieldvalue, ref string _table)
    {
        bool flgUsed = false;
        // Every table is queried, with no early exit, so _table ends up as the last matching table
        // in list order. It is left untouched when nothing matches.
        foreach (string _tablename in lsttables)
        {
            int _IsUsedCount = FunctionClassObj.ExecuteScalar("select count(*) from " + _tablename + " where " + field + "='" + (fieldvalue ?? "").Replace("'", "''") + "'");
            if (_IsUsedCount > 0)
            {
                flgUsed = true;
                _table = _tablename;
            }
        }
        return flgUsed;
    }
    //replace sqliif
    public string SqlIIF(string Condition, string lpFirst, string lpSecond)
    {       
        // Builds SQL text only. For example, ("Amt > 0", "Amt", "0") gives "CASE WHEN Amt > 0 THEN
        // Amt ELSE 0 END".
        return "CASE WHEN " + Condition + " THEN " + lpFirst + " ELSE " + lpSecond + " END";

    }


 

    /// <summary>
    /// Formats a signed amount as a debit or credit.
    /// </summary>
    public string ReturnDrCr(string Amount)
    {
        decimal Difference = new decimal();
        Difference = FunctionClassObj.StringToDecimal(Amount);

        // Example: "125.50" gives "125.50 Dr" and "-40" gives "40 Cr". Zero returns an empty
        // string.
        if (Difference > 0)
        {
            return Convert.ToString(Difference) + " Dr";
        }
        else if (Difference < 0)
        {
            return Convert.ToString((Difference * -1)) + " Cr";
        }

        return "";
    }

  

    /// <summary>
    /// Fills a Repeater with pager links showing up to five numbered pages around currentPage, plus
    /// First, &lt;&lt;, &gt;&gt; and Last where they apply.
    /// </summary>
    public void PopulatePager(int recordCount, int currentPage, int pageSize, Repeater rptPager)
    {
        List<ListItem> pages = new List<ListItem>();
        int startIndex, endIndex;
        int pagerSpan = 5;
        // The division is done in decimal before rounding up, so 95 records at 10 per page gives
        // 10 pages. A pageSize of 0 throws.
        double dblPageCount = (double)((decimal)recordCount / Convert.ToDecimal(pageSize));
        int pageCount = (int)Math.Ceiling(dblPageCount);

        // Because currentPage + 4 < 5 means currentPage < 1, which conflicts with currentPage > 1,
        // startIndex starts at 1 here.
        startIndex = currentPage > 1 && currentPage + pagerSpan - 1 < pagerSpan ? currentPage : 1;
        endIndex = pageCount > pagerSpan ? pagerSpan : pageCount;
        // pagerSpan % 2 is 1, so every page after the first ends its window two pages past the
        // current one (page 2 ends at 5).
        if (currentPage > pagerSpan % 2)
        {
            if (currentPage == 2)
            {
                endIndex = 5;
            }
            else
            {
                endIndex = currentPage + 2;
            }
        }
        else
        {
            endIndex = (pagerSpan - currentPage) + 1;
        }

        // Example: on page 6 of 10 the window ends at 8 and starts at 4, giving pages 4 to 8.
        if (endIndex - (pagerSpan - 1) > startIndex)
        {
            startIndex = endIndex - (pagerSpan - 1);
        }

        // Near the end the window is clamped. On page 10 of 10, end 12 becomes 10 and start
        // becomes 6.
        if (endIndex > pageCount)
        {
            endIndex = pageCount;
            startIndex = ((endIndex - pagerSpan) + 1) > 0 ? (endIndex - pagerSpan) + 1 : 1;
        }


        if (currentPage > 1)
        {
            pages.Add(new ListItem("First", "1"));
        }

        if (currentPage > 1)
        {
            pages.Add(new ListItem("<<", (currentPage - 1).ToString()));
        }

        for (int i = startIndex; i <= endIndex; i++)
        {
            // The current page is added as a disabled item, so it is not clickable.
            pages.Add(new ListItem(i.ToString(), i.ToString(), i != currentPage));
        }

        if (currentPage < pageCount)
        {
            pages.Add(new ListItem(">>", (currentPage + 1).ToString()));
        }

        // Last appears on every page except the final one.
        if (currentPage != pageCount)
        {
            pages.Add(new ListItem("Last", pageCount.ToString()));
        }

        //Bind the Pager repeater.
        rptPager.DataSource = pages;
        rptPager.DataBind();
    }

    /// <summary>
    /// Takes the field and direction from the sort event. When the same field is clicked again, it
    /// flips the direction stored in the grid's attributes, which the control keeps in view state.
    /// </summary>
    public void SortGridview(GridView gridView, GridViewSortEventArgs e, ref SortDirection sortDirection, ref string sortField)
    {
        sortField = e.SortExpression;
        sortDirection = e.SortDirection;

        // The attributes are read and written only when both already exist. Otherwise the event's
        // own direction passes through, and nothing is stored for the next click.
        if ((gridView.Attributes["CurrentSortField"] != null) && (gridView.Attributes["CurrentSortDirection"] != null))
        {
            if (sortField == gridView.Attributes["CurrentSortField"])
            {
                if (gridView.Attributes["CurrentSortDirection"] == "ASC")
                {
                    sortDirection = SortDirection.Descending;
                }
                else
                {
                    sortDirection = SortDirection.Ascending;
                }
            }

            // Records the chosen field and direction for the next sort event.
            gridView.Attributes["CurrentSortField"] = sortField;
            gridView.Attributes["CurrentSortDirection"] = (sortDirection == SortDirection.Ascending ? "ASC" : "DESC");
        }
    }

    /// <summary>
    /// Streams the table as tab-separated text labelled as Excel. Example: columns A and B with one
    /// row 1, 2 produce "A\tB\n1\t2\n".
    /// </summary>
    public void ExportDatatableToExcel(DataTable dt, string filename)
    {
        try
        {
            // Buffering with cleared content means only the rows written below reach the download.
            HttpContext.Current.ApplicationInstance.Response.ClearContent();
            HttpContext.Current.ApplicationInstance.Response.Buffer = true;
            HttpContext.Current.ApplicationInstance.Response.AddHeader("content-disposition", string.Format("attachment; filename={0}", filename));
            HttpContext.Current.ApplicationInstance.Response.ContentType = "application/ms-excel";

            string str = string.Empty;

            // str is empty before the first column and a tab afterwards, so separators go only
            // between values.
            foreach (DataColumn dtcol in dt.Columns)
            {
                HttpContext.Current.ApplicationInstance.Response.Write(str + dtcol.ColumnName);
                str = "\t";
            }
            HttpContext.Current.ApplicationInstance.Response.Write("\n");
            // Each row resets the separator so its first value has no leading tab.
            foreach (DataRow dr in dt.Rows)
            {
                str = "";
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    HttpContext.Current.ApplicationInstance.Response.Write(str + Convert.ToString(dr[j]));

                    str = "\t";
                }
                HttpContext.Current.ApplicationInstance.Response.Write("\n");
            }
            // Flushes the data, then stops any later page markup and ends the request without
            // Response.End.
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.SuppressContent = true;
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
        catch (Exception)
        {
            // Any error ends the response at whatever has been written so far.
            Response.End();
        }
    }

    /// <summary>
    /// Writes the table as an HTML table into the file at filePath, overwriting it, with bold
    /// column names in the first row.
    /// </summary>
    private void ExportToExcel11(DataTable table, string filePath)
    {
        // append false truncates an existing file.
        StreamWriter streamWriter = new StreamWriter(filePath, false);

        streamWriter.Write("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
        streamWriter.Write("<font style='font-size:10.0pt; font-family:Calibri;'>");

        streamWriter.Write("<BR><BR><BR>");
        //Write the HTML table

        streamWriter.Write("<Table border='1' bgColor='#ffffff' " +
          "borderColor='#000000' cellSpacing='0' cellPadding='0' " +
          "style='font-size:10.0pt; font-family:Calibri; background:white;'> <TR>");

        int columnscount = table.Columns.Count;

        for (int j = 0; j < columnscount; j++)
        {      //write in new column
            streamWriter.Write("<Td>");
            streamWriter.Write("<B>");
            //Get column headers  and make it as bold in excel columns
            streamWriter.Write(table.Columns[j].ToString());
            streamWriter.Write("</B>");
            streamWriter.Write("</Td>");
        }
        streamWriter.Write("</TR>");
        foreach (DataRow row in table.Rows)
        {//write in new row
            streamWriter.Write("<TR>");
            for (int i = 0; i < table.Columns.Count; i++)
            {
                streamWriter.Write("<Td>");
                streamWriter.Write(row[i].ToString());
                streamWriter.Write("</Td>");
            }

            streamWriter.Write("</TR>");
        }
        streamWriter.Write("</Table>");
        streamWriter.Write("</font>");
        streamWriter.Close();
    }

    /// <summary>
    /// Prefers the X-Forwarded-For header and falls back to REMOTE_ADDR when it is empty or absent.
    /// </summary>
    public string IP_Address()
    {
        //get the ip ddress of user               
        string ip = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
        // Under that header's format, the value may be a comma-separated list of addresses, and it
        // is returned as is.
        if (ip == "" || ip == null)
        {
            ip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
        }
        return ip;
    }


    /// <summary>
    /// DataGrid version of ExportData with the same formats. Here Excel ends with Response.End,
    /// Text writes space-separated values, and PDF writes a file to the temp folder and then
    /// redirects to it.
    /// </summary>
    public void ExportData(DataGrid gridViewToExport, string fileName, string fileFormat)
    {
        try
        {
            System.IO.StringWriter sw = new System.IO.StringWriter();
            HtmlTextWriter hw = new HtmlTextWriter(sw);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Response.Clear();
            Response.AddHeader("content-disposition", "attachment;filename=" + fileName);
            Response.Charset = "";
            this.Page.EnableViewState = false;


            int i, j;
            switch (fileFormat)
            {
                // Sends the rendered grid HTML with an Excel content type.
                case "Excel":
                    Response.ContentType = "application/vnd.xls";
                    gridViewToExport.RenderControl(hw);
                    Response.Write(sw.ToString());
                    Response.End();
                    break;
                case "Word":
                    Response.ContentType = "application/vnd.word";
                    gridViewToExport.RenderControl(hw);
                    Response.Write(sw.ToString());
                    Response.End();
                    break;
                case "Power Point":
                    Response.ContentType = "application/vnd.ms-powerpoint";
                    gridViewToExport.RenderControl(hw);
                    Response.Write(sw.ToString());
                    Response.End();
                    break;
                // Headers and cells are each followed by one space, and &nbsp; in cells is turned
                // back into a space.
                case "Text":
                    Response.ContentType = "application/vnd.text";
                    for (i = 0; i <= gridViewToExport.Columns.Count - 1; i++)
                    {
                        sb.Append(gridViewToExport.Columns[i].HeaderText.ToString() + " ");
                    }
                    ///Append new line
                    sb.Append(hw.NewLine);
                    ///Loop through each row
                    for (i = 0; i <= gridViewToExport.Items.Count - 1; i++)
                    {
                        ///Loop through each column
                        for (j = 0; j <= gridViewToExport.Items[i].Cells.Count - 1; j++)
                        {
                            sb.Append(gridViewToExport.Items[i].Cells[j].Text.Replace("&nbsp;", " ") + " ");
                        }
                        ///Append new line 
                        sb.Append(hw.NewLine);
                    }
                    sw = new System.IO.StringWriter(sb);
                    hw = new HtmlTextWriter(sw);
                    Response.Write(sw.ToString());
                    Response.End();
                    break;
                // Same layout as the GridView CSV: "," between headers and ", " between cells.
                case "CSV":
                    Response.ContentType = "application/vnd.text";
                    ///Create the header record
                    for (int k = 0; k <= gridViewToExport.Columns.Count - 1; k++)
                    {
                        sb.Append(gridViewToExport.Columns[k].HeaderText.ToString().Replace("&nbsp;", " "));
                        if (k != gridViewToExport.Columns.Count - 1)
                        {
                            sb.Append(",");
                        }
                    }

                    ///Append new line
                    sb.Append(hw.NewLine);

                    ///Loop through each row
                    for (i = 0; i <= gridViewToExport.Items.Count - 1; i++)
                    {
                        ///Loop through each column
                        for (j = 0; j <= gridViewToExport.Items[i].Cells.Count - 1; j++)
                        {
                            sb.Append(gridViewToExport.Items[i].Cells[j].Text);

                            //Add delimite if not the last column
                            if (j != gridViewToExport.Items[i].Cells.Count - 1)
                            {
                                sb.Append(", ");
                            }
                        }

                        ///Append new line 
                        sb.Append(hw.NewLine);
                    }

                    hw = new HtmlTextWriter(sw);
                    sw = new System.IO.StringWriter(sb);
                    Response.Write(sw.ToString());
                    Response.End();
                    break;
                // The PDF table gets no header row, and the first cell of each item is left out.
                case "PDF":
                    //Create the pdf                    
                    iTextSharp.text.Document doc = new iTextSharp.text.Document();
                    // The file is written under the application's temp folder using fileName,
                    // replacing any earlier file with that name.
                    iTextSharp.text.pdf.PdfWriter.GetInstance(doc, new System.IO.FileStream(Server.MapPath("temp") + "\\" + fileName, System.IO.FileMode.Create));
                    doc.Open();
                    // Columns are sized from the first item's cell count minus one, so an empty
                    // grid throws here and the error reaches DisplayMessage.
                    iTextSharp.text.Table dataTable = new iTextSharp.text.Table(gridViewToExport.Items[0].Cells.Count - 1, gridViewToExport.Items.Count);
                    dataTable.Padding = 1;
                    dataTable.Spacing = 1;
                    for (i = 0; i <= gridViewToExport.Items.Count - 1; i++)
                    {
                        // Starting at j = 1 skips the first cell, which matches the column count
                        // of Cells.Count - 1.
                        for (j = 1; j <= gridViewToExport.Items[i].Cells.Count - 1; j++)
                        {
                            iTextSharp.text.Cell tableCell;
                            tableCell = new iTextSharp.text.Cell(gridViewToExport.Items[i].Cells[j].Text.Replace("&nbsp;", " "));
                            dataTable.AddCell(tableCell);
                        }
                    }
                    doc.Add(dataTable);
                    doc.Close();
                    // Sends the browser to the saved file instead of writing the PDF bytes into
                    // this response.
                    Response.Redirect("~/temp//" + fileName);
                    break;
                default:
                    DisplayMessage("No suitable file format found!!");
                    return;
            }
        }
        catch (Exception ex)
        {
            DisplayMessage(ex.Message);
        }
    }


}
