/*
 * Serves the ticket search and ticket view screens through session-bound web methods. Each method
 * reads and writes ticket, queue, conversation and user tables through FunciotnClass helpers and
 * answers with a JSON string it builds by hand. Every method reads user_id from session, and most
 * also read queueids or user_type. User "1" gets unfiltered lists, while other users are limited
 * to the queues they hold rights on. Search and view return serialized DataSets whose tables the
 * caller reads by position. Assign, delete, junk, update, reply and forward change rows, write
 * conversation XML through SaveXmlFile, store uploads under ~/Attachments and log through
 * USP_INS_TICKET_LOG. Every reply has Status true; the outcome is in Message: 101 after the work,
 * 404 with error text from a catch, 202 mostly for a missing id, 999 for a failed rights or
 * ownership check, or a plain-text validation message.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Text;
using System.Configuration;
using System.IO;
using System.Web.Script.Serialization;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// ScriptService lets page script call the methods below. Each method builds its JSON by hand and
/// returns it as a plain string, so the caller parses that string itself.
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WS_SearchTicket : System.Web.Services.WebService
{
    /// <summary>
    /// Shared helper behind the session check, every rights check, every database call and all XML
    /// file output in this class.
    /// </summary>
    FunciotnClass FunctionClassObj = new FunciotnClass();
    /// <summary>
    /// Scratch DataSet that each querying method overwrites. Its tables are serialized into the
    /// Data member of the reply. Update_ViewTicket and SendReplyMail also read tables 0 and 1 from
    /// it while building notifications.
    /// </summary>
    DataSet dataset = new DataSet();
    /// <summary>
    /// Scratch status text that each method sets before building its reply. It is concatenated
    /// straight into Message, so a change to its wording changes what the client sees.
    /// </summary>
    string Response = string.Empty;

    /// <summary>
    /// Doubles every single quote so the value can sit inside a '...' literal of built SQL text;
    /// for example, it's becomes it''s. A null input comes back as null, which string concatenation
    /// into SQL then treats as an empty string.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>The search form's filter values, as the parameters of SearchTicket and SearchTicketExcel.</summary>
    private static SqlParameter[] Filter(cls_SeachTicket f)
    {
        // Five values are trimmed: ticketid, uniqueid, customer_id, customer_name and from. These
        // five must be present in formData, because Trim on a null throws and the caller falls
        // into its catch. The other seven default to an empty string. The parameter names must
        // match the @-names written into the exec text of both search procedures.
        return new[] { new SqlParameter("@ticketid", f.ticketid.Trim()), new SqlParameter("@uniqueid", f.uniqueid.Trim()), new SqlParameter("@customer_id", f.customer_id.Trim()),
            new SqlParameter("@customer_name", f.customer_name.Trim()), new SqlParameter("@queue_id", f.queue_id ?? ""), new SqlParameter("@category_id", f.category_id ?? ""),
            new SqlParameter("@status_id", f.status_id ?? ""), new SqlParameter("@priority_id", f.priority_id ?? ""), new SqlParameter("@assigned_to", f.assigned_to ?? ""),
            new SqlParameter("@from", f.from.Trim()), new SqlParameter("@phone_no", f.phone_no ?? ""), new SqlParameter("@subject", f.subject ?? "") };
    }

    public WS_SearchTicket()
    {
        // The session check runs on construction, before any web method body reads
        // Context.Session.
        FunctionClassObj.CheckSession();
    }

    /// <summary>
    /// Loads the five lists for the search form, in this fixed table order: categories, statuses,
    /// priorities, queues, users. User "1" gets every category and queue and every user except
    /// itself. Other users get the categories and statuses of their queues, only the queues listed
    /// in session queueids, and the users who hold view rights on those queues.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string BindAllDropDown()
    {
        string strSql;
        string response;

        string user_id;
        string queueids;
        try
        {
            strSql = String.Empty;

            strSql = "SET NOCOUNT ON; ";
            // Both session keys must exist, because ToString on a missing entry throws and the
            // reply becomes the 404 form. queueids is pasted into IN (...) lists, so it is
            // expected to hold comma-separated numbers.
            user_id = Context.Session["user_id"].ToString();
            queueids = Context.Session["queueids"].ToString();
            if (user_id == "1")
            {
                // Admin lists are unfiltered apart from leaving the admin out of the user list.
                // order by 2 sorts on the name column.
                strSql = strSql + @"select category_id,name from category_master with(nolock) order by 2;
                               select status_id,status from status_master with(nolock) order  by order_no;
                               select priority_id,name from priority_master with(nolock) order by order_no;
                               select queue_id,name from queue_master with(nolock) order by 2
                               select USER_ID,user_name from user_master with(nolock) where user_id!='" + user_id + @"'";
            }
            else
            {
                // cross apply dbo.Split turns each queue's comma-separated Category and Status
                // columns into rows that are joined to the master tables. distinct drops ids that
                // several queues share.
                strSql = strSql + @"select distinct c.category_id,c.name from queue_master a with(nolock) cross apply dbo.Split(a.Category,',') b join category_master c on c.category_id=b.Data join queuerights_master d on d.queue_id=a.queue_id where d.user_id='" + user_id + @"' and d.queue_view=1" +
           @"select distinct c.status_id,c.status from queue_master a with(nolock) cross apply dbo.Split(a.Status,',') b join status_master c on c.status_id=b.Data where a.queue_id in (" + queueids + @") " +
           @"select priority_id,name from priority_master with(nolock) order by order_no;  " +
           @"select queue_id,name from queue_master with(nolock) where queue_id in(" + queueids + @") order by 2" +
           @"select distinct queuerights_master.USER_ID,user_master.user_name from queuerights_master with(nolock) join user_master with(nolock) on queuerights_master.user_id=user_master.user_id  where queue_id in (" + queueids + @") and queue_view = 1  order by user_master.user_name";
            }
            dataset = FunctionClassObj.GetDataSet(strSql);
            Response = "101";
            // Json.NET writes the DataSet with one member per table, in the order the selects run,
            // and the client reads the lists in that order.
            response = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";

        }
        catch (Exception ex)
        {
            // Status stays true on failure; only Message 404 and the Error text mark the failure.
            Response = "404";
            response = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
        return response;
    }

    /// <summary>
    /// Runs either the paged search (SearchTicket) or the export search (SearchTicketExcel) with
    /// the form's filters. Before that it widens an all-queues choice into an explicit queue list
    /// and builds an assignment filter fragment from the type query value.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string SearchRecords(string formData)
    {
        string strSql = string.Empty;
        string user_id;
        string Id = "";
        // Id names the user whose tickets a non-agent is viewing. It passes through StringToInt
        // and back to a string before it is pasted into SQL text, and it stays empty when the
        // query has no Id.
        if (Context.Request.QueryString["Id"] != null)
        {
            Id = FunctionClassObj.StringToInt(Context.Request.QueryString["Id"]).ToString();
        }
        string user_typ;
        string result;

        cls_SeachTicket MainObject;
        result = string.Empty;
        try
        {
            user_id = Context.Session["user_id"].ToString();
            user_typ = Context.Session["user_type"].ToString();
            MainObject = JsonConvert.DeserializeObject<cls_SeachTicket>(formData);

            // queue_id "0" is replaced by a comma list built with the COALESCE concatenation
            // idiom; for example, queues 3, 5 and 8 give "3,5,8". User "1" gets every queue in
            // queue_master, and other users get only the queues they may view. The list is held in
            // a VARCHAR(8000) variable.
            if (MainObject.queue_id == "0")
            {
                if (user_id == "1")
                {
                    MainObject.queue_id = FunctionClassObj.ExecuteScalarString(@"DECLARE @List VARCHAR(8000); select @List = COALESCE(@List + ',', '') + CAST(queue_id AS VARCHAR) 
                        from queue_master; select @List");
                }
                else
                {
                    MainObject.queue_id = FunctionClassObj.ExecuteScalarString(@"DECLARE @List VARCHAR(8000); select @List = COALESCE(@List + ',', '') + CAST(queue_id AS VARCHAR) 
                        from queuerights_master where user_id = '" + user_id + @"' and queue_view = 1; select @List");
                }
            }

            string AgentType = "";
            // The type filter is built only when PageIndex is not negative, so a negative page
            // index searches without it.
            if (MainObject.PageIndex >= 0)
            {

                // Agents filter by their own session user_id. Every other user type filters by the
                // Id from the query string, using the same type codes.
                if (user_typ == "agent")
                {
                    if (Context.Request.QueryString["type"] != null)
                    {
                        if (Context.Request.QueryString["type"] == "U")
                        {
                            // U: the ticket is assigned to the user and was never assigned by
                            // anyone, because assigned_by is null or not above 0.
                            AgentType = " AND isnull(assigned_by,0)<=0 AND isnull(assigned_to,0)=''" + user_id + "'' ";
                        }
                        else if (Context.Request.QueryString["type"] == "BOT")
                        {
                            // BOT: the ticket is assigned to the user by someone else whose
                            // assigned_by is positive.
                            AgentType = " and isnull(assigned_to,0) = ''" + user_id + "'' AND isnull(assigned_by,0) != ''" + user_id + "'' AND isnull(assigned_by,0) > 0 ";
                        }
                        else if (Context.Request.QueryString["type"] == "BS")
                        {
                            // The fragment is later placed inside a '...' argument of the exec
                            // text, so each id is wrapped in doubled quotes that the procedure
                            // receives as single quotes. For user 7 and type BS, the exec text
                            // carries ''7'' and the procedure sees assigned_to = '7' AND
                            // assigned_by = '7'.
                            AgentType = " and isnull(assigned_to,0) = ''" + user_id + "'' AND isnull(assigned_by,0) = ''" + user_id + "''";
                        }
                        else if (Context.Request.QueryString["type"] == "TOT")
                        {
                            // TOT: the ticket was assigned by the user to someone other than the
                            // user.
                            AgentType = " and isnull(assigned_to,0)>0 and isnull(assigned_to,0) != ''" + user_id + "'' and isnull(assigned_by,0) = ''" + user_id + "''";
                        }
                        else if (Context.Request.QueryString["type"] == "NOT")
                        {
                            // NOT clears user_typ, so the procedure receives an empty user type
                            // together with an unassigned-only filter (assigned_to null or 0).
                            user_typ = "";
                            AgentType = " and isnull(Ticket_Master.assigned_to,0)=0 ";
                        }
                        else
                        {
                            // Any other type value shows the tickets assigned to the agent. The
                            // non-agent branch below has no such default, so there an unknown type
                            // leaves AgentType empty.
                            AgentType = " and isnull(Ticket_Master.assigned_to,0)=''" + user_id + "'' ";
                        }
                    }
                }
                else
                {
                    if (Context.Request.QueryString["type"] != null)
                    {
                        if (Context.Request.QueryString["type"] == "U")
                        {
                            AgentType = " AND isnull(assigned_by,0)<=0 AND isnull(assigned_to,0)=''" + Id + "'' ";
                        }
                        else if (Context.Request.QueryString["type"] == "BOT")
                        {
                            AgentType = " and isnull(assigned_to,0) = ''" + Id + "'' AND isnull(assigned_by,0) != ''" + Id + "'' AND isnull(assigned_by,0) > 0 ";
                        }
                        else if (Context.Request.QueryString["type"] == "BS")
                        {
                            AgentType = " and isnull(assigned_to,0) = ''" + Id + "'' AND isnull(assigned_by,0) = ''" + Id + "''";
                        }
                        else if (Context.Request.QueryString["type"] == "TOT")
                        {
                            AgentType = " and isnull(assigned_to,0)>0 and isnull(assigned_to,0) != ''" + Id + "'' and isnull(assigned_by,0) = ''" + Id + "''";
                        }
                        else if (Context.Request.QueryString["type"] == "NOT")
                        {
                            user_typ = "";
                            AgentType = " and isnull(Ticket_Master.assigned_to,0)=0 ";
                        }
                    }
                }
            }
            // Page 0 becomes page 1 only after the check above, so 0 still counted as not negative
            // there.
            if (MainObject.PageIndex == 0)
            {
                MainObject.PageIndex = 1;
            }

            // An empty or missing ExportToExcel runs the paged search. Any other value asks for
            // the export, which also needs the exportto_excel right; without it the 999 reply is
            // returned before any query.
            if (MainObject.ExportToExcel == "" || MainObject.ExportToExcel == null)
            {
                // PageIndex goes in unquoted and PageSize quoted. The twelve filter values travel
                // as parameters from Filter.
                strSql = "exec SearchTicket " + MainObject.PageIndex + ",'" + MainObject.PageSize + "', @ticketid,@uniqueid,@customer_id,@customer_name,@queue_id,@category_id,@status_id,@priority_id,@assigned_to,@from,@phone_no,@subject,";
                // Both dates are formatted yyyy-MM-dd inside quotes, whatever the server culture.
                // Members absent from formData arrive as DateTime.MinValue.
                strSql = strSql + "'" + MainObject.fromdate.ToString("yyyy-MM-dd") + "','" + MainObject.todate.ToString("yyyy-MM-dd") + "'";
                // The caller's id, the AgentType fragment and the user type follow as quoted
                // literals. Unassign is appended through bool's ToString, as True or False.
                strSql = strSql + " ,'" + user_id + "','" + AgentType + "','" + user_typ + "'," + MainObject.Unassign + "";
                dataset = FunctionClassObj.GetDataSet(strSql, Filter(MainObject));
            }
            else if (FunctionClassObj.ActionRights("User_Right", "SearchTicket.aspx", "exportto_excel"))
            {
                // The export procedure takes the same arguments as the paged one, without the two
                // paging values.
                strSql = "exec SearchTicketExcel  @ticketid,@uniqueid,@customer_id,@customer_name,@queue_id,@category_id,@status_id,@priority_id,@assigned_to,@from,@phone_no,@subject,";
                strSql = strSql + "'" + MainObject.fromdate.ToString("yyyy-MM-dd") + "','" + MainObject.todate.ToString("yyyy-MM-dd") + "'";
                strSql = strSql + " ,'" + user_id + "','" + AgentType + "','" + user_typ + "'," + MainObject.Unassign + "";
                dataset = FunctionClassObj.GetDataSet(strSql, Filter(MainObject));
            }
            else
            {
                result = "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
                return result;
            }
            Response = "101";
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }

        return result;
    }

    /// <summary>
    /// Lists the users the caller can assign to, always leaving out the caller and inactive users.
    /// User "1" gets every other active user. Other users get holders of view rights on the session
    /// queues who also appear in dbo.FN_SEL_HIERARCHY for the caller.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string BindAssignTo()
    {
        string strSql;
        string response;
        string user_id;
        string queueids;
        try
        {
            strSql = String.Empty;
            user_id = Context.Session["user_id"].ToString();
            queueids = Context.Session["queueids"].ToString();

            if (user_id == "1")
            {
                strSql = strSql + @"select USER_ID,user_name from user_master with(nolock) where user_id!='" + user_id + "' AND active=1 order by user_master.user_name";
            }
            else
            {
                strSql = strSql + @"select distinct queuerights_master.USER_ID,user_master.user_name from queuerights_master with(nolock) join user_master with(nolock) on queuerights_master.user_id=user_master.user_id  where queue_id in (" + queueids + @") and queue_view = 1 and queuerights_master.USER_ID!='" + user_id + "' AND user_master.active=1 AND queuerights_master.USER_ID IN (select user_id from dbo.FN_SEL_HIERARCHY('" + user_id + "')) order by user_master.user_name";
            }
            dataset = FunctionClassObj.GetDataSet(strSql);
            Response = "101";

            response = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            response = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";


        }
        return response;
    }

    /// <summary>
    /// Reassigns one or more tickets, given as a comma list in ticket_unique_id, to AssignUser in a
    /// single batch. It keeps each user's Ticket_Assigned counter and AssignLogs in step, then
    /// announces each moved ticket through GenerateXMLFile_ManualAssign.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string AssignTicket(string formData)
    {
        try
        {
            string strSql = "";
            string user_id = Context.Session["user_id"].ToString();
            // The form_open right on SearchTicket.aspx gates assignment. Without it the 999 reply
            // comes back before formData is read.
            if (!FunctionClassObj.ActionRights("User_Right", "SearchTicket.aspx", "form_open"))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            cls_SeachTicket MainObject = JsonConvert.DeserializeObject<cls_SeachTicket>(formData);
            // Only tickets of the user's own queues are assigned (the admin's: all).
            strSql = " IF OBJECT_ID('tempdb..#TEMP') IS NOT NULL DROP TABLE #TEMP " +
                        " SELECT ticket_unique_id, assigned_to,queue_id INTO #TEMP " +
                        " FROM Ticket_Master A with(nolock) JOIN[dbo].[Split](@ticket_unique_id,',') B ON A.ticket_unique_id = B.Data " +
                        (user_id == "1" ? "" : " WHERE A.queue_id IN (SELECT Data FROM dbo.Split(@queueids,',')) ") +
                        " Update A set Ticket_Assigned=(ISNULL(Ticket_Assigned,0)- (SELECT COUNT(1) FROM #TEMP WHERE assigned_to=user_id)) FROM user_master A JOIN  #TEMP B ON A.user_id=B.assigned_to " +
                        " Update A set isassigned=1,assigned_to=@AssignUser,assigned_by='" + user_id + "',assigned_on=GetDate() FROM Ticket_Master A JOIN #TEMP B ON A.ticket_unique_id=B.ticket_unique_id ; " +
                        " insert into AssignLogs(TicketId,AssignedBy,AssignedTo,LastAssigned,AssignedOn) " +
                        " SELECT ticket_unique_id , " + user_id + ",@AssignUser,assigned_to,Getdate() FROM #TEMP ; " +
                        " Update A set Ticket_Assigned=(ISNULL(Ticket_Assigned,0)+ (SELECT COUNT(1) FROM #TEMP )) FROM user_master A WHERE user_id=@AssignUser " +
                        " SELECT ticket_unique_id,queue_id FROM #TEMP  ";
            // #TEMP snapshots the tickets before any update, which keeps the old assigned_to
            // available. Each old assignee's counter first drops by its number of tickets in
            // #TEMP; the unqualified user_id in that subquery is the outer user_master row. The
            // tickets then move, the log takes LastAssigned from the snapshot, and AssignUser
            // rises by the whole count. For example, tickets 10 and 11 held by user 5 and ticket
            // 12 held by user 6, moved to user 9: user 5 goes down 2, user 6 down 1, user 9 up 3.
            DataTable dt = FunctionClassObj.GetData(strSql, new SqlParameter("@ticket_unique_id", MainObject.ticket_unique_id ?? ""),
                new SqlParameter("@AssignUser", FunctionClassObj.StringToInt(MainObject.AssignUser)), new SqlParameter("@queueids", Convert.ToString(Context.Session["queueids"])));
            Response = "101";
            // One row comes back for each ticket that passed the queue filter. Each is announced
            // on its own with the literal "mutiple" and its queue. Ids outside the caller's queues
            // produce no row, and the reply is still 101.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                FunctionClassObj.GenerateXMLFile_ManualAssign(dt.Rows[i]["ticket_unique_id"].ToString(), MainObject.AssignUser, "mutiple", dt.Rows[i]["queue_id"].ToString());
            }
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
        }

        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    /// <summary>
    /// Deletes a ticket together with its conversations and their attachment rows, logs the
    /// deletion and clears its unread count.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string DeleteTicket(string formData)
    {
        try
        {
            string strSql = "";
            string user_id = Context.Session["user_id"].ToString();
            cls_SeachTicket MainObject = JsonConvert.DeserializeObject<cls_SeachTicket>(formData);
            // The delete right is accepted under either spelling, Form_Delete or form_delete.
            // formData is parsed before this check, so malformed JSON yields the 404 reply rather
            // than 999.
            if (!(FunctionClassObj.ActionRights("User_Right", "SearchTicket.aspx", "Form_Delete")) && !(FunctionClassObj.ActionRights("User_Right", "SearchTicket.aspx", "form_delete")))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            if (string.IsNullOrEmpty(MainObject.ticket_unique_id))
            {
                Response = "202";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";

            }
            else
            {
                // Attachment rows are deleted through a join on conversation_master, so this
                // statement must run before the conversation rows are removed. The ticket log call
                // comes last in the same batch. Only database rows are removed here; nothing under
                // ~/Attachments is touched.
                strSql = " delete from Ticket_Master where ticket_unique_id=@ticket_unique_id delete a from conversation_attachements A JOIN  conversation_master B ON A.conversation_id=B.conversation_id where B.ticket_unique_id =@ticket_unique_id delete from conversation_master where ticket_unique_id =@ticket_unique_id EXEC DBO.USP_INS_TICKET_LOG @ticket_unique_id,'" + user_id + "','Delete Ticket','Delete Ticket from Inbox' ";
                var ticket = new SqlParameter("@ticket_unique_id", MainObject.ticket_unique_id);
                FunctionClassObj.ExecuteCommand(strSql, ticket);
                // UnreadConversationCount is cleared in a separate call after the main batch,
                // reusing the same parameter object.
                FunctionClassObj.ExecuteScalarString("DELETE FROM UnreadConversationCount WHERE ticket_unique_id=@ticket_unique_id ", ticket);
                Response = "101";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
            }

        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    /// <summary>
    /// Passes a ticket to SP_Move_Inbox_to_Junk, logs it as InboxToJunk and clears its unread
    /// count. The Inbox to Junk action right is checked before formData is even parsed.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string MoveToJunk(string formData)
    {
        try
        {
            if (!(FunctionClassObj.ActionRights("Action_Right", "Inbox to Junk", "")))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            string strSql = "";
            string user_id = Context.Session["user_id"].ToString();
            cls_SeachTicket MainObject = JsonConvert.DeserializeObject<cls_SeachTicket>(formData);
            if (string.IsNullOrEmpty(MainObject.ticket_unique_id))
            {
                Response = "202";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";

            }
            else
            {
                strSql = @" EXEC SP_Move_Inbox_to_Junk @ticket_unique_id EXEC DBO.USP_INS_TICKET_LOG @ticket_unique_id,'" + user_id + "','InboxToJunk','Move Inbox to Junk' ";
                var ticket = new SqlParameter("@ticket_unique_id", MainObject.ticket_unique_id);
                FunctionClassObj.ExecuteCommand(strSql, ticket);
                FunctionClassObj.ExecuteScalarString("DELETE FROM UnreadConversationCount WHERE ticket_unique_id=@ticket_unique_id ", ticket);
                Response = "101";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
            }

        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    /// <summary>
    /// Opens one ticket for the view screen. It checks access with IsUserTicket and lets an agent
    /// claim an unassigned ticket when the queue allows assign-on-view. It returns the edit lists,
    /// ticket details, conversations, attachments and the caller's signature in one DataSet.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string ViewTicket(string formData)
    {
        string strSql = "";
        string user_id;
        string queueids;
        string user_type;
        cls_SeachTicket MainObject;
        string result1 = "";
        string result;

        try
        {
            strSql = "";
            user_id = Context.Session["user_id"].ToString();
            queueids = Context.Session["queueids"].ToString();
            user_type = Context.Session["user_type"].ToString();
            MainObject = JsonConvert.DeserializeObject<cls_SeachTicket>(formData);
            // A missing ticket id returns 202 before any database call.
            if (string.IsNullOrEmpty(MainObject.ticket_unique_id))
            {
                Response = "202";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }
            var ticket = new SqlParameter("@ticket_unique_id", MainObject.ticket_unique_id);
            // Failing IsUserTicket returns 999 with no data.
            if (!FunctionClassObj.IsUserTicket(MainObject.ticket_unique_id, "Ticket_Master"))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            result1 = "";
            // For agents the batch answers 1 or 0. If the ticket's assigned_to is 0 and its queue
            // has Assign_On_View set to 1, it gives the ticket to the agent with assigned_by -1,
            // logs a Self Assign entry and answers 1. Otherwise it answers 1 only when the agent
            // already holds the ticket. Non-agents leave result1 empty.
            if (user_type.ToLower() == "agent")
            {
                strSql = @"set nocount on; declare @assigned_to int=0,@queue_id int=0; SELECT @assigned_to=assigned_to,@queue_id=queue_id FROM Ticket_Master with(nolock) WHERE ticket_unique_id=@ticket_unique_id;
                        if(@assigned_to=0 and (select top 1 isnull(Assign_On_View,0) from queue_master with(nolock) where queue_id=@queue_id)=1)
                        begin
                            UPDATE Ticket_Master SET assigned_to='" + user_id + @"',isassigned=1,assigned_on=GETDATE(),assigned_by=-1 WHERE ticket_unique_id=@ticket_unique_id;
                            EXEC DBO.USP_INS_TICKET_LOG @ticket_unique_id,'" + user_id + @"','Self Assign','Click to view';
                            SELECT 1;
                        END
                    else select case when @assigned_to='" + user_id + @"' then 1 else 0 end;
                 ";
                result1 = FunctionClassObj.ExecuteScalarString(strSql, ticket);

            }

            // The category and status lists come from the ticket's own queue, whose comma lists
            // are split by dbo.SplitStringByComma. @ct and @st are varchar(50), so each holds at
            // most 50 characters of its list. Reopen is never offered as a status.
            strSql = "SET NOCOUNT ON; Declare @ct varchar(50) select @ct = category from queue_master with(nolock) where queue_id=(select queue_id from ticket_Master with(nolock) \r\n                    where ticket_unique_id=@ticket_unique_id" + @");
                    select category_id,name from Category_Master with(nolock) where category_id in (SELECT CAST(Item AS INTEGER) FROM dbo.SplitStringByComma(@ct, ',')) order by 2;
                    Declare @st varchar(50) select @st = status from queue_master with(nolock) where queue_id=(select queue_id from ticket_Master with(nolock) 
                        where ticket_unique_id=@ticket_unique_id);
                    select status_id,status from status_master with(nolock) where status not in('Reopen') and status_id 
                        in (SELECT CAST(Item AS INTEGER) FROM dbo.SplitStringByComma(@st, ',')) order by order_no ;
                    select priority_id,name from priority_master with(nolock) order by order_no;";




            // The assign-to list always starts with a Self row carrying the caller's id. User "1"
            // then gets every other user; other users get view-right holders of their queues who
            // are joined to dbo.FN_SEL_HIERARCHY_ONE_TO_MANY.
            if (user_id == "1")
            {
                strSql = strSql + @"select queue_id,name from queue_master with(nolock) order by 2
                              select '" + user_id + @"' USER_ID,'Self' user_name union all select USER_ID,user_name from user_master with(nolock) where user_id!='" + user_id + @"'";
            }
            else
            {
                strSql = strSql + @"select queue_id,name from queue_master with(nolock) where queue_id in(" + queueids + @") order by 2" +
           @"select '" + user_id + @"' USER_ID,'Self' user_name union all select distinct queuerights_master.USER_ID,user_master.user_name from queuerights_master with(nolock) join user_master with(nolock) on queuerights_master.user_id=user_master.user_id JOIN dbo.FN_SEL_HIERARCHY_ONE_TO_MANY(" + user_id + @") HOM ON HOM.USER_ID=queuerights_master.user_id " +
           "  where queue_id in (" + queueids + @") and queue_view = 1  and queuerights_master.USER_ID!='" + user_id + "'";
            }
            // After the lists come the GetTicketDetails results, then the conversations newest
            // first (rows with a null Subject are left out), then the attachments of all the
            // ticket's conversations, then the caller's signature. The batch ends by setting
            // is_new to 0, so opening a ticket clears its new flag.
            strSql = strSql + @" EXEC GetTicketDetails @ticket_unique_id  Select conversation_id,[from],[To],Cc,bcc,convert(varchar(25),conversation_date,120)conversation_date,subject,coalesce(xml_file_name,email_message_id)email_message_id,b.status,b.color,c.name FROM conversation_master a with(nolock) " +
     @" JOIN Status_Master b on a.status_id=b.status_id  LEFT JOIN user_master c on a.login_id=c.user_id where ticket_unique_id=@ticket_unique_id AND a.Subject IS NOT NULL order by conversation_id desc " +
    @" select Attach.conversation_id,Attachement_FilePath,Attachement_Name,Content_Type from conversation_attachements Attach with(nolock) JOIN conversation_master Con with(nolock) ON Attach.conversation_id=Con.conversation_id where ticket_unique_id=@ticket_unique_id  select signature from user_master where user_id = '" + user_id + @"'; update ticket_master set is_new=0 where ticket_unique_id=@ticket_unique_id;";

            dataset = FunctionClassObj.GetDataSet(strSql, ticket);
            Response = "101";
            // result1 travels in the Error member of the success reply: 1 or 0 for agents as
            // above, and empty for everyone else.
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + result1 + "\"  ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }

        return result;
    }

    /// <summary>
    /// Returns the subcategories of one category. An empty category_id gives 202.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string Onchange_Category(string formData)
    {
        string strSql;
        cls_SeachTicket MainObject;

        try
        {
            strSql = "";
            MainObject = JsonConvert.DeserializeObject<cls_SeachTicket>(formData);
            if (string.IsNullOrEmpty(MainObject.category_id))
            {
                Response = "202";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";

            }
            strSql = @"select subcategory_id,name from subcategory_master where category_id=@category_id;";

            dataset = FunctionClassObj.GetDataSet(strSql, new SqlParameter("@category_id", MainObject.category_id));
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
    /// Saves the ticket edit form, posted as multipart fields plus uploads. It validates the input,
    /// checks the happy code on closing and updates the ticket and its assignment in one
    /// transaction. If the status is unchanged it records a Details Updated conversation; if the
    /// status changed it writes the remark and queues customer and agent notifications. It then
    /// stores the uploads against the resulting conversation, clears the unread count and announces
    /// any reassignment.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string Update_ViewTicket()
    {
        string strSql = string.Empty;
        string Status_type = "";
        string User_id;
        string queueids;

        cls_SeachTicket MainObject;
        string OutgoingMail = "";
        string ClosingRemark = "";
        string result;
        string HappyCodeResult = "";

        try
        {
            strSql = string.Empty;
            User_id = Context.Session["user_id"].ToString();
            queueids = Context.Session["queueids"].ToString();

            MainObject = new cls_SeachTicket();

            // Every field is read with ToString, so each one must be posted; a missing field
            // throws and the reply becomes 404.
            MainObject.assigned_to = HttpContext.Current.Request.Form["assigned_to"].ToString();
            MainObject.remarks = HttpContext.Current.Request.Form["remarks"].ToString();
            MainObject.priority_id = HttpContext.Current.Request.Form["priority_id"].ToString();
            MainObject.queue_id = HttpContext.Current.Request.Form["queue_id"].ToString();
            MainObject.status_id = HttpContext.Current.Request.Form["status_id"].ToString();
            MainObject.ticket_unique_id = HttpContext.Current.Request.Form["ticket_unique_id"].ToString();
            MainObject.category_id = HttpContext.Current.Request.Form["category_id"].ToString();
            MainObject.Sub_Category_id = HttpContext.Current.Request.Form["Sub_Category_id"].ToString();
            MainObject.uniqueid = HttpContext.Current.Request.Form["uniqueid"].ToString();
            MainObject.customer_name = HttpContext.Current.Request.Form["customer_name"].ToString();
            MainObject.from = HttpContext.Current.Request.Form["from"].ToString();
            MainObject.phone_no = HttpContext.Current.Request.Form["phone_no"].ToString();
            MainObject.Other = HttpContext.Current.Request.Form["Other"].ToString();
            MainObject.HappyCode = HttpContext.Current.Request.Form["HappyCode"].ToString();

            if (MainObject.Sub_Category_id == null)
            {
                MainObject.Sub_Category_id = "0";
            }
            // One parameter array serves every later query in this method, including queries that
            // use only @ticket or @status.
            SqlParameter[] p = { new SqlParameter("@ticket", MainObject.ticket_unique_id), new SqlParameter("@status", MainObject.status_id), new SqlParameter("@queue", MainObject.queue_id),
                new SqlParameter("@agent", MainObject.assigned_to), new SqlParameter("@category", MainObject.category_id), new SqlParameter("@subcategory", MainObject.Sub_Category_id),
                new SqlParameter("@priority", MainObject.priority_id), new SqlParameter("@uniqueid", MainObject.uniqueid.Trim()), new SqlParameter("@customer", MainObject.customer_name.Trim()),
                new SqlParameter("@phone", MainObject.phone_no.Trim()), new SqlParameter("@code", MainObject.HappyCode) };

            // The checks run in this order, and each returns its own plain-text Message: remarks,
            // queue, status (the value "0" is rejected), ticket id, then the upload types through
            // IsUploadAllowed.
            if (string.IsNullOrEmpty(MainObject.remarks))
            {
                Response = "Remark Fill required";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }


            if (string.IsNullOrEmpty(MainObject.queue_id))
            {
                Response = "Queue is required";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }

            if (MainObject.status_id == "0")
            {
                Response = "Status Fill required";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }

            if (string.IsNullOrEmpty(MainObject.ticket_unique_id))
            {
                Response = "202";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }
            if (!FunctionClassObj.IsUploadAllowed(HttpContext.Current.Request.Files))
            {
                Response = "Only File with " + ConfigurationManager.AppSettings["uploadfiletype"].ToString() + " are allowd.";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" }";
            }

            // Status_type first holds the name of the chosen status. It is reused later for the
            // transaction's result.
            Status_type = FunctionClassObj.ExecuteScalarString("SELECT TOP 1 Status FROM status_master WITH(NOLOCK) WHERE Status_id=@status", p);

            // The happy code is demanded only when the queue has IsHappyCode set and the chosen
            // status is named closed, in any letter case. The code must be exactly 4 characters
            // and match the ticket's Happy_Code. For users other than "1", the ticket must also be
            // assigned to the caller; otherwise the same Invalid Happy Code reply comes back.
            if (Convert.ToBoolean(FunctionClassObj.ExecuteScalarString("SELECT TOP 1 ISNULL(IsHappyCode,0)IsHappyCode FROM queue_master WHERE queue_id=@queue ", p)) && Status_type.ToLower() == "closed")
            {
                if (MainObject.HappyCode.Length != 4)
                {
                    Response = "Invalid Happy Code";
                    result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                    return result;
                }

                HappyCodeResult = "";
                if (User_id == "1")
                {
                    HappyCodeResult = FunctionClassObj.ExecuteScalarString(" select TOP 1 1 FROM ticket_master a WITH(NOLOCK) WHERE ticket_unique_id=@ticket AND Happy_Code=@code ", p);
                }
                else
                {
                    HappyCodeResult = FunctionClassObj.ExecuteScalarString(" select TOP 1 1 FROM ticket_master a WITH(NOLOCK) JOIN User_master b On a.assigned_to=b.user_id WHERE ticket_unique_id=@ticket AND Happy_Code=@code AND b.user_id='" + User_id + "' ", p);
                }

                if (string.IsNullOrEmpty(HappyCodeResult))
                {
                    Response = "Invalid Happy Code";
                    result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                    return result;
                }


            }


            OutgoingMail = "";
            ClosingRemark = "";
            // The sending account comes from the queue mapping whose default account address
            // equals the ticket's Incoming_Mail_id, together with the queue's Closing_Mail. With
            // no such mapping the update stops here, before anything is written.
            DataTable dtsendaccount = FunctionClassObj.GetData("select c.send_account_id,a.Closing_Mail from ticket_master tm WITH(NOLOCK) join queue_master a on a.queue_id=tm.queue_id join queue_account_master c WITH(NOLOCK) on c.queue_id=a.queue_id join emailaccount_master incom on incom.emailaccount_id=c.default_account_id and incom.email_id=tm.Incoming_Mail_id where ticket_unique_id=@ticket", p);
            if (dtsendaccount.Rows.Count > 0)
            {
                OutgoingMail = dtsendaccount.Rows[0]["send_account_id"].ToString();
                ClosingRemark = dtsendaccount.Rows[0]["Closing_Mail"].ToString();
            }
            else
            {
                Response = "Send Email Account not found";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }

            Chilkat.Email email = new Chilkat.Email();

            string GUID = FunctionClassObj.GenerateGuid("");
            string GuiId_XML_File = FunctionClassObj.GenerateFilename();
            string EmailFolder = ConfigurationManager.AppSettings["EmailFolder"].ToString();

            // ReAssignQueue is read before the update. It is "0" when the chosen agent already
            // holds the ticket. Otherwise it is "NEW" when ticket_created_by has a value and empty
            // when that column is null. Any value other than "0" triggers
            // GenerateXMLFile_ManualAssign at the end.
            string ReAssignQueue = FunctionClassObj.ExecuteScalarString("select CASE WHEN assigned_to=@agent THEN '0' ELSE CASE WHEN ticket_created_by IS NULL THEN  '' ELSE 'NEW' END END from ticket_master where ticket_unique_id=@ticket", p);

            // The batch runs inside a named transaction whose CATCH rolls back without raising an
            // error. The old assignee and old status are captured first, because both branches
            // below compare against the values from before this update.
            strSql = " SET NOCOUNT ON; DECLARE @assigned_to INT=0,@ticket_unique_id INT=0,@status_id INT=0,@Subject NVARCHAR(800),@ticket_id NVARCHAR(100); BEGIN TRANSACTION [Tran1]  BEGIN TRY";
            strSql = strSql + " SELECT @assigned_to=assigned_to,@ticket_unique_id=ticket_unique_id,@Subject=subject,@ticket_id=ticket_id,@status_id=status_id FROM Ticket_Master WITH(NOLOCK) WHERE ticket_unique_id=@ticket ";
            // When the agent changes, the update also writes an AssignLogs row and moves one count
            // of Ticket_Assigned from the old assignee to the new one. When the agent stays the
            // same, the same update runs without those extra rows.
            strSql = strSql + "IF(@assigned_to!=@agent)BEGIN ";
            strSql = strSql + "update Ticket_Master set unique_id=@uniqueid,category_id=@category,subcategory_id=@subcategory,priority_id=@priority,queue_id=@queue,customer_name=@customer,phone_no=@phone,status_id=@status,last_updated_by='" + User_id + @"', isassigned=1,assigned_by = '" + User_id + "',assigned_on = Getdate(),assigned_to=@agent,last_updated_on=GETDATE() where ticket_unique_id = @ticket;" + @"  
                        insert into AssignLogs(TicketId,AssignedBy,AssignedTo,LastAssigned,AssignedOn) values(@ticket," + User_id + ",@agent,@assigned_to,Getdate()); Update user_master set Ticket_Assigned=isnull(Ticket_Assigned,0)+1 where user_id=@agent; Update user_master set Ticket_Assigned=isnull(Ticket_Assigned,0)-1 where user_id=@assigned_to;";
            strSql = strSql + " END ";
            strSql = strSql + " ELSE BEGIN ";
            strSql = strSql + "update Ticket_Master set unique_id=@uniqueid,category_id=@category,subcategory_id=@subcategory,priority_id=@priority,queue_id=@queue,customer_name=@customer,phone_no=@phone,status_id=@status,last_updated_by='" + User_id + @"', isassigned=1,assigned_by = '" + User_id + "',assigned_on = Getdate(),assigned_to=@agent,last_updated_on=GETDATE() where ticket_unique_id = @ticket; ";
            strSql = strSql + " END ";
            // The scalar result shows which path ran. An unchanged status inserts a Details
            // Updated conversation and returns its id followed by _002, for example "812_002". A
            // changed status returns "_001".
            strSql = strSql + " IF(@status_id=@status)BEGIN ";
            strSql = strSql + @" INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,email_message_id) values('" +
                            GuiId_XML_File + "',GETDATE(),'Details Updated',@ticket,@ticket_id,@phone,'" + FunctionClassObj.StringToInt("0") + "','','','','',@Subject,'" +
                            FunctionClassObj.StringToInt(MainObject.category_id) + "','" + FunctionClassObj.StringToInt(MainObject.Sub_Category_id) + "','" + FunctionClassObj.StringToInt(MainObject.status_id) + "','" + FunctionClassObj.StringToInt(MainObject.priority_id) + "','" + FunctionClassObj.StringToInt(MainObject.queue_id) + "','" + User_id + "','None',0,0,'" + GUID + @"'); select Convert(varchar,SCOPE_IDENTITY()) + '_002'; ";
            strSql = strSql + " EXEC DBO.USP_INS_TICKET_LOG @ticket,'" + User_id + "',@status_id,'Status change' ";
            strSql = strSql + " END ";
            strSql = strSql + " ELSE BEGIN ";
            strSql = strSql + " SELECT '_001' ";
            strSql = strSql + " END ";
            strSql = strSql + " COMMIT TRANSACTION [Tran1]  END TRY  BEGIN CATCH ROLLBACK TRANSACTION[Tran1] END CATCH ";

            Status_type = FunctionClassObj.ExecuteScalarString(strSql, p);

            string result1 = Status_type;
            // Splitting on the underscore leaves Status_type as the new conversation id ("812"),
            // or empty for "_001", and leaves result1 as the branch code. Status_type later names
            // the conversation that the uploads belong to.
            Status_type = result1.Split(new char[] { '_' })[0];
            result1 = result1.Split(new char[] { '_' })[1];
            if (result1 == "002")
            {
                // For an unchanged status, the remarks become the XML body of the Details Updated
                // conversation, under the file name used in its insert.
                FunctionClassObj.SaveXmlFile(MainObject.remarks, MainObject.To, MainObject.CC, MainObject.subject, MainObject.from, GuiId_XML_File, DateTime.Now.ToString("yyyyMMdd"));
            }
            else if (result1 == "001")
            {
                // For a changed status, the code rebuilds the mail history and queues the
                // notifications.
                StringBuilder BodyCon = new StringBuilder();
                // Table 0 lists the ticket's conversations newest first, leaving out Details
                // Updated and Auto Reply Email rows. Table 1 is one row of ticket header data
                // inner-joined to the assignee and the queue, so it has no row when the assignee
                // has no user_master match.
                dataset = FunctionClassObj.GetDataSet("SELECT  email_message_id,convert(varchar(20), conversation_date, 100)conversation_date,CONVERT(varchar(10),conversation_date,112)date, [From],[to],[cc],[bcc],[subject] FROM conversation_master WITH(NOLOCK) WHERE ticket_unique_id = @ticket AND conversation_type not in('Details Updated','Auto Reply Email')  ORDER BY conversation_id DESC " +
                                                      "SELECT Top 1 [From],[to],[cc],[bcc],[subject],ticket_id,phone_no,b.name,b.email,b.phoneno,b.signature,a.Incoming_Mail_id email_id,a.Happy_Code,d.IsHappyCode FROM TICKET_MASTER a WITH(NOLOCK) JOIN USer_Master b WITH(NOLOCK) ON a.assigned_to=b.user_id  JOIN queue_master d WITH(NOLOCK) ON a.queue_id=d.queue_id WHERE ticket_unique_id = @ticket ", p);

                for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
                {
                    // Each message body is loaded from EmailFolder/<yyyyMMdd>/<message id without
                    // angle brackets>.xml. It is appended under an Original Message header with
                    // subject, date, from and to, plus cc and bcc only when they are not empty.
                    // The same Email object is reloaded for every row.
                    email.LoadXml(EmailFolder + "//" + dataset.Tables[0].Rows[i]["date"].ToString() + "//" + dataset.Tables[0].Rows[i]["email_message_id"].ToString().Replace("<", "").Replace(">", "") + ".xml");
                    BodyCon.Append("<br/><span style='font-size:13px;font-family:tahoma;'> -----------------------------Original Message-------------------------------</span></br>");
                    BodyCon.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>Subject : " + dataset.Tables[0].Rows[i]["subject"].ToString() + "</span></br>");
                    BodyCon.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>Date : " + dataset.Tables[0].Rows[i]["conversation_date"].ToString() + "</span></br>");
                    BodyCon.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>From : " + dataset.Tables[0].Rows[i]["From"].ToString() + "</span></br>");
                    BodyCon.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>To: " + dataset.Tables[0].Rows[i]["To"].ToString() + "</span></br>");
                    BodyCon.Append(dataset.Tables[0].Rows[i]["cc"].ToString() == "" ? "" : "<span style='font-size:13px;font-family:tahoma;font-weight:bold'>CC : " + dataset.Tables[0].Rows[i]["cc"].ToString() + "</span></br>");
                    BodyCon.Append(dataset.Tables[0].Rows[i]["bcc"].ToString() == "" ? "" : "<span style='font-size:13px;font-family:tahoma;font-weight:bold'>BCC : " + dataset.Tables[0].Rows[i]["bcc"].ToString() + "</span></br>");
                    BodyCon.Append("<Div style='font-size:13px;font-family:tahoma'>" + email.Body + "</Div></br>");
                }
                var Status = FunctionClassObj.ExecuteScalarString("SELECT TOP 1 Status FROM status_master WITH(NOLOCK) WHERE status_id=@status", p);
                // The template call receives the queue, the new status name, the ticket id with
                // quotes doubled, the phone, the remarks, the quoted history and the subject of
                // the oldest conversation, which is the last row of the newest-first table. Its
                // six results are read as customer subject, body and SMS, then agent subject, body
                // and SMS.
                var tupleClose = FunctionClassObj.GetTemplateAndReplaceContent(MainObject.queue_id, Status, dataset.Tables[1].Rows[0]["ticket_id"].ToString().Replace("'", "''"), dataset.Tables[1].Rows[0]["phone_no"].ToString(), MainObject.remarks.Trim(), "", BodyCon.ToString(), dataset.Tables[0].Rows[dataset.Tables[0].Rows.Count - 1]["subject"].ToString(), dataset.Tables[1].Rows[0]["name"].ToString(), dataset.Tables[1].Rows[0]["signature"].ToString(), "", MainObject.customer_name.Trim(), dataset.Tables[1].Rows[0]["From"].ToString(), dataset.Tables[1].Rows[0]["to"].ToString(), dataset.Tables[1].Rows[0]["cc"].ToString(), dataset.Tables[1].Rows[0]["Happy_Code"].ToString(), dataset.Tables[1].Rows[0]["email_id"].ToString(), "", "");
                string subject = tupleClose.Item1;
                string Customer_Mail_Body = tupleClose.Item2;
                string Customer_Sms_Text = tupleClose.Item3;
                string Agent_Mail_Subject = tupleClose.Item4;
                string Agent_Mail_Body = tupleClose.Item5;
                string Agent_Sms_Text = tupleClose.Item6;
                
               
                // The queue's Closing_Mail is kept only when the new status is named closed. It
                // ends up in the bcc column of the customer notification row.
                ClosingRemark = Status.ToLower() == "closed" ? ClosingRemark : "";
                string GUID2 = FunctionClassObj.GenerateGuid("");
                string GuiId_XML_File2 = FunctionClassObj.GenerateFilename();
                // The remark is always stored as its own Update Remark conversation, with the
                // ticket's subject and the agent SMS text, before any notification row.
                FunctionClassObj.SaveXmlFile(MainObject.remarks, "", "", dataset.Tables[1].Rows[0]["subject"].ToString(), "", GuiId_XML_File2, DateTime.Now.ToString("yyyyMMdd"));
                strSql = @"INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,sms_conversation,sms_status,email_message_id) values('" +
                            GuiId_XML_File2 + "',GETDATE(),'Update Remark',@ticket,'" + dataset.Tables[1].Rows[0]["ticket_id"].ToString() + @"',@phone,'" + FunctionClassObj.StringToInt(String.IsNullOrEmpty(OutgoingMail) ? "0" : OutgoingMail) + @"','','','','',N'" + SqlText(dataset.Tables[1].Rows[0]["subject"].ToString()) + @"','" +
                            FunctionClassObj.StringToInt(MainObject.category_id) + "','" + FunctionClassObj.StringToInt(MainObject.Sub_Category_id) + "','" + FunctionClassObj.StringToInt(MainObject.status_id) + "','" + FunctionClassObj.StringToInt(MainObject.priority_id) + "','" + FunctionClassObj.StringToInt(MainObject.queue_id) + "','" + User_id + @"',NULL,0,0,'" + SqlText(Agent_Sms_Text) + @"',NULL,'" + GUID2 + @"'); ";
                strSql = strSql + " EXEC DBO.USP_INS_TICKET_LOG @ticket,'" + User_id + "',@status,'Update Remark' ";


                FunctionClassObj.ExecuteScalarString(strSql, p);
                string email_status = "none";
                string sms_status = "none";
                // email_status or sms_status is set to NEW only for the parts the template filled;
                // empty parts stay none.
                if (!string.IsNullOrEmpty(Customer_Mail_Body))
                {
                    email_status = "NEW";
                }
                if (!string.IsNullOrEmpty(Customer_Sms_Text))
                {
                    sms_status = "NEW";
                }
                if (!string.IsNullOrEmpty(Customer_Mail_Body))
                {
                    string GUID1 = FunctionClassObj.GenerateFilename();
                    string GuiId_XML_File1 = FunctionClassObj.GenerateFilename();
                    // The recipients are the ticket's From and To lists with the queue's own
                    // mailbox address removed. For example, From "A,M" with mailbox M: ",M" is
                    // removed, leaving "A". The To list is cleaned the same way and appended after
                    // a comma when it is not empty, and stray commas at either end are trimmed.
                    string to = dataset.Tables[1].Rows[0]["From"].ToString().Replace("," + dataset.Tables[1].Rows[0]["email_id"].ToString(), "").Replace(dataset.Tables[1].Rows[0]["email_id"].ToString() + ",", "").Replace(dataset.Tables[1].Rows[0]["email_id"].ToString(), "");
                    to = to.Trim(new Char[] { ',' });
                    string cc = dataset.Tables[1].Rows[0]["to"].ToString().Replace("," + dataset.Tables[1].Rows[0]["email_id"].ToString(), "").Replace(dataset.Tables[1].Rows[0]["email_id"].ToString() + ",", "").Replace(dataset.Tables[1].Rows[0]["email_id"].ToString(), "");
                    cc = cc.Trim(new Char[] { ',' });
                    FunctionClassObj.SaveXmlFile(Customer_Mail_Body, MainObject.To, MainObject.CC, subject, MainObject.from, GuiId_XML_File1, DateTime.Now.ToString("yyyyMMdd"));
                    strSql = @"INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,sms_conversation,sms_status,email_message_id) values('" +
                            GuiId_XML_File1 + "',GETDATE(),'Status Changed',@ticket,'" + dataset.Tables[1].Rows[0]["ticket_id"].ToString() + @"',@phone,'" + FunctionClassObj.StringToInt(String.IsNullOrEmpty(OutgoingMail) ? "0" : OutgoingMail) + @"','" + dataset.Tables[1].Rows[0]["email_id"].ToString() +
                            "', '" + to + (String.IsNullOrEmpty(cc) ? "" : ("," + cc)) + "','" + dataset.Tables[1].Rows[0]["cc"].ToString() + "','" + ClosingRemark + @"',N'" + SqlText(subject) + @"','" +
                            FunctionClassObj.StringToInt(MainObject.category_id) + "','" + FunctionClassObj.StringToInt(MainObject.Sub_Category_id) + "','" + FunctionClassObj.StringToInt(MainObject.status_id) + "','" + FunctionClassObj.StringToInt(MainObject.priority_id) + "','" + FunctionClassObj.StringToInt(MainObject.queue_id) + "','" + User_id + @"','" + email_status + @"',0,0,'" + SqlText(Customer_Sms_Text) + "','" + sms_status + @"','" + GUID1 + @"'); select SCOPE_IDENTITY();";
                    strSql = strSql + " EXEC DBO.USP_INS_TICKET_LOG @ticket,'" + User_id + "',@status,'Status change' ";

                    // The customer notification's new conversation id replaces Status_type, so the
                    // uploads attach to this row. When no customer mail is queued, Status_type
                    // stays empty from "_001" and the uploads are not stored.
                    Status_type = FunctionClassObj.ExecuteScalarString(strSql, p);
                }
                email_status = "none";
                sms_status = "none";
                if (!string.IsNullOrEmpty(Agent_Mail_Body))
                {
                    email_status = "NEW";
                }
                if (!string.IsNullOrEmpty(Agent_Sms_Text))
                {
                    sms_status = "NEW";
                }
                // The agent copy goes only to an assignee with an email address. It uses the
                // assignee's phoneno and the agent subject, and its to field holds that one
                // address.
                if (!string.IsNullOrEmpty(Agent_Mail_Body) && !string.IsNullOrEmpty(dataset.Tables[1].Rows[0]["email"].ToString()))
                {
                    string GUID3 = FunctionClassObj.GenerateGuid("");
                    string GuiId_XML_File3 = FunctionClassObj.GenerateFilename();
                    FunctionClassObj.SaveXmlFile(Agent_Mail_Body, MainObject.To, MainObject.CC, subject, MainObject.from, GuiId_XML_File3, DateTime.Now.ToString("yyyyMMdd"));
                    strSql = @"INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,sms_conversation,sms_status,email_message_id) values('" +
                            GuiId_XML_File3 + "',GETDATE(),'Agent Status Changed',@ticket,'" + dataset.Tables[1].Rows[0]["ticket_id"].ToString() + "','" + dataset.Tables[1].Rows[0]["phoneno"].ToString() + "','" + FunctionClassObj.StringToInt(String.IsNullOrEmpty(OutgoingMail) ? "0" : OutgoingMail) + @"','" + dataset.Tables[1].Rows[0]["email_id"].ToString() +
                            "', '" + dataset.Tables[1].Rows[0]["email"].ToString() + "','','',N'" + SqlText(Agent_Mail_Subject) + @"','" +
                            FunctionClassObj.StringToInt(MainObject.category_id) + "','" + FunctionClassObj.StringToInt(MainObject.Sub_Category_id) + "','" + FunctionClassObj.StringToInt(MainObject.status_id) + "','" + FunctionClassObj.StringToInt(MainObject.priority_id) + "','" + FunctionClassObj.StringToInt(MainObject.queue_id) + "','" + User_id + @"','" + email_status + @"',0,0,'" + SqlText(Agent_Sms_Text) + "','" + sms_status + @"','" + GUID3 + @"'); ";

                    FunctionClassObj.ExecuteScalarString(strSql, p);
                }
            }

            // Uploads are written to ~/Attachments/<ticket number>/<conversation id>/ under the
            // posted file name, creating the folder when needed. A file already there with the
            // same name is replaced. Each upload gets a Conversation_Attachements row whose
            // Conversation_Id is Status_type.
            if (!string.IsNullOrEmpty(Status_type) && HttpContext.Current.Request.Files.Count > 0)
            {
                HttpFileCollection uploadedFiles = HttpContext.Current.Request.Files;
                for (int i = 0; i < uploadedFiles.Count; i++)
                {
                    HttpPostedFile userPostedFile = uploadedFiles[i];
                    string strFileName = System.IO.Path.GetFileName(userPostedFile.FileName);
                    string strContentType = userPostedFile.ContentType;
                    string Dicition = "~/Attachments/" + FunctionClassObj.StringToInt(MainObject.ticket_unique_id) + "/" + Status_type + "/";
                    if (!Directory.Exists(Server.MapPath(Dicition)))
                    {
                        Directory.CreateDirectory(Server.MapPath(Dicition));
                    }
                    string strFilePath = Server.MapPath(Dicition) + System.IO.Path.GetFileName(userPostedFile.FileName);
                    userPostedFile.SaveAs(strFilePath);

                    string DicitionToSave = "~\\Attachments\\" + FunctionClassObj.StringToInt(MainObject.ticket_unique_id) + "\\" + Status_type + "\\" + System.IO.Path.GetFileName(userPostedFile.FileName);

                    strSql = "insert into Conversation_Attachements(Ticked_Id,Conversation_Id,Attachement_Name,Content_Type,Attachement_FilePath) values(@ticket," + Status_type + ",@name,@type,@path)";

                    FunctionClassObj.ExecuteCommand(strSql, new SqlParameter("@ticket", MainObject.ticket_unique_id), new SqlParameter("@name", strFileName),
                        new SqlParameter("@type", strContentType), new SqlParameter("@path", DicitionToSave));
                }
            }
            // The unread count is cleared on every save that gets this far, whichever branch ran.
            FunctionClassObj.ExecuteScalarString("DELETE FROM UnreadConversationCount WHERE ticket_unique_id=@ticket ", p);
            Response = "101";
            if (ReAssignQueue != "0")
            {
                FunctionClassObj.GenerateXMLFile_ManualAssign(MainObject.ticket_unique_id, MainObject.assigned_to, ReAssignQueue, MainObject.queue_id);
            }
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\"}";
        }
        catch (Exception ex)
        {
            Response = "404";
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }

        return result;
    }

    /// <summary>
    /// Records a reply as a NEW Reply conversation, updates the ticket's status and classification
    /// and stores the uploads against the new conversation. When the status changed, it also runs
    /// the same customer and agent notification flow as Update_ViewTicket, without a remark.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string SendReplyMail()
    {
        string strSql;
        string User_id;

        cls_SeachTicket MainObject;
        string OutgoingMail;
        string ClosingRemark;
        DataTable dt;
        string result;

        try
        {
            strSql = "";
            User_id = Context.Session["user_id"].ToString();
            // queueids is read only so that a session without it fails into the 404 reply.
            Context.Session["queueids"].ToString();

            MainObject = new cls_SeachTicket();

            MainObject.ticket_unique_id = HttpContext.Current.Request.Form["ticket_unique_id"].ToString();
            MainObject.To = HttpContext.Current.Request.Form["To"].ToString();
            MainObject.CC = HttpContext.Current.Request.Form["CC"].ToString();
            MainObject.Bcc = HttpContext.Current.Request.Form["Bcc"].ToString();
            MainObject.subject = HttpContext.Current.Request.Form["subject"].ToString();
            MainObject.uniqueid = HttpContext.Current.Request.Form["uniqueid"].ToString();
            MainObject.category_id = HttpContext.Current.Request.Form["category_id"].ToString();
            MainObject.Sub_Category_id = HttpContext.Current.Request.Form["Sub_Category_id"].ToString();
            MainObject.Text_Conversation = HttpContext.Current.Request.Form["Text_Conversation"].ToString();
            MainObject.email_acc = HttpContext.Current.Request.Form["email_acc"].ToString();
            MainObject.status_id = HttpContext.Current.Request.Form["status_id"].ToString();
            // The checks run in this order: ticket id (202), To, subject, status "0", then the
            // upload types.
            if (string.IsNullOrEmpty(MainObject.ticket_unique_id))
            {
                Response = "202";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }

            if (string.IsNullOrEmpty(MainObject.To))
            {
                Response = "to Mail is required";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }

            if (string.IsNullOrEmpty(MainObject.subject))
            {
                Response = "subject is required";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }
            if (MainObject.status_id == "0")
            {
                Response = "Status is required";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }
            if (!FunctionClassObj.IsUploadAllowed(HttpContext.Current.Request.Files))
            {
                Response = "Only File with " + ConfigurationManager.AppSettings["uploadfiletype"].ToString() + " are allowd.";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" }";
            }
            // phone_no is not read from the form here, so @phone is bound to an empty string.
            SqlParameter[] p = { new SqlParameter("@ticket", MainObject.ticket_unique_id), new SqlParameter("@status", MainObject.status_id), new SqlParameter("@category", MainObject.category_id),
                new SqlParameter("@subcategory", MainObject.Sub_Category_id), new SqlParameter("@uniqueid", MainObject.uniqueid.Trim()), new SqlParameter("@account", MainObject.email_acc),
                new SqlParameter("@to", MainObject.To), new SqlParameter("@phone", MainObject.phone_no ?? "") };

            OutgoingMail = "";
            ClosingRemark = "";
            dt = FunctionClassObj.GetData("select c.send_account_id,a.Closing_Mail from ticket_master tm WITH(NOLOCK) join queue_master a on a.queue_id=tm.queue_id join queue_account_master c WITH(NOLOCK) on c.queue_id=a.queue_id join emailaccount_master incom on incom.emailaccount_id=c.default_account_id and incom.email_id=tm.Incoming_Mail_id where ticket_unique_id=@ticket", p);
            if (dt.Rows.Count > 0)
            {
                OutgoingMail = dt.Rows[0]["send_account_id"].ToString();
                ClosingRemark = dt.Rows[0]["Closing_Mail"].ToString();
            }
            else
            {
                Response = "Send Email Account not found";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }

            string status_changed;
            // status_changed is read before the update: 1 when the requested status differs from
            // the ticket's current one, otherwise 0.
            status_changed = FunctionClassObj.ExecuteScalarString("select case when status_id=@status then 0 else 1 end from ticket_master with(nolock) WHERE ticket_unique_id=@ticket;", p);

            string GUID = FunctionClassObj.GenerateGuid("");
            string GuiId_XML_File = FunctionClassObj.GenerateFilename();
            // The reply body is written to its XML file first, under the name that the
            // conversation row will carry.
            FunctionClassObj.SaveXmlFile(MainObject.Text_Conversation, MainObject.To, MainObject.CC, MainObject.subject, MainObject.from, GuiId_XML_File, DateTime.Now.ToString("yyyyMMdd"));
            // The update copies ticket_id into @ticket_id through the SET @variable = column form
            // and marks the ticket as replied and assigned. The insert takes its from address from
            // the queue's default account matching Incoming_Mail_id, and takes status, priority
            // and queue from the ticket as just updated. The batch returns con_id and ticket_id
            // for the upload paths.
            strSql = "set nocount on; DECLARE @Conversation_Id int=0,@ticket_id varchar(40)=''; SET NOCOUNT ON; update Ticket_Master set @ticket_id=ticket_id,STATUS_ID=@status,unique_id=@uniqueid,category_id=@category,subcategory_id=@subcategory,last_updated_by='" + User_id + "',ISRepliedMail = 1,isassigned=1 ";
            strSql = strSql + ",last_updated_on=GETDATE() WHERE ticket_unique_id = @ticket ";

            strSql = strSql + @"INSERT INTO conversation_master (xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,email_message_id) SELECT '" + GuiId_XML_File + @"',GETDATE(),'Reply',@ticket,ticket_id,Phone_no,@account,em.Email_id,@to,'" + MainObject.CC.Trim().Replace("'", "''") + @"', '" + MainObject.Bcc.Trim().Replace("'", "''") + @"',N'" + MainObject.subject.Trim().Replace("'", "''") + @"','" +
                    FunctionClassObj.StringToInt(MainObject.category_id) + @"','" + FunctionClassObj.StringToInt(MainObject.Sub_Category_id) + @"',status_id,priority_id,TICKET_MASTER.queue_id,'" + User_id + @"','NEW',0,0,'" + GUID + @"' " +
                    @" FROM TICKET_MASTER with(nolock)  JOIN queue_account_master QM ON TICKET_MASTER.queue_id=qm.queue_id JOIN emailaccount_master em ON EM.emailaccount_id=qm.default_account_id and em.email_id=TICKET_MASTER.Incoming_Mail_id " +
                           @" WHERE ticket_unique_id = @ticket; set @Conversation_Id=SCOPE_IDENTITY(); select @Conversation_Id con_id,@ticket_id ticket_id;" +
                           @" EXEC DBO.USP_INS_TICKET_LOG @ticket,'" + User_id + @"',@status,'Reply Mail' ";

            DataTable dt1 = FunctionClassObj.GetData(strSql, p);

            if (HttpContext.Current.Request.Files.Count > 0)
            {
                HttpFileCollection uploadedFiles = HttpContext.Current.Request.Files;
                for (int i = 0; i < uploadedFiles.Count; i++)
                {
                    HttpPostedFile userPostedFile = uploadedFiles[i];
                    string strFileName = System.IO.Path.GetFileName(userPostedFile.FileName);
                    string strContentType = userPostedFile.ContentType;

                    // The folder uses the part of ticket_id before the first hyphen, with [ and
                    // then # trimmed from both ends. For example, "[#1234-AB]" becomes "[#1234",
                    // then "#1234", then "1234", and the files go to ~/Attachments/1234/<con_id>/.
                    string Dicition = "~/Attachments/" + dt1.Rows[0]["ticket_id"].ToString().Split(new char[] { '-' })[0].Trim(new Char[] { '[' }).Trim(new Char[] { '#' }) + "/" + dt1.Rows[0]["con_id"].ToString() + "/";
                    if (!Directory.Exists(Server.MapPath(Dicition)))
                    {
                        Directory.CreateDirectory(Server.MapPath(Dicition));
                    }
                    string strFilePath = Server.MapPath(Dicition) + System.IO.Path.GetFileName(userPostedFile.FileName);
                    userPostedFile.SaveAs(strFilePath);

                    string DicitionToSave = "~\\Attachments\\" + dt1.Rows[0]["ticket_id"].ToString().Split(new char[] { '-' })[0].Trim(new Char[] { '[' }).Trim(new Char[] { '#' }) + "\\" + dt1.Rows[0]["con_id"].ToString() + "\\" + System.IO.Path.GetFileName(userPostedFile.FileName);

                    // Here Ticked_Id receives the ticket_id text from the batch, whereas
                    // Update_ViewTicket stores ticket_unique_id in that column.
                    strSql = "insert into Conversation_Attachements(Ticked_Id,Conversation_Id,Attachement_Name,Content_Type,Attachement_FilePath) values('" + dt1.Rows[0]["ticket_id"].ToString() + "'," + dt1.Rows[0]["con_id"].ToString() + ",@name,@type,@path)";

                    FunctionClassObj.ExecuteCommand(strSql, new SqlParameter("@name", strFileName), new SqlParameter("@type", strContentType), new SqlParameter("@path", DicitionToSave));
                }
            }


            // Notifications are sent only after a status change. The steps match
            // Update_ViewTicket, except that the remark is empty, the assignee join is a left join
            // and the mailbox address is used as the XML sender.
            if (status_changed == "1")
            {
                string EmailFolder = ConfigurationManager.AppSettings["EmailFolder"].ToString();
                StringBuilder BodyCon = new StringBuilder();
                dataset = FunctionClassObj.GetDataSet("SELECT  email_message_id,convert(varchar(20), conversation_date, 100)conversation_date,CONVERT(varchar(10),conversation_date,112)date, [From],[to],[cc],[bcc],[subject] FROM conversation_master WITH(NOLOCK) WHERE ticket_unique_id = @ticket AND conversation_type not in('Details Updated','Auto Reply Email')  ORDER BY conversation_id DESC " +
                                                      "SELECT Top 1 a.priority_id,customer_name,d.queue_id,[From],[to],[cc],[bcc],[subject],ticket_id,phone_no,b.name,b.email,b.phoneno,b.signature,a.Incoming_Mail_id email_id,a.Happy_Code,d.IsHappyCode FROM TICKET_MASTER a WITH(NOLOCK) left JOIN USer_Master b WITH(NOLOCK) ON a.assigned_to=b.user_id  JOIN queue_master d WITH(NOLOCK) ON a.queue_id=d.queue_id WHERE ticket_unique_id = @ticket ", p);

                // queue_id and priority_id are not posted with a reply, so they are filled from
                // the ticket before they feed the template and the inserts.
                MainObject.queue_id = dataset.Tables[1].Rows[0]["queue_id"].ToString();
                MainObject.priority_id = dataset.Tables[1].Rows[0]["priority_id"].ToString();
                for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
                {
                    Chilkat.Email email = new Chilkat.Email();
                    email.LoadXml(EmailFolder + "//" + dataset.Tables[0].Rows[i]["date"].ToString() + "//" + dataset.Tables[0].Rows[i]["email_message_id"].ToString().Replace("<", "").Replace(">", "") + ".xml");
                    BodyCon.Append("<br/><span style='font-size:13px;font-family:tahoma;'> -----------------------------Original Message-------------------------------</span></br>");
                    BodyCon.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>Subject : " + dataset.Tables[0].Rows[i]["subject"].ToString() + "</span></br>");
                    BodyCon.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>Date : " + dataset.Tables[0].Rows[i]["conversation_date"].ToString() + "</span></br>");
                    BodyCon.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>From : " + dataset.Tables[0].Rows[i]["From"].ToString() + "</span></br>");
                    BodyCon.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>To: " + dataset.Tables[0].Rows[i]["To"].ToString() + "</span></br>");
                    BodyCon.Append(dataset.Tables[0].Rows[i]["cc"].ToString() == "" ? "" : "<span style='font-size:13px;font-family:tahoma;font-weight:bold'>CC : " + dataset.Tables[0].Rows[i]["cc"].ToString() + "</span></br>");
                    BodyCon.Append(dataset.Tables[0].Rows[i]["bcc"].ToString() == "" ? "" : "<span style='font-size:13px;font-family:tahoma;font-weight:bold'>BCC : " + dataset.Tables[0].Rows[i]["bcc"].ToString() + "</span></br>");
                    BodyCon.Append("<Div style='font-size:13px;font-family:tahoma'>" + email.Body + "</Div></br>");
                }
                var Status = FunctionClassObj.ExecuteScalarString("SELECT TOP 1 Status FROM status_master WITH(NOLOCK) WHERE status_id=@status", p);
                var tupleClose = FunctionClassObj.GetTemplateAndReplaceContent(MainObject.queue_id, Status, dataset.Tables[1].Rows[0]["ticket_id"].ToString().Replace("'", "''"), dataset.Tables[1].Rows[0]["phone_no"].ToString(), "", "", BodyCon.ToString(), dataset.Tables[0].Rows[dataset.Tables[0].Rows.Count - 1]["subject"].ToString(), dataset.Tables[1].Rows[0]["name"].ToString(), dataset.Tables[1].Rows[0]["signature"].ToString(), "", dataset.Tables[1].Rows[0]["customer_name"].ToString(), dataset.Tables[1].Rows[0]["From"].ToString(), dataset.Tables[1].Rows[0]["to"].ToString(), dataset.Tables[1].Rows[0]["cc"].ToString(), dataset.Tables[1].Rows[0]["Happy_Code"].ToString(), dataset.Tables[1].Rows[0]["email_id"].ToString(), "", "");
                string subject = tupleClose.Item1;
                string Customer_Mail_Body = tupleClose.Item2;
                string Customer_Sms_Text = tupleClose.Item3;
                string Agent_Mail_Subject = tupleClose.Item4;
                string Agent_Mail_Body = tupleClose.Item5;
                string Agent_Sms_Text = tupleClose.Item6;

                ClosingRemark = Status.ToLower() == "closed" ? ClosingRemark : "";
                string email_status = "none";
                string sms_status = "none";
                if (!string.IsNullOrEmpty(Customer_Mail_Body))
                {
                    email_status = "NEW";
                }
                if (!string.IsNullOrEmpty(Customer_Sms_Text))
                {
                    sms_status = "NEW";
                }
                if (!string.IsNullOrEmpty(Customer_Mail_Body))
                {
                    string GUID1 = FunctionClassObj.GenerateGuid("");
                    string GuiId_XML_File1 = FunctionClassObj.GenerateFilename();
                    string to = dataset.Tables[1].Rows[0]["From"].ToString().Replace("," + dataset.Tables[1].Rows[0]["email_id"].ToString(), "").Replace(dataset.Tables[1].Rows[0]["email_id"].ToString() + ",", "").Replace(dataset.Tables[1].Rows[0]["email_id"].ToString(), "").Trim(new Char[] { ',' });
                    string cc = dataset.Tables[1].Rows[0]["to"].ToString().Replace("," + dataset.Tables[1].Rows[0]["email_id"].ToString(), "").Replace(dataset.Tables[1].Rows[0]["email_id"].ToString() + ",", "").Replace(dataset.Tables[1].Rows[0]["email_id"].ToString(), "").Trim(new Char[] { ',' });
                    FunctionClassObj.SaveXmlFile(Customer_Mail_Body, MainObject.To, MainObject.CC, subject, dataset.Tables[1].Rows[0]["email_id"].ToString(), GuiId_XML_File1, DateTime.Now.ToString("yyyyMMdd"));

                    strSql = @"INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,sms_conversation,sms_status,email_message_id) values('" +
                            GuiId_XML_File1 + "',GETDATE(),'Status Changed',@ticket,'" + dataset.Tables[1].Rows[0]["ticket_id"].ToString() + "',@phone,'" + FunctionClassObj.StringToInt(String.IsNullOrEmpty(OutgoingMail) ? "0" : OutgoingMail) + "','" + dataset.Tables[1].Rows[0]["email_id"].ToString() +
                            "', '" + to + (String.IsNullOrEmpty(cc) ? "" : ("," + cc)) + "','" + dataset.Tables[1].Rows[0]["cc"].ToString() + "','" + ClosingRemark + @"',N'" + SqlText(subject) + @"','" +
                            FunctionClassObj.StringToInt(MainObject.category_id) + "','" + FunctionClassObj.StringToInt(MainObject.Sub_Category_id) + "','" + FunctionClassObj.StringToInt(MainObject.status_id) + "','" + FunctionClassObj.StringToInt(MainObject.priority_id) + "','" + FunctionClassObj.StringToInt(MainObject.queue_id) + @"','" + User_id + @"','" + email_status + @"',0,0,'" + SqlText(Customer_Sms_Text) + "','" + sms_status + @"','" + GUID1 + @"'); select SCOPE_IDENTITY();";
                    strSql = strSql + " EXEC DBO.USP_INS_TICKET_LOG @ticket,'" + User_id + "',@status,'Status change' ";

                    Status = FunctionClassObj.ExecuteScalarString(strSql, p);
                }
                email_status = "none";
                sms_status = "none";
                if (!string.IsNullOrEmpty(Agent_Mail_Body))
                {
                    email_status = "NEW";
                }
                if (!string.IsNullOrEmpty(Agent_Sms_Text))
                {
                    sms_status = "NEW";
                }
                if (!string.IsNullOrEmpty(Agent_Mail_Body) && !string.IsNullOrEmpty(dataset.Tables[1].Rows[0]["email"].ToString()))
                {
                    string GUID2 = FunctionClassObj.GenerateGuid("");
                    string GuiId_XML_File2 = FunctionClassObj.GenerateFilename();
                    FunctionClassObj.SaveXmlFile(Agent_Mail_Body, MainObject.To, MainObject.CC, subject, dataset.Tables[1].Rows[0]["email_id"].ToString(), GuiId_XML_File2, DateTime.Now.ToString("yyyyMMdd"));
                    strSql = @"INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,sms_conversation,sms_status,email_message_id) values('" +
                            GuiId_XML_File2 + "',GETDATE(),'Agent Status Changed',@ticket,'" + dataset.Tables[1].Rows[0]["ticket_id"].ToString() + "','" + dataset.Tables[1].Rows[0]["phoneno"].ToString() + "','" + FunctionClassObj.StringToInt(String.IsNullOrEmpty(OutgoingMail) ? "0" : OutgoingMail) + @"','" + dataset.Tables[1].Rows[0]["email_id"].ToString() +
                            "', '" + dataset.Tables[1].Rows[0]["email"].ToString() + "','','',N'" + SqlText(Agent_Mail_Subject) + @"','" +
                            FunctionClassObj.StringToInt(MainObject.category_id) + "','" + FunctionClassObj.StringToInt(MainObject.Sub_Category_id) + "','" + FunctionClassObj.StringToInt(MainObject.status_id) + "','" + FunctionClassObj.StringToInt(MainObject.priority_id) + "','" + FunctionClassObj.StringToInt(MainObject.queue_id) + "','" + User_id + @"','" + email_status + @"',0,0,'" + SqlText(Agent_Sms_Text) + "','" + sms_status + @"','" + GUID2 + @"'); ";

                    FunctionClassObj.ExecuteScalarString(strSql, p);
                }
            }
            FunctionClassObj.ExecuteScalarString("DELETE FROM UnreadConversationCount WHERE ticket_unique_id=@ticket ", p);
            Response = "101";
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\"}";
        }
        catch (Exception ex)
        {
            Response = "404";
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }

        return result;
    }

    /// <summary>
    /// Returns the header of the message to reply to or forward, gated by the Forward action right.
    /// It uses the conversation named by conversation_id, or else the ticket's earliest
    /// conversation that has both from and to.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string GetReplyForwardMail(string formData)
    {
        string strSql;

        try
        {
            strSql = "";

            if (!(FunctionClassObj.ActionRights("Action_Right", "Forward", "")))
            {
                return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }";
            }
            // Both session reads only make a missing key throw into the 404 reply.
            Context.Session["user_id"].ToString();
            Context.Session["queueids"].ToString();

            cls_SeachTicket MainObject = JsonConvert.DeserializeObject<cls_SeachTicket>(formData);

            // Email_Acc first takes a queue mapping whose send account is the conversation's
            // account. Failing that, it takes the send account of a mapping whose default account
            // is that account, and finally the conversation's own account_id.
            strSql = " SELECT TOP 1 B.ticket_id,B.cc,b.[TO],B.bcc,b.[subject],b.[from],a.unique_id,convert(varchar(20), conversation_date, 100)conversation_date,EM.outgoing_user_name EMAIL_ID  ,coalesce((select top 1 send_account_id from queue_account_master WITH(NOLOCK) where send_account_id=b.account_id and queue_id=b.queue_id),coalesce((select top 1 send_account_id " +
                     @" from queue_account_master WITH(NOLOCK) where default_account_id = b.account_id and queue_id = b.queue_id),b.account_id )) Email_Acc from ticket_master A WITH(NOLOCK) JOIN conversation_master B WITH(NOLOCK) ON A.ticket_unique_id=B.ticket_unique_id JOIN  emailaccount_master em ON EM.emailaccount_id=b.account_id ";

            // With neither conversation_id nor ticket_unique_id supplied, no WHERE clause is added
            // and TOP 1 takes any joined row.
            if (!string.IsNullOrEmpty(MainObject.conversation_id))
            {
                strSql = strSql + @" WHERE B.conversation_id=@conversation_id ";

            }
            else if (!string.IsNullOrEmpty(MainObject.ticket_unique_id))
            {

                strSql = strSql + @" WHERE A.ticket_unique_id=@ticket_unique_id and b.[from] is not null and b.[to] is not null ORDER BY conversation_id ";
            }



            dataset = FunctionClassObj.GetDataSet(strSql, new SqlParameter("@conversation_id", MainObject.conversation_id ?? ""), new SqlParameter("@ticket_unique_id", MainObject.ticket_unique_id ?? ""));
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\",\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    /// <summary>
    /// Looks up the address of one email account by account_id. An empty id gives 202.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string GetReplyForwardEmailAccount(string formData)
    {
        string strSql;

        try
        {
            strSql = "";


            // These reads only make a session without either key fail into the 404 reply.
            Context.Session["user_id"].ToString();
            Context.Session["queueids"].ToString();

            cls_SeachTicket MainObject = JsonConvert.DeserializeObject<cls_SeachTicket>(formData);
            if (string.IsNullOrEmpty(MainObject.account_id))
            {
                Response = "202";
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
            }
            strSql = @"select email_id from emailaccount_master WITH(NOLOCK) where emailaccount_id='" + MainObject.account_id + "'";

            dataset = FunctionClassObj.GetDataSet(strSql);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\",\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    /// <summary>
    /// Records a forward as a NEW Forward conversation that carries copies of every attachment
    /// already on the ticket plus the new uploads. The ticket's status is kept; only its unique id
    /// and categories change.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string SendForwardMail()
    {
        string strSql;

        string User_id;

        cls_SeachTicket MainObject;
        string result;

        try
        {
            strSql = "";
            User_id = Context.Session["user_id"].ToString();
            Context.Session["queueids"].ToString();

            MainObject = new cls_SeachTicket();

            MainObject.ticket_unique_id = HttpContext.Current.Request.Form["ticket_unique_id"].ToString();
            MainObject.To = HttpContext.Current.Request.Form["To"].ToString();
            MainObject.CC = HttpContext.Current.Request.Form["CC"].ToString();
            MainObject.Bcc = HttpContext.Current.Request.Form["Bcc"].ToString();
            MainObject.subject = HttpContext.Current.Request.Form["subject"].ToString();
            MainObject.uniqueid = HttpContext.Current.Request.Form["uniqueid"].ToString();
            MainObject.category_id = HttpContext.Current.Request.Form["category_id"].ToString();
            MainObject.Sub_Category_id = HttpContext.Current.Request.Form["Sub_Category_id"].ToString();
            MainObject.Text_Conversation = HttpContext.Current.Request.Form["Text_Conversation"].ToString();
            MainObject.email_acc = HttpContext.Current.Request.Form["email_acc"].ToString();


            // The checks run in this order: ticket id (202), To, subject, then the uploads. There
            // is no status check, and the extension and size checks below stand in for
            // IsUploadAllowed.
            if (string.IsNullOrEmpty(MainObject.ticket_unique_id))
            {
                Response = "202";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }

            if (string.IsNullOrEmpty(MainObject.To))
            {
                Response = "to Mail is required";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }

            if (string.IsNullOrEmpty(MainObject.subject))
            {
                Response = "subject is required";
                result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
                return result;
            }

            if (HttpContext.Current.Request.Files.Count > 0)
            {
                HttpFileCollection uploadedFiles = HttpContext.Current.Request.Files;
                int totalSize = 0;
                for (int i = 0; i < uploadedFiles.Count; i++)
                {
                    HttpPostedFile userPostedFile = uploadedFiles[i];
                    string strFileName = System.IO.Path.GetFileName(userPostedFile.FileName);
                    string strFileType = System.IO.Path.GetExtension(strFileName);
                    string strContentType = userPostedFile.ContentType;

                    int strFileSize = userPostedFile.ContentLength;
                    totalSize = totalSize + strFileSize;
                    // Each extension is checked with Contains against the configured
                    // uploadfiletype text, so it passes when it appears anywhere in that text. A
                    // file without an extension gives an empty string, which Contains always
                    // accepts.
                    if (!(ConfigurationManager.AppSettings["uploadfiletype"].ToString().Contains(strFileType)))
                    {
                        Response = "Only File with " + ConfigurationManager.AppSettings["uploadfiletype"].ToString() + " are allowd.";
                        result = "{\"Status\":true , \"Message\":\"" + Response + "\" }";
                        return result;
                    }

                }
                // The summed ContentLength of all uploads must not exceed 31242240 bytes. Both
                // checks finish before anything is written.
                if (totalSize > 31242240)
                {
                    Response = "Filesize of attachement is too large. Maximum attachment size permitted is 30 MB" ;
                    result = "{\"Status\":true , \"Message\":\"" + Response + "\"}";
                    return result;
                }
            }

            string GUID = FunctionClassObj.GenerateGuid("");
            string GuiId_XML_File = FunctionClassObj.GenerateFilename();
            // The forward body XML is written before the database batch, under the name the
            // Forward row will carry.
            FunctionClassObj.SaveXmlFile(MainObject.Text_Conversation, MainObject.To, MainObject.CC, MainObject.subject, MainObject.from, GuiId_XML_File, DateTime.Now.ToString("yyyyMMdd"));

            // @STATUS_ID keeps the current status for the log entry. The INSERT ... SELECT copies
            // each distinct attachment row of the ticket's conversations to the new conversation
            // before the new uploads are added, so the fresh files are not copied twice.
            strSql = @" DECLARE @Conversation_Id int=0,@STATUS_ID INT=0,@ticket_id varchar(40)=''; SET NOCOUNT ON; update Ticket_Master set @ticket_id=ticket_id,@STATUS_ID=STATUS_ID,unique_id=@uniqueid,category_id=@category,subcategory_id=@subcategory,last_updated_by='" + User_id
                    + "',ISForwardMail = 1,isassigned=1 ";
            strSql = strSql + ",last_updated_on=GETDATE() WHERE ticket_unique_id = @ticket ";
            strSql = strSql + @"INSERT INTO conversation_master (xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,email_message_id) SELECT '" + GuiId_XML_File + @"',GETDATE(),'Forward'," +
                    @"@ticket,ticket_id,Phone_no,@account,em.Email_id,@to,'" + MainObject.CC.Trim().Replace("'", "''") + @"', '" + MainObject.Bcc.Trim().Replace("'", "''") + @"',N'" + MainObject.subject.Trim().Replace("'", "''") +
                           @"','" + FunctionClassObj.StringToInt(MainObject.category_id) + @"','" + FunctionClassObj.StringToInt(MainObject.Sub_Category_id) + @"',status_id,priority_id,TICKET_MASTER.queue_id,'" + User_id + @"','NEW',0,0,'" + GUID + @"' " +
                           @" FROM TICKET_MASTER WITH(NOLOCK)  JOIN queue_account_master QM WITH(NOLOCK) ON TICKET_MASTER.queue_id = qm.queue_id JOIN emailaccount_master em ON EM.emailaccount_id = qm.default_account_id and em.email_id=TICKET_MASTER.Incoming_Mail_id WHERE ticket_unique_id = @ticket; set @Conversation_Id=SCOPE_IDENTITY(); select  @Conversation_Id con_id,@ticket_id ticket_id;" +
                           "INSERT INTO Conversation_Attachements(Conversation_Id,Ticked_Id,Attachement_Name,Content_Type,Attachement_FilePath) select distinct @Conversation_Id,b.ticket_unique_id,Attachement_Name,Content_Type,Attachement_FilePath from Conversation_Attachements a WITH(NOLOCK) join conversation_master b on a.conversation_id=b.conversation_id where b.ticket_unique_id=@ticket; EXEC DBO.USP_INS_TICKET_LOG @ticket,'" + User_id + "'," +
                           "@STATUS_ID,'Forward Mail' ";

            // No status parameter is bound here, because this batch never sets STATUS_ID.
            DataTable dt = FunctionClassObj.GetData(strSql, new SqlParameter("@ticket", MainObject.ticket_unique_id), new SqlParameter("@uniqueid", MainObject.uniqueid.Trim()),
                new SqlParameter("@category", MainObject.category_id), new SqlParameter("@subcategory", MainObject.Sub_Category_id), new SqlParameter("@account", MainObject.email_acc), new SqlParameter("@to", MainObject.To));
            if (HttpContext.Current.Request.Files.Count > 0)
            {
                HttpFileCollection uploadedFiles = HttpContext.Current.Request.Files;
                for (int i = 0; i < uploadedFiles.Count; i++)
                {
                    HttpPostedFile userPostedFile = uploadedFiles[i];
                    string strFileName = System.IO.Path.GetFileName(userPostedFile.FileName);
                    string strContentType = userPostedFile.ContentType;

                    // New uploads go to ~/Attachments/<ticket number>/<con_id>/, using the same
                    // ticket_id trimming as SendReplyMail.
                    string Dicition = "~/Attachments/" + dt.Rows[0]["ticket_id"].ToString().Split(new char[] { '-' })[0].Trim(new Char[] { '[' }).Trim(new Char[] { '#' }) + "/" + dt.Rows[0]["con_id"].ToString() + "/";
                    if (!Directory.Exists(Server.MapPath(Dicition)))
                    {
                        Directory.CreateDirectory(Server.MapPath(Dicition));
                    }
                    string strFilePath = Server.MapPath(Dicition) + System.IO.Path.GetFileName(userPostedFile.FileName);

                    userPostedFile.SaveAs(strFilePath);

                    string DicitionToSave = "~\\Attachments\\" + dt.Rows[0]["ticket_id"].ToString().Split(new char[] { '-' })[0].Trim(new Char[] { '[' }).Trim(new Char[] { '#' }) + "\\" + dt.Rows[0]["con_id"].ToString() + "\\" + System.IO.Path.GetFileName(userPostedFile.FileName);

                    strSql = "insert into Conversation_Attachements(Ticked_Id,Conversation_Id,Attachement_Name,Content_Type,Attachement_FilePath) values('" + dt.Rows[0]["ticket_id"].ToString() + "'," +
                            dt.Rows[0]["con_id"].ToString() + ",@name,@type,@path)";

                    FunctionClassObj.ExecuteCommand(strSql, new SqlParameter("@name", strFileName), new SqlParameter("@type", strContentType), new SqlParameter("@path", DicitionToSave));
                }
            }

            Response = "101";
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\"}";
        }
        catch (Exception ex)
        {
            Response = "404";
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }

        return result;
    }

    /// <summary>
    /// Carries both the JSON formData of the search, assign and view calls and the posted fields of
    /// the update, reply and forward calls; each method fills only the members it uses. When
    /// Json.NET reads formData, absent members keep their defaults: null strings, 0 for PageIndex
    /// and PageSize, false for Unassign, and DateTime.MinValue for the dates.
    /// </summary>
    private class cls_SeachTicket
    {
        public string ticketid { get; set; }
        public string email_acc { get; set; }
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
        public DateTime fromdate { get; set; }
        public DateTime todate { get; set; }
        /// <summary>
        /// In SearchRecords, a negative value skips the type filter and 0 is treated as page 1.
        /// </summary>
        public int PageIndex { get; set; }
        public string account_id { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// Parsed with StringToInt for the database, but passed unparsed to
        /// GenerateXMLFile_ManualAssign.
        /// </summary>
        public string AssignUser { get; set; }
        public string Sub_Category_id { get; set; }
        public string Url { get; set; }
        public string remarks { get; set; }

        public string Flag { get; set; }
        public string Other { get; set; }

        public string ticket_unique_id { get; set; }

        public string CC { get; set; }

        public string Bcc { get; set; }
        public string To { get; set; }
        public string Text_Conversation { get; set; }
        /// <summary>
        /// Any non-empty value selects the export procedure in SearchRecords.
        /// </summary>
        public string ExportToExcel { get; set; }
        /// <summary>
        /// Must be exactly 4 characters when a ticket is closed in a queue with IsHappyCode set.
        /// </summary>
        public string HappyCode { get; set; }
        public bool Unassign { get; set; }
        public string conversation_id { get; set; }
    }

    /// <summary>
    /// Carries the one queue_id that QueueChangeBindAllDropDown reads.
    /// </summary>
    private class cls_QueueChangeBindAllDropDown
    {
        public string queue_id { get; set; }
    }


    /// <summary>
    /// Assigns an unassigned ticket to the caller. A ticket whose assigned_to reads as anything but
    /// "0" gets the 202 reply and no change.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string SelfAssign(string formData)
    {
        string strSql;

        string user_id;
        string queueids;

        cls_SeachTicket MainObject;

        string AssignedTo;
        string queue_id;
        string result;

        try
        {
            strSql = "";

            user_id = Context.Session["user_id"].ToString();
            queueids = Context.Session["queueids"].ToString();

            MainObject = JsonConvert.DeserializeObject<cls_SeachTicket>(formData);

            AssignedTo = "";
            queue_id = "";

            var ticket = new SqlParameter("@ticket_unique_id", MainObject.ticket_unique_id);
            // isnull maps a null assigned_to to '0', and a stored 0 also reads "0", so both count
            // as free.
            AssignedTo = FunctionClassObj.ExecuteScalarString("select isnull(assigned_to,'0')assigned_to from ticket_master WITH(NOLOCK) where ticket_unique_id=@ticket_unique_id", ticket);

            if (AssignedTo != "0")
            {
                Response = "202";
            }
            else
            {
                // This branch runs only when AssignedTo is "0", so the log records LastAssigned 0
                // and the decrement targets user_id 0. The caller's Ticket_Assigned rises by one.
                // The batch ends by returning the ticket's queue, which is passed with "self" to
                // GenerateXMLFile_ManualAssign.
                strSql = @"Update Ticket_Master set isassigned=1,assigned_to='" + Convert.ToString(Context.Session["user_id"]) + @"',assigned_by='" + Convert.ToString(Context.Session["user_id"]) + @"',assigned_on=GetDate() where ticket_unique_id=@ticket_unique_id; insert into AssignLogs(TicketId,AssignedBy,AssignedTo,LastAssigned,AssignedOn) values(@ticket_unique_id," + Convert.ToString(Context.Session["user_id"]) + @"," + Convert.ToString(Context.Session["user_id"]) + "," + AssignedTo + @",Getdate());
                         Update user_master set Ticket_Assigned=Ticket_Assigned + 1 where user_id=" + Convert.ToString(Context.Session["user_id"]) + @"; Update user_master set Ticket_Assigned=Ticket_Assigned - 1 where user_id=" + AssignedTo + @"; SELECT TOP 1 Queue_id FROM Ticket_Master WITH(NOLOCK) WHERE ticket_unique_id=@ticket_unique_id ";
                queue_id = FunctionClassObj.ExecuteScalarString(strSql, ticket);
                Response = "101";
                MainObject.AssignUser = user_id;
                FunctionClassObj.GenerateXMLFile_ManualAssign(MainObject.ticket_unique_id, MainObject.AssignUser, "self", queue_id);
            }
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\"}";
        }
        catch (Exception ex)
        {
            Response = "404";
            result = "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
        return result;
    }

    /// <summary>
    /// Loads the lists for a queue picked on the form, in this table order: assignable users, the
    /// queue's email accounts, its categories, its statuses other than Reopen, and its isplaintext
    /// flag with the default account. The user list starts with a Self row. It then holds
    /// view-right holders of the queue whose latest userlogin_log row (highest ID) has no Logout.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string QueueChangeBindAllDropDown(string formData)
    {
        try
        {
            string user_id = Context.Session["user_id"].ToString();
            cls_QueueChangeBindAllDropDown MainObject = JsonConvert.DeserializeObject<cls_QueueChangeBindAllDropDown>(formData);
            string strSql = "";
            // queue_id passes through StringToInt before it is pasted into the text, so a
            // non-numeric value arrives as whatever StringToInt returns.
            strSql = @"SET NOCOUNT ON; select user_id,MAX(ID)ID INTO #TEMP FROM userlogin_log WITH(NOLOCK) GROUP BY user_id
                        select '" + user_id + @"' USER_ID,'Self' name union all select queuerights_master.USER_ID,user_master.user_name name from queuerights_master join user_master on queuerights_master.user_id = user_master.user_id   JOIN #TEMP A on a.user_id=user_master.user_id JOIN userlogin_log B ON A.ID=B.ID "
                                + " where B.Logout IS NULL AND  queue_id = " + FunctionClassObj.StringToInt(MainObject.queue_id) + @" and queue_view = 1  and user_master.user_id!=" + user_id + @" ;
                        select emailaccount_id, email_id name  from emailaccount_master join queue_emailaccount on emailaccount_master.emailaccount_id = queue_emailaccount.account_id "
                                + " where queue_id = " + FunctionClassObj.StringToInt(MainObject.queue_id) + @"; 
                        Declare @ct varchar(50) select @ct = category from queue_master where queue_id=" + FunctionClassObj.StringToInt(MainObject.queue_id) + @";
                        select category_id,name from Category_Master where category_id in(SELECT CAST(Item AS INTEGER) FROM dbo.SplitStringByComma(@ct, ','))  order by 2;
                        Declare @st varchar(50) select @st = status from queue_master where queue_id=" + FunctionClassObj.StringToInt(MainObject.queue_id) + @";
                        select status_id,status name from status_master where status not in('Reopen') and status_id in(SELECT CAST(Item AS INTEGER) FROM dbo.SplitStringByComma(@st, ',')) order by order_no;
                         select isplaintext,qam.default_account_id from queue_master qm join queue_account_master qam on qm.queue_id=qam.queue_id where qam.queue_id = " + FunctionClassObj.StringToInt(MainObject.queue_id) + @";";
            dataset = FunctionClassObj.GetDataSet(strSql);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception ex)
        {
            Response = "404";
            // This catch reports ex.Message directly rather than through Error_Message.
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + ex.Message + "\"}";
        }
    }

    /// <summary>
    /// Returns one stored message body as a JSON string for display. It reads the XML file named by
    /// Email_XML_Path, takes the date folder from ConversationDate and masks a number derived from
    /// code.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string ViewTicket_XmlPath(string formData)
    {
        cls_XMLPath MainObject;

        try
        {
            string user_id = Context.Session["user_id"].ToString();
            MainObject = JsonConvert.DeserializeObject<cls_XMLPath>(formData);
            // code is divided by 8 with integer division; for example, 9872 gives 1234. Every
            // occurrence of the result in the body is then replaced by ####. A non-numeric code
            // throws and yields 404.
            string code = (Convert.ToInt32(MainObject.code) / 8).ToString();
            MainObject.code = code;

            Chilkat.Email email = new Chilkat.Email();
            // The mail stays inside the mail folder: its day is digits and its name has no folder part.
            string day = MainObject.ConversationDate.Replace("-", "").Substring(0, 8);
            string name = MainObject.Email_XML_Path.Replace("<", "").Replace(">", "");
            name = name.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            // ConversationDate needs at least 8 characters once its dashes are removed, or
            // Substring throws. A value starting yyyy-MM-dd gives the yyyyMMdd folder. When those
            // 8 characters are not all digits, the day part is empty and the path holds a doubled
            // backslash.
            string Path = ConfigurationManager.AppSettings["EmailFolder"].ToString() + "\\" + (day.All(char.IsDigit) ? day : "") + "\\" + name + ".xml";
            // When LoadXml returns false, a second attempt looks for the file directly under
            // EmailFolder.
            if (email.LoadXml(Path))
            {
                Response = "101";
                // The body is flattened for the JSON string. Quotes, backslashes, tabs and line
                // breaks are removed, the text is HTML-encoded, and the masked number is replaced
                // last.
                return "{\"Status\":true , \"Message\":\"" + Response + "\",\"Conversation\": " +
                   "\"" + HttpUtility.HtmlEncode(email.Body.Replace("\"", "").Replace("\\", "").Replace("\t", "").Replace("\n", "").Replace("\r", "")).Replace("\"", "").Replace(MainObject.code, "####") + "\",\"Error\":\"\"}";
            }
            else
            {
                Path = ConfigurationManager.AppSettings["EmailFolder"].ToString() + "\\" + name + ".xml";
                if (email.LoadXml(Path))
                {
                    Response = "101";
                    return "{\"Status\":true , \"Message\":\"" + Response + "\",\"Conversation\": " +
                    "\"" + HttpUtility.HtmlEncode(email.Body.Replace("\"", "").Replace("\\", "").Replace("\t", "").Replace("\n", "").Replace("\r", "")).Replace("\"", "").Replace(MainObject.code, "####") + "\",\"Error\":\"\"}";
                }
                else
                {
                    // If neither path loads, Message carries 202 followed directly by the second
                    // path tried, and Conversation is empty.
                    Response = "202";
                    return "{\"Status\":true , \"Message\":\"" + Response + Path + "\" ,\"Error\":\"\" ,\"Conversation\": " +
                          "\"" + "" + "\"}";
                }
            }
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + ex.Message + "\"}";
        }
    }
    /// <summary>
    /// Input of ViewTicket_XmlPath: the message file name or message id, the masking code and the
    /// conversation date.
    /// </summary>
    private class cls_XMLPath
    {
        public string Email_XML_Path { get; set; }
        public string code { get; set; }
        public string ConversationDate { get; set; }
    }

}
