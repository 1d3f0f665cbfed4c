/*
 * Serves the junk-ticket screen through session-bound script methods: the filter dropdown lists, a
 * paged or export search, delete, move to inbox and a detail view. Each method reads the user from
 * Session["user_id"] and, where it takes formData, turns that JSON into cls_JunkTicket. It then
 * builds a SQL batch as text, runs it through FunctionClassObj and hand-builds a JSON envelope
 * whose Message field carries the outcome code. The constructor calls CheckSession before any
 * method body runs. Where a method checks rights (ActionRights or IsUserTicket), the check comes
 * before its data statements run.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Data.Sql;

/// <summary>
/// Summary description for WS_JunkTicket
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WS_JunkTicket : System.Web.Services.WebService
{
    /// <summary>
    /// Helper that does the session check, runs the queries, answers the rights checks and formats
    /// error text for every method below.
    /// </summary>
    FunciotnClass FunctionClassObj = new FunciotnClass();
    /// <summary>
    /// Holds the result of whichever query the current method ran; each method overwrites it before
    /// serializing it.
    /// </summary>
    System.Data.DataSet dataset = new System.Data.DataSet();
    /// <summary>
    /// Outcome code sent in Message: "101" for success, "202" for a missing or non-numeric ticket
    /// id, "404" for a caught exception. The unauthorized replies write "999" directly instead of
    /// using this field.
    /// </summary>
    string Response = string.Empty;

    public WS_JunkTicket()
    {
        // Running in the constructor puts CheckSession ahead of every web method call on this
        // service.
        FunctionClassObj.CheckSession();
    }


    /// <summary>
    /// Shape of the client's formData JSON. Properties the JSON leaves out keep their defaults:
    /// null for strings, 0 for PageIndex and PageSize, and DateTime.MinValue for the dates.
    /// </summary>
    private class cls_JunkTicket
    {
        public string ticketid { get; set; }
        public string uniqueid { get; set; }
        public string status_type { get; set; }
        public string assigned_to { get; set; }
        public string assigned_by { get; set; }
        public string customer_id { get; set; }
        public string customer_name { get; set; }
        public string queue_id { get; set; }
        public string category_id { get; set; }
        public string status_id { get; set; }
        public string priority_id { get; set; }
        public string from { get; set; }
        public string phone_no { get; set; }
        public string subject { get; set; }
        /// <summary>
        /// Non-nullable, so a missing date becomes DateTime.MinValue and is sent to SQL as
        /// 0001-01-01 by the yyyy-MM-dd formatting.
        /// </summary>
        public DateTime fromdate { get; set; }
        public DateTime todate { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string AssignUser { get; set; }
        public string Sub_Category_id { get; set; }
        public string Url { get; set; }
        public string remarks { get; set; }
        public string Other { get; set; }
        public string ticket_unique_id { get; set; }
        public string CC { get; set; }
        public string Bcc { get; set; }
        public string To { get; set; }
        public string Text_Conversation { get; set; }

        /// <summary>
        /// Null or empty selects the paged search procedure. Any other text selects the export
        /// procedure, which is gated by the exportto_excel right.
        /// </summary>
        public string ExportToExcel { get; set; }
    }

    /// <summary>
    /// Doubles each apostrophe so the value fits inside a single-quoted SQL literal, e.g. O'Brien
    /// becomes O''Brien. Null stays null, and concatenating null adds no text, so the argument
    /// arrives as ''.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Accepts what long.TryParse accepts with its default integer style, so surrounding spaces and
    /// a leading sign pass ("-5" is true) but "12a", "" and null fail.
    /// </summary>
    private static bool IsNumber(string value)
    {
        long number;
        return long.TryParse(value, out number);
    }

    /// <summary>
    /// Returns the filter lists as one batch, so the DataSet holds several tables in statement
    /// order: categories, statuses, priorities, queues and users.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string BindAllDropDown()
    {
        try
        {
            string query = "";
            // NOCOUNT stops row-count messages from being mixed in with the result sets. Statuses
            // and priorities follow their order_no column, while categories sort by name (column
            // 2).
            query = @"SET NOCOUNT ON; select category_id,name from category_master with(nolock) order by 2;
                                         select status_id,status from status_master with(nolock) order  by order_no;
                                         select priority_id,name from priority_master with(nolock) order by order_no;";
            // If the session value is missing, ToString throws, and the catch below reports it as
            // 404.
            string Userid = HttpContext.Current.Session["user_id"].ToString();
            string queueids = HttpContext.Current.Session["queueids"].ToString();
            // User "1" gets every queue and every other user. Anyone else gets only the queues in
            // their session queueids list, and the users holding view rights on those queues.
            if (Userid == "1")
            {

                query = query + @"select queue_id,name from queue_master with(nolock) order by 2
                              select USER_ID,user_name from user_master with(nolock) where user_id!='" + Userid + @"'";
            }
            else
            {
                // queueids is placed into both IN lists as it stands, so an empty session value
                // gives "in ()", which fails and ends in the 404 reply.
                query = query + "select queue_id,name from queue_master with(nolock) where queue_id in(" + queueids + ") order by 2" + "select queuerights_master.USER_ID,user_master.user_name from queuerights_master with(nolock) join user_master with(nolock) on queuerights_master.user_id=user_master.user_id  where queue_id in (" + queueids + ") and queue_view = 1 and queuerights_master.USER_ID!='" + Userid + "'";

            }
            dataset = FunctionClassObj.GetDataSet(query);
            Response = "101";
            // Json.NET writes the DataSet as an object with one array of row objects per table.
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            // Status stays true here as well, so the client tells failure apart only by the "404"
            // in Message.
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    /// <summary>
    /// Runs the junk search with the form filters. On a first request, the type (and, for user "1",
    /// id) query-string parameters add a preset condition. The request then goes either to the
    /// paged procedure or, with export rights, to the export procedure.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string SearchJunkRecords(string formData)
    {
        try
        {
            string strcondition = string.Empty;
            string str = "";
            string Userid = HttpContext.Current.Session["user_id"].ToString();


            cls_JunkTicket cls_ticketform_Data = JsonConvert.DeserializeObject<cls_JunkTicket>(formData);
            // Presets apply only while PageIndex arrives as 0, which must be tested before
            // PageIndex is bumped to 1 further down.
            if (cls_ticketform_Data.PageIndex == 0 && Context.Request.QueryString["type"] != null)
            {
                // User "1" may act as another user given a numeric id. For example, id=7 turns
                // Userid into "7", so the non-admin branch below builds its conditions for user 7,
                // and that id is also sent to the procedure.
                if (Userid == "1" && Context.Request.QueryString["id"] != null && IsNumber(Context.Request.QueryString["id"]))
                {
                    Userid = Context.Request.QueryString["id"];
                }

                if (Userid == "1")
                {
                    if (Context.Request.QueryString["type"] == "O")
                    {
                        // The quotes are doubled because strcondition is itself passed inside a
                        // quoted procedure argument. Once SQL reads that literal, the procedure
                        // receives status_type='Initial Status'.
                        strcondition = " and status_type=''Initial Status''";
                    }
                    else if (Context.Request.QueryString["type"] == "P")
                    {
                        strcondition = " and status_type=''Non Final Status''";
                    }
                    else if (Context.Request.QueryString["type"] == "C")
                    {
                        strcondition = " and status_type=''Final Status''";
                    }
                }
                else
                {

                    // Non-admin presets are all limited to tickets tied to Userid. A type value
                    // that matches none of these branches leaves strcondition empty.
                    if (Context.Request.QueryString["type"] == "A")
                    {
                        strcondition = " and Ticket_Master.assigned_to=''" + Userid + "''";
                    }
                    else if (Context.Request.QueryString["type"] == "O")
                    {
                        strcondition = " and status_type=''Initial Status'' and Ticket_Master.assigned_to=''" + Userid + "''";
                    }
                    else if (Context.Request.QueryString["type"] == "P")
                    {
                        strcondition = " and status_type=''Non Final Status'' and Ticket_Master.assigned_to=''" + Userid + "''";
                    }
                    else if (Context.Request.QueryString["type"] == "C")
                    {
                        strcondition = " and status_type=''Final Status'' and Ticket_Master.assigned_to=''" + Userid + "''";
                    }
                    else if (Context.Request.QueryString["type"] == "U")
                    {
                        // "U": tickets assigned to this user with no assigner (assigned_by null or
                        // 0).
                        strcondition = " and assigned_to = ''" + Userid + "'' AND (assigned_by is null OR assigned_by = 0) and Ticket_Master.assigned_to=''" + Userid + "''";
                    }
                    else if (Context.Request.QueryString["type"] == "BOT")
                    {
                        // "BOT": tickets assigned to this user by someone else, with the assigner
                        // present and non-zero.
                        strcondition = " and assigned_by != ''" + Userid + "'' AND assigned_by is not null AND assigned_by != 0 and Ticket_Master.assigned_to=''" + Userid + "''";
                    }
                    else if (Context.Request.QueryString["type"] == "BS")
                    {
                        // "BS": tickets the user assigned to themself.
                        strcondition = " and assigned_to = ''" + Userid + "'' AND assigned_by = ''" + Userid + "''";
                    }
                    else if (Context.Request.QueryString["type"] == "TOT")
                    {
                        // "TOT": tickets the user assigned to others.
                        strcondition = " and assigned_to != ''" + Userid + "'' AND assigned_by = ''" + Userid + "''";
                    }
                    else if (Context.Request.QueryString["type"] == "NOT")
                    {
                        // "NOT" passes the bare word rather than a condition fragment, so the
                        // procedure receives the text NOT in its last argument.
                        strcondition = "NOT";
                    }
                }
                
            }

            // Page 0 means no page was chosen, so the search starts at page 1.
            if (cls_ticketform_Data.PageIndex == 0)
            {
                cls_ticketform_Data.PageIndex = 1;
            }
            if (cls_ticketform_Data.ExportToExcel == "" || cls_ticketform_Data.ExportToExcel == null)
            {
                // Arguments are positional and must stay in the procedure's parameter order:
                // paging, the text filters, the ids, the date range, then Userid and the preset.
                // Trim throws on a null ticketid, uniqueid, customer_id, customer_name or from, so
                // the client must send all five, or the call ends as 404.
                str = "exec SearchJunkTicket " + cls_ticketform_Data.PageIndex + ",'" + cls_ticketform_Data.PageSize + "', '" + SqlText(cls_ticketform_Data.ticketid.Trim()) + "','" + SqlText(cls_ticketform_Data.uniqueid.Trim()) + "','" + SqlText(cls_ticketform_Data.customer_id.Trim()) + "','" + SqlText(cls_ticketform_Data.customer_name.Trim()) + "', '" + SqlText(cls_ticketform_Data.queue_id) + "','" + SqlText(cls_ticketform_Data.category_id) + "', '" + SqlText(cls_ticketform_Data.status_id) + "','" + SqlText(cls_ticketform_Data.priority_id) + "', '" + SqlText(cls_ticketform_Data.assigned_to) + "','" + SqlText(cls_ticketform_Data.from.Trim()) + "','" + SqlText(cls_ticketform_Data.phone_no) + "', '" + SqlText(cls_ticketform_Data.subject) + "','" + cls_ticketform_Data.fromdate.ToString("yyyy-MM-dd") + "','" + cls_ticketform_Data.todate.ToString("yyyy-MM-dd") + "','" + Userid + "','" + strcondition + "'";

                dataset = FunctionClassObj.GetDataSet(str);
            }
            else
            {
                // The export is refused with "999" unless the user holds the exportto_excel right
                // on junkticket.aspx.
                if (!FunctionClassObj.ActionRights("User_Right", "junkticket.aspx", "exportto_excel"))
                {
                    return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
                }

                // Same filters and order as the paged call, but without PageIndex, PageSize or the
                // preset condition.
                str = "exec SearchJunkTicketExcel  '" + SqlText(cls_ticketform_Data.ticketid.Trim()) + "','" + SqlText(cls_ticketform_Data.uniqueid.Trim()) + "','" + SqlText(cls_ticketform_Data.customer_id.Trim()) + "','" + SqlText(cls_ticketform_Data.customer_name.Trim()) + "', '" + SqlText(cls_ticketform_Data.queue_id) + "','" + SqlText(cls_ticketform_Data.category_id) + "', '" + SqlText(cls_ticketform_Data.status_id) + "','" + SqlText(cls_ticketform_Data.priority_id) + "', '" + SqlText(cls_ticketform_Data.assigned_to) + "','" + SqlText(cls_ticketform_Data.from.Trim()) + "','" + SqlText(cls_ticketform_Data.phone_no) + "', '" + SqlText(cls_ticketform_Data.subject) + "','" + cls_ticketform_Data.fromdate.ToString("yyyy-MM-dd") + "','" + cls_ticketform_Data.todate.ToString("yyyy-MM-dd") + "','" + Userid + "' ";

                dataset = FunctionClassObj.GetDataSet(str);
            }
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    /// <summary>
    /// Removes a junk ticket with its conversations and their attachments, then writes a log entry,
    /// all in one batch.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string DeleteTicket(string formData)
    {
        try
        {
            string query = "";
            string Userid = System.Web.HttpContext.Current.Session["user_id"].ToString();
            cls_JunkTicket cls_ticketform_Data = JsonConvert.DeserializeObject<cls_JunkTicket>(formData);

            // The delete right is checked under both spellings, and either one grants access.
            if (!(FunctionClassObj.ActionRights("User_Right", "junkticket.aspx", "Form_Delete") || FunctionClassObj.ActionRights("User_Right", "junkticket.aspx", "form_delete")))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }

            // The id is placed into the SQL unquoted, so only text that parses as a whole number
            // goes on. Anything else returns "202".
            if (string.IsNullOrEmpty(cls_ticketform_Data.ticket_unique_id) || !IsNumber(cls_ticketform_Data.ticket_unique_id))
            {
                Response = "202";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
            }
            // Attachments are deleted before conversations because the attachment delete finds its
            // rows through a join to junk_conversation_master. Reversing the order would leave
            // those attachments behind. The log entry is written last.
            query = " delete from junk_ticket_master where ticket_unique_id=" + cls_ticketform_Data.ticket_unique_id + " delete a from junk_conversation_attachements A JOIN  junk_conversation_master B ON A.conversation_id=B.conversation_id where B.ticket_unique_id =" + cls_ticketform_Data.ticket_unique_id + " delete from junk_conversation_master where ticket_unique_id =" + cls_ticketform_Data.ticket_unique_id + "  EXEC DBO.USP_INS_TICKET_LOG '" + cls_ticketform_Data.ticket_unique_id + "','" + Userid + "','Delete Ticket','Delete Ticket from Junk' ";
            FunctionClassObj.ExecuteCommand(query);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    /// <summary>
    /// Moves a junk ticket to the inbox through SP_Move_Junk_to_Inbox and logs the move. The rights
    /// check runs before the session or formData is read.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string MoveToInbox(string formData)
    {
        try
        {
            if (!FunctionClassObj.ActionRights("Action_Right", "Junk to Inbox", ""))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            string query = "";
            string Userid = System.Web.HttpContext.Current.Session["user_id"].ToString();
            cls_JunkTicket cls_ticketform_Data = JsonConvert.DeserializeObject<cls_JunkTicket>(formData);

            if (string.IsNullOrEmpty(cls_ticketform_Data.ticket_unique_id) || !IsNumber(cls_ticketform_Data.ticket_unique_id))
            {
                Response = "202";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
            }

            query = " EXEC SP_Move_Junk_to_Inbox " + cls_ticketform_Data.ticket_unique_id + " EXEC DBO.USP_INS_TICKET_LOG '" + cls_ticketform_Data.ticket_unique_id + "','" + Userid + "','JunkToInbox','Move Junk to Inbox' ";
            // Message carries the text ExecuteScalarString returns for this batch, not a fixed
            // "101".
            Response = FunctionClassObj.ExecuteScalarString(query);

            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    /// <summary>
    /// Returns one junk ticket's details, its conversations and their attachments as three tables.
    /// The ticket must pass IsUserTicket against Junk_Ticket_Master.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string ViewTicket(string formData)
    {
        try
        {
            string query = "";

            cls_JunkTicket cls_ticketform_Data = JsonConvert.DeserializeObject<cls_JunkTicket>(formData);

            if (string.IsNullOrEmpty(cls_ticketform_Data.ticket_unique_id) || !IsNumber(cls_ticketform_Data.ticket_unique_id))
            {
                Response = "202";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
            }
            if (!FunctionClassObj.IsUserTicket(cls_ticketform_Data.ticket_unique_id, "Junk_Ticket_Master"))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            // The conversations come newest first and skip rows with a null Subject. coalesce
            // sends xml_file_name when present, otherwise email_message_id, under the name
            // email_message_id. The inner join to Status_Master drops conversations whose
            // status_id has no match, while the left join to user_master keeps those with no
            // login.
            query = query + " EXEC [dbo].[GetJunkTicketDetails] " + cls_ticketform_Data.ticket_unique_id + "  Select conversation_id,[from],[To],Cc,bcc,conversation_date,subject,coalesce(xml_file_name,email_message_id)email_message_id,b.status,b.color,c.name from junk_conversation_master a with(nolock)  JOIN Status_Master b on a.status_id=b.status_id  LEFT JOIN user_master c on a.login_id=c.user_id where ticket_unique_id=" + cls_ticketform_Data.ticket_unique_id + " AND a.Subject IS NOT NULL order by conversation_id desc select Attach.conversation_id,Attachement_FilePath,Attachement_Name,Content_Type from Junk_conversation_attachements Attach with(nolock) JOIN junk_conversation_master Con with(nolock) ON Attach.conversation_id=Con.conversation_id where ticket_unique_id=" + cls_ticketform_Data.ticket_unique_id + " ";
            dataset = FunctionClassObj.GetDataSet(query);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\"  ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";

        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }
}
