/*
 * Backs a ticket log screen with a date-range search of Ticket_Master, a ticket detail view and
 * the queue list a user may pick from. The search returns either a paged list plus a count row or
 * a full unpaged export list. Methods taking formData read it into cls_TMS_Log, build SQL text,
 * run it with FunctionClassObj.GetDataSet and return a hand-built JSON envelope. User "1" sees
 * every queue, while other users are limited by a join to their queuerights_master rows with
 * queue_view = 1. CheckSession runs in the constructor, ahead of every method.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Data.Sql;

/// <summary>
/// Summary description for WS_TMS_Log
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WS_TMS_Log : System.Web.Services.WebService
{

    /// <summary>
    /// Helper for the session check, queries, ticket-access check and error text.
    /// </summary>
    FunciotnClass FunctionClassObj = new FunciotnClass();
    System.Data.DataSet dataset = new System.Data.DataSet();
    /// <summary>
    /// Outcome code for Message: "101" success, "202" bad ticket id, "404" caught exception.
    /// </summary>
    string Response = string.Empty;

    public WS_TMS_Log()
    {
        FunctionClassObj.CheckSession();
    }
    /// <summary>
    /// Shape of formData. A missing PageIndex or PageSize arrives as 0, which the paging clause
    /// below cannot handle.
    /// </summary>
    private class cls_TMS_Log
    {
        public string ticket_unique_id { get; set; }
        public string ExportToExcel { get; set; }
        public string queue_id { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public DateTime fromdate { get; set; }
        public DateTime todate { get; set; }
    }

    /// <summary>
    /// Keeps only digits and commas, so "3, 5;x" becomes "3,5". Null or text with no digits gives
    /// "", which makes "in ()" and fails as 404. A null queue_id is not equal to "0", so it reaches
    /// this path.
    /// </summary>
    private static string SqlIdList(string value)
    {
        if (value == null)
        {
            return "";
        }
        return new string(value.Where(c => char.IsDigit(c) || c == ',').ToArray());
    }

    [WebMethod(EnableSession = true)]
    public string SearchLogRecords(string formData)
    {

        try
        {
            string query = "";
            string Userid = HttpContext.Current.Session["user_id"].ToString();
            cls_TMS_Log cls_tms_log_Form_Data = JsonConvert.DeserializeObject<cls_TMS_Log>(formData);
            // Null or empty ExportToExcel selects the paged search with a count. Anything else
            // selects the full export list.
            if (cls_tms_log_Form_Data.ExportToExcel == "" || cls_tms_log_Form_Data.ExportToExcel == null)
            {
                // The paged list also returns the priority and status colours, which the export
                // list leaves out.
                query = "select ticket_unique_id[TicketId],ticket_id[Ticket],Customer_name,phone_no,Start_Mode[Mode],status_master.status[Status],priority_master.name[Priority],queue_master.name[Queue],\r\n                category_master.name[Category],subcategory_master.name[Subcategory],\r\n                user_master.user_name[AssignedTo],um.user_name[ReadBy],priority_master.color[PriorityColor],status_master.color[StatusColor]\r\n                from Ticket_Master with(nolock)\r\n                Left Join status_master with(nolock) on Ticket_Master.status_id = status_master.status_id\r\n                Left Join priority_master with(nolock) on Ticket_Master.priority_id = priority_master.priority_id\r\n                Left Join queue_master on Ticket_Master.queue_id = queue_master.queue_id\r\n                Left join user_master with(nolock) on Ticket_Master.assigned_to = user_master.user_id\r\n                Left join user_master um with(nolock) on Ticket_Master.read_by = um.user_id\r\n                Left join category_master on Ticket_Master.category_id = category_master.category_id\r\n                Left join subcategory_master on Ticket_Master.subcategory_id = subcategory_master.subcategory_id";
                if (Userid != "1")
                {
                    // The inner join drops tickets in queues where this user lacks view rights.
                    query += " JOIN queuerights_master qrm on qrm.user_id=" + Userid + " and qrm.queue_view=1 and qrm.queue_id = queue_master.queue_id ";
                }
                // The always-true 1=1 lets each later filter start with AND.
                query += " where 1=1 ";
                // "0" stands for all queues and adds no queue filter.
                if (cls_tms_log_Form_Data.queue_id != "0")
                {
                    query = query + " and Ticket_Master.queue_id in (" + SqlIdList(cls_tms_log_Form_Data.queue_id) + ") ";
                }
                // Compares dates only, inclusive at both ends, so any time of day on todate still
                // matches.
                query = query + " AND convert(date,Ticket_Master.start_date) between Convert(date,'" + cls_tms_log_Form_Data.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + cls_tms_log_Form_Data.todate.ToString("yyyy-MM-dd") + "')";
                // The offset is (PageIndex-1)*PageSize; for example, page 3 with size 20 skips 40
                // rows and fetches 20. PageIndex 0 gives a negative offset and PageSize 0 gives
                // FETCH NEXT 0, and SQL Server rejects both, ending in 404.
                query = query + " ORDER BY convert(date,start_date) desc,Ticket_Master.ticket_unique_id desc OFFSET CASE WHEN " + cls_tms_log_Form_Data.PageIndex + "=1 THEN 0 ELSE (" + cls_tms_log_Form_Data.PageIndex + "-1)*" + cls_tms_log_Form_Data.PageSize + " END ROWS FETCH NEXT " + cls_tms_log_Form_Data.PageSize + " ROWS ONLY ";
                // The second result set counts rows using the same rights join, date range and
                // queue filter, and echoes PageSize and PageIndex back to the client for its
                // pager.
                query = query + " SELECT Count(1) RecordCount," + cls_tms_log_Form_Data.PageSize + " PageSize," + cls_tms_log_Form_Data.PageIndex + " PageIndex FROM Ticket_Master with(nolock) ";
                query += " Left Join queue_master on Ticket_Master.queue_id = queue_master.queue_id ";
                if (Userid != "1")
                {
                    query += " JOIN queuerights_master qrm on qrm.user_id=" + Userid + " and qrm.queue_view=1 and qrm.queue_id = queue_master.queue_id ";
                }
                query = query + " WHERE convert(date,Ticket_Master.start_date) between Convert(date,'" + cls_tms_log_Form_Data.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + cls_tms_log_Form_Data.todate.ToString("yyyy-MM-dd") + "') ";
                if (cls_tms_log_Form_Data.queue_id != "0")
                {
                    query = query + " AND Ticket_Master.queue_id in (" + SqlIdList(cls_tms_log_Form_Data.queue_id) + ")";
                }
            }
            else
            {
                // The export list uses the same filters without paging or a count, ordered by
                // start_date ascending.
                query = "select ticket_unique_id[TicketId],ticket_id[Ticket],Customer_name,phone_no,Start_Mode[Mode],status_master.status[Status],priority_master.name[Priority],queue_master.name[Queue],\r\n                category_master.name[Category],subcategory_master.name[Subcategory],\r\n                user_master.user_name[AssignedTo],um.user_name[ReadBy]\r\n                from Ticket_Master with(nolock)\r\n                Left Join status_master with(nolock) on Ticket_Master.status_id = status_master.status_id\r\n                Left Join priority_master on Ticket_Master.priority_id = priority_master.priority_id\r\n                Left Join queue_master with(nolock) on Ticket_Master.queue_id = queue_master.queue_id\r\n                Left join user_master with(nolock) on Ticket_Master.assigned_to = user_master.user_id\r\n                Left join user_master um with(nolock) on Ticket_Master.read_by = um.user_id\r\n                Left join category_master on Ticket_Master.category_id = category_master.category_id\r\n                Left join subcategory_master on Ticket_Master.subcategory_id = subcategory_master.subcategory_id ";
                if (Userid != "1")
                {
                    query += " JOIN queuerights_master qrm on qrm.user_id=" + Userid + " and qrm.queue_view=1 and qrm.queue_id = queue_master.queue_id ";
                }
                query += " where 1=1 ";
                if (cls_tms_log_Form_Data.queue_id != "0")
                {
                    query = query + " AND Ticket_Master.queue_id in (" + SqlIdList(cls_tms_log_Form_Data.queue_id) + ") ";
                }

                query = query + " AND convert(date,Ticket_Master.start_date) between Convert(date,'" + cls_tms_log_Form_Data.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + cls_tms_log_Form_Data.todate.ToString("yyyy-MM-dd") + "') order by start_date";
            }
            // Set before the query runs; if GetDataSet throws, the catch replaces it with "404".
            Response = "101";


            dataset = FunctionClassObj.GetDataSet(query);

            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";


        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }

    }

    /// <summary>
    /// Returns a ticket's details, its conversations and their attachments as three tables. The
    /// ticket must pass IsUserTicket against Ticket_Master.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string ViewTicket(string formData)
    {
        try
        {
            string query = "";

            cls_TMS_Log cls_tms_log_Form_Data = JsonConvert.DeserializeObject<cls_TMS_Log>(formData);
            long ticketNumber;
            // ticketNumber is only the TryParse output. The id goes into the SQL as the original
            // text once it has parsed.
            if (string.IsNullOrEmpty(cls_tms_log_Form_Data.ticket_unique_id) || !long.TryParse(cls_tms_log_Form_Data.ticket_unique_id, out ticketNumber))
            {
                Response = "202";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
            }
            if (!FunctionClassObj.IsUserTicket(cls_tms_log_Form_Data.ticket_unique_id, "Ticket_Master"))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            // Conversations come newest first. The extra date column uses CONVERT style 112, an
            // eight-digit year-month-day string, and attachments are matched to the ticket through
            // their conversation.
            query = query + " EXEC [dbo].[GetTicketDetails] " + cls_tms_log_Form_Data.ticket_unique_id + "  Select conversation_id,[from],[To],Cc,bcc,conversation_date,CONVERT(varchar(10),conversation_date,112)date,subject,email_message_id,b.status,b.color,c.name from conversation_master a with(nolock)  JOIN Status_Master b on a.status_id=b.status_id  LEFT JOIN user_master c on a.login_id=c.user_id where ticket_unique_id=" + cls_tms_log_Form_Data.ticket_unique_id + " order by conversation_id desc SELECT Attach.conversation_id,Attachement_FilePath,Attachement_Name from conversation_attachements Attach JOIN conversation_master Con ON Attach.conversation_id=Con.conversation_id where ticket_unique_id=" + cls_tms_log_Form_Data.ticket_unique_id + " ";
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

    /// <summary>
    /// Lists the queues the session user can view, ordered by name. formData is not read.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string BindQueueUserWise(string formData)
    {

        try
        {

            string Userid = HttpContext.Current.Session["user_id"].ToString();
            string query = "";

            if (Userid == "1")
            {
                query = " select queue_id,name from queue_master order by name;";
            }
            else
            {
                // Non-admin users get only queues with a queuerights_master row for them with
                // queue_view = 1.
                query = @"select a.queue_id,name from queue_master a 
                            JOIN queuerights_master qrm with(nolock) on qrm.queue_id=a.queue_id
                            where qrm.user_id='" + Userid + @"' and qrm.queue_view=1
                            order by name ;";
            }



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
