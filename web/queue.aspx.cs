/*
 * Manages queue records: a paged, searchable, sortable list with Excel export, and a form that
 * creates, edits or deletes a queue together with its settings, six template-action rows and its
 * default/send email-account mapping. Page_Load sets the table and sort column on every request
 * and, on first load only, checks rights, fills the lists and shows page 1. State passes between
 * postbacks through controls and ViewState: txtUerId holds the current queue id ("-1" for a new
 * one), lblmode ("New"/"Edit") decides which button shows, lblcpage holds the current page, and
 * ViewState keeps the grid tables. Saving runs SaveCheck, writes the queue row, then the template
 * grid, then the mapping, all keyed by txtUerId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using AjaxControlToolkit;

public partial class Queue : MyDataPage
{

    protected void Page_Load(object sender, EventArgs e)
    {
        // Set on every request, postbacks included, because SearchRecords, DisplayData, the delete
        // command and the duplicate-name check all build SQL from TableName and TableOrderBy.
        TableName = "queue_master";
        TableOrderBy = "name";

        // Lists are bound only on first load, so a postback does not rebind them and wipe the
        // user's selections.
        if (!IsPostBack)
        {
            // The four rights labels are filled by ref; later handlers compare their Text with
            // "False" to refuse add, edit, delete or export.
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);
            FunctionClassObj.BindDropDown(ref ddlDefPriority, "SELECT priority_id,name from priority_master order by order_no");
            // Category and status are multi-select ListBoxes. GetMultiSelectList stores their
            // selections as comma-separated ids, and SelectMultiSelectList restores them.
            FunctionClassObj.BindListBox(ref ddlCategory, "select category_id[ID],Name from category_master order by 2");
            FunctionClassObj.BindListBox(ref ddlStatus, "select status_id[ID],Status[Name] from status_Master order by order_no");
            FunctionClassObj.BindDropDown(ref ddlIncoming_Close_Status, "select status_id[ID],Status[Name] from status_Master order by order_no");

            // The six template dropdowns are filled here because saveTemplateGrid,
            // ShowTemplateGrid and clearTamplateGrid find them by suffix 0 to 5.
            FunctionClassObj.BindDropDown(ref ddlTemplate_0, "select template_id,template_name from template_master order by 2");
            FunctionClassObj.BindDropDown(ref ddlTemplate_1, "select template_id,template_name from template_master order by 2");
            FunctionClassObj.BindDropDown(ref ddlTemplate_2, "select template_id,template_name from template_master order by 2");
            FunctionClassObj.BindDropDown(ref ddlTemplate_3, "select template_id,template_name from template_master order by 2");
            FunctionClassObj.BindDropDown(ref ddlTemplate_4, "select template_id,template_name from template_master order by 2");
            FunctionClassObj.BindDropDown(ref ddlTemplate_5, "select template_id,template_name from template_master order by 2");

            // Page-size choices come from the Paging text of the Company_Setup row returned, split
            // on commas; "10,25,50" gives three options. SearchRecords parses the selected one
            // with int.Parse, so every entry must be a whole number.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',').ToArray();
            ddlpagesize.DataBind();
            // The first search uses the first page-size option, which the list selects after
            // DataBind.
            SearchRecords(1);

        }
        // Sits outside the IsPostBack block, so the export link is registered with the master page
        // on every request.
        Master.registerpostback(lnkexporttoexcel);
    }

    /// <summary>
    /// Puts the form back into new-record state. It clears every field, shows Save and hides
    /// Update, then reloads both email grids for id -1.
    /// </summary>
    public override void ClearData()
    {
        // "-1" marks a new record. The duplicate checks in SaveCheck exclude queue_id -1, and
        // btnsave_Click replaces it with the new identity.
        txtUerId.Text = "-1";
        txtqueuename.Text = txtprefix.Text = "";
        ddlDefPriority.SelectedIndex = ddlIncoming_Close_Status.SelectedIndex = ddlCategory.SelectedIndex = ddlStatus.SelectedIndex = 0;
        txtDontGenerateBefore.Text = txtBeforeAssignShiftMin.Text = txtSmsApi.Text = "";
        txtDontGenerate.Text = txtDisableAutoReply.Text = txtDontGenerateDomains.Text = txtDisableAutoReplyDomains.Text = txtClosingMail.Text = ""; IsHappyCode.Checked = false;
        CBAssignShiftWise.Checked = CBAssignOnView.Checked = cbEscalation.Checked = chkactive.Checked = chkisplaintext.Checked = cbAutoAssign.Checked = cbAutoReply.Checked = false;
        // Buttons are toggled through the CSS display style rather than Visible, so both stay
        // rendered in the page.
        btnupate.Attributes.CssStyle.Add("display", "none");
        btnsave.Attributes.CssStyle.Add("display", "block");
        EmailAccounts();
        MappingEmailAccounts();

    }

    /// <summary>
    /// Loads the queue whose id is in txtUerId into the form. The left join to queue_account_master
    /// returns one row per mapping row, but only the first row is read here; the mapping grid is
    /// loaded separately by MappingEmailAccounts.
    /// </summary>
    public override void DisplayData()
    {
        // ISNULL turns NULL flags and minutes into 0, so the Convert.ToBoolean calls below never
        // see DBNull. Convert style 103 renders DontGenerateBefore as dd/mm/yyyy text for the date
        // box.
        dtTemp = FunctionClassObj.GetData("select isnull(Assign_On_View,0)Assign_On_View,Closing_Mail,ISNULL(Is_Escalation,0)Is_Escalation,ISNULL(Before_Assign_Shift_Min,0)Before_Assign_Shift_Min,ISNULL(Assign_Shift_Wise,0)Assign_Shift_Wise,ISNULL(IsHappyCode,0)IsHappyCode,color,name,parent_id,qam.default_account_id,qam.send_account_id,ticket_prefix, isactive,isplaintext,AutoAssign,AutoReplyDisable,DontGenerateTicket,DefaultPriority,Incoming_Close_Status,AutoReplyStop,Convert(varchar,DontGenerateBefore,103)DontGenerateBefore,AutoReplyDisable_Domain,DontGenerateTicket_Domain,Category,Status,SMS_API  from " + TableName + " with(NoLock) left join queue_account_master qam on qam.queue_id = queue_master.queue_id where queue_master.queue_id=" + FunctionClassObj.StringToInt(txtUerId.Text) + "");
        if (dtTemp.Rows.Count > 0)
        {
            txtqueuename.Text = Convert.ToString(dtTemp.Rows[0]["name"]);
            cbEscalation.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["Is_Escalation"]));
            chkactive.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["isactive"]));
            chkisplaintext.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["isplaintext"]));
            txtprefix.Text = dtTemp.Rows[0]["ticket_prefix"].ToString();
            cbAutoAssign.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["AutoAssign"]));           
            txtSmsApi.Text = Convert.ToString(dtTemp.Rows[0]["SMS_API"]);
            txtDisableAutoReply.Text = Convert.ToString(dtTemp.Rows[0]["autoreplydisable"]);
            txtDontGenerate.Text = Convert.ToString(dtTemp.Rows[0]["DontGenerateTicket"]);            
            FunctionClassObj.SelectDropDown(ref ddlDefPriority, Convert.ToString(dtTemp.Rows[0]["DefaultPriority"]));
            // Only super admins load IsHappyCode; for others the checkbox keeps its current state.
            // The INSERT and UPDATE likewise leave the column out for them. Session["SuperAdmin"]
            // must hold text that Convert.ToBoolean accepts.
            if (Convert.ToBoolean(Session["SuperAdmin"].ToString()))
            {
                IsHappyCode.Checked =Convert.ToBoolean(dtTemp.Rows[0]["IsHappyCode"].ToString());
            }
            // An empty or NULL close status is mapped to "0" so that a value is always assigned.
            ddlIncoming_Close_Status.SelectedValue = Convert.ToString(dtTemp.Rows[0]["Incoming_Close_Status"]) == "" ? "0" : Convert.ToString(dtTemp.Rows[0]["Incoming_Close_Status"]);

            // An empty AutoReplyStop becomes "0" before StringToBool.
            cbAutoReply.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["AutoReplyStop"]) == "" ? "0" : Convert.ToString(dtTemp.Rows[0]["AutoReplyStop"]));
            txtDontGenerateBefore.Text = Convert.ToString(dtTemp.Rows[0]["DontGenerateBefore"]);
            txtDisableAutoReplyDomains.Text = Convert.ToString(dtTemp.Rows[0]["AutoReplyDisable_Domain"]);
            txtDontGenerateDomains.Text = Convert.ToString(dtTemp.Rows[0]["DontGenerateTicket_Domain"]);
            // Category and Status are stored as comma-separated ids; "3,7" selects the items whose
            // values are 3 and 7.
            SelectMultiSelectList(ref ddlCategory, Convert.ToString(dtTemp.Rows[0]["Category"]));
            SelectMultiSelectList(ref ddlStatus, Convert.ToString(dtTemp.Rows[0]["Status"]));
            CBAssignShiftWise.Checked = Convert.ToBoolean(dtTemp.Rows[0]["Assign_Shift_Wise"]);
            CBAssignOnView.Checked = Convert.ToBoolean(dtTemp.Rows[0]["Assign_On_View"]);
            txtBeforeAssignShiftMin.Text = Convert.ToString(dtTemp.Rows[0]["Before_Assign_Shift_Min"]);
            txtClosingMail.Text = Convert.ToString(dtTemp.Rows[0]["Closing_Mail"]);
            // lblmode is set by TabContainer1_ActiveTabChanged: "Edit" after returning to the list
            // tab and "New" after opening the form tab.
            ButtonShowHide();
            EmailAccounts();
            ShowTemplateGrid(txtUerId.Text);
            MappingEmailAccounts();

        }
    }

    /// <summary>
    /// Shows exactly one of Update and Save. The mode text is compared case-insensitively, and
    /// anything other than "edit" shows Save.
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
    /// Validates the form in a fixed order and stops at the first failure, showing its message and
    /// returning false. The checks are: the right for the current mode, a queue name, a
    /// don't-read-before date, a chosen priority (index 0 is the placeholder), mapping rows with
    /// both accounts set and the default account unused by other queues, the ticket prefix format,
    /// and a unique name.
    /// </summary>
    private bool SaveCheck()
    {
        if (lblmode.Text.ToLower() == "new" && lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }
        if (lblmode.Text.ToLower() == "edit" && lblEditRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Edit Record.");
            return false;
        }
        if (txtqueuename.Text.Trim() == "")
        {
            Master.ErrorMessage("Queue Name is Required.");
            txtqueuename.Focus();
            return false;
        }
        if (string.IsNullOrEmpty(txtDontGenerateBefore.Text))
        {
            Master.ErrorMessage("Don't Read Mail Before is Required.");
            txtDontGenerateBefore.Focus();
            return false;
        }
        if (ddlDefPriority.SelectedIndex <= 0)
        {
            Master.ErrorMessage("Default Priority is Required.");
            ddlDefPriority.Focus();
            return false;
        }
        // Reads the live grid controls, not the ViewState table. With zero mapping rows this loop
        // passes, but SaveMapping then returns false.
        foreach (GridViewRow row in GvEmailAccountsMap.Rows)
        {
            DropDownList dv_default_account_id = (DropDownList)row.FindControl("default_account_id");
            if (dv_default_account_id.SelectedValue == "0")
            {
                Master.ErrorMessage("Default Email is Required.");
                return false;
            }
            DropDownList dv_send_account_id = (DropDownList)row.FindControl("send_account_id");
            if (dv_send_account_id.SelectedValue == "0")
            {
                Master.ErrorMessage("Send Email is Required.");
                return false;
            }
            // The second condition excludes the current queue id, so keeping an account already
            // mapped to this same queue does not count as a duplicate.
            if (FunctionClassObj.IfExits(btnupate, btnsave, "queue_account_master", "default_account_id ='" + dv_default_account_id.SelectedValue + "' ", " (default_account_id ='" + dv_default_account_id.SelectedValue + "' ) and queue_id!=" + FunctionClassObj.StringToInt(txtUerId.Text) + " "))
            {
                Master.ErrorMessage("Default Email Account is already given to queue.");
                return false;
            }
          
        }
       
        if (!string.IsNullOrEmpty(txtprefix.Text))
        {
            // A non-empty prefix must contain "##" exactly once. "TK##" splits into "TK" and "" (2
            // parts) and passes. "TK" gives 1 part and "A##B##" gives 3, so both fail.
            if (txtprefix.Text.Split(new string[] { "##" }, StringSplitOptions.None).Length != 2)
            {
                Master.ErrorMessage("Ticket Prefix is incorrect ");
                txtprefix.Focus();
                return false;
            }
        }
        // The name is trimmed and its quotes doubled, as in the INSERT and UPDATE. The second
        // condition excludes the current id, so an edited queue that keeps its own name passes.
        if (FunctionClassObj.IfExits(btnupate, btnsave, TableName, "name ='" + txtqueuename.Text.Trim().Replace("'", "''") + "' ", "name ='" + txtqueuename.Text.Trim().Replace("'", "''") + "' and queue_id!=" + FunctionClassObj.StringToInt(txtUerId.Text) + " "))
        {
            Master.ErrorMessage("Record Already Exists.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fetches one page of queues matching the name filter, binds the grid, the pager and the "x to
    /// y of z" spans, and stores the filter and page rows in ViewState for export and sorting.
    /// </summary>
    private void SearchRecords(int pageindex)
    {
        int startIndex = 1, end;
        StringBuilder sb = new StringBuilder();
        StringBuilder strwhere = new StringBuilder();
        // For each queue, the subquery concatenates the email_id of every mapped default account
        // as ", a, b" via FOR XML PATH. STUFF then removes the first two characters, giving "a,
        // b".
        sb.Append("select queue_master.queue_id,name,STUFF((\r\n                        select  ', ' + email_id  from(select queue_account_master.queue_id, emailaccount_master.email_id from queue_account_master join emailaccount_master on queue_account_master.default_account_id = emailaccount_master.emailaccount_id) EM\r\n                        where EM.queue_id = queue_master.queue_id for xml path('')\r\n                        ), 1, 2, '')email_id,queue_master.isactive from " + TableName + "   where 1=1");

        if (txtsearchqueuename.Text.Trim() != "")
        {
            strwhere.Append(" and name like'%" + txtsearchqueuename.Text.Trim().Replace("'", "''") + "%'");
        }

        // Only the filter clause is stored. lnkexporttoexcel_Click appends it to its own query, so
        // the export matches the current search.
        ViewState["WhereCondition"] = strwhere;
        sb.Append(strwhere.ToString());

        // The first row number shown. Page 3 with page size 10 gives (3-1)*10+1 = 21, so OFFSET is
        // 20 and FETCH is 10.
        startIndex = (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1;
        // SQL Server OFFSET/FETCH requires an ORDER BY, which TableOrderBy supplies.
        sb.Append(" order by " + TableOrderBy + " offset " + (startIndex - 1) + " rows fetch next " + ddlpagesize.SelectedValue + " rows only");
        dtTemp = FunctionClassObj.GetData(sb.ToString());
        // Holds only the current page's rows, so GvSearchRecord_Sorting reorders within this page.
        ViewState["sortingdata"] = dtTemp;
        if (dtTemp.Rows.Count > 0)
        {
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
            // The total count uses the same filter, so the pager covers only matching rows.
            int totalrows = FunctionClassObj.ExecuteScalar("select count(1) from " + TableName + " where 1=1 " + strwhere.ToString());
            PopulatePager(totalrows, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            // The last row number shown, capped at the total. Page 3, size 10, 25 rows gives
            // min(30, 25) = 25.
            end = ((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1) > totalrows ? totalrows : ((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1);
            spanstartpage.InnerText = startIndex.ToString();
            spanendpage.InnerText = end.ToString();
            spantotalentries.InnerText = totalrows.ToString();
        }
        else
        {
            // With no rows the pager and counters show zero, and the empty table is still bound so
            // the grid clears.
            PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = "0";
            spanendpage.InnerText = "0";
            spantotalentries.InnerText = "0";
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
        }
    }

    /// <summary>
    /// The clicked pager link carries its page number as CommandArgument. It is stored in lblcpage
    /// before searching, so the pager's ItemDataBound highlights it and a tab switch returns to
    /// this page.
    /// </summary>
    protected void Page_Changed(object sender, EventArgs e)
    {
        int pageIndex = int.Parse((sender as LinkButton).CommandArgument);
        lblcpage.Text = pageIndex.ToString();
        SearchRecords(pageIndex);
    }

    /// <summary>
    /// Marks the pager item whose link text equals lblcpage by giving its p1 element the "active"
    /// class.
    /// </summary>
    protected void rptPager_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        LinkButton lnkPage = (LinkButton)e.Item.FindControl("lnkPage");
        if (lnkPage.Text == lblcpage.Text)
        {
            HtmlGenericControl divprev = (HtmlGenericControl)e.Item.FindControl("p1");
            divprev.Attributes.Add("class", "active");
        }
    }

    /// <summary>
    /// Creates a queue. It checks the add right, reads the multi-selects, runs SaveCheck, then
    /// inserts the row and reads back the new identity. The template grid and the mapping are saved
    /// under that id, and the form is reset.
    /// </summary>
    protected void btnsave_Click(object sender, EventArgs e)
    {
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        string category = GetMultiSelectList(ref ddlCategory);
        string status = GetMultiSelectList(ref ddlStatus);
        if (!SaveCheck())
        {
            return;
        }
        // The VALUES list below must follow this column order exactly, including the optional
        // IsHappyCode pair.
        string strsql = "INSERT INTO " + TableName + "(Assign_On_View,Closing_Mail,Is_Escalation,Before_Assign_Shift_Min,Assign_Shift_Wise,name,ticket_prefix,isplaintext,isactive,created_date,created_by,AutoAssign,AutoReplyDisable,DontGenerateTicket,DefaultPriority";
        // The IsHappyCode column is added here, and its value at the matching spot further down,
        // only for super admins.
        if (Convert.ToBoolean(Session["SuperAdmin"].ToString()))
        {
            strsql += " ,IsHappyCode ";
        }
        // Checkbox values are concatenated as the text 'True' or 'False', which SQL Server
        // converts to bit. DefaultPriority and created_by go in unquoted.
        strsql += ",Incoming_Close_Status,AutoReplyStop,DontGenerateBefore,AutoReplyDisable_Domain,DontGenerateTicket_Domain,Category,Status,SMS_API)Values('" + CBAssignOnView.Checked + "','" + txtClosingMail.Text.Replace("'", "''") + "','" + cbEscalation.Checked + "','" + txtBeforeAssignShiftMin.Text.Replace("'", "''") + "','" + CBAssignShiftWise.Checked + "','" + txtqueuename.Text.Trim().Replace("'", "''") + "','" + txtprefix.Text.Trim().Replace("'", "''") + "','" +chkisplaintext.Checked+ "','" +chkactive.Checked+ "',GETDATE(),"+Convert.ToString(Session["user_id"])+",'" +cbAutoAssign.Checked+ "','"+txtDisableAutoReply.Text.Trim().Replace("'", "''")+ "','" +txtDontGenerate.Text.Trim().Replace("'", "''")+ "'," +ddlDefPriority.SelectedValue+ "";
        if (Convert.ToBoolean(Session["SuperAdmin"].ToString()))
        {
            strsql += " ,'"  + IsHappyCode.Checked + "' ";
        }
        // Appending Select Scope_Identity() makes the batch return the id of the row just
        // inserted, which ExecuteScalar hands back.
        strsql +=","+ddlIncoming_Close_Status.SelectedValue+",'"+cbAutoReply.Checked+"'," + FunctionClassObj.ConvertMdyWithNull(txtDontGenerateBefore.Text) + ",'"+txtDisableAutoReplyDomains.Text.Trim().Replace("'", "''")+"','"+txtDontGenerateDomains.Text.Trim().Replace("'", "''")+"','"+category.Trim().Replace("'", "''")+"','"+status.Trim().Replace("'", "''")+"','" +txtSmsApi.Text.Trim().Replace("'", "''")+ "');Select Scope_Identity();";

      
        int id = FunctionClassObj.ExecuteScalar(strsql);
        if(id > 0)
        {
            // txtUerId must hold the new id before SaveMapping, because SaveMapping builds its
            // rows and its delete from txtUerId.
            txtUerId.Text = id.ToString();
            saveTemplateGrid(id.ToString());
            if (SaveMapping())
            {
                Master.SuccessMessage("Record Saved Successfully.");
            }
            // ClearData runs whether or not SaveMapping succeeded.
            ClearData();
            clearTamplateGrid();
        }
    }

    /// <summary>
    /// Updates the queue whose id is in txtUerId. It uses the same checks and field order as
    /// btnsave_Click. The form is cleared only when both the update and the mapping save succeed,
    /// so after a mapping error the edits stay on screen.
    /// </summary>
    protected void btnupate_Click(object sender, EventArgs e)
    {
        if (lblEditRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Edit Record.");
            return;
        }
        string category = GetMultiSelectList(ref ddlCategory);
        string status = GetMultiSelectList(ref ddlStatus);
        if (!SaveCheck())
        {
            return;
        }
        string strsql = "UPDATE " + TableName + " set Assign_On_View='" + CBAssignOnView.Checked + "',Closing_Mail='" + txtClosingMail.Text.Replace("'", "''") + "',Is_Escalation='" + cbEscalation.Checked + "',Before_Assign_Shift_Min='" + txtBeforeAssignShiftMin.Text.Replace("'", "''") + "',Assign_Shift_Wise='" + CBAssignShiftWise.Checked + "', name='" + txtqueuename.Text.Trim().Replace("'", "''") + "',ticket_prefix='" + txtprefix.Text.Trim().Replace("'", "''") + "',isplaintext='" + chkisplaintext.Checked + "',isactive='" + chkactive.Checked + "',modified_date=getdate(),modified_by=" + Session["user_id"] + ", AutoAssign='" + cbAutoAssign.Checked + "',AutoReplyDisable='" + txtDisableAutoReply.Text.Trim().Replace("'", "''") + "',DontGenerateTicket='" + txtDontGenerate.Text.Trim().Replace("'", "''") + "',DefaultPriority=" + ddlDefPriority.SelectedValue + "";
        if (Convert.ToBoolean(Session["SuperAdmin"].ToString()))
        {
            strsql += ", IsHappyCode='" + IsHappyCode.Checked + "'";
        }
       // The WHERE clause uses the trimmed txtUerId; the other id lookups use the untrimmed text.
       strsql += ", Incoming_Close_Status=" + ddlIncoming_Close_Status.SelectedValue + ", AutoReplyStop='" + cbAutoReply.Checked+ "',DontGenerateBefore=" + FunctionClassObj.ConvertMdyWithNull(txtDontGenerateBefore.Text) + ", AutoReplyDisable_Domain='"+txtDisableAutoReplyDomains.Text.Trim().Replace("'", "''")+ "',DontGenerateTicket_Domain='"+txtDontGenerateDomains.Text.Trim().Replace("'", "''")+"',Category='"+category.Trim().Replace("'", "''")+"',Status='"+status.Trim().Replace("'", "''")+ "',SMS_API='" + txtSmsApi.Text.Trim().Replace("'", "''") + "' where queue_id="+FunctionClassObj.StringToInt(txtUerId.Text.Trim())+"";


        int rowsAffected = FunctionClassObj.ExecuteCommand(strsql);
        // The template grid is rewritten before rowsAffected is checked, so it is saved even when
        // the UPDATE matched no row.
        saveTemplateGrid(txtUerId.Text);
        if (rowsAffected > 0)
        {
            if (SaveMapping())
            {
                Master.SuccessMessage("Record Updated Successfully.");
                ClearData();
                clearTamplateGrid();
            }
        }
    }

    /// <summary>
    /// Exports the same query as the list without OFFSET/FETCH or ORDER BY, using the filter stored
    /// by SearchRecords. The file therefore holds all matching rows, not just the current page.
    /// </summary>
    protected void lnkexporttoexcel_Click(object sender, EventArgs e)
    {

        if (lblExportToExcel.Text == "False")
        {
            Master.ErrorMessage("Access Denied.");
            return;
        }
        GridView gver = new GridView();

        gver.DataSource = FunctionClassObj.GetData("select queue_master.queue_id,name,STUFF((\r\n                        select  ', ' + email_id  from(select queue_account_master.queue_id, emailaccount_master.email_id from queue_account_master join emailaccount_master on queue_account_master.default_account_id = emailaccount_master.emailaccount_id) EM\r\n                        where EM.queue_id = queue_master.queue_id for xml path('')\r\n                        ), 1, 2, '')email_id,queue_master.isactive from " + TableName + " where 1=1" + Convert.ToString(this.ViewState["WhereCondition"]));

        gver.DataBind();
        ExportData(gver, "queue.xls", "Excel");

    }

    /// <summary>
    /// Handles the list's edit and delete links. The queue id is read from the text of the row's
    /// first cell, so that column must stay the queue_id.
    /// </summary>
    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {

        if (e.CommandName == "editrecord")
        {
            // The LinkButton's NamingContainer is its GridViewRow, which gives the row index.
            int rowIndex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[rowIndex].Cells[0].Text;
            if (lblEditRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Edit Record.");
                return;
            }
            // DisplayData already calls EmailAccounts, so the call after the tab switch reloads
            // the same grid again.
            DisplayData();
            TabContainer1.ActiveTabIndex = 1;
            EmailAccounts();
        }

        if (e.CommandName == "deleterecord")
        {
            int rowIndex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[rowIndex].Cells[0].Text;
            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }
            // The statement deletes only the queue_master row; queue_account_master and
            // Queue_Template_Grid are not touched here. The list then reloads at page 1.
            FunctionClassObj.ExecuteCommand("delete from " + TableName + " where queue_id=" + FunctionClassObj.StringToInt(txtUerId.Text) + "");
            SearchRecords(1);
        }
    }

    /// <summary>
    /// Tab 1 is the form. Opening it resets the form to a new record in "New" mode. Returning to
    /// the list reruns the search at the current page and sets "Edit", so a record opened from the
    /// list shows Update. lblmode is set before ButtonShowHide reads it.
    /// </summary>
    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        if (TabContainer1.ActiveTabIndex == 1)
        {
            ClearData();
            clearTamplateGrid();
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

    /// <summary>
    /// Resets to page 1, since the old page may not exist at the new size. With 60 rows, page 5 of
    /// size 10 exists, but only 2 pages exist at size 50.
    /// </summary>
    protected void ddlpagesize_SelectedIndexChanged(object sender, EventArgs e)
    {
        lblcpage.Text = "1";
        SearchRecords(1);
    }

    /// <summary>
    /// Loads the queue's queue_emailaccount rows into ViewState before binding, because
    /// GvEmailAccounts_RowDataBound reads that table by row index while the grid binds.
    /// </summary>
    private void EmailAccounts()
    {
        ViewState["emailaccounts"] = dtTemp = FunctionClassObj.GetData(
             "select account_id from queue_emailaccount where queue_id=" + FunctionClassObj.StringToInt(txtUerId.Text.Trim()) + "");
        FillGrid(ref GvEmailAccounts, dtTemp);
    }

    /// <summary>
    /// Each data row gets the full email-account list and then selects its stored account_id. Grid
    /// row index equals table row index only because the grid is bound from this same table.
    /// </summary>
    protected void GvEmailAccounts_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        dtTemp = (DataTable)ViewState["emailaccounts"];
        if (e.Row.RowType == DataControlRowType.DataRow)
        {

            DropDownList ddl1 = (DropDownList)e.Row.FindControl("account_id");


            FunctionClassObj.BindDropDown(ref ddl1, "select emailaccount_id,email_id from emailaccount_master");


            ddl1.SelectedValue = dtTemp.Rows[e.Row.RowIndex]["account_id"].ToString();

        }
    }

    /// <summary>
    /// UpdateDtWithGridView copies the grid's current selections into the table first, so rebinding
    /// after the blank row is added keeps what the user picked.
    /// </summary>
    protected void lnkaddnewrow_Click(object sender, EventArgs e)
    {
        dtTemp = (DataTable)ViewState["emailaccounts"];
        UpdateDtWithGridView(GvEmailAccounts, dtTemp);

        DataRow newRow = dtTemp.NewRow();
        dtTemp.Rows.Add(newRow);
        ViewState["emailaccounts"] = dtTemp;
        FillGrid(ref GvEmailAccounts, dtTemp);
    }

    /// <summary>
    /// Syncs the grid into the table before removing the clicked row, so edits in other rows
    /// survive. AcceptChanges then commits the table's changes before it goes back to ViewState.
    /// </summary>
    protected void GvEmailAccounts_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "removerow")
        {
            int rowIndex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            dtTemp = (DataTable)ViewState["emailaccounts"];
            UpdateDtWithGridView(GvEmailAccounts, dtTemp);
            dtTemp.Rows.RemoveAt(rowIndex);
            dtTemp.AcceptChanges();
            ViewState["emailaccounts"] = dtTemp;
            FillGrid(ref GvEmailAccounts, dtTemp);
        }
    }

    private void SaveEmailAccounts()
    {

    }

    protected void btnemailaccount_Click(object sender, EventArgs e)
    {
        SaveEmailAccounts();
    }

    /// <summary>
    /// Reloads the email-account grid for the queue id currently in txtUerId.
    /// </summary>
    protected void ddlemailaccountqueue_SelectedIndexChanged(object sender, EventArgs e)
    {
        EmailAccounts();
    }

    /// <summary>
    /// When the grid's CurrentSortField and CurrentSortDirection attributes are both set, an asc or
    /// desc arrow is added after the header link whose CommandArgument equals the sort field.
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
                        if (null != linkButton && GvSearchRecord.Attributes["CurrentSortField"] == linkButton.CommandArgument)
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

    /// <summary>
    /// SortGridview supplies the direction. The sort is applied through a DataView over
    /// ViewState["sortingdata"], so only the current page's rows are reordered and no query runs.
    /// </summary>
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        SortDirection sortDirection = SortDirection.Ascending;

        string sortExpression = string.Empty;

        this.SortGridview((GridView)sender, e, ref sortDirection, ref sortExpression);

        string direction = string.Empty;

        if (sortDirection == SortDirection.Ascending)
        {
            direction = "ASC";
        }
        else
        {
            direction = "DESC";
        }


        DataView sortedView = new DataView((DataTable)ViewState["sortingdata"]);

        sortedView.Sort = e.SortExpression + " " + direction;

        GvSearchRecord.DataSource = sortedView;
        GvSearchRecord.DataBind();
    }

    /// <summary>
    /// Each data row gets priority, template and shift lists and selects the values at the same
    /// index of the shared dtTemp table, which must hold this grid's source when it binds. Cell 1
    /// is hidden on every row, header included.
    /// </summary>
    protected void Gvescalationmatrix_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        int index = e.Row.RowIndex;
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DropDownList ddl = (DropDownList)e.Row.FindControl("Priority_Id");
            FunctionClassObj.BindDropDown(ref ddl, "select Priority_id,Name from priority_master order by order_no");
            FunctionClassObj.SelectDropDown(ref ddl, dtTemp.Rows[index]["Priority_id"].ToString());
            DropDownList ddtemplate = (DropDownList)e.Row.FindControl("Template_ID");
            FunctionClassObj.BindDropDown(ref ddtemplate, "select template_id,template_name from template_master");
            FunctionClassObj.SelectDropDown(ref ddtemplate, dtTemp.Rows[index]["template_id"].ToString());

            DropDownList ddshift = (DropDownList)e.Row.FindControl("Shift_ID");
            FunctionClassObj.BindDropDown(ref ddshift, "select id,ShiftName from shift_master order by shiftname");
            FunctionClassObj.SelectDropDown(ref ddshift, dtTemp.Rows[index]["Shift_id"].ToString());

           
        }
        e.Row.Cells[1].Visible = false;
    }

    /// <summary>
    /// Joins the selected values with commas, skipping empty and "--Select--" values. Selecting 3
    /// and 7 gives "3,7"; selecting nothing gives "".
    /// </summary>
    private string GetMultiSelectList(ref ListBox ItemListBox)
    {
        string selectValue = "";

        foreach (ListItem item in ItemListBox.Items)
        {
            if (item.Selected && item.Value != "" && item.Value != "--Select--")
            {
                selectValue += item.Value + ",";
            }
        }
        if (selectValue != "")
            selectValue = selectValue.Substring(0, selectValue.Length - 1);
        return selectValue;
    }

    /// <summary>
    /// Clears the selection, then selects each item whose value exactly equals one of the
    /// comma-separated parts. Matching does not trim, so " 7" does not match item "7". Any
    /// exception is swallowed and leaves a partial selection.
    /// </summary>
    private void SelectMultiSelectList(ref ListBox ItemListBox, string list)
    {
        try
        {
            int i = 0;
            ItemListBox.ClearSelection();
            if (!string.IsNullOrEmpty(list))
            {
                string[] splitString = { "" };
                splitString = list.Split(',');

                for (i = 0; i < splitString.Length; i++)
                {
                    foreach (ListItem item in ItemListBox.Items)
                    {
                        if (item.Value == splitString[i])
                        {
                            item.Selected = true;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            
        }
    }

    /// <summary>
    /// Rewrites the six template-action rows for a queue in one batch. Each index 0 to 5
    /// contributes one INSERT built from its action label, template dropdown and four checkboxes.
    /// Exceptions are caught and ignored, so a failure saves nothing and reports nothing.
    /// </summary>
    public void saveTemplateGrid(string queueId)
    {
        try
        {
            string q = "";
            for (int i = 0; i < 6; i++)
            {
                Label lblaction = (Label)TemplateGrid.FindControl("lblAction_" + i + "");
                DropDownList ddlemail = (DropDownList)TemplateGrid.FindControl("ddlTemplate_" + i);
                CheckBox cbCustomerEmail = (CheckBox)TemplateGrid.FindControl("cbCustomerEmail_" + i);
                CheckBox cbCustomerSms = (CheckBox)TemplateGrid.FindControl("cbCustomerSms_" + i);
                CheckBox cbUserEmail = (CheckBox)TemplateGrid.FindControl("cbUserEmail_" + i);
                CheckBox cbUserSms = (CheckBox)TemplateGrid.FindControl("cbUserSms_" + i);

                q = q + "insert into Queue_Template_Grid(Queue_Id,Template_Id,Actions,IsCustomerEmail,IsCustomerSMS,IsUserEmail,IsUserSMS,Created_date,Created_by) " +
           "values('" + queueId.Replace("'", "''") + "','" + ddlemail.SelectedValue + "','" + lblaction.Text + "','" + cbCustomerEmail.Checked + "','" + cbCustomerSms.Checked + "','" + cbUserEmail.Checked + "','" + cbUserSms.Checked + "',getdate(),'" + Convert.ToString(Session["user_id"]) + "');";
            }
            if (q != "")
            {
                // The DELETE runs first in the batch, so the six rows replace any earlier ones
                // instead of piling up. ShowTemplateGrid reads them back by Id, matching insertion
                // order 0 to 5.
                q = "delete from Queue_Template_Grid where Queue_Id='" + queueId.Replace("'", "''") + "'; " + q + "";
                FunctionClassObj.ExecuteCommand(q);
            }
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Resets each of the six rows' template choice and checkboxes; the action labels keep their
    /// text.
    /// </summary>
    public void clearTamplateGrid()
    {
        for (int i = 0; i < 6; i++)
        {
            DropDownList ddlemail = (DropDownList)TemplateGrid.FindControl("ddlTemplate_" + i);
            CheckBox cbCustomerEmail = (CheckBox)TemplateGrid.FindControl("cbCustomerEmail_" + i);
            CheckBox cbCustomerSms = (CheckBox)TemplateGrid.FindControl("cbCustomerSms_" + i);
            CheckBox cbUserEmail = (CheckBox)TemplateGrid.FindControl("cbUserEmail_" + i);
            CheckBox cbUserSms = (CheckBox)TemplateGrid.FindControl("cbUserSms_" + i);
            ddlemail.SelectedIndex = 0;
            cbCustomerEmail.Checked = cbCustomerSms.Checked = cbUserEmail.Checked = cbUserSms.Checked = false;
        }
    }

    /// <summary>
    /// Result row i fills control set i, in Id order. If a queue had more than six rows,
    /// FindControl for index 6 returns null, the exception is caught, and filling stops there.
    /// </summary>
    public void ShowTemplateGrid(string queueId)
    {
        try
        {
            DataTable dt = FunctionClassObj.GetData("select * from Queue_Template_Grid where Queue_Id='" + queueId.Replace("'", "''") + "' order by Id");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Label lblaction = (Label)TemplateGrid.FindControl("lblAction_" + i + "");
                DropDownList ddlemail = (DropDownList)TemplateGrid.FindControl("ddlTemplate_" + i);
                CheckBox cbCustomerEmail = (CheckBox)TemplateGrid.FindControl("cbCustomerEmail_" + i);
                CheckBox cbCustomerSms = (CheckBox)TemplateGrid.FindControl("cbCustomerSms_" + i);
                CheckBox cbUserEmail = (CheckBox)TemplateGrid.FindControl("cbUserEmail_" + i);
                CheckBox cbUserSms = (CheckBox)TemplateGrid.FindControl("cbUserSms_" + i);

                lblaction.Text = Convert.ToString(dt.Rows[i]["Actions"]);

                FunctionClassObj.SelectDropDown(ref ddlemail, Convert.ToString(dt.Rows[i]["Template_Id"]));
                cbCustomerEmail.Checked = FunctionClassObj.StringToBool(dt.Rows[i]["IsCustomerEmail"].ToString());
                cbCustomerSms.Checked = FunctionClassObj.StringToBool(dt.Rows[i]["IsCustomerSMS"].ToString());
                cbUserEmail.Checked = FunctionClassObj.StringToBool(dt.Rows[i]["IsUserEmail"].ToString());
                cbUserSms.Checked = FunctionClassObj.StringToBool(dt.Rows[i]["IsUserSMS"].ToString());

            }
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Loads the queue's default/send account pairs into ViewState["mapping"] and binds
    /// GvEmailAccountsMap. SaveMapping and the row handlers work on that ViewState table.
    /// </summary>
    private void MappingEmailAccounts()
    {
        ViewState["mapping"] = dtTemp = FunctionClassObj.GetData( "select default_account_id,send_account_id from queue_account_master where queue_id='" + txtUerId.Text.Trim().Replace("'", "''") + "'");
        FillGrid(ref GvEmailAccountsMap, dtTemp);
    }

    /// <summary>
    /// Same sync-then-append pattern as lnkaddnewrow_Click, applied to the mapping grid.
    /// </summary>
    protected void lnkactionsaddnewrow_Click(object sender, EventArgs e)
    {
        dtTemp = (DataTable)ViewState["mapping"];
        UpdateDtWithGridView(GvEmailAccountsMap, dtTemp);
        DataRow newRow = dtTemp.NewRow();
        dtTemp.Rows.Add(newRow);
        ViewState["mapping"] = dtTemp;
        FillGrid(ref GvEmailAccountsMap, dtTemp);
    }

    protected void GvEmailAccountsMap_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "removerow")
        {
            int rowIndex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            dtTemp = (DataTable)ViewState["mapping"];
            UpdateDtWithGridView(GvEmailAccountsMap, dtTemp);
            dtTemp.Rows.RemoveAt(rowIndex);
            dtTemp.AcceptChanges();
            ViewState["mapping"] = dtTemp;
            FillGrid(ref GvEmailAccountsMap, dtTemp);
        }
    }

    /// <summary>
    /// Binds both account lists for each row and selects the default and send ids stored at the
    /// same index in ViewState["mapping"].
    /// </summary>
    protected void GvEmailAccountsMap_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        dtTemp = (DataTable)ViewState["mapping"];
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DropDownList ddl1 = (DropDownList)e.Row.FindControl("default_account_id");
            DropDownList ddl2 = (DropDownList)e.Row.FindControl("send_account_id");

            FunctionClassObj.BindDropDown(ref ddl1, "select emailaccount_id,email_id from emailaccount_master order by 2");
            ddl1.SelectedValue = dtTemp.Rows[e.Row.RowIndex]["default_account_id"].ToString();

            FunctionClassObj.BindDropDown(ref ddl2, "select emailaccount_id,email_id from emailaccount_master order by 2");
            ddl2.SelectedValue = dtTemp.Rows[e.Row.RowIndex]["send_account_id"].ToString();
        }
    }

    /// <summary>
    /// Syncs the mapping grid into its table and rebinds it, then rejects a default account
    /// repeated in two rows. Otherwise it replaces the queue's mapping rows with one
    /// INSERT...SELECT. With zero rows it returns false without deleting anything. On success it
    /// shows its own success message.
    /// </summary>
    private bool SaveMapping()
    {
        dtTemp = (DataTable)ViewState["mapping"];
        UpdateDtWithGridView(GvEmailAccountsMap, dtTemp);
        ViewState["mapping"] = dtTemp;
        FillGrid(ref GvEmailAccountsMap, dtTemp);

        // dtSubTable is the same table just stored, read back from ViewState.
        dtSubTable = (DataTable)ViewState["mapping"];
        if (dtSubTable.Rows.Count > 0)
        {
            string q = "";
            List<string> defaultAccountIds = new List<string>();

            for (int i = 0; i < dtSubTable.Rows.Count; i++)
            {
                if (q == "")
                {
                    // The first row opens the derived table. For queue 12 with rows (5,9) and
                    // (6,9) the text becomes "select distinct queue_id, default_account_id,
                    // send_account_id from ( SELECT 12[queue_id],'5'...,'9' UNION ALL SELECT
                    // 12,'6','9') as newtbl".
                    q = " select distinct queue_id, default_account_id,send_account_id from ( SELECT " + FunctionClassObj.StringToInt(txtUerId.Text) + "[queue_id],'" + dtSubTable.Rows[i]["default_account_id"] + "'[default_account_id],'" + dtSubTable.Rows[i]["send_account_id"] + "'[send_account_id]";
                }
                else
                {
                    // Row i is compared only with earlier rows' default ids, so the first row can
                    // never fail, and any duplicate stops the save before the DELETE runs.
                    for (int j = 0; j < defaultAccountIds.Count; j++)
                    {
                        if (dtSubTable.Rows[i]["default_account_id"].ToString() == defaultAccountIds[j])
                        {
                            Master.ErrorMessage("Duplicate email account found in default email account.");
                            return false;
                        }
                    }
                    q = q + " UNION ALL SELECT " + FunctionClassObj.StringToInt(txtUerId.Text) + "[queue_id],'" + dtSubTable.Rows[i]["default_account_id"] + "'[default_account_id],'" + dtSubTable.Rows[i]["send_account_id"] + "'[send_account_id]";
                }
                defaultAccountIds.Add(dtSubTable.Rows[i]["default_account_id"].ToString());
            }
            q += ") as newtbl";
            // Existing mappings are deleted before the insert, so the grid's rows become the
            // complete mapping for this queue.
            FunctionClassObj.ExecuteCommand("DELETE from queue_account_master WHERE queue_id= " + FunctionClassObj.StringToInt(txtUerId.Text) + "");
            if (q != "")
            {
                FunctionClassObj.ExecuteCommand("INSERT INTO queue_account_master " + q + "");
            }
            Master.SuccessMessage("Record Saved Successfully.");
            return true;
        }
        return false;
    }

    protected void default_account_id_SelectedIndexChanged(object sender, EventArgs e)
    {
        foreach (GridViewRow row in GvEmailAccountsMap.Rows)
        {
            DropDownList default_account_id = (DropDownList)row.FindControl("default_account_id");
           
        }
    }
}
