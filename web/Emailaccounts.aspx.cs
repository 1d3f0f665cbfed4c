/*
 * Keeps email account rows in emailaccount_master through a page with a search tab and a form tab.
 * The search tab lists accounts a page at a time, and the form tab adds, updates or test-sends one
 * account. Page_Load stores the user's rights in hidden labels, fills the page-size list and shows
 * page one. SearchRecords keeps its filter and the fetched rows in ViewState, where export and
 * sorting reuse them. Row commands load a record into the form or delete it. Save and update both
 * pass SaveCheck before writing. txtUerId holds the current record id ("-1" for a new one), and
 * lblmode holds "New" or "Edit", which decides which button is shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Net;
using System.Text;
using System.Net.Mail;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;
using SortDirection = System.Web.UI.WebControls.SortDirection;

public partial class Emailaccounts : MyDataPage
{
    /// <summary>
    /// Chilkat mail object created with the page. SendMail_New uses this instance, while
    /// RecieveMail_New replaces it with a new one. Both close and dispose it after a send or
    /// connect attempt that returns a result, whether that result is success or failure.
    /// </summary>
    Chilkat.MailMan MailBox1 = new Chilkat.MailMan();
    /// <summary>
    /// Passed to UnlockComponent before every SMTP send in SendMail_New. If the unlock returns
    /// false, nothing is sent and the component's error text is returned.
    /// </summary>
    public static string ChilkatUnlockComponent = "CHILKAT_UNLOCK_CODE_PLACEHOLDER"; //CHILKAT SMTP KEY

    #region Events
    protected void Page_Load(object sender, EventArgs e)
    {
        // Rights, page sizes and the first search are loaded only on the first request, not on
        // postbacks.
        if (!IsPostBack)
        {
            // Receives the page's file name with and without extension plus the session user id,
            // and writes the add, edit, delete and export rights into the four labels by ref.
            // Later handlers compare those labels' text with "False".
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(this.Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);

            // Paging holds a comma-separated list, so "10,25,50" gives three page-size choices.
            // With nothing chosen, the first one is the SelectedValue that SearchRecords reads.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',');
            ddlpagesize.DataBind();
            SearchRecords(1);  
        }
        // Runs on every request, postbacks included, so the export link is registered each time
        // the page is built.
        Master.registerpostback(lnkexporttoexcel);
    }
    public override void ClearData()
    {
        // The id "-1" passes through ToSqlId unchanged. SaveCheck treats any id of 0 or less as a
        // new record, so both passwords become required.
        txtUerId.Text = "-1";
        txtEmailId.Text = txtdisplayname.Text = txtUsername.Text = txtOutUsername.Text = txtincomingmailserver.Text = txtincomingport.Text = txtoutgoingmailserver.Text = txtoutgoingport.Text = "";
        ddlsecurituprotocol.SelectedIndex = 0; ddlServerType.SelectedIndex = 0;
        txtpassword.Text = string.Empty; txtOutPassword.Text = string.Empty;
        chkisactive.Checked = incomingserverenablessl.Checked = outgoingserverenablessl.Checked = chkStopIncmng.Checked = chkStopoutgng.Checked = false;
        // The value attributes are emptied as well as Text, so no value set earlier as an
        // attribute is rendered back into the password boxes.
        txtpassword.Attributes.Add("value", string.Empty);
        txtOutPassword.Attributes.Add("value", string.Empty);
        // Shows save and hides update directly, whatever lblmode holds at this point.
        btnupate.Attributes.CssStyle.Add("display", "none");
        btnsave.Attributes.CssStyle.Add("display", "block");
        ddlExchangeService.SelectedIndex = 0;
    }
    /// <summary>
    /// Get data from dataset and set to controls.
    /// </summary>
    public override void DisplayData()
    {
        // ISNULL turns a missing Exchange version into -1, so the dropdown gets -1 rather than an
        // empty value. The id passes through ToSqlId, so non-numeric text becomes 0.
        dtTemp = FunctionClassObj.GetData("select ISNULL(Exchange_Version,-1)Exchange_Version,email_id,display_name,user_name,password,incomingmailserver,incoming_port,incoming_enable_ssl" +
                                                          ",outgoing_user_name,outgoing_password,outgoingmailserver,outgoing_port,outgoing_enable_ssl,security_protocol,ServerType,Stop_Incoming,Stop_Outgoing,Isactive from emailaccount_master with(NoLock) where emailaccount_id=" + ToSqlId(txtUerId.Text));
        // When no row matches, the form is left exactly as it was.
        if (dtTemp.Rows.Count > 0)
        {
            txtEmailId.Text = Convert.ToString(dtTemp.Rows[0]["email_id"]);
            txtdisplayname.Text = Convert.ToString(dtTemp.Rows[0]["display_name"]);
            txtUsername.Text = Convert.ToString(dtTemp.Rows[0]["user_name"]);
            txtOutUsername.Text = Convert.ToString(dtTemp.Rows[0]["outgoing_user_name"]);
            // The stored passwords are not sent to the page; left empty, they stay as they are.
            txtpassword.Text = string.Empty;
            // Setting the type attribute makes the browser mask the box even though its text is
            // empty.
            txtpassword.Attributes.Add("type", "password");

            txtOutPassword.Text = string.Empty;
            txtOutPassword.Attributes.Add("type", "password");

            ddlExchangeService.SelectedValue = dtTemp.Rows[0]["Exchange_Version"].ToString();
            txtincomingmailserver.Text = Convert.ToString(dtTemp.Rows[0]["incomingmailserver"]);
            txtincomingport.Text = Convert.ToString(dtTemp.Rows[0]["incoming_port"]);
            // Bit columns come back as "True" or "False" text, and StringToBool turns that text
            // into the checkbox state.
            incomingserverenablessl.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["incoming_enable_ssl"]));
            txtoutgoingmailserver.Text = Convert.ToString(dtTemp.Rows[0]["outgoingmailserver"]);
            txtoutgoingport.Text = Convert.ToString(dtTemp.Rows[0]["outgoing_port"]);
            outgoingserverenablessl.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["outgoing_enable_ssl"]));
            FunctionClassObj.SelectDropDown(ref ddlsecurituprotocol, Convert.ToString(dtTemp.Rows[0]["security_protocol"]));
            chkisactive.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["Isactive"]));
            FunctionClassObj.SelectDropDown(ref ddlServerType, Convert.ToString(dtTemp.Rows[0]["ServerType"]));
            chkStopIncmng.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["Stop_Incoming"]));
            chkStopoutgng.Checked = FunctionClassObj.StringToBool(Convert.ToString(dtTemp.Rows[0]["Stop_Outgoing"]));

            // SelectExchange runs after the fields are filled. For an Exchange account it
            // therefore empties and disables the ports, SSL flags, stop flags and protocol just
            // loaded. For any other type it resets the Exchange version to its first item.
            ButtonShowHide(); SelectExchange();
        }
    }
    #endregion
    #region User-Defined
    /// <summary>
    /// Show hide controls according to new or edit mode.
    /// </summary>
    private void ButtonShowHide()
    {
        // The comparison ignores case. TabContainer1_ActiveTabChanged sets lblmode to "New" or
        // "Edit".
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
    /// Returns the digits of a parsed long, or "0" when parsing fails. For example, " 42 " gives
    /// "42", "abc" or null give "0", and "-1" stays "-1". It guards every id and number placed into
    /// SQL text, including the Exchange version.
    /// </summary>
    private string ToSqlId(string value)
    {
        long id;
        return long.TryParse((value ?? "").Trim(), out id) ? id.ToString() : "0";
    }
    /// <summary>
    /// Runs the checks in order and stops at the first failure, showing only that failure's
    /// message. It returns true only when every check passes. Both btnsave_Click and btnupate_Click
    /// call it.
    /// </summary>
    private bool SaveCheck()
    {
        // This applies only in New mode. btnsave_Click repeats the add-right check on its own, and
        // btnupate_Click checks the edit right.
        if (lblAddRight.Text == "False" && lblmode.Text == "New")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }
        if (txtEmailId.Text.Trim() == "")
        {
            Master.ErrorMessage("Email Id is Required.");
            return false;
        }
        if (!FunctionClassObj.IsValidEmail(txtEmailId.Text.Trim()))
        {
            Master.ErrorMessage("Invalid Email.");
            return false;
        }
        if (txtdisplayname.Text.Trim() == "")
        {
            Master.ErrorMessage("Display Name is Required.");
            return false;
        }
        if (txtUsername.Text.Trim() == "")
        {
            Master.ErrorMessage("Incoming User Name is Required.");
            return false;
        }
        // A password is required only when the record id is 0 or less. For a stored record an
        // empty box is allowed, because the UPDATE then keeps the saved column.
        if (txtpassword.Text.Trim() == "" && Convert.ToInt64(ToSqlId(txtUerId.Text)) <= 0)
        {
            Master.ErrorMessage("Incoming Password is Required.");
            return false;
        }
        if (txtOutUsername.Text.Trim() == "")
        {
            Master.ErrorMessage("Outgoing User Name is Required.");
            return false;
        }
        if (txtOutPassword.Text.Trim() == "" && Convert.ToInt64(ToSqlId(txtUerId.Text)) <= 0)
        {
            Master.ErrorMessage("Outgoing Password is Required.");
            return false;
        }
        // The two boxes must match after trimming. Both empty keeps both stored passwords on
        // update; otherwise both get the same new value.
        if (txtOutPassword.Text.Trim() != txtpassword.Text.Trim())
        {
            Master.ErrorMessage("Outgoing & Incoming Password does not match .");
            return false;
        }
        if ((txtEmailId.Text.Trim() != txtUsername.Text.Trim()) || (txtEmailId.Text.Trim() != txtOutUsername.Text.Trim()))
        {
            Master.ErrorMessage("Incoming , Outgoing & Email ID does not match .");
            return false;
        }
        if (txtincomingmailserver.Text.Trim() == "")
        {
            Master.ErrorMessage("Incoming Mail Server is required.");
            return false;
        }

        // Exchange accounts skip the port checks because SelectExchange empties and disables both
        // port boxes.
        if (ddlServerType.SelectedValue != "Exchange" && txtincomingport.Text.Trim() == "")
        {
            Master.ErrorMessage("Port is required.");
            return false;
        }
        if (txtoutgoingmailserver.Text.Trim() == "")
        {
            Master.ErrorMessage("Outgoing Mail Server is required.");
            return false;
        }
        if (ddlServerType.SelectedValue != "Exchange" && txtoutgoingport.Text.Trim() == "")
        {
            Master.ErrorMessage("Port is required.");
            return false;
        }
        // A server type value of "0" is rejected. This check comes after the port checks, so with
        // type "0" and an empty port the port message is the one shown.
        if (ddlServerType.SelectedValue == "0")
        {
            Master.ErrorMessage("Server Type is required.");
            return false;
        }
        // Two conditions are passed with both buttons. The first matches the email alone. The
        // second also leaves out the current id, so a record being updated is not counted as its
        // own duplicate.
        if (FunctionClassObj.IfExits(btnupate, btnsave, "emailaccount_master", "email_id ='" + txtEmailId.Text.Trim().Replace("'", "''") + "' ", "email_id ='" + txtEmailId.Text.Trim().Replace("'", "''") + "' and emailaccount_id!=" + ToSqlId(txtUerId.Text) + " "))
        {
            Master.ErrorMessage("Record Already Exists.");
            return false;
        }
        return true;
    }
    /// <summary>
    /// Builds the filter, then fetches only one page ordered by email_id using OFFSET/FETCH. A
    /// separate count with the same filter drives the pager and the "x to y of z" labels.
    /// </summary>
    private void SearchRecords(Int32 pageindex)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        System.Text.StringBuilder sbwhere = new System.Text.StringBuilder();
        sb.Append("select EmailAccount_id,email_id,display_name,user_name,IncomingMailServer,Incoming_Port,outgoing_user_name,OutgoingMailServer,Outgoing_Port,ServerType from emailaccount_master where 1=1");

        if (txtsearchusername.Text.Trim() != "")
        {
            // User name is matched as a substring with LIKE, while display name and email must
            // match exactly. Single quotes are doubled in all three.
            sbwhere.Append(" and user_name like'%" + txtsearchusername.Text.Trim().Replace("'", "''") + "%'");
        }
        if (txtsearchdisplayname.Text.Trim() != "")
        {
            sbwhere.Append(" and display_name='" + txtsearchdisplayname.Text.Trim().Replace("'", "''") + "'");
        }
        if (txtsearchemailid.Text.Trim() != "")
        {
            sbwhere.Append(" and email_id='" + txtsearchemailid.Text.Trim().Replace("'", "''") + "'");
        }
        // The filter is kept so export applies the same conditions. The StringBuilder is stored,
        // and Convert.ToString later turns it back into its text.
        ViewState["WhereCondition"] = sbwhere;
        sb.Append(sbwhere.ToString());
        // pagenumber is the 1-based number of the page's first row. For example, page 3 with size
        // 10 gives 21.
        int pagenumber = (pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1;

        //=================== sqlserver 2012=================
        sb.Append(" order by email_id offset " + (pagenumber - 1) + " rows fetch next " + ddlpagesize.SelectedValue + " rows only");
        // The offset is pagenumber minus 1. For page 3 with size 10, that skips 20 rows and
        // fetches the next 10.
        dtTemp = FunctionClassObj.GetData(sb.ToString());
        // Only the current page's rows are kept, so sorting later reorders just this page.
        ViewState["sortingdata"] = dtTemp;
        if (dtTemp.Rows.Count > 0)
        {
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
            // Counts every row matching the filter, without paging, so the pager knows how many
            // pages exist.
            int totalrows = FunctionClassObj.ExecuteScalar("select count(1) from EmailAccount_master where 1=1 " + sbwhere.ToString());
            PopulatePager(totalrows, pageindex, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            // endindex is the smaller of (first row + size − 1) and the total. For example, page
            // 3, size 10 and 25 rows give 30, capped to 25, so the labels show 21 to 25 of 25.
            int endindex = ((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1) > totalrows ? totalrows : ((pageindex - 1) * int.Parse(ddlpagesize.SelectedValue) + 1 + int.Parse(ddlpagesize.SelectedValue) - 1);
            spanstartpage.InnerText = pagenumber.ToString();
            spanendpage.InnerText = endindex.ToString();
            spantotalentries.InnerText = totalrows.ToString();
        }
        else
        {
            // No rows, including a page number past the last page, builds an empty pager, sets all
            // three labels to 0 and binds the empty table.
            PopulatePager(0, 0, Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = spanendpage.InnerText = spantotalentries.InnerText = "0";
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
        }
    }
    #endregion
    #region Pager Code
    protected void Page_Changed(Object sender, EventArgs e)
    {
        // Each pager link's CommandArgument holds its page number. It is stored in lblcpage before
        // searching, so rptPager_ItemDataBound marks the new page and returning to the search tab
        // reopens it.
        int pageIndex = int.Parse((sender as LinkButton).CommandArgument);
        lblcpage.Text = pageIndex.ToString();
        SearchRecords(pageIndex);
    }
    protected void rptPager_ItemDataBound(Object sender, RepeaterItemEventArgs e)
    {
        // The pager item whose link text equals lblcpage gets the "active" class on its p1
        // element.
        string cPage = (((LinkButton)e.Item.FindControl("lnkPage")).Text);
        if (cPage == lblcpage.Text)
        {
            ((HtmlGenericControl)e.Item.FindControl("p1")).Attributes.Add("class", "active");
        }
    }
    #endregion
    #region Control Events
    protected void btnsave_Click(object sender, EventArgs e)
    {
        // The add right is checked here again, independent of lblmode, before SaveCheck runs.
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        if (!SaveCheck())
        {
            return;
        }
        // Text values are trimmed with quotes doubled, ports go through StringToInt, and
        // checkboxes are written as 'True'/'False' text. The statement also stamps GETDATE() and
        // the session user id. Only an affected row count above 0 shows success and clears the
        // form; otherwise no message is shown.
        if (FunctionClassObj.ExecuteCommand("INSERT INTO EmailAccount_master(Exchange_Version,email_id,display_name,user_name,password,IncomingMailServer,Incoming_Port,Incoming_Enable_SSL,OutgoingMailServer,Outgoing_Port,Outgoing_Enable_SSL,Security_Protocol,created_date,created_by,outgoing_user_name,outgoing_password,ServerType,Stop_Incoming,Stop_Outgoing,IsActive)Values("
                           + ToSqlId(ddlExchangeService.SelectedValue) + ",'"+ txtEmailId.Text.Trim().Replace("'", "''") + "','" + txtdisplayname.Text.Trim().Replace("'", "''") + "','" + txtUsername.Text.Trim().Replace("'", "''") + "','" + txtpassword.Text.Trim().Replace("'", "''")
                           + "', '" + txtincomingmailserver.Text.Trim().Replace("'", "''") + "','" + FunctionClassObj.StringToInt(txtincomingport.Text.Trim().Replace("'", "''")) + "', '" + incomingserverenablessl.Checked
                           + "','" + txtoutgoingmailserver.Text.Trim().Replace("'", "''") + "', '" + FunctionClassObj.StringToInt(txtoutgoingport.Text.Trim().Replace("'", "''")) + "','" + outgoingserverenablessl.Checked
                           + "','" + ddlsecurituprotocol.SelectedValue.Replace("'", "''") + "', GETDATE()," + this.Session["user_id"] + ",'" + txtOutUsername.Text.Trim().Replace("'", "''") + "','" + txtOutPassword.Text.Trim().Replace("'", "''")
                           + "','" + ddlServerType.SelectedValue.Replace("'", "''") + "','" + chkStopIncmng.Checked + "','" + chkStopoutgng.Checked + "','" + chkisactive.Checked + "')") > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            ClearData();
        }
    }
    protected void btnupate_Click(object sender, EventArgs e)
    {
        // The edit right is checked before SaveCheck. The record to change is the one whose id is
        // in txtUerId.
        if (lblEditRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Edit Record.");
            return;
        }
        if (!SaveCheck())
        {
            return;
        }
        // An empty password box writes "password=password" (or
        // "outgoing_password=outgoing_password"), which assigns the column to itself and so keeps
        // the stored value. Any other text replaces it.
        if (FunctionClassObj.ExecuteCommand("UPDATE EmailAccount_master set Exchange_Version=" + ToSqlId(ddlExchangeService.SelectedValue) + ",email_id='" + txtEmailId.Text.Trim().Replace("'", "''")
       + "',display_name='" + txtdisplayname.Text.Trim().Replace("'", "''") + "',user_name='" + txtUsername.Text.Trim().Replace("'", "''") + "',password=" + (txtpassword.Text.Trim() == "" ? "password" : "'" + txtpassword.Text.Trim().Replace("'", "''") + "'")
       + ",IncomingMailServer='" + txtincomingmailserver.Text.Trim().Replace("'", "''") + "',Incoming_Port='" + FunctionClassObj.StringToInt(txtincomingport.Text.Trim().Replace("'", "''")) + "',Incoming_Enable_SSL= '" + incomingserverenablessl.Checked + "',OutgoingMailServer='" + txtoutgoingmailserver.Text.Trim().Replace("'", "''")
       + "',Outgoing_Port='" + FunctionClassObj.StringToInt(txtoutgoingport.Text.Trim().Replace("'", "''")) + "',Outgoing_Enable_SSL='" + outgoingserverenablessl.Checked + "',Security_Protocol='" + ddlsecurituprotocol.SelectedValue.Replace("'", "''")
       + "',IsActive='" + chkisactive.Checked + "',modified_date=getdate(),modified_by=" + this.Session["user_id"] + ", outgoing_user_name='" + txtOutUsername.Text.Trim().Replace("'", "''") + "'" + ", outgoing_password=" + (txtOutPassword.Text.Trim() == "" ? "outgoing_password" : "'" + txtOutPassword.Text.Trim().Replace("'", "''") + "'")
       + ",ServerType='" + ddlServerType.SelectedValue.Replace("'", "''") + "',Stop_Incoming='" + chkStopIncmng.Checked + "',Stop_Outgoing='" + chkStopoutgng.Checked + "'" +
       " where emailaccount_id=" + ToSqlId(txtUerId.Text) + "") > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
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
        // Reuses the saved search filter, so the export holds every row that filter matches,
        // across all pages, and without the ServerType column.
        gv.DataSource = FunctionClassObj.GetData("select EmailAccount_id,email_id,display_name,user_name,IncomingMailServer,Incoming_Port,outgoing_user_name,OutgoingMailServer,Outgoing_Port from emailaccount_master where 1=1 " + Convert.ToString(ViewState["WhereCondition"]));
        gv.DataBind();
        ExportData(gv, "EmailAccounts.xls", "Excel");
    }

    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "editrecord")
        {
            // The clicked row's index comes from the LinkButton's naming container. The record id
            // is read from that row's first cell text.
            int selectindex = (((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex);
            txtUerId.Text = GvSearchRecord.Rows[selectindex].Cells[0].Text;
            if (lblEditRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Edit Record.");
                return;
            }
            // DisplayData's ButtonShowHide uses whatever lblmode already holds. That is "Edit"
            // when the search tab was last reached through TabContainer1_ActiveTabChanged, so the
            // update button shows.
            DisplayData();

            TabContainer1.ActiveTabIndex = 1;
        }
        if (e.CommandName == "deleterecord")
        {
            int selectindex = (((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex);
            txtUerId.Text = GvSearchRecord.Rows[selectindex].Cells[0].Text;
            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }
            // Deletes the row by its id and then reloads page one, not the page that was open.
            FunctionClassObj.ExecuteCommand("delete from emailaccount_master where Emailaccount_id=" + ToSqlId(txtUerId.Text) + "");
            SearchRecords(1);
        }
    }
    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        // Index 1 is the form tab. Opening it clears the form for a new record. Leaving it re-runs
        // the search on the page in lblcpage and sets Edit mode, so a later row edit shows update.
        // Convert.ToInt32 needs lblcpage to hold a number.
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
    protected void lnktestaccount_Click(object sender, EventArgs e)
    {
        try
        {
            // Testing rethrows any exception it meets, and it is caught here and shown as an error
            // message.
            Testing();
        }
        catch (Exception ex)
        {
            Master.ErrorMessage("Error :" + ex.Message);
        }

    }
    private void Testing()
    {
        try
        {
            string Errormessage = "";
            // An opened account's password box is empty: its stored password is used.
            if (txtOutPassword.Text.Trim() == "")
            {
                // Reads the stored outgoing password by id with a parameter, so a saved account
                // can be tested without retyping it.
                txtOutPassword.Text = FunctionClassObj.ExecuteScalarString("select outgoing_password from emailaccount_master where emailaccount_id=@id", new System.Data.SqlClient.SqlParameter("@id", Convert.ToInt64(ToSqlId(txtUerId.Text))));
            }
            // Quotes are removed before the empty check. An email made only of quotes sends
            // nothing and leaves Errormessage as "", which falls through to the failure message.
            if (!string.IsNullOrEmpty(txtEmailId.Text.Replace("'", "").Trim()))
            {
                string CompanyName = FunctionClassObj.ExecuteScalarString("select Company_Name from company_setup");
                if (ddlServerType.SelectedValue == "Exchange")
                {
                    // Uses the outgoing user, password and Exchange version. Exchange_Sendmail
                    // finds the service by autodiscover from the user name.
                    Errormessage = Exchange_Sendmail(txtoutgoingmailserver.Text, txtOutUsername.Text, txtOutPassword.Text, Convert.ToInt32(ddlExchangeService.SelectedValue), CompanyName + " TMS Test Email", "This is a Test Email from " + CompanyName, txtEmailId.Text.Trim(), txtEmailId.Text.Trim());
                }
                else
                {
                    // The account's own email is used as both sender and recipient, with no
                    // attachments. Quotes are removed from the addresses and doubled in the
                    // server, user and password.
                    Errormessage = SendMail_New(txtEmailId.Text.Replace("'", "").Trim(), null, "", txtEmailId.Text.Replace("'", "").Trim(), CompanyName + " TMS Test Email", "This is a Test Email from " + CompanyName, txtoutgoingmailserver.Text.Replace("'", "''").Trim(), true, txtOutUsername.Text.Trim().Replace("'", "''"), txtOutPassword.Text.Trim().Replace("'", "''"), txtoutgoingport.Text.Trim(), outgoingserverenablessl.Checked, ddlsecurituprotocol.SelectedValue);
                }
            }
            // Success is decided by an exact match with the text both send methods return on
            // success. Any other text, including "", counts as a failure.
            if (Errormessage == "E-Mail has been sent successfully.")
            {
                Master.SuccessMessage("All tests completed successfully.");
            }
            else
            {
                // Only an outgoing send is attempted here. The failure text names the outgoing
                // test and appends whatever error text was returned.
                Master.ErrorMessage("Incoming Mail server tested ok." + Environment.NewLine + "Outgoing Mail Server tests failed." + Errormessage);
            }
        }        
        catch (Exception)
        {
            throw;
        }

    }

    /// <summary>
    /// Sends through System.Net.Mail and returns the success text, or the exception's message with
    /// any inner message appended. An empty server sends nothing and still returns the success
    /// text. Credentials are always set from userName and password.
    /// </summary>
    public string SendMail(string emailTo, string emailFrom, string subject, string content, string emailServer, Boolean isPasswordRequired, string userName, string password, string smtpPort, Boolean enableSsl)
    {
        #region Send Mail using System mail
        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this affects every
                // later outgoing secure connection in the application domain, not just this send.
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3 | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11;
                MailMessage Mail = new MailMessage();
                Mail.To.Add(emailTo);
                Mail.From = new MailAddress(emailFrom);
                Mail.Subject = subject;
                Mail.Body = content;
                Mail.IsBodyHtml = true;
                SmtpClient SmtpMail = new SmtpClient();

                SmtpMail.Host = emailServer; //Or use your smtp mail servers ip address.
                SmtpMail.UseDefaultCredentials = false;
                SmtpMail.Credentials = new NetworkCredential(userName, password);

                if (enableSsl)
                {
                    SmtpMail.EnableSsl = true;
                }

                // An empty port leaves SmtpClient's default port in place.
                if (smtpPort.Trim() != "")
                {
                    SmtpMail.Port = FunctionClassObj.StringToInt(smtpPort.Trim());
                }
                SmtpMail.Send(Mail);
            }
        }
        catch (Exception Mailerr)
        {
            return Mailerr.Message + (Mailerr.InnerException != null ? Mailerr.InnerException.Message : "");
        }
        #endregion
        return "E-Mail has been sent successfully.";
    }
    /// <summary>
    /// Sends through the Chilkat component: unlock, set the SMTP host and credentials, build the
    /// message, then send. An empty server returns "" without sending. Success returns the fixed
    /// success text, a failed send returns Chilkat's last error text, and an exception returns its
    /// message.
    /// </summary>
    public string SendMail_New(string emailTo, string[] emailAttachement, string sDisplayName, string emailFrom, string subject, string content, string emailServer, Boolean isPasswordRequired, string userName, string password, string smtpPort, Boolean enableSsl, string securituprotocol)
    {
        string Errormessage = "";
        #region For CHILKA MAIL
        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {

                if (MailBox1 != null)
                {
                    bool success = false; ;
                    success = MailBox1.UnlockComponent(ChilkatUnlockComponent); //Chilka Smtp key
                    if (success != true)
                    {
                        return "Error in Key :" + MailBox1.LastErrorText;

                    }
                }
                MailBox1.SmtpHost = emailServer;
                MailBox1.SmtpUsername = userName;
                MailBox1.SmtpPassword = password;
                // "SSL3" turns on implicit SSL and "TSL" turns on StartTLS, each from enableSsl.
                // Any other protocol value sets neither, so enableSsl has no effect.
                if (securituprotocol == "SSL3")
                {
                    MailBox1.SmtpSsl = enableSsl;
                }
                else if (securituprotocol == "TSL")
                {
                    MailBox1.StartTLS = enableSsl;
                }
                // Convert.ToInt32 throws on an empty or non-numeric port. The catch below then
                // returns that exception's message.
                MailBox1.SmtpPort = Convert.ToInt32(smtpPort);

                Chilkat.Email email = new Chilkat.Email();

                Guid guid = Guid.NewGuid();
                // The Message-Id is built from a new GUID and the server name, giving each message
                // a distinct header.
                email.AddHeaderField("Message-Id", string.Format("<{0}@{1}>", guid.ToString(), emailServer));
                if (emailAttachement != null)
                {
                    foreach (string attachment in emailAttachement)
                    {
                        email.AddFileAttachment(attachment);
                    }
                }
                email.Subject = subject;
                // Set the HTML of the email.
                email.SetHtmlBody(content);
                email.From = emailFrom;
                if (emailTo.Contains(",") || emailTo.Contains(";"))
                {
                    string[] arrOfEmailTo = new string[10];
                    if (emailTo.Contains(","))
                    {
                        arrOfEmailTo = emailTo.Split(',');
                    }
                    else
                    {
                        arrOfEmailTo = emailTo.Split(';');
                    }
                    for (int iCounter = 0; arrOfEmailTo.Length > iCounter; iCounter++)
                    {
                        if (arrOfEmailTo[iCounter] != "")
                        {
                            email.AddTo("", arrOfEmailTo[iCounter]);
                        }
                    }
                }
                else
                {
                    email.AddTo("", emailTo);
                }
                MailBox1.ConnectTimeout = 300;
                if (MailBox1.SendEmail(email))
                {
                    MailBox1.CloseSmtpConnection();
                    MailBox1.Dispose();
                    Errormessage = "E-Mail has been sent successfully.";
                }
                else
                {
                    // Single quotes are removed from the error text before it is returned.
                    Errormessage = MailBox1.LastErrorText.Replace("'", "");
                    MailBox1.CloseSmtpConnection();
                    MailBox1.Dispose();

                }
            }
        }
        catch (Exception Mailerr)
        {
            Errormessage = Mailerr.Message;
        }
        #endregion
        return Errormessage;
    }
    /// <summary>
    /// Opens and ends a POP3 session to check incoming settings. It returns "Pop Connected
    /// successfully." when connected, otherwise Chilkat's error text, or an exception's message. An
    /// empty server returns "".
    /// </summary>
    public string RecieveMail_New(string emailServer, string userName, string password, string popPort, Boolean enableSsl)
    {
        string Errormessage = "";
        #region For CHILKA MAIL
        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {
                MailBox1 = new Chilkat.MailMan();
                MailBox1.MailHost = emailServer;
                MailBox1.PopUsername = userName;
                MailBox1.PopPassword = password;
                MailBox1.PopSsl = enableSsl;
                // Exactly one of implicit SSL and StartTLS is turned on, depending on enableSsl.
                MailBox1.StartTLS = !enableSsl;
                MailBox1.MailPort = Convert.ToInt32(popPort);
                MailBox1.ConnectTimeout = 300;
                // The return value of Pop3Connect is not read; IsPop3Connected decides which
                // result is reported.
                MailBox1.Pop3Connect();

                if (MailBox1.IsPop3Connected)
                {
                    MailBox1.Pop3EndSession();
                    MailBox1.Dispose();
                    Errormessage = "Pop Connected successfully.";
                }
                else
                {
                    Errormessage = MailBox1.LastErrorText.Replace("'", "");
                    MailBox1.Pop3EndSession();
                    MailBox1.Dispose();

                }
            }
        }
        catch (Exception Mailerr)
        {
            Errormessage = Mailerr.Message;
        }
        #endregion
        return Errormessage;
    }
    /// <summary>
    /// The integer from ddlExchangeService is cast to ExchangeVersion. AutodiscoverUrl treats the
    /// user name as the mailbox address, which SaveCheck requires to equal the email id. Errors
    /// from autodiscover or sending are returned as their message text.
    /// </summary>
    private string Exchange_Sendmail(string emailServer, string userName, string password, int ExchnageService, string subject, string content, string emailFrom, string emailTo)
    {
       
        try
        {
            ExchangeService service = new ExchangeService((ExchangeVersion)ExchnageService);
            service.Credentials = new NetworkCredential(userName, password);
            service.AutodiscoverUrl(userName);
            EmailMessage email = new EmailMessage(service);
            email.Subject = subject;
            email.Body = new MessageBody(content);
            email.Body.BodyType = BodyType.HTML;
            email.ToRecipients.Add(emailTo);
            email.Importance = Importance.High;
            email.Send();
            return "E-Mail has been sent successfully.";
        }
        catch (Exception err)
        {
            return err.Message;
        }
       
    }
    #endregion

    protected void ddlpagesize_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Changing the page size resets to page 1, so the OFFSET stays within the rows that exist.
        lblcpage.Text = "1";
        SearchRecords(1);
    }
    /// <summary>
    /// Adds an ascending or descending arrow beside the header link whose CommandArgument equals
    /// the grid's CurrentSortField attribute. It does this only when both sort attributes are set.
    /// A header cell is checked only when its first control is a LinkButton.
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
                        //GridView header contains Label control sometimes

                        LinkButton LinkButton = null;
                        if (tableCell.Controls[0] is LinkButton)
                        {
                            LinkButton = (LinkButton)tableCell.Controls[0];
                        }

                        if (LinkButton != null)
                        {
                            if (GvSearchRecord.Attributes["CurrentSortField"] == LinkButton.CommandArgument)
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
                } // foreach (TableCell tableCell in e.Row.Cells)
            } // if (e.Row.RowType == DataControlRowType.Header)
        }
    }
    /// <summary>
    /// SortGridview returns the direction and field by ref. The rows saved in ViewState are then
    /// sorted through a DataView without a new query, so only the current page is reordered, and
    /// the next SearchRecords call goes back to email_id order.
    /// </summary>
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        SortDirection sortDirection = new SortDirection();

        string sortField = string.Empty;

        SortGridview((GridView)sender, e, ref sortDirection, ref sortField);

        string strSortDirection = sortDirection == SortDirection.Ascending ? "ASC" : "DESC";

        DataView dv = new DataView((DataTable)ViewState["sortingdata"]);
        dv.Sort = e.SortExpression + " " + strSortDirection;
       
        GvSearchRecord.DataSource = dv;
        GvSearchRecord.DataBind();
    }

    protected void ddlServerType_TextChanged(object sender, EventArgs e)
    {
        // SelectExchange re-applies the Exchange rules whenever the server type changes.
        SelectExchange();
    }
    /// <summary>
    /// Exchange empties and disables the ports, SSL flags, stop flags and protocol, and enables the
    /// version list. Any other type resets the version to its first item and re-enables those
    /// fields, but does not restore the values that were cleared.
    /// </summary>
    private void SelectExchange()
    {
        if (ddlServerType.SelectedValue == "Exchange")
        {
            txtincomingport.Text = ""; txtincomingport.Enabled = false;
            txtoutgoingport.Text = ""; txtoutgoingport.Enabled = false;
            incomingserverenablessl.Checked = false; incomingserverenablessl.Enabled = false;
            outgoingserverenablessl.Checked = false; outgoingserverenablessl.Enabled = false;
            chkStopIncmng.Checked = false; chkStopIncmng.Enabled = false;
            chkStopoutgng.Checked = false; chkStopoutgng.Enabled = false;
            ddlsecurituprotocol.SelectedIndex = 0; ddlsecurituprotocol.Enabled = false;
            ddlExchangeService.Enabled = true;
        }
        else
        {
            ddlExchangeService.SelectedIndex = 0;
            ddlExchangeService.Enabled = false;
            outgoingserverenablessl.Enabled = true;
            txtincomingport.Enabled = true;
            txtoutgoingport.Enabled = true;
            incomingserverenablessl.Enabled = true;
            chkStopIncmng.Enabled = true;
            chkStopoutgng.Enabled = true;
            ddlsecurituprotocol.Enabled = true;
        }
    }
}
