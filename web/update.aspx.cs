/*
 * Lets the user whose session id is "1" bring the application's SQL Server schema up to date. A
 * first load checks the session and shows who ran the last update and when. The OK button swaps to
 * a confirmation panel; the confirm handler checks the typed text against the admin account's
 * stored password in SQL, then runs a long series of table, column, procedure and index changes
 * through FunctionClassObj and a local FunciotnClass instance. It records the run in
 * UpdateDatabase and refreshes the labels. Every handler that switches panels sets pnlUpdate and
 * pnlConfirm to opposite values.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


public partial class Update : MyDataPage
{
    /// <summary>
    /// Hides the base Master with a cast so that ErrorMessage and SuccessMessage can be called
    /// directly; the cast throws InvalidCastException if the page's master is of another type.
    /// </summary>
    public MasterPage Master { get { return ((MasterPage)base.Master); } }
    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs only on the first request, so button postbacks skip the session check here and do
        // not reload the labels.
        if (!IsPostBack)
        {
            if (HttpContext.Current.Session["user_id"] != null)
            {
                // Compares the string form of the session value, so an int 1 or the string "1"
                // passes while any other id, such as 2, is sent to login.
                if (HttpContext.Current.Session["user_id"].ToString() != "1")
                {
                    // The one-argument Redirect ends the response, so GetUpdateDetails below is
                    // not reached for a redirected user.
                    Response.Redirect("~/Login.aspx");
                }
                GetUpdateDetails();
            }
            else
            {
                Response.Redirect("~/Login.aspx");
            }

        }

    }

    /// <summary>
    /// Fills the two labels from the UpdateDatabase row with the highest ID. If the table is
    /// absent, has no rows, or that row's userid matches no user_master row, the labels are left
    /// unchanged.
    /// </summary>
    private void GetUpdateDetails()
    {
        if (FunctionClassObj.IsTableExist("UpdateDatabase"))
        {
            // The inner join drops the row when its user no longer exists. For example, with IDs 1
            // to 5 only ID 5 is read, and its UserId is looked up in user_master.
            DataTable dtLastUpdate = FunctionClassObj.GetData(@"select user_master.user_name [UserName],[UpdatedOn] from UpdateDatabase
										join user_master on UpdateDatabase.userid=user_master.user_id 
										where ID = (select max(ID) from UpdateDatabase) ");
            if (dtLastUpdate.Rows.Count > 0)
            {
                lblUpdatedOn.Text = dtLastUpdate.Rows[0]["UpdatedOn"].ToString();
                lblUpdatedBy.Text = dtLastUpdate.Rows[0]["UserName"].ToString();
            }
        }
    }

    protected void btnOk_Click(object sender, EventArgs e)
    {
        // Shows the password step; nothing is changed in the database until btnConfirmOk_Click
        // succeeds.
        pnlUpdate.Visible = false;
        pnlConfirm.Visible = true;
        txtPassword.Focus();

    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        // Passing false lets the rest of the page lifecycle finish instead of ending the response
        // at once.
        Response.Redirect("~/Home.aspx", false);
    }

    /// <summary>
    /// Checks the admin password, then applies every schema step in order; any exception jumps to
    /// the catch, and steps that already ran are not undone here.
    /// </summary>
    protected void btnConfirmOk_Click(object sender, EventArgs e)
    {
        // Created before the password check, so it exists even when the password is rejected; only
        // some of the later steps use it.
        FunciotnClass fc = new FunciotnClass();
        try
        {
            // An empty box is rejected before any database call, and the confirm panel stays
            // visible so the user can retry.
            if (string.IsNullOrEmpty(txtPassword.Text))
            {
                Master.ErrorMessage("Please Provide Password.");
                return;
            }
            // Returns 1 only when the user_master row named 'admin' has a decrypted password equal
            // to the trimmed input under a case-sensitive collation. For example, stored "Secret"
            // matches " Secret " but not "secret". The input goes in as a parameter, and the
            // session user's own password is not what is checked.
            int result = FunctionClassObj.ExecuteScalar("if exists(select 1 from user_master where user_name='admin' and CONVERT(varchar(100), DECRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER',password)) COLLATE SQL_Latin1_General_CP1_CS_AS = @password)select 1 else select 0 ", new System.Data.SqlClient.SqlParameter("@password", txtPassword.Text.Trim()));
            if (result == 1)
            {
                // Each guarded step first tests for the table and column, so a second run skips
                // what the first run already added.
                if (FunctionClassObj.IsTableExist("user_Master") && FunctionClassObj.IsColumnExist("user_Master", "AutoAssign") == false)
                {
                    FunctionClassObj.AddColumn("user_Master", "AutoAssign", "bit", "1");
                }
                // UpdateDatabase must exist before the insert near the end of this method and
                // before GetUpdateDetails reads it, or those statements would fail.
                if (FunctionClassObj.IsTableExist("UpdateDatabase") == false)
                {
                    FunctionClassObj.CreateTable("UpdateDatabase", "ID int Identity(1,1) primary key ,[UserId] int,UpdatedOn datetime,Record varchar(100)");
                }
                if (FunctionClassObj.IsTableExist("queue_master") && FunctionClassObj.IsColumnExist("queue_master", "AutoAssign") == false)
                {
                    FunctionClassObj.AddColumn("queue_master", "AutoAssign", "bit", "1");
                }
                if (FunctionClassObj.IsTableExist("AssignLogs") == false)
                {
                    FunctionClassObj.CreateTable("AssignLogs", "ID int Identity(1,1) primary key , TicketId int , AssignedBy int , AssignedTo int , LastAssigned int , AssignedOn datetime");
                }
                if (FunctionClassObj.IsTableExist("emailaccount_master"))
                {
                    if (FunctionClassObj.IsColumnExist("emailaccount_master", "outgoing_user_name") == false)
                    {
                        FunctionClassObj.AddColumn("emailaccount_master", "outgoing_user_name", "[varchar](50)");
                    }
                    if (FunctionClassObj.IsColumnExist("emailaccount_master", "outgoing_password") == false)
                    {
                        FunctionClassObj.AddColumn("emailaccount_master", "outgoing_password", "[nvarchar](25)");
                    }
                }
                if (FunctionClassObj.IsTableExist("category_master") && FunctionClassObj.IsColumnExist("category_master", "Queue_Id") == false)
                {
                    FunctionClassObj.AddColumn("category_master", "Queue_Id", "int");
                }
                if (FunctionClassObj.IsTableExist("subcategory_master") && FunctionClassObj.IsColumnExist("subcategory_master", "Queue_Id") == false)
                {
                    FunctionClassObj.AddColumn("subcategory_master", "Queue_Id", "int");
                }
                if (FunctionClassObj.IsTableExist("status_master") && FunctionClassObj.IsColumnExist("status_master", "Queue_Id") == false)
                {
                    FunctionClassObj.AddColumn("status_master", "Queue_Id", "int");
                }
                // The procedure is created only when absent, so an existing InsertQueueRight with
                // a different body is kept as it is.
                if (!FunctionClassObj.IsProcedureExist("InsertQueueRight"))
                {
                    // The body looks up the queue named 'Support' and inserts one
                    // queuerights_master row for @userId with '1'. When no such queue exists,
                    // @QueueId stays NULL, the comparison is not true under ANSI_NULLS, and
                    // nothing is inserted.
                    FunctionClassObj.CreateProcedure("InsertQueueRight",
                        "@userId int =0",
                        @"
	Declare @QueueId varchar(10)
	Select @QueueId=queue_id from queue_master where name='Support'
	if(@QueueId!='')
	Begin
		INSERT INTO queuerights_master Select @QueueId,@userId,'1'
	End");
                }

                if (!FunctionClassObj.IsProcedureExist("InsertActionPermission"))
                {
                    // Looks up the Reply, Forward and Closed action ids separately and inserts an
                    // actionrights_master row for each one found, so a missing action skips only
                    // its own insert.
                    FunctionClassObj.CreateProcedure("InsertActionPermission",
                        "@userId int =0",
                        @"	
	Declare @ReplyId varchar(10)
	Declare @ForwardId varchar(10)
	Declare @CloseId varchar(10)

	Select @ReplyId=action_id from Action_master where name='Reply'
	Select @ForwardId=action_id from Action_master where name='Forward'
	Select @CloseId=action_id from Action_master where name='Closed'

	if(@ReplyId!='')
	Begin
		INSERT INTO actionrights_master Select @ReplyId,@userId,'1'
	End
	if(@ForwardId!='')
	Begin
		INSERT INTO actionrights_master Select @ForwardId,@userId,'1'
	End
	if(@CloseId!='')
	Begin
		INSERT INTO actionrights_master Select @CloseId,@userId,'1'
	End	");
                }






                if (FunctionClassObj.IsTableExist("user_master") && FunctionClassObj.IsColumnExist("user_master", "LastAssignTime") == false)
                {
                    FunctionClassObj.AddColumn("user_master", "LastAssignTime", "datetime");
                }

                if (FunctionClassObj.IsTableExist("Company_setup") && FunctionClassObj.IsColumnExist("Company_setup", "AssignTimeGap") == false)
                {
                    FunctionClassObj.AddColumn("Company_setup", "AssignTimeGap", "int");
                }
                if (FunctionClassObj.IsTableExist("Company_setup") && FunctionClassObj.IsColumnExist("Company_setup", "AutoReplyDisable") == false)
                {
                    FunctionClassObj.AddColumn("Company_setup", "AutoReplyDisable", "varchar(500)");
                }
                if (FunctionClassObj.IsTableExist("Company_setup") && FunctionClassObj.IsColumnExist("Company_setup", "DontGenerateTicket") == false)
                {
                    FunctionClassObj.AddColumn("Company_setup", "DontGenerateTicket", "varchar(500)");
                }
                // One table test guards all eight Queue_Master column checks, so none of them runs
                // when the table is missing.
                if (FunctionClassObj.IsTableExist("Queue_Master"))
                {
                    if (FunctionClassObj.IsColumnExist("Queue_Master", "Send_Account_Id") == false)
                    {
                        FunctionClassObj.AddColumn("Queue_Master", "Send_Account_Id", "int");
                    }
                    if (FunctionClassObj.IsColumnExist("Queue_Master", "SubjectDaysBefore") == false)
                    {
                        FunctionClassObj.AddColumn("Queue_Master", "SubjectDaysBefore", "int");
                    }
                    if (FunctionClassObj.IsColumnExist("Queue_Master", "AutoReplyStop") == false)
                    {
                        FunctionClassObj.AddColumn("Queue_Master", "AutoReplyStop", "bit");
                    }
                    if (FunctionClassObj.IsColumnExist("Queue_Master", "DontGenerateBefore") == false)
                    {
                        FunctionClassObj.AddColumn("Queue_Master", "DontGenerateBefore", "datetime");
                    }
                    if (FunctionClassObj.IsColumnExist("Queue_Master", "DontGenerateTicket_Domain") == false)
                    {
                        FunctionClassObj.AddColumn("Queue_Master", "DontGenerateTicket_Domain", "varchar(500)");
                    }
                    if (FunctionClassObj.IsColumnExist("Queue_Master", "AutoReplyDisable_Domain") == false)
                    {
                        FunctionClassObj.AddColumn("Queue_Master", "AutoReplyDisable_Domain", "varchar(500)");
                    }
                    if (FunctionClassObj.IsColumnExist("Queue_Master", "Category") == false)
                    {
                        FunctionClassObj.AddColumn("Queue_Master", "Category", "varchar(200)");
                    }
                    if (FunctionClassObj.IsColumnExist("Queue_Master", "Status") == false)
                    {
                        FunctionClassObj.AddColumn("Queue_Master", "Status", "varchar(200)");
                    }
                }

                if (FunctionClassObj.IsTableExist("Company_setup") && FunctionClassObj.IsColumnExist("Company_setup", "Access_Token") == false)
                {
                    FunctionClassObj.AddColumn("Company_setup", "Access_Token", "varchar(100)");
                }
                if (FunctionClassObj.IsTableExist("Company_setup"))
                {
                    if (FunctionClassObj.IsColumnExist("Company_setup", "IsManual_Assign") == false)
                    {
                        FunctionClassObj.AddColumn("Company_setup", "IsManual_Assign", "bit");
                    }
                    if (FunctionClassObj.IsColumnExist("Company_setup", "IsAPI_Active") == false)
                    {
                        FunctionClassObj.AddColumn("Company_setup", "IsAPI_Active", "bit");
                    }
                }

                // Adds the two SMS counter columns to conversation_master, each only when missing.
                if (FunctionClassObj.IsTableExist("conversation_master"))
                {
                    if (FunctionClassObj.IsColumnExist("conversation_master", "SMS_no_of_try") == false)
                    {
                        FunctionClassObj.AddColumn("conversation_master", "SMS_no_of_try", "int");
                    }
                    if (FunctionClassObj.IsColumnExist("conversation_master", "SMS_max_try") == false)
                    {
                        FunctionClassObj.AddColumn("conversation_master", "SMS_max_try", "int");
                    }
                }


                if (FunctionClassObj.IsTableExist("queue_master"))
                {
                    if (FunctionClassObj.IsColumnExist("queue_master", "Manual_Assign_email_template") == false)
                    {
                        FunctionClassObj.AddColumn("queue_master", "Manual_Assign_email_template", "bit");
                    }

                    if (FunctionClassObj.IsColumnExist("queue_master", "Manual_Assign_sms_template") == false)
                    {
                        FunctionClassObj.AddColumn("queue_master", "Manual_Assign_sms_template", "bit");
                    }
                }

                // Writes the audit row read by GetUpdateDetails, using the session id and the
                // server's GetDate(). Steps after this line can still throw, so a row here does
                // not mean the whole update finished. If the session has expired, ToString on null
                // throws and the catch reports it.
                FunctionClassObj.ExecuteCommand("insert into UpdateDatabase (UserId,UpdatedOn,Record) values(" + HttpContext.Current.Session["user_id"].ToString() + ",GetDate(),'')");

                // The template_master additions go through fc rather than FunctionClassObj, with
                // the same check-then-add pattern.
                if (fc.IsTableExist("template_master"))
                {
                    if (fc.IsColumnExist("template_master", "template_body_user") == false)
                    {
                        fc.AddColumn("template_master", "template_body_user", "text");
                    }
                    if (fc.IsColumnExist("template_master", "sms_template_body") == false)
                    {
                        fc.AddColumn("template_master", "sms_template_body", "text");
                    }
                    if (fc.IsColumnExist("template_master", "sms_template_body_user") == false)
                    {
                        fc.AddColumn("template_master", "sms_template_body_user", "text");
                    }
                    if (fc.IsColumnExist("template_master", "email_subject_user") == false)
                    {
                        fc.AddColumn("template_master", "email_subject_user", "nvarchar(250)");
                    }
                }

                if(fc.IsTableExist("Queue_Template_Grid") == false)
                {
                    fc.CreateTable("Queue_Template_Grid", "Id int primary key identity(1,1),\tQueue_Id int,\tTemplate_Id int,\tActions varchar(50),\tIsCustomerEmail bit,\tIsCustomerSMS bit,\tIsUserEmail bit,\tIsUserSMS bit,\tCreated_date datetime,\tCreated_by int");
                }
                //Delete


                fc.DropColumn("ticket_master", "sms_to");
                // These drops run on every confirmed update with no existence test in this method;
                // any data held in a dropped column is lost.
                fc.DropColumn("ticket_master", "sms_body_text");
                fc.DropColumn("ticket_master", "process_id");
                fc.DropColumn("ticket_master", "customer_id");
                fc.DropColumn("conversation_master", "email_rawcontent");
                fc.DropColumn("Queue_Master", "auto_reply_email_template");
                fc.DropColumn("Queue_Master", "auto_reply_sms_template");
                fc.DropColumn("Queue_Master", "Manual_Assign_email_template");
                fc.DropColumn("Queue_Master", "Manual_Assign_sms_template");
                fc.DropColumn("Status_Master", "email_template");
                fc.DropColumn("Status_Master", "sms_template");
                fc.DropColumn("Template_Master", "issmstemplate");
                fc.DropColumn("queue_Master", "StopAssignBefore");

                // Happy_Code on ticket_master and IsHappyCode on queue_master are added only when
                // the table exists and the column is missing.
                if (FunctionClassObj.IsTableExist("ticket_master") && FunctionClassObj.IsColumnExist("ticket_master", "Happy_Code") == false)
                {
                    FunctionClassObj.AddColumn("ticket_master", "Happy_Code", "int");
                }
                if (FunctionClassObj.IsTableExist("queue_master") && FunctionClassObj.IsColumnExist("queue_master", "IsHappyCode") == false)
                {
                    FunctionClassObj.AddColumn("queue_master", "IsHappyCode", "bit");
                }


                // From here on the adds and alters have no guard in this method, so they are sent
                // again on every run.
                FunctionClassObj.AddColumn("conversation_master", "Fetch_XML_UID", "NVARCHAR(200)");
                // Gives ticket_master and junk_Ticket_Master the same sizes for from, to, cc and
                // bcc: 500 for from and 2000 for the others.
                FunctionClassObj.AlterColumn("ticket_master", "from", "varchar(500)");
                FunctionClassObj.AlterColumn("ticket_master", "to", "varchar(2000)");
                FunctionClassObj.AlterColumn("ticket_master", "cc", "varchar(2000)");
                FunctionClassObj.AlterColumn("ticket_master", "bcc", "varchar(2000)");
                FunctionClassObj.AlterColumn("junk_Ticket_Master", "from", "varchar(500)");
                FunctionClassObj.AlterColumn("junk_Ticket_Master", "to", "varchar(2000)");
                FunctionClassObj.AlterColumn("junk_Ticket_Master", "cc", "varchar(2000)");
                FunctionClassObj.AlterColumn("junk_Ticket_Master", "bcc", "varchar(2000)");
                // Index on log_date followed by ticket_id, both in Ticket_action_log.
                FunctionClassObj.CreateIndex("IDX_Log_Date", "Ticket_action_log", "[log_date],ticket_id ASC");

                // Mirrors columns on the junk tables so that they carry the same Happy_Code and
                // Fetch_XML_UID fields as their main tables.
                FunctionClassObj.AddColumn("junk_ticket_master", "Happy_Code", "int");
                FunctionClassObj.AddColumn("junk_conversation_master", "Fetch_XML_UID", "NVARCHAR(200)");
                FunctionClassObj.AddColumn("queue_escalationmatrix", "Shift_id", "int");
                FunctionClassObj.AddColumn("queue_escalationmatrix", "Template_id", "int");
                FunctionClassObj.AddColumn("queue_escalationmatrix", "Active", "bit");
                FunctionClassObj.AddColumn("Shift_Master", "IsActive", "bit");
                FunctionClassObj.AddColumn("User_master", "Shift_id", "INT");
                FunctionClassObj.AddColumn("queue_master", "Assign_Shift_Wise", "bit");
                FunctionClassObj.AddColumn("queue_master", "Before_Assign_Shift_Min", "INT");
                FunctionClassObj.AddColumn("emailaccount_master", "Exchange_Version", "INT");

                // Removes the queue_master office-time columns in the same pass that adds the
                // escalation and shift columns below.
                FunctionClassObj.DropColumn("queue_master", "OfficeTimeFrom");
                FunctionClassObj.DropColumn("queue_master", "OfficeTimeTo");
                FunctionClassObj.AddColumn("queue_escalationmatrix", "Is_EMail", "bit");
                FunctionClassObj.AddColumn("queue_escalationmatrix", "Is_SMS", "bit");
                FunctionClassObj.AddColumn("queue_escalationmatrix", "Phone_No", "VARCHAR(100)");
                FunctionClassObj.AddColumn("Ticket_Master", "Escalation_id", "int");
                FunctionClassObj.AddColumn("Ticket_Master", "Last_Escalation_On", "Datetime");
                FunctionClassObj.AddColumn("queue_master", "Is_Escalation", "bit");
                FunctionClassObj.AddColumn("user_master", "DeviceID", "VARCHAR(200)");
                FunctionClassObj.AddColumn("Company_setup", "Server_key", "VARCHAR(400)");
                FunctionClassObj.AddColumn("Company_setup", "Sender_Id", "VARCHAR(400)");
                FunctionClassObj.AddColumn("Ticket_Master", "Hold_Date", "datetime");
                FunctionClassObj.AddColumn("conversation_master", "Hold_Date", "datetime");

                FunctionClassObj.AddColumn("junk_Ticket_Master", "Hold_Date", "datetime");
                FunctionClassObj.AddColumn("junk_conversation_master", "Hold_Date", "datetime");
                FunctionClassObj.AddColumn("queue_master", "Closing_Mail", "varchar(500)");

                FunctionClassObj.AddColumn("Ticket_Master", "Incoming_Mail_id", "varchar(100)");
                FunctionClassObj.AddColumn("junk_Ticket_Master", "Incoming_Mail_id", "varchar(100)");
                FunctionClassObj.AddColumn("queue_master", "Incoming_Close_Status", "int");
                FunctionClassObj.AddColumn("queue_master", "Assign_On_View", "bit");
                FunctionClassObj.AddColumn("user_master", "Is_login", "bit");
                FunctionClassObj.AddColumn("Ticket_Master", "Is_new", "bit");
                FunctionClassObj.AddColumn("conversation_master", "xml_file_name", "varchar(100)");

                // Checked before CreateTable so that a repeat run does not try to create the table
                // twice.
                if (FunctionClassObj.IsTableExist("queue_account_master") == false)
                {
                    FunctionClassObj.CreateTable("queue_account_master", "[id] [int] IDENTITY(1,1) PRIMARY KEY NOT NULL,[queue_id] [int] NULL,[default_account_id] [int] NULL,[send_account_id] [int] NULL");
                }
                if (fc.IsTableExist("UnreadConversationCount") == false)
                {
                    fc.CreateTable("UnreadConversationCount", "Id int primary key identity(1,1), ticket_unique_id int, ticket_id varchar(50), Conversation_date datetime, UserId int,[Subject] nvarchar(2000),ConversationType varchar(10)");
                }
                // Returns to the first panel and reloads the labels. The row inserted above now
                // has the highest ID, so the labels show the current user and time, for example ID
                // 6 after a previous 5.
                pnlUpdate.Visible = true;
                pnlConfirm.Visible = false;
                GetUpdateDetails();
                Master.SuccessMessage("Database Updated Successfully");

            }
            else
            {
                // A wrong password shows the same text as an empty box, and the confirm panel
                // stays open.
                Master.ErrorMessage("Please Provide Password.");
            }
        }
        catch (Exception ex)
        {
            // Any exception from the checks or schema steps restores the first panel and shows the
            // exception message; the labels are not reloaded here.
            pnlUpdate.Visible = true;
            pnlConfirm.Visible = false;
            Master.ErrorMessage(ex.Message);
        }
    }

    protected void btnConfirmCancel_Click(object sender, EventArgs e)
    {
        // Goes back to the first panel without touching the database.
        pnlUpdate.Visible = true;
        pnlConfirm.Visible = false;
    }

    /// <summary>
    /// Returns true when dbo.sysobjects has an object of the given name whose type is FN, IF or TF,
    /// which are scalar, inline table-valued and multi-statement table-valued functions.
    /// </summary>
    public bool IsFunctionExists(string functionName)
    {
        // Single quotes are doubled before the name is placed in the SQL literal. For example,
        // O'Brien becomes 'O''Brien'. A null name is replaced with an empty string first, so
        // Replace is not called on null.
        string s = FunctionClassObj.ExecuteScalarString("select 1 from dbo.sysobjects where type in('FN','IF','TF') and name='" + (functionName ?? "").Replace("'", "''") + "'");
        // ExecuteScalarString is expected to give "1" for a found row, and any other value is
        // treated as not found.
        if (s == "1")
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
