/*
 * Runs a script-callable ASMX web service for a mobile ticket app. It covers login and logout,
 * ticket search, detail and conversation history, status changes and closing, meter updates,
 * location updates, dashboards and happy-code resends. Every web method except Login reads a
 * "token" request header through GetHeader and checks it with objfun.IsTokenValid. It then passes
 * the third item of that result to the database as the caller's user id. Data flows either through
 * DataLayer stored-procedure calls with SqlParameter arrays or through FunciotnClass helpers that
 * take SQL text. Each call builds its own helper objects, catches every exception and answers with
 * a JSON string whose response code is 404 on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.NetworkInformation;
using Chilkat;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// ScriptService lets client script call these methods. Each method still builds and returns its
/// own JSON text as a plain string.
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class DeviceAPI : System.Web.Services.WebService
{
    public DeviceAPI()
    {
    }

    /// <summary>
    /// Doubles every single quote so the value can sit inside a single-quoted T-SQL literal, and
    /// turns null into an empty string. For example, O'Neil becomes O''Neil.
    /// </summary>
    private static string SqlText(string value)
    {
        return (value ?? "").Replace("'", "''");
    }

    /// <summary>
    /// The three inputs are checked in order, and the first empty one returns 102 with its own
    /// message. The credentials then go to API_CHECK_LOGIN, and the string that comes back decides
    /// the outcome.
    /// </summary>
    [WebMethod]
    public string Login(string username, string password, string deviceid)
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();
        try
        {
            if (string.IsNullOrEmpty(username))
            {
                return objfun.GenerateJsonResponse("102", "Username is required", null, "");
            }
            if (string.IsNullOrEmpty(password))
            {
                return objfun.GenerateJsonResponse("102", "Password is required", null, "");
            }
            if (string.IsNullOrEmpty(deviceid))
            {
                return objfun.GenerateJsonResponse("102", "Device id is required", null, "");
            }
            String strtoken = "";
            // ADO.NET cuts input strings longer than these sizes (80, 30 and 200 characters)
            // before sending them. @result is the output slot the procedure fills.
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@username", SqlDbType.VarChar, 80) { Value = username }, new SqlParameter("@password", SqlDbType.VarChar, 30) { Value = password }, new SqlParameter("@deviceid", SqlDbType.VarChar, 200) { Value = deviceid },
            new SqlParameter("@result", SqlDbType.VarChar, 200) { Direction = ParameterDirection.Output }};
            string retval = Objdata.ExecuteInsertQuery("[API_CHECK_LOGIN]", param);
            // The login procedure returns "202" or "404" on a failed login; anything else counts
            // as success. For example, a result of "17" is passed as the fourth argument to
            // GenerateToken and a 101 reply carries the token. A result of "202" instead becomes
            // the response code with "Wrong combination" and an empty token.
            if (retval != "202" && retval != "404")
            {
                strtoken = objfun.GenerateToken(username, password, deviceid, retval);
                return objfun.GenerateJsonResponse("101", "success", null, strtoken);
            }
            else
            {
                return objfun.GenerateJsonResponse(retval, "Wrong combination", null, strtoken);
            }
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }


    /// <summary>
    /// Needs only the token. The user id from the token is logged out through API_CHECK_LOGOUT.
    /// </summary>
    [WebMethod]
    public string Logout()
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();
        string UserId = "";
        string retval = "";
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            UserId = response.Item3;

            // Item3 is a string bound to an Int parameter, so it is converted when the command
            // runs. A non-numeric value throws and ends in the 404 catch.
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@USER_ID", SqlDbType.Int) { Value = UserId }, new SqlParameter("@result", SqlDbType.VarChar, 200) { Direction = ParameterDirection.Output } };
            retval = Objdata.ExecuteInsertQuery("[API_CHECK_LOGOUT]", param);
            // Whatever string the procedure returns becomes the response code, always paired with
            // the message "success".
            return objfun.GenerateJsonResponse(retval, "success", null, token);
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// Unlike most methods, this one checks the ticket id before the token. The status name for
    /// statusid picks the path. A "closed" status goes through happy-code checks and
    /// objfun.CloseTicket. Any other status records a status change: it rebuilds the mail history,
    /// fills the customer and agent templates, stores conversation rows and XML mail files, updates
    /// TICKET_MASTER and clears unread counts.
    /// </summary>
    [WebMethod]
    public string CloseTicket(string ticketid, string happycode, string statusid)
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();
        string retval = null;
        string ret = string.Empty;
        try
        {
            if (string.IsNullOrEmpty(ticketid))
            {
                return objfun.GenerateJsonResponse("102", "Ticket ID is required", null, "");
            }
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            // Compares in lower case, so "Closed" and "CLOSED" both take the close path.
            string retqueuetype = objfun.ExecuteScalarString("SELECT TOP 1 STATUS FROM STATUS_MASTER WHERE STATUS_ID='" + SqlText(statusid) + "'");
            if (retqueuetype.ToLower() == "closed")
            {
                SqlParameter[] param1 = new SqlParameter[] { new SqlParameter("@USER_ID", SqlDbType.Int) { Value = response.Item3 },
                new SqlParameter("@ticketid", SqlDbType.VarChar, 20) { Value = ticketid },new SqlParameter("@happycode", SqlDbType.VarChar, 10) { Value = happycode },
                new SqlParameter("@result", SqlDbType.VarChar, 200) { Direction = ParameterDirection.Output } };
    
                // The procedure's result is read as a code: "1", "2" and "3" map to the three 202
                // replies below. Any other value is passed on as the last argument of
                // objfun.CloseTicket.
                retval =  Objdata.ExecuteInsertQuery("[API_GET_AGENT_MOBILENO]", param1);

                if (retval== "1")
                {
                    return objfun.GenerateJsonResponse("202", "Ticket Already Closed", null, token);
                }
                else if (retval == "2")
                {
                    return objfun.GenerateJsonResponse("202", "Happy Code is Required", null, token);
                }
                else if (retval == "3")
                {
                    return objfun.GenerateJsonResponse("202", "Invalid Happy Code", null, token);
                }
                else
                {
                    // objfun.CloseTicket's return is mapped as follows: "1" gives 101 success,
                    // "-1" gives 104, and anything else gives 103.
                    ret = objfun.CloseTicket(ticketid, "", "", retval);
                    if (ret == "1")
                    {
                        return objfun.GenerateJsonResponse("101", "success", null, token);
                    }
                    else if (ret == "-1")
                    {
                        return objfun.GenerateJsonResponse("104", "Phone No is required", null, token);
                    }
                    else
                    {
                        return objfun.GenerateJsonResponse("103", "Ticket Already Closed", null, token);
                    }
                }
            }
            else
            {
                System.Text.StringBuilder email_history = new System.Text.StringBuilder();
                // Calling ToString on a missing EmailFolder setting throws, and the request ends
                // in the 404 catch.
                string emaildownloadfolder = System.Configuration.ConfigurationManager.AppSettings["EmailFolder"].ToString();

                // This two-statement batch fills two tables. Table 0 holds the ticket's
                // conversations, newest first by conversation_id, with 'Details Updated' and 'Auto
                // Reply Email' left out. Its date column uses style 112 (yyyymmdd) to name the
                // folder, and conversation_date uses style 100 for display. Table 1 holds one row
                // joining the ticket, its assigned user, queue and sending account. These are
                // inner joins, so a ticket without a match in any of them leaves Table 1 empty,
                // and the Rows[0] reads below throw.
                DataSet ds = objfun.GetDataSet("SELECT  category_id,subcategory_id,priority_id,coalesce(xml_file_name,email_message_id)xml_file,CONVERT(varchar(10),conversation_date,112)date,convert(varchar(20), conversation_date, 100)conversation_date, [From],[to],[cc],[bcc],[subject],Old_Seal_Number, Old_Smart_Meter_Type, Old_Smart_Meter_Make, Old_Meter_No, Old_Sim_Number, Old_Module_No, New_Seal_Number, New_Smart_Meter_Type, New_Smart_Meter_Make,New_Meter_Number, New_Sim_Number, New_Module_No, Sealing_certificate_No,Old_meter_reading, New_meter_reading, meter_install_date FROM conversation_master WHERE ticket_unique_id = '" + SqlText(ticketid) + "' AND conversation_type not in('Details Updated','Auto Reply Email')  ORDER BY conversation_id DESC " +
                                                      " SELECT Top 1 d.queue_id,customer_name,[From],[to],[cc],[bcc],[subject],ticket_id,phone_no,b.name,b.email,b.phoneno,b.signature,c.email_id,a.Happy_Code,d.IsHappyCode FROM TICKET_MASTER a WITH(NOLOCK) JOIN USer_Master b WITH(NOLOCK) ON a.assigned_to=b.user_id  JOIN queue_master d WITH(NOLOCK) ON a.queue_id=d.queue_id JOIN queue_account_master e WITH(NOLOCK) ON e.queue_id=d.queue_id " +
                                                     " JOIN emailaccount_master c WITH(NOLOCK) ON c.emailaccount_id=e.Send_Account_Id WHERE ticket_unique_id = '" + SqlText(ticketid) + "' ");

                Email email = new Chilkat.Email();
                for (int xcount = 0; xcount < ds.Tables[0].Rows.Count; xcount++)
                {
                    // The path is EmailFolder//yyyymmdd//name.xml. The name is xml_file_name, or
                    // the message id when that is null, with angle brackets removed, so <abc@host>
                    // becomes abc@host. Files that do not load are skipped without adding anything
                    // to the history.
                    bool success1 = email.LoadXml(emaildownloadfolder + "//" + ds.Tables[0].Rows[xcount]["date"] + "//" + ds.Tables[0].Rows[xcount]["xml_file"].ToString().Replace("<", "").Replace(">", "") + ".xml");
                    if (success1 == true)
                    {
                        email_history.Append("<br/><span style='font-size:13px;font-family:tahoma;'> -----------------------------Original Message-------------------------------</span></br>");
                        email_history.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>Subject : " + ds.Tables[0].Rows[xcount]["subject"].ToString() + "</span></br>");
                        email_history.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>Date : " + ds.Tables[0].Rows[xcount]["conversation_date"].ToString() + "</span></br>");
                        email_history.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>From : " + ds.Tables[0].Rows[xcount]["From"].ToString() + "</span></br>");
                        email_history.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>To: " + ds.Tables[0].Rows[xcount]["To"].ToString() + "</span></br>");
                        // The CC and BCC lines are written only when those columns are not empty
                        // strings.
                        email_history.Append(ds.Tables[0].Rows[xcount]["cc"].ToString() == "" ? "" : "<span style='font-size:13px;font-family:tahoma;font-weight:bold'>CC : " + ds.Tables[0].Rows[xcount]["cc"].ToString() + "</span></br>");
                        email_history.Append(ds.Tables[0].Rows[xcount]["bcc"].ToString() == "" ? "" : "<span style='font-size:13px;font-family:tahoma;font-weight:bold'>BCC : " + ds.Tables[0].Rows[xcount]["bcc"].ToString() + "</span></br>");
                        email_history.Append("<Div style='font-size:13px;font-family:tahoma'>" + email.Body + "</Div></br>");
                    }
                }

                // The last row of Table 0 is the oldest conversation because the query sorts
                // newest first, so its subject seeds the template. An empty Table 0 makes the
                // index -1 and throws. The ticket id has its quotes doubled before being passed
                // on.
                var TemplateResponse = objfun.GetTemplateAndReplaceContent(ds.Tables[1].Rows[0]["queue_id"].ToString(), retqueuetype, ds.Tables[1].Rows[0]["ticket_id"].ToString().Replace("'", "''"), ds.Tables[1].Rows[0]["phone_no"].ToString(),
                 "", "", email_history.ToString(), ds.Tables[0].Rows[ds.Tables[0].Rows.Count - 1]["subject"].ToString(), ds.Tables[1].Rows[0]["name"].ToString(), ds.Tables[1].Rows[0]["signature"].ToString(), "", ds.Tables[1].Rows[0]["customer_name"].ToString(),
                 ds.Tables[1].Rows[0]["From"].ToString(), ds.Tables[1].Rows[0]["to"].ToString(), ds.Tables[1].Rows[0]["cc"].ToString(), ds.Tables[1].Rows[0]["Happy_Code"].ToString(), "", "", "");

                // The six tuple items are used below as follows: customer subject, customer body,
                // customer SMS, agent subject, agent body and agent SMS.
                String strresmsg = TemplateResponse.Item1;
                String strrescontent = TemplateResponse.Item2;
                String strrescustomersms = TemplateResponse.Item3;
                String strresagentsubject = TemplateResponse.Item4;
                String strresagentcontent = TemplateResponse.Item5;
                String strresagentsms = TemplateResponse.Item6;

                // This account id is used in both inserted rows. An empty result is stored as 0.
                string send_account_id = objfun.ExecuteScalarString("select send_account_id from queue_account_master where queue_id='" + ds.Tables[1].Rows[0]["queue_id"].ToString() + "'");


                // Each status becomes "NEW" only when its text exists, and otherwise stays "none".
                // Both are written into the customer row as plain literals.
                string email_status = "none";
                string sms_status = "none";
                if (!string.IsNullOrEmpty(strrescontent))
                {
                    email_status = "NEW";
                }

                if (!string.IsNullOrEmpty(strrescustomersms))
                {
                    sms_status = "NEW";
                }

                string msgid;
                string filename;
                string from;
                string to;
                string msgid1;
                string filename1;
                // The status rows carry the meter details of the newest conversation.
                string[] meter = { "Old_Seal_Number", "Old_Smart_Meter_Type", "Old_Smart_Meter_Make", "Old_Meter_No", "Old_Sim_Number", "Old_Module_No", "New_Seal_Number", "New_Smart_Meter_Type",
                    "New_Smart_Meter_Make", "New_Meter_Number", "New_Sim_Number", "New_Module_No", "Sealing_certificate_No", "Old_meter_reading", "New_meter_reading", "meter_install_date" };
                // Fresh SqlParameter objects are built on every call because one SqlParameter
                // cannot belong to two commands' parameter collections at once. The same meter
                // names also form the column list and the parameter names, so their order must
                // match. For example, the first two give the columns
                // "Old_Seal_Number,Old_Smart_Meter_Type" and the values
                // "@Old_Seal_Number,@Old_Smart_Meter_Type".
                Func<IEnumerable<SqlParameter>> meterValues = () => meter.Select(m => new SqlParameter("@" + m, ds.Tables[0].Rows[0][m]));

                // A customer row and mail file are written only when there is customer mail
                // content. A customer SMS without mail content adds no row here.
                if (!string.IsNullOrEmpty(strrescontent))
                {
                    msgid = objfun.GenerateGuid("");
                    filename = objfun.GenerateFilename();
                    from = ds.Tables[1].Rows[0]["From"].ToString().Replace("," + ds.Tables[1].Rows[0]["email_id"].ToString(), "").Replace(ds.Tables[1].Rows[0]["email_id"].ToString() + ",", "").Replace(ds.Tables[1].Rows[0]["email_id"].ToString(), "").Trim(new char[] { ',' });
                    to = ds.Tables[1].Rows[0]["to"].ToString().Replace("," + ds.Tables[1].Rows[0]["email_id"].ToString(), "").Replace(ds.Tables[1].Rows[0]["email_id"].ToString() + ",", "").Replace(ds.Tables[1].Rows[0]["email_id"].ToString(), "").Trim(new char[] { ',' });
                    // The mail is saved under today's yyyyMMdd folder name, the same naming the
                    // history loop above reads from. The queue's address is passed as the sender.
                    objfun.SaveXmlFile(strrescontent, from + (string.IsNullOrEmpty(to) ? "" : "," + to), "", strresmsg, ds.Tables[1].Rows[0]["email_id"].ToString(), filename, DateTime.Now.ToString("yyyyMMdd"));
                    // Ids and statuses go in as literals after StringToInt, while free text goes
                    // through parameters. The batch ends with SCOPE_IDENTITY, whose value is not
                    // used afterwards.
                    ret =
                    "INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,sms_conversation,sms_status,email_message_id," +
                    string.Join(",", meter) + ") " +
                    " values('" + filename + "',GETDATE(),'Status Changed'," +
                    "@ticketid,@ticket_id,@phone_no,'" + objfun.StringToInt(string.IsNullOrEmpty(send_account_id) ? "0" : send_account_id) + "',@email_id,@to,@cc,@bcc,@subject," +
                    "'" + objfun.StringToInt(ds.Tables[0].Rows[0]["category_id"].ToString()) + "','" + objfun.StringToInt(ds.Tables[0].Rows[0]["subcategory_id"].ToString()) + "','" + objfun.StringToInt(statusid) + "','" + objfun.StringToInt(ds.Tables[0].Rows[0]["priority_id"].ToString()) + "','" + objfun.StringToInt(ds.Tables[1].Rows[0]["queue_id"].ToString()) +
                    "','" + response.Item3 + "','" + email_status + "',0,0,@sms_conversation,'" + sms_status + "','" + msgid + "',@" + string.Join(",@", meter) + "); select SCOPE_IDENTITY();";
                    retval = ret;
                    // The ticket log procedure is appended to the same batch, so the insert and
                    // the log entry run in one round trip with shared @ticketid and @statusid.
                    retval = retval + " EXEC DBO.USP_INS_TICKET_LOG @ticketid,'" + response.Item3 + "',@statusid,'Status change' ";
                    objfun.ExecuteScalarString(retval, meterValues().Concat(new[] { new SqlParameter("@ticketid", ticketid), new SqlParameter("@statusid", statusid),
                        new SqlParameter("@ticket_id", ds.Tables[1].Rows[0]["ticket_id"].ToString()), new SqlParameter("@phone_no", ds.Tables[1].Rows[0]["phone_no"].ToString()),
                        new SqlParameter("@email_id", ds.Tables[1].Rows[0]["email_id"].ToString()), new SqlParameter("@to", from + (string.IsNullOrEmpty(to) ? "" : "," + to)),
                        new SqlParameter("@cc", ds.Tables[1].Rows[0]["cc"].ToString()), new SqlParameter("@bcc", ds.Tables[1].Rows[0]["bcc"].ToString()),
                        new SqlParameter("@subject", strresmsg), new SqlParameter("@sms_conversation", strrescustomersms) }).ToArray());
                }

                // The statuses are reset so the agent row reflects only the agent template's email
                // and SMS texts.
                email_status = "none";
                sms_status = "none";

                if (!string.IsNullOrEmpty(strresagentcontent))
                {
                    email_status = "NEW";
                }

                if (!string.IsNullOrEmpty(strresagentsms))
                {
                    sms_status = "NEW";
                }

                // The agent row needs both agent content and an email address on the assigned
                // user. It goes only to that address, with empty CC and BCC, and writes no ticket
                // log entry.
                if (!string.IsNullOrEmpty(strresagentcontent) && !string.IsNullOrEmpty(ds.Tables[1].Rows[0]["email"].ToString()))
                {
                    msgid1 = objfun.GenerateGuid("");
                    filename1 = objfun.GenerateFilename();
                    objfun.SaveXmlFile(strresagentcontent, ds.Tables[1].Rows[0]["email"].ToString(), "", strresmsg,
                   ds.Tables[1].Rows[0]["email_id"].ToString(), filename1, DateTime.Now.ToString("yyyyMMdd"));
                    ret = "INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,sms_conversation,sms_status,email_message_id," +
                    string.Join(",", meter) + ") values('" + filename1 + "',GETDATE(),'Agent Status Changed'," +
                    "@ticketid,@ticket_id,@phone_no,'" + objfun.StringToInt(string.IsNullOrEmpty(send_account_id) ? "0" : send_account_id) + "',@email_id,@email,'','',@subject," +
                    "'" + objfun.StringToInt(ds.Tables[0].Rows[0]["category_id"].ToString()) + "','" + objfun.StringToInt(ds.Tables[0].Rows[0]["subcategory_id"].ToString()) + "','" + objfun.StringToInt(statusid) + "','" + objfun.StringToInt(ds.Tables[0].Rows[0]["priority_id"].ToString()) + "','" + objfun.StringToInt(ds.Tables[1].Rows[0]["queue_id"].ToString()) +
                    "','" + response.Item3 + "','" + email_status + "',0,0,@sms_conversation,'" + sms_status + "','" + msgid1 + "',@" + string.Join(",@", meter) + ");";
                    objfun.ExecuteScalarString(ret, meterValues().Concat(new[] { new SqlParameter("@ticketid", ticketid),
                        new SqlParameter("@ticket_id", ds.Tables[1].Rows[0]["ticket_id"].ToString()), new SqlParameter("@phone_no", ds.Tables[1].Rows[0]["phone_no"].ToString()),
                        new SqlParameter("@email_id", ds.Tables[1].Rows[0]["email_id"].ToString()), new SqlParameter("@email", ds.Tables[1].Rows[0]["email"].ToString()),
                        new SqlParameter("@subject", strresagentsubject), new SqlParameter("@sms_conversation", strresagentsms) }).ToArray());
                }
                // This update runs whether or not any conversation rows were written. Each write
                // in this path runs as its own command, so an exception here returns 404 with the
                // earlier inserts already stored.
                using (SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString"].ToString()))
                using (SqlCommand cmd = new SqlCommand("UPDATE TICKET_MASTER SET status_id=@status_id,last_updated_by=@user_id,last_updated_on=GETDATE() WHERE ticket_unique_id=@ticketid", con))
                {
                    cmd.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@status_id", SqlDbType.Int) { Value = objfun.StringToInt(statusid) },
                    new SqlParameter("@user_id", SqlDbType.Int) { Value = objfun.StringToInt(response.Item3) }, new SqlParameter("@ticketid", SqlDbType.VarChar, 50) { Value = ticketid } });
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                // Clearing the unread counts is the last write before the success reply.
                objfun.ExecuteScalarString("DELETE FROM UnreadConversationCount WHERE ticket_unique_id='" + SqlText(ticketid) + "' ");
                return objfun.GenerateJsonResponse("101", "success", null, token);
            }


        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// API_STATUS takes no parameters, and its whole result set is returned.
    /// </summary>
    [WebMethod]
    public string StatusList()
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            DataSet ds = new DataSet();
            SqlParameter[] param1 = new SqlParameter[] { };
            Objdata.ExecuteSelectQueryWithDataSet("[API_STATUS]", param1, out ds);
            return objfun.GenerateJsonResponse("101", "success", ds, token);
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// A null ticketid fails on ToString and returns 404. Each conversation row gets an extra
    /// email_conversation column filled from its stored XML mail.
    /// </summary>
    [WebMethod]
    public string TicketConversation(string ticketid)
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            DataSet ds = new DataSet();
            SqlParameter[] param1 = new SqlParameter[] {
            new SqlParameter("@TICKETID", SqlDbType.VarChar,20) { Value = ticketid.ToString() } };
            Objdata.ExecuteSelectQueryWithDataSet("[API_TICKETCONVERSATION]", param1, out ds);
            ds.Tables[0].Columns.Add("email_conversation", typeof(string));

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                Chilkat.Email email = new Chilkat.Email();
                // This path uses backslashes, while CloseTicket joins the same folder, date and
                // file name with "//".
                email.LoadXml(System.Configuration.ConfigurationManager.AppSettings["EmailFolder"].ToString() + "\\" + dr["date"] + "\\" + dr["xml_file"].ToString().Replace("<", "").Replace(">", "") + ".xml");
                if (email!=null)
                {
                    // The body is cleaned in a fixed order. First the happy code from the first
                    // row is masked with "####" in every row; when it is empty, "###" is searched
                    // for instead. Then quotes become apostrophes and CR, LF and tab become
                    // spaces. HTML decoding runs last, so &quot; still comes out as a double
                    // quote. For example, with code 4821, "Code 4821" becomes "Code ####".
                    dr["email_conversation"] = System.Web.HttpUtility.HtmlDecode((email.Body).Replace((ds.Tables[0].Rows[0]["Happy_Code"].ToString() == "" ? "###" : ds.Tables[0].Rows[0]["Happy_Code"].ToString()), "####").Replace('"', '\'').Replace('\r', ' ').Replace('\t', ' ').Replace('\n', ' ').Replace('"', '\''));

                }
            }
       
            return objfun.GenerateJsonResponse("101", "success", ds, token);
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// Builds an extra filter from the query string keys type and id, normalises the date range and
    /// page index, then calls the SearchTicket procedure. The reply is serialised here rather than
    /// through GenerateJsonResponse.
    /// </summary>
    [WebMethod]
    public string SearchTicket(string ticketid, string from, string to, string pageindex, string pagesize)
    {
        FunciotnClass objfun = new FunciotnClass();
        string condi = string.Empty;
        string assigned_to = "";
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            assigned_to = response.Item3;
            // Convert.ToInt32 turns a null pageindex into 0 but throws on non-numeric text, which
            // ends in the 404 catch. No filter is built unless a type key is present.
            if (Convert.ToInt32(pageindex) >= 0 && HttpContext.Current.Request.QueryString["type"] != null)
            {
                if (HttpContext.Current.Request.QueryString["id"] != null && response.Item3 == "1")
                    assigned_to = SqlText(SqlText(HttpContext.Current.Request.QueryString["id"]));
                // User "1", or an id of "1", only gets the O, P and C status filters. Other users
                // get the full set of filters below.
                if (assigned_to == "1")
                {
                    if (HttpContext.Current.Request.QueryString["type"] == "O")
                    {
                        // The doubled quotes exist because condi is itself sent inside a
                        // single-quoted literal, so ''Initial Status'' arrives at the procedure as
                        // 'Initial Status'.
                        condi = " and status_type=''Initial Status''";

                    }
                    else if (HttpContext.Current.Request.QueryString["type"] == "P")
                    {
                        condi = " and status_type=''Non Final Status''";

                    }
                    else if (HttpContext.Current.Request.QueryString["type"] == "C")
                    {
                        condi = " and status_type=''Final Status''";

                    }
                }
                else
                {
                    if (HttpContext.Current.Request.QueryString["type"] == "A")
                    {
                        if (assigned_to != "1")
                        {
                            condi = " and Ticket_Master.assigned_to=''" + assigned_to + "''";
                        }
                    }
                    else if (HttpContext.Current.Request.QueryString["type"] == "O")
                    {
                        condi = " and status_type=''Initial Status'' ";

                    }
                    else if (HttpContext.Current.Request.QueryString["type"] == "P")
                    {
                        condi = " and status_type=''Non Final Status'' ";
                    }
                    else if (HttpContext.Current.Request.QueryString["type"] == "C")
                    {
                        condi = " and status_type=''Final Status'' ";

                    }
                    else if (HttpContext.Current.Request.QueryString["type"] == "U")
                    {
                        condi = " AND isnull(assigned_by,0)=0  ";
                    }
                    else if (HttpContext.Current.Request.QueryString["type"] == "BOT")
                    {
                        condi = " and assigned_by != ''" + assigned_to + "'' AND isnull(assigned_by,0) != 0 ";
                    }
                    else if (HttpContext.Current.Request.QueryString["type"] == "BS")
                    {
                        condi = " and assigned_to = ''" + assigned_to + "'' AND assigned_by = ''" + assigned_to + "''";
                    }
                    else if (HttpContext.Current.Request.QueryString["type"] == "TOT")
                    {
                        condi = " and assigned_to != ''" + assigned_to + "'' AND assigned_by = ''" + assigned_to + "''";
                    }
                    else if (HttpContext.Current.Request.QueryString["type"] == "NOT")
                    {
                        condi = " and isnull(Ticket_Master.assigned_to,0)=0 ";
                    }
                }
            }


            DataSet ds = new DataSet();
            // The TODAY shortcut applies only when Mode is present and both dates are exactly
            // empty strings. Any other Mode value then leaves them empty. Null dates fail the ==
            // "" test and go to the defaults instead, 1999-01-01 to 9999-01-01.
            if (HttpContext.Current.Request.QueryString["Mode"] != null && to == "" && from == "")
            {
                if (HttpContext.Current.Request.QueryString["Mode"] == "TODAY")
                {                    
                        from = DateTime.Now.ToString("yyyy-MM-dd");
                        to = DateTime.Now.ToString("yyyy-MM-dd");
                   }
            }
            else
            {
                from = string.IsNullOrEmpty(from) ? "1999-01-01" : from;
                to = string.IsNullOrEmpty(to) ? "9999-01-01" : to;
            }
            // Page 0 is treated as page 1.
            if (pageindex == "0")
            {
                pageindex = "1";
            }
            // The arguments are positional: page index, page size, ticket id, fixed blanks and
            // zeros, from, to, the user id quoted, the filter, and the user id again unquoted.
            ds = objfun.GetDataSet("exec SearchTicket '" + SqlText(pageindex) + "','" + SqlText(pagesize) + "', '" + SqlText(ticketid) + "','','','', '0','0', '0','0', '0','','', '','" + SqlText(from) + "','" + SqlText(to) + "' ,'" + response.Item3 + "','" + condi + "'," + response.Item3 + "");
            // Table 1 carries the paging totals. Note that "message" holds the record count, not
            // text.
            var Mydata = new { data = ds.Tables[0], message = ds.Tables[1].Rows[0]["RecordCount"].ToString(), pagesize = ds.Tables[1].Rows[0]["PageSize"].ToString(), pageindex = ds.Tables[1].Rows[0]["PageIndex"].ToString() };
            var Mydata1 = new { response_code = "101", items = Mydata, tokenmessage = token, status = "success" };
            
            return JsonConvert.SerializeObject(Mydata1);
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// Empty dates are defaulted before the token check. The dashboard counts come from
    /// sp_AgentDashboard_Count for the token's user.
    /// </summary>
    [WebMethod]
    public string DashBoard(string from, string to)
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();

        try
        {
            from = string.IsNullOrEmpty(from) ? "1999-01-01" : from;
            to = string.IsNullOrEmpty(to) ? "9999-01-01" : to;
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            // Dates in yyyy-MM-dd form are exactly 10 characters, which fits these VarChar(10)
            // parameters. QueueList is always sent as 0 and Condition as empty.
            var param5 = new[] { new SqlParameter("@USER_ID", SqlDbType.VarChar, 10) { Value = response.Item3 },
            new SqlParameter("@Condition", SqlDbType.VarChar, 50) { Value =  "" }, new SqlParameter("@from", SqlDbType.VarChar, 10) { Value = from },
            new SqlParameter("@to", SqlDbType.VarChar, 10) { Value = to },
            new SqlParameter("@QueueList", SqlDbType.VarChar, 10) { Value = 0 }};
            DataSet ds = new DataSet();
            Objdata.ExecuteSelectQueryWithDataSet("[sp_AgentDashboard_Count]", param5, out ds);
            return objfun.GenerateJsonResponse("101", "success", ds, token);
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// Returns the "token" header, or an empty string when it is absent or reading it throws.
    /// Callers treat an empty result as a missing token (303). Because it has no WebMethod
    /// attribute, ASMX does not expose it as an operation.
    /// </summary>
    public string GetHeader()
    {
        string token = string.Empty;
        try
        {

            if (HttpContext.Current.Request.Headers != null)
            {
                if (HttpContext.Current.Request.Headers["token"] != null)
                {
                    token = HttpContext.Current.Request.Headers["token"];
                    return token;
                }
                else
                
                    return token;
               }
        }
        catch (Exception)
        {

        }
        return token;
    }

    /// <summary>
    /// Sends a "getlocation" push to every user with a device id, using the server key and sender
    /// id from the first company_setup row. An empty company_setup throws on Rows[0] and returns
    /// 404.
    /// </summary>
    [WebMethod]
    public string GetLat_Long()
    {
        FunciotnClass objfun = new FunciotnClass();
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            if (!objfun.IsTokenValid(token).Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            DataSet ds = objfun.GetDataSet("select Server_key,Sender_Id from company_setup; SELECT deviceid FROM user_master WHERE deviceid is not null");
            List<string> ids = ds.Tables[1].AsEnumerable().Select(r => r.Field<string>("deviceid")).ToList();

            objfun.SendNotificationMutipleDevice(ds.Tables[0].Rows[0]["Server_key"].ToString(), ds.Tables[0].Rows[0]["Sender_Id"].ToString(), ids, "getlocation");
            // The reply carries an empty token instead of echoing the request's token.
            return objfun.GenerateJsonResponse("101", "success", null, "");
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// Stores the caller's coordinates through API_UPDATE_LAT_LONG. The returned string becomes the
    /// response code with the message "success".
    /// </summary>
    [WebMethod]
    public string UpdateLatLong(string latitude, string longitude)
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();
        string retval = string.Empty;
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@USER_ID", SqlDbType.VarChar, 10) { Value = response.Item3 }, new SqlParameter("@lat", SqlDbType.VarChar, 30) { Value = latitude }, new SqlParameter("@long", SqlDbType.VarChar, 30) { Value = longitude }, new SqlParameter("@result", SqlDbType.VarChar, 200) { Direction = ParameterDirection.Output } };
            retval = Objdata.ExecuteUpdateQuery("[API_UPDATE_LAT_LONG]", param);

            return objfun.GenerateJsonResponse(retval, "success", null, token);
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// Same pattern as StatusList, using API_MeterType.
    /// </summary>
    [WebMethod]
    public string MeterTypeList()
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            DataSet ds = new DataSet();
            SqlParameter[] param1 = new SqlParameter[] { };
            Objdata.ExecuteSelectQueryWithDataSet("[API_MeterType]", param1, out ds);
            return objfun.GenerateJsonResponse("101", "success", ds, token);
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// Same pattern as StatusList, using API_MeterMake.
    /// </summary>
    [WebMethod]
    public string MeterMakeList()
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            DataSet ds = new DataSet();
            SqlParameter[] param1 = new SqlParameter[] { };
            Objdata.ExecuteSelectQueryWithDataSet("[API_MeterMake]", param1, out ds);
            return objfun.GenerateJsonResponse("101", "success", ds, token);
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// Sends the sixteen meter fields to API_UPDATE_TICKET. These are the same columns CloseTicket
    /// copies into its conversation rows. Remark is not passed to the procedure and is only saved
    /// as a file afterwards.
    /// </summary>
    [WebMethod]
    public string UpdateTicket(string ticket_id, string Old_Seal_Number, string Old_Smart_Meter_Type, string Old_Smart_Meter_Make,
        string Old_Meter_No, string Old_Sim_Number, string Old_Module_No, string New_Seal_Number, string New_Smart_Meter_Type,
        string New_Smart_Meter_Make, string New_Meter_Number, string New_Sim_Number, string New_Module_No, string Sealing_certificate_No,
        string Old_meter_reading, string New_meter_reading, string meter_install_date, string Remark)
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();
        string retval = string.Empty;
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }

            // meter_install_date arrives as a string bound to DateTime. It is converted when the
            // command runs, so text that does not parse as a date ends in the 404 catch.
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@USER_ID", SqlDbType.Int) { Value = response.Item3 },
                new SqlParameter("@ticket_id", SqlDbType.NVarChar, 50) { Value = ticket_id},
                new SqlParameter("@Old_Meter_No", SqlDbType.NVarChar, 50) { Value = Old_Meter_No},
                new SqlParameter("@Old_meter_reading", SqlDbType.NVarChar, 50) { Value = Old_meter_reading},
                new SqlParameter("@Old_Module_No", SqlDbType.NVarChar, 50) { Value = Old_Module_No},
                new SqlParameter("@Old_Seal_Number", SqlDbType.NVarChar, 50) { Value = Old_Seal_Number},
                new SqlParameter("@Old_Sim_Number", SqlDbType.NVarChar, 50) { Value = Old_Sim_Number},
                new SqlParameter("@Old_Smart_Meter_Make", SqlDbType.NVarChar, 50) { Value = Old_Smart_Meter_Make},
                new SqlParameter("@Old_Smart_Meter_Type", SqlDbType.NVarChar, 50) { Value = Old_Smart_Meter_Type},
                new SqlParameter("@New_Meter_Number", SqlDbType.NVarChar, 50) { Value = New_Meter_Number},
                new SqlParameter("@New_meter_reading", SqlDbType.NVarChar, 50) { Value = New_meter_reading},
                new SqlParameter("@New_Module_No", SqlDbType.NVarChar, 50) { Value = New_Module_No},
                new SqlParameter("@New_Seal_Number", SqlDbType.NVarChar, 50) { Value = New_Seal_Number},
                new SqlParameter("@New_Sim_Number", SqlDbType.NVarChar, 50) { Value = New_Sim_Number},
                new SqlParameter("@New_Smart_Meter_Make", SqlDbType.NVarChar, 50) { Value = New_Smart_Meter_Make},
                new SqlParameter("@New_Smart_Meter_Type", SqlDbType.NVarChar, 50) { Value = New_Smart_Meter_Type},
                new SqlParameter("@meter_install_date", SqlDbType.DateTime) { Value = meter_install_date},
                new SqlParameter("@Sealing_certificate_No", SqlDbType.NVarChar, 50) { Value = Sealing_certificate_No},
                new SqlParameter("@result", SqlDbType.VarChar, 200) { Direction = ParameterDirection.Output } };
            retval = Objdata.ExecuteUpdateQuery("[API_UPDATE_TICKET]", param);

            // Any result other than "404" is used as the file name for saving Remark under today's
            // folder, and the reply becomes 101. A "404" result is passed through as the response
            // code.
            if(retval!= "404")
            {
                objfun.SaveXmlFile(Remark, "", "", "", "", retval, DateTime.Now.ToString("yyyyMMdd"));
                retval = "101";
            }
            return objfun.GenerateJsonResponse(retval, "success", null, token);
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// The token is checked before the ticket id here. ADO.NET cuts ids longer than this
    /// 10-character parameter, while TicketConversation allows 20.
    /// </summary>
    [WebMethod]
    public string TicketDetail(string ticketid)
    {
        FunciotnClass objfun = new FunciotnClass();
        DataLayer Objdata = new DataLayer();
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            if (string.IsNullOrEmpty(ticketid))
            {
                return objfun.GenerateJsonResponse("102", "Ticket id is required", null, token);
            }
            DataSet ds = new DataSet();
            SqlParameter[] param1 = new SqlParameter[] {
            new SqlParameter("@ticketid", SqlDbType.VarChar,10) { Value = ticketid } };
            Objdata.ExecuteSelectQueryWithDataSet("[API_TICKETDETAIL]", param1, out ds);
            return objfun.GenerateJsonResponse("101", "success", ds, token);
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

    /// <summary>
    /// Resends the stored happy code by SMS through the ticket's queue SMS_API.
    /// </summary>
    [WebMethod]
    public string ResendHappyCode(string ticketid)
    {
        FunciotnClass objfun = new FunciotnClass();
        try
        {
            String token = GetHeader();
            if (string.IsNullOrEmpty(token))
            {
                return objfun.GenerateJsonResponse("303", "Token is required", null, token);
            }
            var response = objfun.IsTokenValid(token);
            if (!response.Item1)
            {
                return objfun.GenerateJsonResponse("304", "Invalid Token", null, token);
            }
            if (string.IsNullOrEmpty(ticketid))
            {
                return objfun.GenerateJsonResponse("102", "Ticket id is required", null, token);
            }
            
            DataTable dtSms = objfun.GetData("SELECT TOP 1 B.SMS_API,A.phone_no,a.Happy_Code from Ticket_Master A JOIN queue_master B ON A.queue_id=B.queue_id WHERE ticket_unique_id='" + SqlText(ticketid) + "'");

            // Every outcome returns 101 with an empty token. Only the message tells them apart:
            // "SMS API Not Found", "Resend" or "No Record found".
            if (dtSms.Rows.Count > 0)
            {            
                // The code is read from the ticket row, so the resend always carries the same code
                // already stored.
                string msg = "Your Happy Code is : - " + dtSms.Rows[0]["Happy_Code"].ToString();

                if (string.IsNullOrEmpty(dtSms.Rows[0]["SMS_API"].ToString()))
                {
                    return objfun.GenerateJsonResponse("101", "SMS API Not Found", null, "");
                }
               objfun.SendSMS(dtSms.Rows[0]["SMS_API"].ToString(), dtSms.Rows[0]["phone_no"].ToString(), msg, "");
               return objfun.GenerateJsonResponse("101", "Resend", null, "");
            }
            return objfun.GenerateJsonResponse("101", "No Record found", null, "");
        }
        catch (Exception ex)
        {
            return objfun.GenerateJsonResponse("404", ex.Message, null, "");
        }
    }

}
