/*
 * Serves the AJAX endpoints behind a new-ticket form. Three lookups fill dropdowns, and one call
 * creates a ticket from posted form fields and files. Every endpoint returns a hand-built JSON
 * string whose Status is true even on failure, so callers must read Message. Message is "101" or
 * "101-<ticket id>" on success, "999" when the rights check fails, and "404" with the exception
 * text on any exception. Reads embed the serialized DataSet from FunctionClassObj.GetDataSet as
 * Data. Ticket creation chains several writes, each using the identity returned by the one before,
 * so their order matters.
 */
using System;
using System.Net.Mail;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using System.Data.SqlClient;
using System.Web.Services;
using System.Web.Script.Services;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using Chilkat;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WS_NewTicket : System.Web.Services.WebService
{
    /// <summary>
    /// Shared helper through which every query, rights check, template fill and file write in this
    /// class goes.
    /// </summary>
    FunciotnClass FunctionClassObj = new FunciotnClass();
    private DataSet dataset = new DataSet();
    /// <summary>
    /// Holds the Message code of the current call and is reassigned before each return that uses
    /// it.
    /// </summary>
    string Response = string.Empty;
    public WS_NewTicket()
    {
        // CheckSession runs when the service object is constructed, so it happens before any web
        // method body; what it does when the session is missing is decided inside FunciotnClass.
        FunctionClassObj.CheckSession();
    }
    [WebMethod(EnableSession = true)]
    public string NewTicketBindAllDropDown()
    {
        try
        {
            // Only the "form_open" right on Newticket.aspx is checked; without it the call returns
            // Message "999" and never touches the database.
            if (!FunctionClassObj.ActionRights("User_Right", "Newticket.aspx", "form_open"))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            string Query = "";
            // The batch returns three result sets in this order: priorities sorted by order_no,
            // the queues the user may see, and the user's signature.
            Query = "SET NOCOUNT ON; select priority_id,name from priority_master with(nolock) order by order_no;";
            // Both session values are read with ToString, so a missing key throws and the catch
            // returns "404".
            string user_id = HttpContext.Current.Session["user_id"].ToString();
            string queueids = HttpContext.Current.Session["queueids"].ToString();
            // User id "1" sees every queue, and any other user sees only the ids in the session's
            // queueids string. That string is pasted into the IN list as it stands, so it must be
            // a comma-separated list such as "3,7,12".
            if (user_id == "1")
            {
                Query += "select queue_id,name from queue_master with(nolock) order by 2";
            }
            else
            {
                Query += "select queue_id,name from queue_master with(nolock) where queue_id in(" + queueids + ") order by 2";
            }
            // The leading space separates this select from the ORDER BY before it, because the
            // queue query has no closing semicolon.
            Query += " select signature from user_master where user_id='" + user_id + "';";
            dataset = FunctionClassObj.GetDataSet(Query);
            Response = "101";
            // Json.NET writes the DataSet as a JSON object keyed by table name, with each table as
            // an array of row objects, and places it unquoted after "Data":.
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + Newtonsoft.Json.JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            // Any exception ends here, including a missing session value or a failed query, with
            // Message "404" and the exception text as Error.
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + ex.Message + "\"}";
        }
    }
    /// <summary>
    /// Takes JSON such as {"queue_id":"5"} and returns five result sets for that queue: assignable
    /// users, sending email accounts, categories, statuses and the queue's isplaintext flag.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string QueueChangeBindAllDropDown(string formData)
    {
        try
        {
            string user_id = HttpContext.Current.Session["user_id"].ToString();
            // formData must be a JSON object with a queue_id string, and each use of that value
            // passes through StringToInt before it enters the SQL.
            cls_QueueChangeBindAllDropDown objform = Newtonsoft.Json.JsonConvert.DeserializeObject<cls_QueueChangeBindAllDropDown>(formData);

            string Query = "";
            // #TEMP keeps each user's highest userlogin_log ID, and joining back to that row with
            // Logout IS NULL keeps only users whose latest login has no logout. UNION ALL adds a
            // row for the caller named 'Self', while the caller is excluded from the rights-based
            // part. Categories and statuses come from comma-separated id lists stored on
            // queue_master and split by dbo.SplitStringByComma. The 'Pending' and 'Reopen'
            // statuses are left out.
            Query = @"SET NOCOUNT ON; select user_id,MAX(ID)ID INTO #TEMP FROM userlogin_log GROUP BY user_id
                        select '" + user_id + @"' USER_ID,'Self' name union all select queuerights_master.USER_ID,user_master.user_name name from queuerights_master join user_master on queuerights_master.user_id = user_master.user_id   JOIN #TEMP A on a.user_id=user_master.user_id JOIN userlogin_log B ON A.ID=B.ID  where B.Logout IS NULL AND  queue_id = " + FunctionClassObj.StringToInt(objform.queue_id) + @" and queue_view = 1  and user_master.user_id!=" + user_id + @" ;
                        select distinct emailaccount_id, email_id name  from emailaccount_master join queue_account_master on emailaccount_master.emailaccount_id = queue_account_master.send_account_id Where Queue_ID = " + FunctionClassObj.StringToInt(objform.queue_id) + @"; 
                        Declare @ct varchar(50) select @ct = category from queue_master where queue_id=" + FunctionClassObj.StringToInt(objform.queue_id) + @";
                        select category_id,name from Category_Master where category_id in(SELECT CAST(Item AS INTEGER) FROM dbo.SplitStringByComma(@ct, ','))  order by 2;
                        Declare @st varchar(50) select @st = status from queue_master where queue_id=" + FunctionClassObj.StringToInt(objform.queue_id) + @";
                        select status_id,status name from status_master where status not in('Pending','Reopen') and status_id in(SELECT CAST(Item AS INTEGER) FROM dbo.SplitStringByComma(@st, ',')) order by order_no;
                        select isplaintext from queue_master where queue_id = " + FunctionClassObj.StringToInt(objform.queue_id) + ";";

            dataset = FunctionClassObj.GetDataSet(Query);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + Newtonsoft.Json.JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + ex.Message + "\"}";
        }
    }
    /// <summary>
    /// Shape of the formData JSON for QueueChangeBindAllDropDown; queue_id stays a string until
    /// StringToInt converts it.
    /// </summary>
    private class cls_QueueChangeBindAllDropDown
    {
        public string queue_id { get; set; }
    }
    /// <summary>
    /// Returns the subcategories of one category, where formData is JSON such as {"Category":"4"}
    /// and the value is converted with StringToInt.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string CategoryChangeBindDropdown(string formData)
    {
        try
        {

            string user_id = HttpContext.Current.Session["user_id"].ToString();
            cls_CategoryChangeBindDropdown objform = Newtonsoft.Json.JsonConvert.DeserializeObject<cls_CategoryChangeBindDropdown>(formData);


            string Query = "";
            Query = "SET NOCOUNT ON; select subcategory_id,name  from subcategory_master where category_id=" + FunctionClassObj.StringToInt(objform.Category) + ";";

            dataset = FunctionClassObj.GetDataSet(Query);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + Newtonsoft.Json.JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + ex.Message + "\"}";
        }
    }
    private class cls_CategoryChangeBindDropdown
    {
        public string Category { get; set; }
    }
    /// <summary>
    /// Builds a ticket from multipart form data rather than a parameter. It inserts the
    /// Ticket_Master row, derives the display ticket id from the configured prefix, and saves the
    /// first conversation as an XML file plus a row. It then stores uploaded files, may queue an
    /// auto-reply or notification conversation, and may trigger manual assignment.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string CreateNewTicket()
    {
        try
        {
            if (!FunctionClassObj.ActionRights("User_Right", "Newticket.aspx", "form_open"))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            // The file type check runs before any insert, so a rejected upload leaves no ticket
            // behind; this reply carries only Status and Message.
            if (!FunctionClassObj.IsUploadAllowed(HttpContext.Current.Request.Files))
            {
                Response = "Only File with " + System.Configuration.ConfigurationManager.AppSettings["uploadfiletype"] + " are allowd.";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" }";
            }

            string Query = "";
            cls_CreateNewTicket objform = new cls_CreateNewTicket();
            // All eighteen form fields must be posted, because a missing one is null, ToString
            // throws, and the catch returns "404".
            objform.status = HttpContext.Current.Request.Form["status"].ToString();
            objform.queue = HttpContext.Current.Request.Form["queue"].ToString();
            objform.conversationmode = HttpContext.Current.Request.Form["conversationmode"].ToString();
            objform.customername = HttpContext.Current.Request.Form["customername"].ToString();
            objform.uniqueid = HttpContext.Current.Request.Form["uniqueid"].ToString();
            objform.phoneno = HttpContext.Current.Request.Form["phoneno"].ToString();
            objform.category = HttpContext.Current.Request.Form["category"].ToString();
            objform.subcategory = HttpContext.Current.Request.Form["subcategory"].ToString();
            objform.fromemailId = HttpContext.Current.Request.Form["fromemailId"].ToString();
            objform.fromemail = HttpContext.Current.Request.Form["fromemail"].ToString();
            objform.emailto = HttpContext.Current.Request.Form["emailto"].ToString();
            objform.emailcc = HttpContext.Current.Request.Form["emailcc"].ToString();
            objform.emailbcc = HttpContext.Current.Request.Form["emailbcc"].ToString();
            objform.priority = HttpContext.Current.Request.Form["priority"].ToString();
            objform.assignedto = HttpContext.Current.Request.Form["assignedto"].ToString();
            objform.conversation = HttpContext.Current.Request.Form["conversation"].ToString();
            objform.subject = HttpContext.Current.Request.Form["subject"].ToString();
            objform.other = HttpContext.Current.Request.Form["other"].ToString();

            string transstatus = "";
            string transtice_id = "";
            string transtice_prefix = "";
            string transnotification = "none";
            string transautoreply = "none";
            // The templates are chosen by status name, not status id. GetTemplate's Item1 to Item3
            // are used here as the subject, auto-reply and notification templates for this queue
            // and status.
            string status_type = FunctionClassObj.ExecuteScalarString("select top 1 status from status_master where status_id=" + FunctionClassObj.StringToInt(objform.status));
            Tuple<string, string, string, string, string, string> TicketSettingData = FunctionClassObj.GetTemplate(objform.queue, status_type);
            string subject = TicketSettingData.Item1;
            string AutoreplyTemp = TicketSettingData.Item2;
            string NotificationTemp = TicketSettingData.Item3;

            // When isqueuewiseprefix is false, one company-wide prefix applies; otherwise the
            // chosen queue's own ticket_prefix is used. An empty value stops the call with
            // "102-Please set ticket prefix" before anything is written.
            if (!FunctionClassObj.StringToBool(FunctionClassObj.ExecuteScalarString("select isqueuewiseprefix from company_setup with(nolock)")))
            {
                string prefix = FunctionClassObj.ExecuteScalarString("select ticket_prefix from company_setup with(nolock)");
                if (prefix == "")
                {
                    Response = "102-Please set ticket prefix";
                    return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\"}";
                }

                // The setting must have the form "<text>##<format>". The part before "##" is the
                // literal prefix, and the part after is a DateTime format string used for the
                // display id. Without "##", str[1] throws and the call returns "404".
                string[] str = prefix.Split(new[] { "##" }, StringSplitOptions.None);
                transtice_prefix = str[0];
                transtice_id = str[1];
            }
            else
            {
                String queue_prefix = FunctionClassObj.ExecuteScalarString("select ticket_prefix from queue_master with(nolock) where queue_id=" + FunctionClassObj.StringToInt(objform.queue));
                if (queue_prefix == "")
                {
                    Response = "102-Please set ticket prefix";
                    return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\"}";
                }
                string[] str1 = queue_prefix.Split(new[] { "##" }, StringSplitOptions.None);
                transtice_prefix = str1[0];
                transtice_id = str1[1];
            }

            Random rd = new Random();
            // Happy_Code is the first four digits of a non-negative random integer; for example,
            // 1804289383 gives "1804".
            String Happycode = Convert.ToString(rd.Next()).Substring(0, 4);
            // Text values have single quotes doubled so they stay inside their SQL literals, and
            // numeric ids pass through StringToInt. The batch ends with SELECT SCOPE_IDENTITY(),
            // so the new ticket_unique_id comes back from the same call. Every ticket is written
            // with isassigned 'True' and with the session user as assigned_by and creator.
            Query = "INSERT INTO Ticket_Master(Incoming_Mail_id,Happy_Code,subject,ticket_prefix,start_mode,start_date,customer_name,unique_id,phone_no,queue_id,category_id, subcategory_id,[from],[to],cc,bcc,priority_id,status_id,assigned_to,isassigned,assigned_by,assigned_on,ticket_created_by)" +
                "values( '" + objform.fromemail.Replace("'", "''") + "','" + Happycode + "',N'" + objform.subject.Replace("'", "''") + "','" + transtice_prefix + "','" + objform.conversationmode.Replace("'", "''") + "',GETDATE(),'" + objform.customername.Trim().Replace("'", "''") + "', '" + objform.uniqueid.Trim().Replace("'", "''") + "','" + objform.phoneno.Trim().Replace("'", "''") + "','" + FunctionClassObj.StringToInt(objform.queue) +
                "', '" + FunctionClassObj.StringToInt(objform.category) + "','" + FunctionClassObj.StringToInt(objform.subcategory) + "','" + objform.emailto.Trim().Replace("'", "''") + "','" + objform.fromemail.Replace("'", "''") + "','" + objform.emailcc.Trim().Replace("'", "''") + "','" + objform.emailbcc.Trim().Replace("'", "''") + "','" + FunctionClassObj.StringToInt(objform.priority) + "', " +
                "'" + FunctionClassObj.StringToInt(objform.status) + "','" + FunctionClassObj.StringToInt(objform.assignedto) + "','True','" + Convert.ToString(Session["user_id"]) + "',GETDATE(),'" + Convert.ToString(HttpContext.Current.Session["user_id"]) + "');SELECT SCOPE_IDENTITY()";
            string ticket_unique_id = FunctionClassObj.ExecuteScalarString(Query);
            // The display id is "[#", the prefix, the current time formatted with the pattern
            // after "##", "-", the identity, then "]". With prefix "TK", pattern "yyMM" and
            // identity 57, it reads "[#TK" plus the two-digit year and month, then "-57]".
            string transTicketid = "[#" + transtice_prefix + DateTime.Now.ToString(transtice_id) + "-" + ticket_unique_id + "]";

            // Placeholders in the subject template are filled from the form values and the display
            // id. The positional arguments must keep this order, which the two template fills
            // below repeat.
            subject = FunctionClassObj.ReplaceTemplateContent(subject, transTicketid, objform.phoneno, "", objform.other, objform.conversation, objform.subject, "", "", objform.uniqueid, objform.customername, objform.fromemail, objform.emailto, objform.emailcc, Happycode, objform.fromemail, "", "");

            // The first conversation body goes to an XML file under a generated name, and the row
            // written below stores only that name; the date argument is the current day as
            // yyyyMMdd.
            string xml_display_name = FunctionClassObj.GenerateFilename();

            FunctionClassObj.SaveXmlFile(objform.conversation, objform.emailto, objform.emailcc, objform.subject, objform.fromemail, xml_display_name, System.DateTime.Now.ToString("yyyyMMdd")); ;
            // An empty template result keeps the subject the user typed; otherwise the filled
            // template replaces it. ticket_id can only be set at this point because it contains
            // the identity returned by the insert.
            if (string.IsNullOrEmpty(subject))
            {
                FunctionClassObj.ExecuteCommand("UPDATE Ticket_Master SET ticket_id='" + transTicketid + "' where ticket_unique_id=" + ticket_unique_id);
            }
            else
            {
                FunctionClassObj.ExecuteCommand("UPDATE Ticket_Master SET ticket_id='" + transTicketid + "',subject=N'" + subject.Replace("'", "''") + "' where ticket_unique_id=" + ticket_unique_id);
            }
            string email_msgid = FunctionClassObj.GenerateGuid("");
            // Records the first conversation with email_status 'NEW' and a new GUID as
            // email_message_id. The batch selects SCOPE_IDENTITY() before running
            // USP_INS_TICKET_LOG, and the returned value becomes conversation_id, which names the
            // attachment folder below.
            string conversation_id = FunctionClassObj.ExecuteScalarString("INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,sms_conversation,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,sms_status,no_of_try,max_try,email_message_id) values('" + xml_display_name + "',GETDATE(),'" + objform.conversationmode.Replace("'", "''") + "','" + ticket_unique_id + "','" + transTicketid + "','" + objform.phoneno.Trim().Replace("'", "''") + "', '" + FunctionClassObj.StringToInt(objform.fromemailId) + "','" + objform.fromemail.Replace("'", "''") + "','" + objform.emailto.Trim().Replace("'", "''") + "','" + objform.emailcc.Trim().Replace("'", "''") + "', '" + objform.emailbcc.Trim().Replace("'", "''") + "',N'" + objform.subject.Trim().Replace("'", "''") + "',null, '" + FunctionClassObj.StringToInt(objform.category) + "','" + FunctionClassObj.StringToInt(objform.subcategory) + "', '" + FunctionClassObj.StringToInt(objform.status) + "','" + FunctionClassObj.StringToInt(objform.priority) + "', '" + FunctionClassObj.StringToInt(objform.queue) + "','" + Convert.ToString(Session["user_id"]) + "','NEW','none',0,0,'" + email_msgid + "');select SCOPE_IDENTITY(); EXEC DBO.USP_INS_TICKET_LOG '" + ticket_unique_id + "','" + Convert.ToString(Session["user_id"]) + "','New Ticket','New ticket generated Manualy' ");

            if (HttpContext.Current.Request.Files.Count > 0)
            {
                HttpFileCollection filecollection = HttpContext.Current.Request.Files;
                // Each uploaded file is saved under its own file name, and a matching row in
                // Conversation_Attachements records the same path in backslash form.
                for (int i = 0; i <= filecollection.Count - 1; i++)
                {
                    HttpPostedFile file1 = filecollection[i];
                    String filename = System.IO.Path.GetFileName(file1.FileName);
                    string content_type = file1.ContentType;
                    // Split('-')[0] of "[#PFX-57]" gives "[#PFX", and the two Trims leave "PFX"; a
                    // hyphen inside the prefix or formatted time cuts the folder name at that
                    // point.
                    String filesavepath = "~/Attachments/" + transTicketid.Split('-')[0].Trim('[').Trim('#') + '/' + conversation_id + "/";
                    // The folder is created first because SaveAs needs the directory to exist.
                    if (!(System.IO.Directory.Exists(Server.MapPath(filesavepath)))) System.IO.Directory.CreateDirectory(Server.MapPath(filesavepath));

                    // Path.GetFileName drops any client-side directory part, so "C:\docs\a.pdf"
                    // becomes "a.pdf". Two files with the same name in one request land on the
                    // same path, and both still get rows.
                    String filepath = Server.MapPath(filesavepath) + System.IO.Path.GetFileName(file1.FileName);
                    file1.SaveAs(filepath);
                    string filename_filepath = "~\\Attachments\\" + transTicketid.Split('-')[0].Trim('[').Trim('#') + '\\' + conversation_id + "\\" + System.IO.Path.GetFileName(file1.FileName);

                    string Fileupload = "insert into Conversation_Attachements(Ticked_Id,Conversation_Id,Attachement_Name,Content_Type,Attachement_FilePath) values('" + ticket_unique_id + "'," + conversation_id + ",'" + filename.Replace("'", "''") + "','" + content_type.Replace("'", "''") + "','" + filename_filepath.Replace("'", "''") + "')";
                    FunctionClassObj.ExecuteCommand(Fileupload);
                }
            }

            // Each non-empty template is filled with the same values as the subject and marks its
            // channel "NEW". Otherwise transstatus stays empty and transnotification stays "none".
            if (!string.IsNullOrEmpty(AutoreplyTemp))
            {
                AutoreplyTemp = FunctionClassObj.ReplaceTemplateContent(AutoreplyTemp, transTicketid, objform.phoneno, "", objform.other, objform.conversation, objform.subject, "", "", objform.uniqueid, objform.customername, objform.fromemail, objform.emailto, objform.emailcc, Happycode, objform.fromemail, "", "");
                transstatus = "NEW";
            }

            if (!string.IsNullOrEmpty(NotificationTemp))
            {
                NotificationTemp = FunctionClassObj.ReplaceTemplateContent(NotificationTemp, transTicketid, objform.phoneno, "", objform.other, objform.conversation, objform.subject, "", "", objform.uniqueid, objform.customername, objform.fromemail, objform.emailto, objform.emailcc, Happycode, objform.fromemail, "", "");
                transnotification = "NEW";
            }

            // One extra conversation row of type 'Auto Reply Email' is written when either
            // template exists. Its XML file holds the auto-reply body, which is empty when only a
            // notification template exists.
            if (transnotification == "NEW" || transstatus == "NEW")
            {
                string xml_filename1 = FunctionClassObj.GenerateGuid("");
                string xml_display_name1 = FunctionClassObj.GenerateFilename();

                FunctionClassObj.SaveXmlFile(AutoreplyTemp, objform.emailto, objform.emailcc, subject, objform.fromemail, xml_display_name1, System.DateTime.Now.ToString("yyyyMMdd")); ;

                // The notification text is HTML-encoded into sms_conversation, email_status takes
                // transstatus, and sms_status takes transnotification. A second GUID is stored as
                // email_message_id, and the insert is logged as 'Manual Reply'.
                FunctionClassObj.ExecuteScalarString("INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,sms_conversation,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,sms_status,no_of_try,max_try,email_message_id) values('" + xml_display_name1 + "',GETDATE(),'Auto Reply Email','" + ticket_unique_id + "','" + transTicketid + "','" + objform.phoneno.Trim().Replace("'", "''") + "', '" + FunctionClassObj.StringToInt(objform.fromemailId) + "','" + objform.fromemail.Replace("'", "''") + "','" + objform.emailto.Trim().Replace("'", "''") + "','" + objform.emailcc.Trim().Replace("'", "''") + "', '" + objform.emailbcc.Trim().Replace("'", "''") + "',N'" + (subject ?? "").Replace("'", "''") + "',N'" + Server.HtmlEncode(NotificationTemp) + "', '" + FunctionClassObj.StringToInt(objform.category) + "','" + FunctionClassObj.StringToInt(objform.subcategory) + "', '" + FunctionClassObj.StringToInt(objform.status) + "','" + FunctionClassObj.StringToInt(objform.priority) + "', '" + FunctionClassObj.StringToInt(objform.queue) + "','" + Convert.ToString(Session["user_id"]) + "','" + transstatus + "','" + transnotification + "',0,0,'" + xml_filename1 + "');select SCOPE_IDENTITY(); EXEC DBO.USP_INS_TICKET_LOG '" + ticket_unique_id + "','" + Convert.ToString(Session["user_id"]) + "','Manual Reply','Auto Reply Manual' ");

            }
            // The success message is set before assignment so the reply carries the display id,
            // for example "101-[#PFX-57]".
            Response = "101-" + transTicketid;

            // An assignedto value of "0" means no assignee, so the manual-assignment XML is
            // generated only for another value. If that call throws, the catch returns "404"
            // although the ticket, conversation and attachment rows are already written.
            if (objform.assignedto != "0")
            {
                FunctionClassObj.GenerateXMLFile_ManualAssign(ticket_unique_id, objform.assignedto, "new", objform.queue);
            }
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\"}";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + ex.Message + "\"}";
        }
    }
    /// <summary>
    /// Holds the posted form values as strings; CreateNewTicket fills it field by field from
    /// Request.Form instead of deserializing JSON.
    /// </summary>
    private class cls_CreateNewTicket
    {
        public string status { get; set; }
        public string queue { get; set; }
        public string conversationmode { get; set; }
        public string customername { get; set; }
        public string uniqueid { get; set; }
        public string phoneno { get; set; }
        public string category { get; set; }
        public string subcategory { get; set; }
        public string fromemailId { get; set; }
        public string fromemail { get; set; }
        public string emailto { get; set; }
        public string emailcc { get; set; }
        public string emailbcc { get; set; }
        public string priority { get; set; }
        public string assignedto { get; set; }
        public string conversation { get; set; }
        public string subject { get; set; }
        public string other { get; set; }
    }
    private class cls_SeachTicket
    {
        public string AssignUser { get; set; }
        public string ticket_unique_id { get; set; }
    }
}
