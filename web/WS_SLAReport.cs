/*
 * Backs the SLA report page. The first two methods check that the session user may open
 * SLAReport.aspx and then fill the user and priority dropdowns. SearchLogRecords runs
 * Sp_CR_SLA_Report for a user-wise or date-wise summary. LogSearchedRecoerds runs
 * SP_CR_SLA_Ticket_log for a drill-down, passing a SQL filter fragment to that procedure as one
 * string argument. Every call reads session values (user_id, and for the searches user_type), and
 * every call appends the requested queue_id as the last procedure argument or join filter, with
 * "0" meaning all queues.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WS_SLAReport : System.Web.Services.WebService
{

    /// <summary>
    /// Session checking goes through SLAReport(), which calls CheckSession.
    /// </summary>
    public WS_SLAReport()
    {
        SLAReport();
    }
    FunciotnClass FunctionClassObj = new FunciotnClass();
    DataSet dataset = new DataSet();
    string Response = String.Empty;
    public void SLAReport()
    {
        FunctionClassObj.CheckSession();
    }

    [WebMethod(EnableSession = true)]
    public string User_BindDropDown(string formData)
    {
        try
        {
            // A failed rights check answers with Message 999 and never reaches the database.
            if (!FunctionClassObj.ActionRights("User_Right", "SLAReport.aspx", "form_open"))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            string Query = "";
            cls_SLAReport _cls_SLAReport = JsonConvert.DeserializeObject<cls_SLAReport>(formData);
            // A missing queue_id makes Replace throw, and the catch returns 404.
            _cls_SLAReport.queue_id = _cls_SLAReport.queue_id.Replace("'", "''");
            string user_id = HttpContext.Current.Session["user_id"].ToString();
            string queueids = HttpContext.Current.Session["queueids"].ToString();
            if (user_id == "1")
            {
                // User "1" sees all users except themselves. With a queue chosen, only users who
                // have queue_view on that queue are kept.
                Query += "select user_master.user_id,User_name from user_master with(nolock)";
                if(_cls_SLAReport.queue_id != "0")
                {
                    Query += " join queuerights_master on queuerights_master.user_id=user_master.user_id and queue_view=1 and queue_id='" + _cls_SLAReport.queue_id + "' ";
                }
                // user_id is compared unquoted, as a number.
                Query += " where user_master.user_id!=" + user_id + " order by 2";

            }
            else
            {
                // Other users see only users returned by FN_SEL_HIERARCHY for the caller, narrowed
                // the same way by queue.
                Query = Query + @"select a.user_id,User_name from user_master a with(nolock) JOIN DBO.FN_SEL_HIERARCHY('" + user_id + "') hh on hh.USER_ID=a.USER_ID ";
                if (_cls_SLAReport.queue_id != "0")
                {
                    Query += " join queuerights_master on queuerights_master.user_id=a.user_id and queue_view=1 and queue_id='" + _cls_SLAReport.queue_id + "' ";
                }
                Query += " where a.user_id!=" + user_id + " order by 2";

            }

            dataset = FunctionClassObj.GetDataSet(Query);
            var Message = Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Message + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            var Message = Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Message + "\" ,\"Error\":\"" + ex.Message + "\"}";
        }
    }

    [WebMethod(EnableSession = true)]
    public string Priority_BindDropDown()
    {
        try
        {
            if (!FunctionClassObj.ActionRights("User_Right", "SLAReport.aspx", "form_open"))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            string Query = "";
            string user_id = HttpContext.Current.Session["user_id"].ToString();
            string queueids = HttpContext.Current.Session["queueids"].ToString();
            // Both branches send the same query, so every user gets the full priority list ordered
            // by name.
            if (user_id == "1")
            {
                Query += "select priority_id,name from priority_master with(nolock) order by 2";

            }
            else
            {
                Query += "select priority_id,name from priority_master with(nolock) order by 2";
            }

            dataset = FunctionClassObj.GetDataSet(Query);

            var Message = Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Message + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            var Message = Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Message + "\" ,\"Error\":\"" + ex.Message + "\"}";
        }
    }

    [WebMethod(EnableSession = true)]
    public string SearchLogRecords(string formData)
    {
        string Query = ""; string Message = "";
        try
        {
            cls_SLAReport _cls_SLAReport = JsonConvert.DeserializeObject<cls_SLAReport>(formData);
            _cls_SLAReport.queue_id = _cls_SLAReport.queue_id.Replace("'", "''");

            // The export and non-export branches build identical SQL, so ExportToExcel does not
            // change the result.
            if (_cls_SLAReport.ExportToExcel == "" || _cls_SLAReport.ExportToExcel == null)
            {
                // Arguments are passed in this order: fromdate, todate (yyyy-MM-dd), session
                // user_id, user name or '', 'User Wise' or 'Date Wise', session user_type, and
                // then queue_id, which is added at the call. With ReportType 2, UserId 0 and
                // queue_id "0", the batch ends: ,'','Date Wise','<user_type>','0'.
                if (_cls_SLAReport.ReportType == 1)
                {
                    Query = "Exec Sp_CR_SLA_Report '" + _cls_SLAReport.fromdate.ToString("yyyy-MM-dd") + "','" + _cls_SLAReport.todate.ToString("yyyy-MM-dd") + "','" + HttpContext.Current.Session["user_id"].ToString() + "'";
                   
                    // A positive UserId switches on filtering, but the procedure receives the
                    // trimmed UserName, not the id.
                    if (_cls_SLAReport.UserId > 0)
                    {
                        Query += ",'" + _cls_SLAReport.UserName.ToString().Trim().Replace("'", "''") + "'";
                    }
                    else
                    {
                        Query += ",''";
                    }
                    Query += ",'User Wise','" + HttpContext.Current.Session["user_type"].ToString() + "'";
                }
                else if (_cls_SLAReport.ReportType == 2)
                {
                    Query = "Exec Sp_CR_SLA_Report '" + _cls_SLAReport.fromdate.ToString("yyyy-MM-dd") + "','" + _cls_SLAReport.todate.ToString("yyyy-MM-dd") + "','" + HttpContext.Current.Session["user_id"].ToString() + "'";
                    if (_cls_SLAReport.UserId > 0)
                    {
                        Query += ",'" + _cls_SLAReport.UserName.ToString().Trim().Replace("'", "''") + "'";
                    }
                    else
                    {
                        Query += ",''";
                    }
                    Query += ",'Date Wise','" + HttpContext.Current.Session["user_type"].ToString() + "'";
                }
            }
            else
            {
                if (_cls_SLAReport.ReportType == 1)
                {
                    Query = "Exec Sp_CR_SLA_Report '" + _cls_SLAReport.fromdate.ToString("yyyy-MM-dd") + "','" + _cls_SLAReport.todate.ToString("yyyy-MM-dd") + "','" + HttpContext.Current.Session["user_id"].ToString() + "'";
                    if (_cls_SLAReport.UserId > 0)
                    {
                        Query += ",'" + _cls_SLAReport.UserName.ToString().Trim().Replace("'", "''") + "'";
                    }
                    else
                    {
                        Query += ",''";
                    }
                    Query += ",'User Wise','" + HttpContext.Current.Session["user_type"].ToString() + "'";
                }
                else if (_cls_SLAReport.ReportType == 2)
                {
                    Query = "Exec Sp_CR_SLA_Report '" + _cls_SLAReport.fromdate.ToString("yyyy-MM-dd") + "','" + _cls_SLAReport.todate.ToString("yyyy-MM-dd") + "','" + HttpContext.Current.Session["user_id"].ToString() + "'";
                    if (_cls_SLAReport.UserId > 0)
                    {
                        Query += ",'" + _cls_SLAReport.UserName.ToString().Trim().Replace("'", "''") + "'";
                    }
                    else
                    {
                        Query += ",''";
                    }
                    Query += ",'Date Wise','" + HttpContext.Current.Session["user_type"].ToString() + "'";
                }
            }


            // Message is set before the query runs; an exception in the call replaces it with 404.
            Response = Message = "101";
            // If ReportType is neither 1 nor 2, Query is still empty, and the batch is only
            // ,'<queue_id>', which SQL Server rejects, so the catch returns 404.
            dataset = FunctionClassObj.GetDataSet(Query+",'"+ _cls_SLAReport.queue_id+"'");
            return "{\"Status\":true , \"Message\":\"" + Message + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = Message = "404";
            return "{\"Status\":true , \"Message\":\"" + Message + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }

    }


    [WebMethod(EnableSession = true)]
    public string LogSearchedRecoerds(string formData)
    {
        string Query = ""; string Message = "";
        try
        {
            // Query collects a filter fragment that SP_CR_SLA_Ticket_log receives as its second
            // argument, a string literal. Quotes meant for the fragment are therefore written
            // doubled (''), and user text is quadrupled ('''') so it survives both levels. The
            // opening quote of that literal comes only from the TicketStatus branches below.
            Query = string.Empty;
            cls_SLAReport _cls_SLAReport = JsonConvert.DeserializeObject<cls_SLAReport>(formData);
            _cls_SLAReport.queue_id = _cls_SLAReport.queue_id.Replace("'", "''");

            if (!String.IsNullOrEmpty(_cls_SLAReport.TicketStatus))
            {
                if (_cls_SLAReport.TicketStatus.ToUpper() == "TOTALTICKET")
                {
                    // Total keeps every ticket whose status is either non-NULL or not empty.
                    Query += "' and (status_master.status is not null or status_master.status!='''')";
                }
                else if (_cls_SLAReport.TicketStatus.ToUpper() == "OPENTICKET")
                {
                    Query += "' and status_master.status=''Open''";
                }
                else if (_cls_SLAReport.TicketStatus.ToUpper() == "PENDINGTICKET")
                {
                    Query += "' and status_master.status=''Pending''";
                }
                else if (_cls_SLAReport.TicketStatus.ToUpper() == "CLOSEDTICKET")
                {
                    Query += "' and status_master.status=''Closed''";
                }
                else if (_cls_SLAReport.TicketStatus.ToUpper() == "REOPENTICKET")
                {
                    Query += "' and status_master.status=''Reopen''";
                }
                else if (_cls_SLAReport.TicketStatus.ToUpper() == "CLOSEDTICKETWITHINSLA")
                {
                    // A ticket counts as closed within SLA when the hours from Start_date to
                    // conversation_date are at most escalation_hours, or 10 when that is NULL.
                    // Closed 12 hours after start with no escalation_hours gives 12 > 10, so it
                    // falls under the out-of-SLA case instead.
                    Query += "' and isnull(status_master.status,''Open'')=''Closed'' and datediff(hour,ticket_master.Start_date,conversation_date)<=isnull(escalation_hours,10)";
                }
                else if (_cls_SLAReport.TicketStatus.ToUpper() == "CLOSEDTICKETOUTOFSLA")
                {
                    Query += "' and isnull(status_master.status,''Open'')=''Closed'' and datediff(hour,ticket_master.Start_date,conversation_date)>isnull(escalation_hours,10)";
                }
                else if (_cls_SLAReport.TicketStatus.ToUpper() == "OPENTICKETOUTOFSLA")
                {
                    // Open and pending tickets have no closing conversation, so their SLA age is
                    // measured against getdate().
                    Query += "' and status_master.status=''Open'' and datediff(hour,ticket_master.Start_date,getdate())>isnull(escalation_hours,10)";
                }
                else if (_cls_SLAReport.TicketStatus.ToUpper() == "PENDINGTICKETOUTOFSLA")
                {
                    Query += "' and status_master.status=''Pending'' and  datediff(hour,ticket_master.Start_date,getdate())>isnull(escalation_hours,10)";
                }
            }

            if (_cls_SLAReport.ReportType == 1)
            {
                if (_cls_SLAReport.UserId > 0)
                {
                    // Quadrupling works like this: a user name a'b becomes a''''b in the batch,
                    // a''b inside the literal, and a'b in the fragment the procedure runs.
                    Query += " and user_master.user_name=''" + _cls_SLAReport.UserName.ToString().Trim().Replace("'", "''''") + "''";
                }
                // The trailing ''' closes the date value and then the literal argument itself.
                Query += "  and convert(date,Start_date)>=''" + _cls_SLAReport.fromdate.ToString("yyyy-MM-dd") + "''and convert(date,Start_date)<=''" + _cls_SLAReport.todate.ToString("yyyy-MM-dd") + "'''";

                Query = "Exec SP_CR_SLA_Ticket_log '" + HttpContext.Current.Session["user_id"].ToString() + "' ," + Query;
            }
            else if (_cls_SLAReport.ReportType == 2)
            {
                // Date-wise drill-down filters on a single day (Tdate) and a priority name instead
                // of a date range.
                Query += " and convert(date,Start_date)=''" + _cls_SLAReport.Tdate.ToString("yyyy-MM-dd") + "'' and priority_master.name=''" + _cls_SLAReport.Priority.ToString().Trim().Replace("'", "''''") + "''"; ;
                if (_cls_SLAReport.UserId > 0)
                {
                    Query += " and user_master.user_name=''" + _cls_SLAReport.UserName.ToString().Trim().Replace("'", "''''") + "''";
                }
                // This closes the literal argument, which the user-wise branch closes inside its
                // date clause instead.
                Query += "'";
                Query = "Exec SP_CR_SLA_Ticket_log '" + HttpContext.Current.Session["user_id"].ToString() + "' ," + Query;
            }

            // For example, OpenTicket with ReportType 2 makes the procedure receive: and
            // status_master.status='Open' and convert(date,Start_date)='<Tdate>' and
            // priority_master.name='<Priority>'.
            Response = Message = "101";
            dataset = FunctionClassObj.GetDataSet(Query+",'"+ _cls_SLAReport.queue_id + "'");

            return "{\"Status\":true , \"Message\":\"" + Message + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = Message = "404";
            return "{\"Status\":true , \"Message\":\"" + Message + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }

    }
    #region json class
    /// <summary>
    /// ReportType 1 means user-wise and 2 means date-wise. fromdate and todate bound the summary,
    /// while Tdate and Priority identify the drill-down cell. UserId only switches the UserName
    /// filter on when it is positive.
    /// </summary>
    private class cls_SLAReport
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Priority { get; set; }
        public string TicketStatus { get; set; }
        public int ReportType { get; set; }
        public DateTime fromdate { get; set; }
        public DateTime Tdate { get; set; }
        public DateTime todate { get; set; }
        public string ExportToExcel { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string queue_id { get; set; }

    }
    #endregion
}
