/*
 * Lets a user pick a saved custom report, builds a search form from that report's rows in
 * Custom_report_SearchFields, and turns the values entered into SQL conditions. Page_Load fills
 * the report list on first load. On every request with a report chosen, it calls SearchField to
 * recreate the dynamic controls, so btnSearch_Click and DropDownList1_SelectedIndexChanged can
 * find them by ID inside PlaceHolder_DashBoard. All three methods derive a control's ID from
 * Search_Field and Display_Field with the same character stripping, so that rule must change in
 * all of them together. btnSearch_Click leaves the finished query in session and opens a report
 * window through client script.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Web.UI.HtmlControls;
using System.Data;

public class Default2 : MyDataPage
{
    /// <summary>
    /// The selected value is the Report_Id used in every query on this page; index 0 is treated as
    /// no report chosen.
    /// </summary>
    protected DropDownList Custom_Report;
    protected RequiredFieldValidator RequiredValidator1;
    protected AjaxControlToolkit.ValidatorCalloutExtender RequiredValidator1_ValidatorCalloutExtender;
    /// <summary>
    /// Holds the generated search table, and every FindControl lookup for a search control searches
    /// inside it.
    /// </summary>
    protected PlaceHolder PlaceHolder_DashBoard;
    /// <summary>
    /// The selected value is sent to CustomReportView.aspx as ReportType.
    /// </summary>
    protected RadioButtonList ReportTo;
    protected Button btnSearch;
    /// <summary>
    /// Extenders for the dynamic controls are added to this panel's ContentTemplateContainer rather
    /// than to the table cells.
    /// </summary>
    protected UpdatePanel UpdatePanel1;
    protected UpdateProgress UpdateProgress1;
    /// <summary>
    /// These public control fields are reassigned as scratch references to the last dynamic control
    /// SearchField created, and to the list box being read in btnSearch_Click; they do not name
    /// fixed controls.
    /// </summary>
    public TextBox TextBox1;
    public ListBox ListBox1;
    public DropDownList DropDownList1;
    public CheckBox CheckBox1;
    public RequiredFieldValidator RequiredFieldValidator1;
    public RadioButtonList RadioButtonList1;
    public CompareValidator CompareValidator1;

    /// <summary>
    /// Runs every query and list binding on this page.
    /// </summary>
    FunciotnClass FunctionClassObj = new FunciotnClass();
    DataTable dtDashBoardList = new DataTable();
    DataTable dtTemp = new DataTable();
    private string Field_Description = "";
    /// <summary>
    /// Scratch shared by all three handlers and overwritten for each search-field row; it holds the
    /// control ID of the row being handled, so its value is meaningful only inside the loop that
    /// set it.
    /// </summary>
    private string Field_Name = "";
   /// <summary>
   /// Holds the raw Search_Field text, which goes into the conditions as the column expression, so
   /// brackets and dots are kept there while they are stripped from Field_Name.
   /// </summary>
   string sField_Name = "";

    /// <summary>
    /// Casts base.Master to the site's MasterPage so that ErrorMessage can be called on it.
    /// </summary>
    public new MasterPage Master
    {
        get
        {
            return (MasterPage)base.Master;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The report list is bound only on first load; on postbacks view state keeps its items
            // and selection.
            if (!IsPostBack)
            {
                // A user whose session id is not "1" and whose lower-cased User_Type is not a
                // substring of the Full_Access setting only gets reports linked to their User_Id
                // through Custom_Report_User. For example, a setting of "admin,manager" lets a
                // type of "Manager" see all reports.
                if (Session["user_id"].ToString() != "1" && !System.Configuration.ConfigurationManager.AppSettings["Full_Access"].Contains(Session["User_Type"].ToString().ToLower()))
                {
                    FunctionClassObj.BindDropDown(ref Custom_Report, "SELECT Custom_Report_Master.Report_Id,Report_Name FROM Custom_Report_Master JOIN Custom_Report_User ON Custom_Report_User.Report_Id = Custom_Report_Master.Report_Id WHERE User_Id = " + Convert.ToString(Session["User_Id"]));
                }
                else
                {
                    // All reports, sorted by the second column, the report name.
                    FunctionClassObj.BindDropDown(ref Custom_Report, "SELECT Report_ID,REport_Name FROM Custom_Report_Master Order by 2");
                }  
            }
             // ASP.NET does not keep dynamically created controls between requests, so the form is
             // rebuilt here on postbacks too. This keeps the control tree matching the one that
             // posted, lets the click handlers find the controls by ID, and re-wires the
             // AutoPostBack lists' handlers. When the report selection changes, the form for the
             // new report also comes from this call, because Custom_Report_SelectedIndexChanged
             // does nothing.
             if (Custom_Report.SelectedIndex > 0)
              {
                  SearchField();
              }
        }
        catch (Exception ex)
        {
            // Any exception is shown through the master page instead of escaping, including errors
            // thrown in SearchField and a missing session key failing on ToString.
            this.Master.ErrorMessage(ex.Message);
        }
    }
    protected void btnSearch_Click(object sender, EventArgs e)
    {
        // Collects one " AND ..." clause for each search field that was filled in.
        string Condition = "";
        // The report's stored SQL. Conditions are spliced in at its "1=1" marker at the end, and
        // it may also contain tokens named in the Parameter column, which are replaced by the
        // entered values.
        string SQuery = FunctionClassObj.ExecuteScalarString("SELECT Report_Query FROM Custom_Report_Master WHERE Report_ID ='" + Custom_Report.SelectedValue + "'");
        DataTable DtSearchFields = FunctionClassObj.GetData("SELECT * FROM Custom_report_SearchFields WHERE Report_Id = '" + Custom_Report.SelectedValue + "'");

        for (int i = 0; i < DtSearchFields.Rows.Count; i++)
        {
            sField_Name = DtSearchFields.Rows[i]["Search_Field"].ToString();
            // Rebuilds the control ID exactly as SearchField did. Search_Field "[dbo].Order Date"
            // with an empty Display_Field gives "dboOrderDate". With Display_Field "Due Date" it
            // gives "dboOrderDate_DueDate".
            if (DtSearchFields.Rows[i]["Display_Field"].ToString() == "")
                Field_Name = DtSearchFields.Rows[i]["Search_Field"].ToString().Replace(" ", "").Replace("[", "").Replace("]", "").Replace(".", "").Replace("&", "");
            else
                Field_Name = (DtSearchFields.Rows[i]["Search_Field"].ToString() + "_" + DtSearchFields.Rows[i]["Display_Field"].ToString().Replace(" ", "")).Replace(" ", "").Replace("[", "").Replace("]", "").Replace(".", "").Replace("&", "");
            // Text Box: the operator comes from the companion list "ddl" + ID. Empty text adds no
            // condition, and the parameter token, if there is one, becomes the empty literal ''.
            if (DtSearchFields.Rows[i]["Control_Type"].ToString() == "Text Box")
            {
                if (((TextBox)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim() != "")
                {
                    // LIKE wraps the text in % for a contains match. The text "ab" gives " AND col
                    // LIKE '%ab%' ", with single quotes removed from the input first.
                    if (((DropDownList)PlaceHolder_DashBoard.FindControl("ddl" + Field_Name)).SelectedItem.Text == "LIKE")
                    {
                        Condition += " AND " + sField_Name + " LIKE '%" + ((TextBox)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim().Replace("'", "") + "%' ";

                        // string.Replace swaps every occurrence of the token in the query, not
                        // just the first.
                        if (DtSearchFields.Rows[i]["Parameter"].ToString() != "")
                            SQuery = SQuery.Replace(DtSearchFields.Rows[i]["Parameter"].ToString(), "'" + ((TextBox)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim().Replace("'", "") + "'");
                    }
                    else
                    {
                        // Other operators are joined to the column with no space, and the value is
                        // always quoted as a string: "=" with "5" gives " AND col='5'".
                        Condition += " AND " + sField_Name + ((DropDownList)PlaceHolder_DashBoard.FindControl("ddl" + Field_Name)).SelectedItem.Text + "'" + ((TextBox)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim().Replace("'", "") + "'";

                        if (DtSearchFields.Rows[i]["Parameter"].ToString() != "")
                            SQuery = SQuery.Replace(DtSearchFields.Rows[i]["Parameter"].ToString(), "'" + ((TextBox)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim().Replace("'", "") + "'");
                    }
                }
                else if (DtSearchFields.Rows[i]["Parameter"].ToString() != "")
                {
                    SQuery = SQuery.Replace(DtSearchFields.Rows[i]["Parameter"].ToString(), "''");
                }
            }
            // Drop Down: a value of "0" (the --Select-- item of comma-list lists) or "-1" counts
            // as no choice. DropDownList.Text returns the selected value.
            if (DtSearchFields.Rows[i]["Control_Type"].ToString() == "Drop Down")
            {
                if (((DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim() != "0" && ((DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim() != "-1")
                {
                    // Option values NULL and NOT NULL, in any case, give IS NULL and IS NOT NULL
                    // tests instead of an equality.
                    if (((DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name)).SelectedValue.ToUpper() == "NULL")
                    {
                        Condition += " AND " + sField_Name + " IS NULL";
                    }
                    else if (((DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name)).SelectedValue.ToUpper() == "NOT NULL")
                    {
                        Condition += " AND " + sField_Name + " IS NOT NULL";
                    }
                    else
                    {
                        Condition += " AND " + sField_Name + " ='" + ((DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim().Replace("'", "") + "'";
                    }
                    
                    // The token receives the quoted selected value even for the NULL choices, for
                    // example 'NULL'.
                    if (DtSearchFields.Rows[i]["Parameter"].ToString() != "")
                        SQuery = SQuery.Replace(DtSearchFields.Rows[i]["Parameter"].ToString(), "'" + ((DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim().Replace("'", "") + "'");
                }
                else
                {
                    if (DtSearchFields.Rows[i]["Parameter"].ToString() != "")
                        SQuery = SQuery.Replace(DtSearchFields.Rows[i]["Parameter"].ToString(), "''");
                }
            }

            // List Box: the type is matched case-insensitively here, unlike the other types. If no
            // control has this ID, the field is skipped. Parameter tokens are not replaced for
            // list boxes.
            if (DtSearchFields.Rows[i]["Control_Type"].ToString().ToLower() == "list box")
            {
                ListBox1 = ((ListBox)PlaceHolder_DashBoard.FindControl(Field_Name));
                if (ListBox1 != null)
                {
                    string List_Condition = "";
                    // Starts at 1, so the first item, which is --Select-- for comma lists, is
                    // never used as a filter.
                    for (int s = 1; s < ListBox1.Items.Count; s++)
                    {
                        if (ListBox1.Items[s].Selected == true)
                        {
                            // Selected items are ORed inside parentheses: choosing A and B gives "
                            // AND ( col='A' OR col='B')". Quotes are doubled here, not removed.
                            if (string.IsNullOrEmpty(List_Condition))
                                List_Condition += " " + sField_Name + "='" + ListBox1.Items[s].Value.Replace("'", "''") + "'";
                            else
                                List_Condition += " OR " + sField_Name + "='" + ListBox1.Items[s].Value.Replace("'", "''") + "'";
                        }
                    }
                    if (!string.IsNullOrEmpty(List_Condition))
                        Condition += " AND (" + List_Condition + ")";
                }
            }
            // Date Time Picker: the date text goes through ConvertMdy and is joined with the hour
            // and minute lists. A date converting to D, with hour "09" and minute "05", gives "'D
            // 09:05'". A space follows the operator here.
            if (DtSearchFields.Rows[i]["Control_Type"].ToString() == "Date Time Picker")
            {
                if (((TextBox)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim() != string.Empty)
                {
                    Condition += " AND " + sField_Name + " " + ((DropDownList)PlaceHolder_DashBoard.FindControl("ddl" + Field_Name)).SelectedItem.Text + " '" + FunctionClassObj.ConvertMdy(((TextBox)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim().Replace("'", "")) + " " + ((DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name + "HH")).SelectedItem.Text + ":" + ((DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name + "Min")).SelectedItem.Text + "'";
                }
                // Unlike the other types, the token is replaced whether or not a date was entered.
                if (DtSearchFields.Rows[i]["Parameter"].ToString() != "")
                    SQuery = SQuery.Replace(DtSearchFields.Rows[i]["Parameter"].ToString(), "'" + FunctionClassObj.ConvertMdy(((TextBox)PlaceHolder_DashBoard.FindControl(Field_Name)).Text.Trim().Replace("'", "")) + " " + ((DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name + "HH")).SelectedItem.Text + ":" + ((DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name + "Min")).SelectedItem.Text + "'");
            }
        }

        // Every "1=1" in the query receives the same conditions. "... WHERE 1=1" becomes "...
        // WHERE  1=1  AND col='5'". A query without the marker drops all conditions.
        SQuery = SQuery.Replace("1=1", " 1=1 " + Condition);
        // The finished SQL travels through session; only the report ID and the output type go in
        // the URL.
        Session["Custom_Report_Condition"] = SQuery;


        // The script runs once the response reaches the browser. With a report chosen it opens
        // CustomReportView.aspx, and otherwise it opens PreviewReportExcel.aspx.
        if (Custom_Report.SelectedIndex > 0)
        {
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "", "window.open('CustomReportView.aspx?Report_Id=" + Custom_Report.SelectedValue + "&ReportType=" + ReportTo.SelectedValue.Trim() + "')", true);
        }
        else
        {
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "", "window.open('PreviewReportExcel.aspx?&Report_Id=" + Custom_Report.SelectedValue + "')", true);
        }
    }
    protected void Custom_Report_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    public void SearchField()
    {
        // Cleared first, so rebuilding on each request does not stack duplicate tables and control
        // IDs.
        PlaceHolder_DashBoard.Controls.Clear();
        Table TblGenReport = new Table();
        TblGenReport.CssClass = "srchfld";
        TableRow row_tctFirst;
        TableRow row_tct;
        TableCell cell1;
        // Rows come in Order_No order, which sets the left-to-right, top-to-bottom layout.
        DataTable dtSearchField = FunctionClassObj.GetData("SELECT * FROM Custom_report_SearchFields WHERE Report_Id = '" + Custom_Report.SelectedValue + "' ORDER BY Order_No");
        // Each pass lays out the rows from iLow up to, but not including, iUp: a window of irow
        // (four) fields, with iUp capped at the row count so indexing stays in range.
        int irow = 4;
        int iLow = 0;
        int iUp = 4;

        if (iUp > dtSearchField.Rows.Count)
            iUp = dtSearchField.Rows.Count;
        
        // NoRows is the row count divided by three, rounded up, while each pass takes up to four
        // fields. With 10 fields there are 4 passes: 0–3, 4–7, 8–9, then an empty window that adds
        // two empty rows. With 5 fields: 0–3 and 4. With no fields, only an empty table is added.
        int NoRows = (dtSearchField.Rows.Count / 3);
        if (dtSearchField.Rows.Count % 3 != 0)
            NoRows++;

        for (int i = 0; i < NoRows; i++)
        {
            // row_tctFirst collects the label cells and row_tct the input cells for this pass.
            row_tctFirst = new TableRow();
            row_tct = new TableRow();
            for (int j = iLow; j < iUp; j++)
            {
                if (dtSearchField.Rows[j]["Display_Field"].ToString() == "")
                {
                    Field_Description = FunctionClassObj.FirstLetterToUpper(dtSearchField.Rows[j]["Search_Field"].ToString().Replace("_", " "));
                    Field_Name = dtSearchField.Rows[j]["Search_Field"].ToString().Replace(" ", "").Replace("[", "").Replace("]", "").Replace(".", "").Replace("&", "");
                }
                else
                {
                    Field_Description = FunctionClassObj.FirstLetterToUpper(dtSearchField.Rows[j]["Display_Field"].ToString());
                    Field_Name = (dtSearchField.Rows[j]["Search_Field"].ToString() + "_" + dtSearchField.Rows[j]["Display_Field"].ToString().Replace(" ", "")).Replace(" ", "").Replace("[", "").Replace("]", "").Replace(".", "").Replace("&", "");
                }
                // A stored "--Select--" default is stripped, so it counts as having no default
                // operator.
                string Default_Operator = dtSearchField.Rows[j]["Default_Operator"].ToString().Replace("--Select--", "");
                string Default_Value = dtSearchField.Rows[j]["Default_Value"].ToString();
                string Control_Type = dtSearchField.Rows[j]["Control_Type"].ToString();
                string Combo_Value = dtSearchField.Rows[j]["Combo_Value"].ToString();
                // Convert.ToBoolean throws on a NULL By_Other_DB, and Page_Load's handler reports
                // the error.
                bool By_Other_DB = Convert.ToBoolean(dtSearchField.Rows[j]["By_Other_DB"]);
                int font = 8;

                cell1 = new TableCell();

                // Allow_Null is compared as text, so only "False" marks the field as required,
                // with a red asterisk.
                if (dtSearchField.Rows[j]["Allow_Null"].ToString() == "False")
                {
                    cell1.Text = Field_Description + " <span style='color: #FF3300'>*</span> :";
                }
                else
                {
                    cell1.Text = Field_Description + ":";
                }
                cell1.Font.Bold = true;
                cell1.Font.Size = font;
                cell1.HorizontalAlign = HorizontalAlign.Left;
                cell1.VerticalAlign = VerticalAlign.Middle;
                row_tctFirst.Cells.Add(cell1);
                // The second cell holds the input controls and goes into row_tct.
                cell1 = new TableCell();
                cell1.HorizontalAlign = HorizontalAlign.Left;
                cell1.VerticalAlign = VerticalAlign.Top;


                // The operator list is "ddl" + ID and the text box is the ID itself;
                // btnSearch_Click looks them up under exactly these IDs.
                if (Control_Type == "Text Box")
                {
                    DropDownList1 = new System.Web.UI.WebControls.DropDownList();
                    DropDownList1.ID = "ddl" + Field_Name;
                    DropDownList1.CssClass = "form-control input-sm";
                    DropDownList1.Items.Insert(0, "LIKE");
                    DropDownList1.Items.Insert(1, "=");
                    DropDownList1.Items.Insert(2, "<=");
                    DropDownList1.Items.Insert(3, ">=");
                    DropDownList1.Items.Insert(4, "!=");
                    if(!string.IsNullOrEmpty(Default_Operator))
                        FunctionClassObj.SelectValue(ref DropDownList1, Default_Operator);
                    cell1.Controls.Add(DropDownList1);
                    TextBox1 = new System.Web.UI.WebControls.TextBox();
                    TextBox1.ID = Field_Name;
                    TextBox1.CssClass = "form-control input-sm";
                    cell1.Controls.Add(TextBox1);
                    
                    // Required validators join group "s". Each callout extender goes into the
                    // update panel and finds its validator through TargetControlID.
                    if (dtSearchField.Rows[j]["Allow_Null"].ToString() == "False")
                    {
                        RequiredFieldValidator1 = new System.Web.UI.WebControls.RequiredFieldValidator();
                        RequiredFieldValidator1.ID = Field_Name + "RequiredFieldValidator1";
                        RequiredFieldValidator1.ErrorMessage = " Value Required!";
                        RequiredFieldValidator1.ControlToValidate = Field_Name;
                        RequiredFieldValidator1.Text = "*";
                        RequiredFieldValidator1.SetFocusOnError = true;
                        RequiredFieldValidator1.ValidationGroup = "s";
                        cell1.Controls.Add(RequiredFieldValidator1);
                        AjaxControlToolkit.ValidatorCalloutExtender RequiredFieldValidator1_ValidatorCalloutExtender = new AjaxControlToolkit.ValidatorCalloutExtender();
                        RequiredFieldValidator1_ValidatorCalloutExtender.TargetControlID = Field_Name + "RequiredFieldValidator1";
                        RequiredFieldValidator1_ValidatorCalloutExtender.Enabled = true;
                        RequiredFieldValidator1_ValidatorCalloutExtender.ID = Field_Name + "ValidatorCalloutExtender1";
                        RequiredFieldValidator1_ValidatorCalloutExtender.EnableViewState = true;
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(RequiredFieldValidator1_ValidatorCalloutExtender);

                    }
                }
                else if (Control_Type == "Drop Down")
                {
                    DropDownList1 = new DropDownList();
                    DropDownList1.ID = Field_Name;
                    // The handler and AutoPostBack are wired again on each request, because
                    // SearchField runs on every request. The flag text must parse as a boolean
                    // ("True" or "False"), or this throws.
                    if(Convert.ToBoolean(dtSearchField.Rows[j]["By_On_Click"].ToString().Trim()) == true)
                    {
                        DropDownList1.SelectedIndexChanged += new EventHandler(DropDownList1_SelectedIndexChanged);
                        DropDownList1.AutoPostBack = true;
                    }
                    DropDownList1.CssClass = "input-sm";
                    
                    // With By_Other_DB, Combo_Value is handed to BindDropDown as a query.
                    // Otherwise it is a comma list: "A,B" gives --Select-- (value "0"), then A and
                    // B, each with its text as its value.
                    if (By_Other_DB == true)
                        FunctionClassObj.BindDropDown(ref DropDownList1, Combo_Value);
                    else
                    {
                        string[] strValue = Combo_Value.Split(',');
                        DropDownList1.Items.Add("--Select--");
                        DropDownList1.Items[0].Value = "0";
                        foreach (string Value in strValue)
                        {
                            DropDownList1.Items.Add(Value);
                        }
                    }
                    cell1.Controls.Add(DropDownList1);
                    // NotEqual "0" rejects the placeholder item. "0" is also the value
                    // btnSearch_Click treats as no choice.
                    if (dtSearchField.Rows[j]["Allow_Null"].ToString() == "False")
                    {
                        CompareValidator1 = new System.Web.UI.WebControls.CompareValidator();
                        CompareValidator1.ID = Field_Name + "CompareValidator1";
                        CompareValidator1.ErrorMessage = " Value Required!";
                        CompareValidator1.ControlToValidate = Field_Name;
                        CompareValidator1.Text = "*";
                        CompareValidator1.SetFocusOnError = true;
                        CompareValidator1.Operator = ValidationCompareOperator.NotEqual;
                        CompareValidator1.ValueToCompare = "0";
                        CompareValidator1.ValidationGroup = "s";
                        cell1.Controls.Add(CompareValidator1);
                        AjaxControlToolkit.ValidatorCalloutExtender CompareValidator1_ValidatorCalloutExtender = new AjaxControlToolkit.ValidatorCalloutExtender();
                        CompareValidator1_ValidatorCalloutExtender.TargetControlID = Field_Name + "CompareValidator1";
                        CompareValidator1_ValidatorCalloutExtender.Enabled = true;
                        CompareValidator1_ValidatorCalloutExtender.ID = Field_Name + "ValidatorCalloutExtender1";
                        CompareValidator1_ValidatorCalloutExtender.EnableViewState = true;
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(CompareValidator1_ValidatorCalloutExtender);
                    }
                }
                else if (Control_Type.ToLower() == "list box")
                {
                    // Multiple selection lets btnSearch_Click OR together several values. The
                    // placeholder sits at index 0 with value "", which the search loop skips.
                    ListBox1 = new System.Web.UI.WebControls.ListBox();
                    ListBox1.ID = Field_Name;
                    ListBox1.SelectionMode = ListSelectionMode.Multiple;
                    ListBox1.CssClass = "input-sm";
                    if (By_Other_DB == true)
                        FunctionClassObj.BindListBox(ref ListBox1, Combo_Value);
                    else
                    {
                        string[] strValue = Combo_Value.Split(',');
                        ListBox1.Items.Add("--Select--");
                        ListBox1.Items[0].Value = "";
                        foreach (string Value in strValue)
                        {
                            ListBox1.Items.Add(Value);
                        }
                    }
                    cell1.Controls.Add(ListBox1);
                    // The compare validator rejects "--Select--" and the required validator
                    // rejects the empty placeholder value. Only the compare validator gets a
                    // callout.
                    if (dtSearchField.Rows[j]["Allow_Null"].ToString() == "False")
                    {
                        CompareValidator1 = new System.Web.UI.WebControls.CompareValidator();
                        CompareValidator1.ID = Field_Name + "CompareValidator1";
                        CompareValidator1.ErrorMessage = " Value Required!";
                        CompareValidator1.ControlToValidate = Field_Name;
                        CompareValidator1.Text = "*";
                        CompareValidator1.SetFocusOnError = true;
                        CompareValidator1.Operator = ValidationCompareOperator.NotEqual;
                        CompareValidator1.ValueToCompare = "--Select--";
                        CompareValidator1.ValidationGroup = "s";
                        cell1.Controls.Add(CompareValidator1);
                        RequiredFieldValidator1 = new System.Web.UI.WebControls.RequiredFieldValidator();
                        RequiredFieldValidator1.ID = Field_Name + "RequiredFieldValidator1";
                        RequiredFieldValidator1.ErrorMessage = " Value Required!";
                        RequiredFieldValidator1.ControlToValidate = Field_Name;
                        RequiredFieldValidator1.Text = "*";
                        RequiredFieldValidator1.ValidationGroup = "s";
                        cell1.Controls.Add(RequiredFieldValidator1);
                        AjaxControlToolkit.ValidatorCalloutExtender CompareValidator1_ValidatorCalloutExtender = new AjaxControlToolkit.ValidatorCalloutExtender();
                        CompareValidator1_ValidatorCalloutExtender.TargetControlID = Field_Name + "CompareValidator1";
                        CompareValidator1_ValidatorCalloutExtender.Enabled = true;
                        CompareValidator1_ValidatorCalloutExtender.ID = Field_Name + "ValidatorCalloutExtender1";
                        CompareValidator1_ValidatorCalloutExtender.EnableViewState = true;
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(CompareValidator1_ValidatorCalloutExtender);
                    }
                }
                else if (Control_Type == "Date Time Picker")
                {

                    // The operator list is "ddl" + ID and defaults to ">=" unless a default
                    // operator is set. The hour and minute lists use IDs ending in "HH" and "Min",
                    // which btnSearch_Click reads.
                    DropDownList1 = new System.Web.UI.WebControls.DropDownList();
                    DropDownList1.ID = "ddl" + Field_Name;
                    DropDownList1.CssClass = "input-sm";
                    DropDownList1.Width = 60;
                    DropDownList1.Items.Insert(0, ">=");
                    DropDownList1.Items.Insert(1, "<=");
                    DropDownList1.Items.Insert(2, "=");
                    DropDownList1.Items.Insert(3, "!=");
                    TextBox1 = new System.Web.UI.WebControls.TextBox();
                    TextBox1.ID = Field_Name;
                    TextBox1.CssClass = "form-control input-sm";
                    TextBox1.Style.Add("display", "unset");
                    TextBox1.Width = 90;
                    if(!string.IsNullOrEmpty(Default_Operator))
                        FunctionClassObj.SelectValue(ref DropDownList1, Default_Operator);
                    cell1.Controls.Add(DropDownList1);
                    TextBox1.Font.Size = font;
                    cell1.Controls.Add(TextBox1);

                    DropDownList1 = new System.Web.UI.WebControls.DropDownList();
                    DropDownList1.ID = Field_Name + "HH";
                    DropDownList1.CssClass = "input-sm";
                    DropDownList1.Width = 50;
                    for (int k = 0; k < 24; k++)
                    {
                        // Zero-pads to two digits, so k = 7 gives "07". The hours run 00 to 23,
                        // and the minutes below run 00 to 59.
                        DropDownList1.Items.Insert(k, k < 10 ? ("0" + k.ToString()) : k.ToString());
                    }
                    cell1.Controls.Add(DropDownList1);
                    
                    DropDownList1 = new System.Web.UI.WebControls.DropDownList();
                    DropDownList1.ID = Field_Name + "Min";
                    DropDownList1.CssClass = "input-sm";
                    DropDownList1.Width = 50;
                    for (int l = 0; l < 60; l++)
                    {
                        DropDownList1.Items.Insert(l, l < 10 ? ("0" + l.ToString()) : l.ToString());
                    }
                    cell1.Controls.Add(DropDownList1);

                    // Picked dates are written into the text box as dd/MM/yyyy, and
                    // btnSearch_Click passes that text through ConvertMdy.
                    AjaxControlToolkit.CalendarExtender TextBox1_CalendarExtender2 = new AjaxControlToolkit.CalendarExtender();
                    TextBox1_CalendarExtender2.ID = "Calender_" + Field_Name;
                    TextBox1_CalendarExtender2.Enabled = true;
                    TextBox1_CalendarExtender2.Format = "dd/MM/yyyy";
                    TextBox1_CalendarExtender2.TargetControlID = Field_Name;
                    UpdatePanel1.ContentTemplateContainer.Controls.Add(TextBox1_CalendarExtender2);
                    if (dtSearchField.Rows[j]["Allow_Null"].ToString() == "False")
                    {
                        RequiredFieldValidator1 = new System.Web.UI.WebControls.RequiredFieldValidator();
                        RequiredFieldValidator1.ID = Field_Name + "RequiredFieldValidator1";
                        RequiredFieldValidator1.ErrorMessage = " Value Required!";
                        RequiredFieldValidator1.ControlToValidate = Field_Name;
                        RequiredFieldValidator1.Text = "*";
                        RequiredFieldValidator1.SetFocusOnError = true;
                        RequiredFieldValidator1.ValidationGroup = "s";
                        cell1.Controls.Add(RequiredFieldValidator1);
                        AjaxControlToolkit.ValidatorCalloutExtender RequiredFieldValidator1_ValidatorCalloutExtender = new AjaxControlToolkit.ValidatorCalloutExtender();
                        RequiredFieldValidator1_ValidatorCalloutExtender.TargetControlID = Field_Name + "RequiredFieldValidator1";
                        RequiredFieldValidator1_ValidatorCalloutExtender.Enabled = true;
                        RequiredFieldValidator1_ValidatorCalloutExtender.ID = Field_Name + "ValidatorCalloutExtender1";
                        RequiredFieldValidator1_ValidatorCalloutExtender.EnableViewState = true;
                        UpdatePanel1.ContentTemplateContainer.Controls.Add(RequiredFieldValidator1_ValidatorCalloutExtender);
                    }
                }
                row_tct.Cells.Add(cell1);
            }
            // Input row first, then the label row, so each label renders beneath its input.
            TblGenReport.Rows.Add(row_tct);
            TblGenReport.Rows.Add(row_tctFirst);
            // Slides the window forward by four fields, capping iUp at the row count.
            iLow += irow;
            if (iUp + irow <= dtSearchField.Rows.Count)
                iUp += irow;
            else
                iUp = dtSearchField.Rows.Count;
        }
        PlaceHolder_DashBoard.Controls.Add(TblGenReport);
    }

    /// <summary>
    /// Runs for drop downs flagged By_On_Click and rebinds the dependent lists named in the changed
    /// list's Click_Value.
    /// </summary>
    protected void DropDownList1_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Any failure is swallowed by the empty catch, and lists after the failing entry are not
        // rebound. Failures include a Click_Value entry with no matching row, no "#" part, or no
        // control on the form.
        try
        {
            DropDownList SelectDropDownList = (DropDownList)sender;
            // The list's ID is its search and display field joined as SearchField names it.
            DataTable DtSearchFields = FunctionClassObj.GetData("SELECT Click_Value FROM Custom_report_SearchFields WHERE Report_Id = '" + Custom_Report.SelectedValue + "' and REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(Search_Field + '_' + Display_Field, ' ', ''), '[', ''), ']', ''), '.', ''), '&', '')=@id ORDER BY Order_No", new System.Data.SqlClient.SqlParameter("@id", SelectDropDownList.ID));
            // With no matching row, or an empty Click_Value, nothing is rebound.
            if (DtSearchFields.Rows.Count > 0)
            {
                if (string.IsNullOrEmpty(DtSearchFields.Rows[0]["Click_Value"].ToString()))
                    return;
                // Click_Value holds entries separated by "$", each of the form
                // "Display_Field#query". The query may use [condition_v] for the selected value
                // and [condition_t] for the selected text.
                string[] sClick_Value = DtSearchFields.Rows[0]["Click_Value"].ToString().Split('$');
                foreach (string cV in sClick_Value)
                {
                    string[] clickValueParts;
                    clickValueParts = cV.Split('#');
                    // The target field is found by Display_Field matching the part before "#", and
                    // only the first row is used.
                    DataTable DtSE = FunctionClassObj.GetData("SELECT Search_Field,Display_Field,Combo_Value FROM Custom_report_SearchFields WHERE Report_Id = '" + Custom_Report.SelectedValue + "' and Display_Field='" + clickValueParts[0].Trim() + "' ORDER BY Order_No");
                    if (DtSE.Rows[0]["Display_Field"].ToString() == "")
                        Field_Name = DtSE.Rows[0]["Search_Field"].ToString().Replace(" ", "").Replace("[", "").Replace("]", "").Replace(".", "").Replace("&", "");
                    else
                        Field_Name = (DtSE.Rows[0]["Search_Field"].ToString() + "_" + DtSE.Rows[0]["Display_Field"].ToString().Replace(" ", "")).Replace(" ", "").Replace("[", "").Replace("]", "").Replace(".", "").Replace("&", "");
                    DropDownList DdlBind = (DropDownList)PlaceHolder_DashBoard.FindControl(Field_Name);
                    // A "-1" selection rebinds the target from its own Combo_Value, giving its
                    // unfiltered list.
                    if (SelectDropDownList.SelectedValue == "-1")
                        FunctionClassObj.BindDropDown(ref DdlBind, DtSE.Rows[0]["Combo_Value"].ToString());
                    else
                        FunctionClassObj.BindDropDown(ref DdlBind, clickValueParts[1].Trim().Replace("[condition_v]", "'" + SelectDropDownList.SelectedValue.Replace("'", "''") + "'").Replace("[condition_t]", "'" + SelectDropDownList.SelectedItem.Text.Replace("'", "''") + "'"));
                }
            }
        }
        catch (Exception)
        {

        }
    }
}
