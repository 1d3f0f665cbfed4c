using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Web.SessionState;

public partial class API_API : MyDataPage, IRequiresSessionState
{

    /// <summary>
    /// Helper instance shared by the CreateAgent and Logout branches of Page_Load; the other
    /// methods each create their own FunciotnClass.
    /// </summary>
    private FunciotnClass fcobj = new FunciotnClass();
    // A request's own ticket state: one page per request, and locals in the static web method.
    string NewTicketId = "", ticketprefix = "", SQLQuery = "", ticketid = "", HappyCode = "", dateformat = "", _Response = "", fromemailId = "", fromemail = "", category_id = "", queue = "";
    /// <summary>
    /// conversationmode is stored as Ticket_Master.start_mode and as the first conversation row's
    /// conversation_type. Emailtatus and SMSStatus hold "none" or "NEW" for the auto-reply row, and
    /// UserMobile holds the phone of the agent the ticket is given to.
    /// </summary>
    string Emailtatus, SMSStatus, conversationmode = "On Call", UserMobile = "";
    /// <summary>
    /// JSON payload with a single result property, used to carry messages into SetResponse for both
    /// failures and success.
    /// </summary>
    public class SuccessMessage
    {
        public string result { get; set; }
    }
    public class ErrorMessage
    {
        public string result { get; set; }
    }
    /// <summary>
    /// Returns an empty string when the query value is absent, so Page_Load's comparisons never see
    /// null; they are case-sensitive, so "createagent" in lower case falls through to Unknown
    /// Request.
    /// </summary>
    public string RequestFor
    {
        get
        {
            if (Request.QueryString["RequestFor"] != null)
                return Request.QueryString["RequestFor"];
            else
                return "";
        }
    }
    /// <summary>
    /// An absent Name becomes "", which lets the CreateAgent existence query run before the
    /// empty-name check.
    /// </summary>
    public string Name
    {
        get
        {
            if (Request.QueryString["Name"] != null)
                return Request.QueryString["Name"];
            else
                return "";
        }
    }

    /// <summary>
    /// Doubles each single quote so the value can sit inside a quoted SQL literal: O'Neil becomes
    /// O''Neil. Null is returned as null, which string concatenation then treats as empty text.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Builds a four-digit code from four random bytes: the unsigned value modulo 9000 lies in
    /// 0..8999, and adding 1000 moves it to 1000..9999, so it always passes CloseTicket's length-4
    /// check.
    /// </summary>
    private static string NewHappyCode()
    {
        byte[] bytes = new byte[4];
        using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
        {
            rng.GetBytes(bytes);
        }
        // Example: bytes that read as 12345 give 12345 % 9000 = 3345, then 1000 + 3345 = 4345.
        return Convert.ToString(1000 + (int)(BitConverter.ToUInt32(bytes, 0) % 9000));
    }

    /// <summary>
    /// Every branch writes plain text except SearchTicketIVR, which writes JSON through
    /// SetResponse; an exception in any branch is answered with its message alone.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The existence check runs before the empty-name check, so an empty Name gets "User
            // already Exists" if some user has an empty name, and "Name Required" otherwise.
            if (RequestFor == "CreateAgent")
            {
                if (fcobj.StringToBool(fcobj.ExecuteScalarString("if exists(select 1 from user_master where name='" + SqlText(Name) + "')select 1 else select 0")))
                {
                    Response.Write("User already Exists");
                    return;
                }
                else if (String.IsNullOrEmpty(Name))
                {
                    Response.Write("Name Required");
                    return;
                }
                else
                {
                    // Stores the trimmed name as name and user_name, encrypts the same trimmed
                    // name into password with ENCRYPTBYPASSPHRASE, takes the first agent user
                    // type, and returns the new row's identity through SCOPE_IDENTITY so the
                    // right-assignment procedures below can use it.
                    int UserID = fcobj.ExecuteScalar("INSERT INTO User_Master(name,email,phoneno,user_name,password,user_type,active,created_date,created_by,signature,AutoAssign)Values('" + Name.Trim().Replace("'", "''") + "','','','" + Name.Trim().Replace("'", "''") + "',ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER','" + Name.Trim().Replace("'", "''") + "'),(select top 1 id from UserType_Master where UserType='agent'),'1',GETDATE(),1,'" + Server.HtmlEncode("") + "','1');SELECT SCOPE_IDENTITY()");
                    // The three procedures run in order with the new user id as separate calls; if
                    // one throws, the user and any earlier rights stay in place and the catch
                    // writes the message instead of the success text.
                    fcobj.ExecuteCommand("InsertAgentRight  " + UserID + "");
                    fcobj.ExecuteCommand("InsertQueueRight  " + UserID + "");
                    fcobj.ExecuteCommand("InsertActionPermission  " + UserID + "");
                }
                Response.Write("Agent Created Successfully");
            }
            else if (RequestFor == "Logout")
            {
                // Resolves user_id from user_name; the login log insert and the Is_login reset
                // then run as one batch keyed on that id, with the caller's address from
                // IP_Address.
                string UserId = fcobj.ExecuteScalarString("select user_id from user_master where user_name='" + SqlText(Name) + "'");
                fcobj.ExecuteCommand("Insert into userlogin_log(user_id,Logout,Ip_address,ActionBy)values('" + UserId + "',GETDATE(),'" + IP_Address() + "','" + UserId + "');update user_master set Is_login=0 where user_id='" + UserId + "';");
                Response.Write("Agent Logout Successfully");
            }
            else if (RequestFor == "GenerateTicket")
            {
                // These checks only require each parameter to be present; an empty value passes
                // here, and for phone, subject, content and Log_id it is rejected later inside
                // GenerateTicket.
                if (Request.QueryString["PhoneNo"] == null)
                {
                    Response.Write("PhoneNo is Required");
                    return;
                }
                if (Request.QueryString["Email_id"] == null)
                {
                    Response.Write("Email_id is Required");
                    return;
                }
                if (Request.QueryString["QueueName"] == null)
                {
                    Response.Write("QueueName is Required");
                    return;
                }
                if (Request.QueryString["Content"] == null)
                {
                    Response.Write("Content is Required");
                    return;
                }
                if (Request.QueryString["Subject"] == null)
                {
                    Response.Write("Subject is Required");
                    return;
                }
                if (Request.QueryString["Category"] == null)
                {
                    Response.Write("Category is Required");
                    return;
                }
                if (Request.QueryString["CustomerName"] == null)
                {
                    Response.Write("CustomerName is Required");
                    return;
                }
                if (Request.QueryString["Agentid"] == null)
                {
                    Response.Write("Agentid is Required");
                    return;
                }
                if (Request.QueryString["Engg_PhoneNo"] == null)
                {
                    Response.Write("Engg PhoneNo is Required");
                    return;
                }
                if (Request.QueryString["Log_id"] == null)
                {
                    Response.Write("Log_id is Required");
                    return;
                }
                // All ten values pass through unchanged; GenerateTicket writes its own plain-text
                // result.
                GenerateTicket(Request.QueryString["PhoneNo"], Request.QueryString["Email_id"], Request.QueryString["QueueName"], Request.QueryString["Content"], Request.QueryString["Subject"], Request.QueryString["Category"], Request.QueryString["CustomerName"], Request.QueryString["Agentid"], Request.QueryString["Engg_PhoneNo"],Request.QueryString["Log_id"]);
            }
            else if (RequestFor == "GenerateTicketIVR")
            {
                // Same presence checks without Agentid, Engg_PhoneNo and Log_id, because the IVR
                // path assigns no agent and sends no manager alert.
                if (Request.QueryString["PhoneNo"] == null)
                {
                    Response.Write("PhoneNo is Required");
                    return;
                }
                if (Request.QueryString["Email_id"] == null)
                {
                    Response.Write("Email_id is Required");
                    return;
                }
                if (Request.QueryString["QueueName"] == null)
                {
                    Response.Write("QueueName is Required");
                    return;
                }
                if (Request.QueryString["Content"] == null)
                {
                    Response.Write("Content is Required");
                    return;
                }
                if (Request.QueryString["Subject"] == null)
                {
                    Response.Write("Subject is Required");
                    return;
                }
                if (Request.QueryString["Category"] == null)
                {
                    Response.Write("Category is Required");
                    return;
                }
                if (Request.QueryString["CustomerName"] == null)
                {
                    Response.Write("CustomerName is Required");
                    return;
                }
                GenerateTicketIVR(Request.QueryString["PhoneNo"], Request.QueryString["Email_id"], Request.QueryString["QueueName"], Request.QueryString["Content"], Request.QueryString["Subject"], Request.QueryString["Category"], Request.QueryString["CustomerName"]);
            }
            else if(RequestFor == "SearchTicketIVR")
            {
                // Unlike the other branches, a missing number is answered as JSON:
                // {"result":"false","data":{"result":"Phone Number Required!"}}.
                if (Request.QueryString["PhoneNo"] == null)
                {
                    SuccessMessage errore = new SuccessMessage();
                    errore.result = "Phone Number Required!";
                    API_API.SetResponse(errore, "false");
                    return;
                }

                SearchTicketIVR(Request.QueryString["PhoneNo"]);
            }

            else
                Response.Write("Unknown Request");
        }
        catch (System.Exception ex)
        {
            // Only the message text reaches the caller, with no JSON wrapper.
            Response.Write(ex.Message);
        }
    }

    /// <summary>
    /// Looks up the newest open or pending ticket for a phone number and writes it as JSON.
    /// Validation failures write result "false" with a SuccessMessage as data, and a match writes
    /// result "true" with the rows as data.
    /// </summary>
    public void SearchTicketIVR(string mobileNumber)
    {
        FunciotnClass functionClassObj = new FunciotnClass();
        API_API.SuccessMessage successe = new API_API.SuccessMessage();
        try
        {

            // Keeps only letters and digits, so (123) 456-7890 becomes 1234567890 and passes the
            // ten-character check below; letters also count toward that length.
            string onlynumber = Regex.Replace(mobileNumber, @"[^0-9a-zA-Z]+", "");

            if (String.IsNullOrEmpty(onlynumber))
            {
                successe.result = "Phone Number Required!";
                API_API.SetResponse(successe, "false");
                return;
            }
            else if (onlynumber.Length > 10)
            {
                successe.result = "Phone Number must be 10 digits !";
                API_API.SetResponse(successe, "false");
                return;
            }
            else if (onlynumber.Length < 10)
            {
                successe.result = "Phone Number must be 10 digits !";
                API_API.SetResponse(successe, "false");
                return;
            }
            else if (functionClassObj.ExecuteScalar("select count(Phone_No) from Ticket_Master where Phone_No='" + onlynumber +"'") <= 0)
            {
                successe.result = "Phone Number Not Found !";
                API_API.SetResponse(successe, "false");
                return;
            }

            // Rebuilds a short ticket id from the ticket's start date as yyMMdd, a dash, and the
            // part of Ticket_Id after its first dash minus the last character. For a stored id
            // ending in -57], the substring starts just after the dash with length LEN - dashpos -
            // 1, which yields 57 without the closing bracket.
            string strquery = @"select top 1 FORMAT(start_date,'yyMMdd')+'-'+substring(Ticket_Id,charindex('-',Ticket_Id)+1,LEN(Ticket_Id)-charindex('-',Ticket_Id)-1)Ticket_Id,SM.status [Status],isnull(UM.name,'') [AssignedTo],FORMAT(start_date,'d/M/yyyy')[CreatedDate] 
                            from Ticket_Master TM 
                            Left join status_master SM on TM.status_id=SM.status_id
                            Left join user_Master UM on TM.assigned_to=UM.user_id 
                            where SM.status in('open','pending') and isnull(phone_no,'')='" + onlynumber + "' order by start_date desc";

            System.Data.DataTable dt = functionClassObj.GetData(strquery);

            // The whole DataTable becomes data, and Json.NET writes it as an array of row objects;
            // TOP 1 keeps that array to one element.
            if (dt.Rows.Count > 0)
            {


                successe.result = "Success";
                API_API.SetResponse(dt, "true");
            }
            else
            {
                // With no open or pending ticket, data is the string "0" rather than a message.
                API_API.SetResponse("0", "false");
            }

        }
        catch (Exception ex)
        {
            // Exceptions are also answered as JSON, with the message as data and result "false".
            successe.result = ex.Message;
            API_API.SetResponse(ex.Message, "false");
        }
    }

    /// <summary>
    /// Wraps any value as {"result": strresponse, "data": respo}; result is the caller's string, so
    /// "true" and "false" arrive as JSON strings. Clearing the response first keeps earlier
    /// buffered text out of the JSON. Example: SetResponse("0","false") writes
    /// {"result":"false","data":"0"}.
    /// </summary>
    public static void SetResponse<T>(T respo, string strresponse)
    {


        var newobj = new { result = strresponse, data = respo };

        string jsonstr = JsonConvert.SerializeObject(newobj);
        HttpContext.Current.Response.Clear();
        HttpContext.Current.Response.ContentType = "application/json";
        HttpContext.Current.Response.Write(jsonstr);
    }

    /// <summary>
    /// Overload chosen for List arguments; it serializes a copy of the list in the same wrapper
    /// shape.
    /// </summary>
    public static void SetResponse<T>(List<T> respo, string strresponse)
    {
        List<T> responselist = new List<T>(respo);
        var newobj = new { result = strresponse, data = responselist };

        string jsonstr = JsonConvert.SerializeObject(newobj);
        HttpContext.Current.Response.Clear();
        HttpContext.Current.Response.ContentType = "application/json";
        HttpContext.Current.Response.Write(jsonstr);
    }



    /// <summary>
    /// GET is allowed, so callers can pass PhoneNo, Ticketid and HappyCode as query values. Checks
    /// run in order (ticket id, ten-character phone, non-empty happy code, four-character happy
    /// code), and the first failure answers 202.
    /// </summary>
    [ScriptMethod(ResponseFormat = ResponseFormat.Json, UseHttpGet = true)]
    [WebMethod]
    public static string CloseTicket(string PhoneNo, string Ticketid, string HappyCode)
    {
        FunciotnClass functionClassObj = new FunciotnClass();

        string strresponse = String.Empty;
        try
        {
            if (String.IsNullOrEmpty(Ticketid))
            {
                strresponse = GenerateResponse(HappyCode, Ticketid, "Ticket id is Required", "202", PhoneNo);
            }
            else if ((String.IsNullOrEmpty(PhoneNo)) || (PhoneNo.Length != 10))
            {
                strresponse = GenerateResponse(HappyCode, Ticketid, "Invalid Phone no", "202", PhoneNo);
            }
            else if (String.IsNullOrEmpty(HappyCode))
            {
                strresponse = GenerateResponse(HappyCode, Ticketid, "Happy Code is Required", "202", PhoneNo);
            }
            else if (HappyCode.Length != 4)
            {
                strresponse = GenerateResponse(HappyCode, Ticketid, "Invalid Happy Code", "202", PhoneNo);
            }
            else
            {
                // Matches only a ticket that is not closed, whose Happy_Code equals the given
                // code, and whose assigned user's phoneno equals PhoneNo; the query selects 1 when
                // such a row exists.
                string isRecordExist = functionClassObj.ExecuteScalarString(" select TOP 1 1 FROM ticket_master a JOIN User_master b On a.assigned_to=b.user_id " +
                            " JOIN status_master c ON c.status_id=a.status_id WHERE ticket_unique_id='" + SqlText(Ticketid) + "' " +
                            " AND Happy_Code='" + SqlText(HappyCode) + "' AND b.phoneno='" + SqlText(PhoneNo) + "' AND status!='closed' ");

                // Records the caller address, the inputs and the lookup result in the APILog text
                // log before anything is changed.
                functionClassObj.GenerateTextLog(functionClassObj.IPAddress + ",ticketid:-" + Ticketid + " phoneno:- " + PhoneNo + " HappyCode:- " + HappyCode + " response:- " + isRecordExist + "", "APILog");

                // Any result other than "1" answers 303. A match closes the ticket, and a close
                // result of "1" answers 101 while any other answers 102.
                if (isRecordExist == "1")
                {
                    string i = functionClassObj.CloseTicket(Ticketid, "closed", HappyCode, PhoneNo);
                    if (i == "1")
                    {
                        strresponse = GenerateResponse(HappyCode, Ticketid, "Ticket Closed Successfully ", "101", PhoneNo);
                    }
                    else
                    {
                        strresponse = GenerateResponse(HappyCode, Ticketid, "try Again later ", "102", PhoneNo);
                    }
                }
                else
                {
                    strresponse = GenerateResponse(HappyCode, Ticketid, "No record Found", "303", PhoneNo);
                }
            }

        }
        catch (System.Exception ex)
        {
            // An exception answers 404; every outcome of this method is a bare code string from
            // GenerateResponse.
            strresponse = GenerateResponse(HappyCode, Ticketid, ex.Message, "404", PhoneNo);
        }
        return strresponse;

    }

    /// <summary>
    /// Checks that a ticket is assigned to the user with this phone and is still open, and closes
    /// it immediately when its queue does not use happy codes. Ticket id and phone are validated
    /// first, as in CloseTicket.
    /// </summary>
    [ScriptMethod(ResponseFormat = ResponseFormat.Json, UseHttpGet = true)]
    [WebMethod]
    public static string IsValidTicket(string PhoneNo, string Ticketid)
    {
        FunciotnClass functionClassObj = new FunciotnClass();

        string strresponse = String.Empty;
        try
        {
            if (String.IsNullOrEmpty(Ticketid))
            {
                strresponse = GenerateResponse("", Ticketid, "Ticket id is Required", "202", PhoneNo);
            }
            else if ((String.IsNullOrEmpty(PhoneNo)) || (PhoneNo.Length != 10))
            {
                strresponse = GenerateResponse("", Ticketid, "Invalid Phone no", "202", PhoneNo);
            }
            else
            {

                // One batch reads the ticket's status, queue and assigned user, then the queue's
                // IsHappyCode flag. It selects 4 if the phone is not the assigned user's, 3 if the
                // ticket is closed, and otherwise 200 when no happy code is required or 1 when one
                // is. An unknown ticket leaves @userid at 0, so the phone check passes only for a
                // user whose user_id is 0.
                string isRecordExist = functionClassObj.ExecuteScalarString(@"SET NOCOUNT ON; DECLARE @userid int=0, @Status_id int=0,@Queue_id int=0,@Is_HappyCode BIT=0;
                        SELECT TOP 1 @Status_id=Status_id,@Queue_id=Queue_id,@userid=assigned_to FROM ticket_master WITH(NOLOCK) WHERE ticket_unique_id='" + SqlText(Ticketid) + @"';
                        SELECT TOP 1 @Is_HappyCode=ISNULL(IsHappyCode,0) FROM Queue_master WHERE queue_id=@queue_id;
                        IF EXISTS (SELECT TOP 1 1 FROM User_master b WITH(NOLOCK) WHERE b.phoneno='" + SqlText(PhoneNo) + @"' AND user_id=@userid )
                                    BEGIN 
                               IF EXISTS (SELECT TOP 1 1 FROM status_master WITH(NOLOCK) WHERE status_id=@Status_id AND status!='closed' )
                                    BEGIN SELECT CASE WHEN @Is_HappyCode=0 THEN 200 ELSE 1 END  END
                                            ELSE BEGIN SELECT 3 END
                                        END
                                    ELSE BEGIN SELECT 4 END");

                functionClassObj.GenerateTextLog(functionClassObj.IPAddress + ",ticketid:-" + Ticketid + " phoneno:- " + PhoneNo + " response:- " + isRecordExist + "", "APILog");
                // Code 200 closes the ticket with an empty happy code; the answer is "10" plus "2"
                // when the close returned "1", giving 102, or just "10" otherwise.
                if (isRecordExist == "200")
                {
                    string i = "";
                      i = functionClassObj.CloseTicket(Ticketid, "closed", "", PhoneNo);
                    strresponse = GenerateResponse("", Ticketid, "Valid Ticket id ", @"10"+(i=="1"?"2":""), PhoneNo);
                    
                }
                else
                {
                    // Other results get the prefix 10: 1 gives 101 (open, happy code needed), 3
                    // gives 103 (closed), 4 gives 104 (phone is not the assigned user's), and an
                    // empty result gives 10.
                    strresponse = GenerateResponse("", Ticketid, "Valid Ticket id ", @"10" + isRecordExist, PhoneNo);
                }
            }

        }
        catch (System.Exception ex)
        {
            // Exceptions answer 404 with the same bare-code shape.
            strresponse = GenerateResponse("", Ticketid, ex.Message, "404", PhoneNo);
        }
        return strresponse;

    }

    /// <summary>
    /// Answers 101 when the lookup returns anything non-empty, meaning some user has this phone,
    /// and 102 otherwise. The message passed along never reaches the caller, because
    /// GenerateResponse returns only the code.
    /// </summary>
    [ScriptMethod(ResponseFormat = ResponseFormat.Json, UseHttpGet = true)]
    [WebMethod]
    public static string IsValidPhoneNo(string PhoneNo)
    {
        FunciotnClass functionClassObj = new FunciotnClass();

        string strresponse = String.Empty;
        try
        {
            if ((String.IsNullOrEmpty(PhoneNo)) || (PhoneNo.Length != 10))
            {
                strresponse = GenerateResponse("", "", "Invalid Phone no", "202", PhoneNo);
            }
            else
            {

                string isRecordExist = functionClassObj.ExecuteScalarString("SELECT TOP 1 1 FROM User_Master WHERE phoneno='" + SqlText(PhoneNo) + "'");

                functionClassObj.GenerateTextLog(functionClassObj.IPAddress + " phoneno:- " + PhoneNo + " response:- " + isRecordExist + "", "APILog");
                if (!String.IsNullOrEmpty(isRecordExist))
                {
                    strresponse = GenerateResponse("", "", "Valid Ticket id ", "101", PhoneNo);

                }
                else
                {
                    strresponse = GenerateResponse("", "", "Valid Ticket id ", "102", PhoneNo);
                }
            }

        }
        catch (System.Exception ex)
        {
            strresponse = GenerateResponse("", "", ex.Message, "404", PhoneNo);
        }
        return strresponse;

    }

    /// <summary>
    /// Serves another caller in three modes chosen by Ticket_id and Ticket_Status: both empty
    /// creates a ticket for the queue's least-loaded user, Ticket_Status "yes" closes Ticket_id,
    /// and "no" answers 202. Every answer goes through Privelor_GenerateResponse.
    /// </summary>
    [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
    [WebMethod]
    public static string Privelor_Generate_Ticket(string PhoneNo, string Email_id, string Ticket_id, string Ticket_Status, string QueueName, string Content, string Subject, string Category, string CustomerName, string Agentid, string Agent_PhoneNo)
    {
        FunciotnClass functionClassObj = new FunciotnClass();
        string NewTicketId = "", ticketprefix = "", SQLQuery = "", ticketid = "", HappyCode = "", dateformat = "", _Response = "", fromemailId = "", fromemail = "", category_id = "", queue = "";
        string Emailtatus, SMSStatus, conversationmode = "On Call", UserMobile = "";

        string strresponse = String.Empty;
        string Status_id = "";
        System.Data.DataTable dt;
        string closeresp;
        string[] strSplit;

        string EmailBody, SMSBody, EmailMessId = "";
        try
        {
            // Logs the inputs before any validation, so rejected calls are recorded too.
            functionClassObj.GenerateTextLog("ip:-" + functionClassObj.IPAddress + " phoneno:- " + PhoneNo + " Ticket_id:- " + Ticket_id + " Email_id:- " + Email_id + " Content:- " + Content + " Subject:- " + Subject + " CustomerName:- " + CustomerName + " Agentid:- " + Agentid + "", "APILog");
            if ((String.IsNullOrEmpty(PhoneNo)) || (PhoneNo.Length != 10))
            {
                strresponse = Privelor_GenerateResponse("", "Invalid Phone no", "202", PhoneNo);
            }
            else if (String.IsNullOrEmpty(Email_id))
            {
                strresponse = Privelor_GenerateResponse("", "Invalid Email id", "202", Email_id);
            }
            else if (String.IsNullOrEmpty(Ticket_id) && String.IsNullOrEmpty(Ticket_Status))
            {
                // Picks one row holding the Open status id, the queue with its active default
                // email account, and, among active users with queue_view rights on that queue, the
                // one with the fewest Ticket_Assigned (null counted as 0), with ties broken by
                // email descending. That user's id is used at the end for assignment.
                dt = functionClassObj.GetData(" SELECT TOP 1 (select top 1 status_id from status_master where status='Open')Status_id,c.user_id, a.queue_id,c.phoneno,c.email,emailaccount_id,email_id,Category from queue_master a JOIN queue_account_master qa ON qa.queue_id=a.queue_id JOIN emailaccount_master b ON qa.default_account_id=b.emailaccount_id JOIN queuerights_master d ON d.queue_id = a.queue_id JOIN user_master c ON c.user_id = d.user_id where a.name='" + SqlText(QueueName) + "'  AND d.queue_view=1 AND a.isactive=1 AND b.Isactive=1 AND c.active=1 ORDER BY coalesce(c.Ticket_Assigned,0) ASC,c.email desc ");

                if (dt.Rows.Count > 0)
                {
                    queue = dt.Rows[0]["queue_id"].ToString();
                    Status_id = dt.Rows[0]["Status_id"].ToString();
                    category_id = dt.Rows[0]["Category"].ToString();
                    fromemail = dt.Rows[0]["email_id"].ToString();
                    fromemailId = dt.Rows[0]["emailaccount_id"].ToString();
                    UserMobile = dt.Rows[0]["phoneno"].ToString();
                }
                else
                {
                    // If there is no active queue of that name with an active account and an
                    // eligible user, creation stops with 202 before anything is inserted.
                    _Response = "No record found in queue and email account";
                    strresponse = Privelor_GenerateResponse("", _Response, "202", "");
                    return strresponse;
                }
                // When isqueuewiseprefix is false the company-wide ticket_prefix is used, and when
                // true the queue's own; either value is stored as prefix##dateformat.
                if (!functionClassObj.StringToBool(functionClassObj.ExecuteScalarString("select isqueuewiseprefix from company_setup with(nolock)")))
                {
                    dateformat = functionClassObj.ExecuteScalarString("select ticket_prefix from company_setup with(nolock)");
                    if (dateformat == "")
                    {
                        _Response = "Plese set ticket prefix";
                        strresponse = Privelor_GenerateResponse("", _Response, "202", "");
                        return strresponse;
                    }

                    // Example: TKT##yyMMdd gives prefix TKT and date format yyMMdd. A value
                    // without ## leaves one element, so strSplit[1] throws and the catch answers
                    // 404.
                    strSplit = dateformat.Split(new[] { "##" }, StringSplitOptions.None);
                    ticketprefix = strSplit[0];
                    dateformat = strSplit[1];
                }
                else
                {
                    dateformat = functionClassObj.ExecuteScalarString("select ticket_prefix from queue_master with(nolock) where queue_id=" + functionClassObj.StringToInt(queue));
                    if (dateformat == "")
                    {
                        _Response = "Plese set ticket prefix";
                        strresponse = Privelor_GenerateResponse("", _Response, "202", "");
                        return strresponse;
                    }

                    strSplit = dateformat.Split(new[] { "##" }, StringSplitOptions.None);
                    ticketprefix = strSplit[0];
                    dateformat = strSplit[1];
                }

                // The queue's Open template supplies a subject, an email body and an SMS body;
                // empty bodies mean no auto-reply row below.
                var resp = functionClassObj.GetTemplate(queue, "Open");
                var subject = resp.Item1;
                EmailBody = resp.Item2;
                SMSBody = resp.Item3;

                // The code is stored on the ticket and placed into templates; CloseTicket later
                // requires it to match Happy_Code.
                HappyCode = NewHappyCode();

                // Inserts the ticket with the Open status, start_mode On Call, the queue's address
                // as Incoming_Mail_id and [to], the caller's email as [from], and Agentid as
                // assigned_by and ticket_created_by, then returns the new identity, which the
                // later statements use as ticket_unique_id.
                SQLQuery = @"INSERT INTO Ticket_Master(Incoming_Mail_id,Happy_Code,subject,ticket_prefix,start_mode,start_date,customer_name," +
                   "unique_id,phone_no,queue_id,category_id, subcategory_id,[from],[to],cc,bcc,priority_id,status_id,assigned_to,isassigned,assigned_by,assigned_on,ticket_created_by)" +
                   "values( '" + fromemail + "','" + HappyCode + "','" + SqlText(Subject) + "','" + ticketprefix + "','" + conversationmode + "'" +
                   ",GETDATE(),'" + CustomerName.Trim().Replace("'", "''") + "',"+ 
                   " NULL,'" + PhoneNo.Trim().Replace("'", "''") + "','" + functionClassObj.StringToInt(queue) + "', '" + functionClassObj.StringToInt(category_id) + "',0," +
                   "'" + Email_id.Trim().Replace("'", "''") + "','" + fromemail + "',NULL,NULL,NULL,  '" + functionClassObj.StringToInt(Status_id) + "',NULL,NULL,'" + SqlText(Agentid) + "',GETDATE()," +
                            "'" + SqlText(Agentid) + "');SELECT SCOPE_IDENTITY()";
                NewTicketId = functionClassObj.ExecuteScalarString(SQLQuery);

                // The display id needs the identity, so it is built after the insert and written
                // back by the update below: prefix TKT, format yyMMdd and identity 57 give [#TKT,
                // then the current date as yyMMdd, then -57].
                ticketid = @"[#" + ticketprefix + "" + DateTime.Now.ToString(dateformat) + "-" + NewTicketId + "]";
                var Conbody = Content;

                // Hands the template subject to ReplaceTemplateContent along with the new ticket
                // id, phone, content, caller subject, customer name, both addresses and the happy
                // code.
                subject = functionClassObj.ReplaceTemplateContent(subject, ticketid, PhoneNo, "", "", Conbody, Subject, "",
                "", "", CustomerName, fromemail, Email_id, "", HappyCode, "", "", "");
                EmailMessId = functionClassObj.GenerateGuid("");
                // Saves the caller's content as XML under a new GUID and today's yyyyMMdd value;
                // the same GUID goes into the conversation row as email_message_id, which links
                // the two.
                functionClassObj.SaveXmlFile(Conbody, Email_id, "", Subject, fromemail, EmailMessId, DateTime.Now.ToString("yyyyMMdd"));

                // An empty templated subject keeps the caller's subject from the insert; otherwise
                // the templated subject replaces it.
                if (string.IsNullOrEmpty(subject))
                {
                    functionClassObj.ExecuteCommand("UPDATE Ticket_Master SET ticket_id='" + ticketid + "' where ticket_unique_id=" + NewTicketId + "");
                }
                else
                {
                    functionClassObj.ExecuteCommand("UPDATE Ticket_Master SET ticket_id='" + ticketid + "',subject='" + SqlText(subject) + "' where ticket_unique_id=" + NewTicketId + "");
                }

                // Records the call as the first conversation with email and SMS status none, and
                // in the same batch logs a New Ticket entry through USP_INS_TICKET_LOG.
                functionClassObj.ExecuteScalarString(@"INSERT INTO conversation_master(conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,sms_conversation,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,sms_status,no_of_try,max_try,email_message_id) 
                                            values(GETDATE(),'" + conversationmode + "','" + NewTicketId + "','" + ticketid + "','" + PhoneNo.Trim().Replace("'", "''") + "', '" + functionClassObj.StringToInt(fromemailId) + "','" + fromemail + "','" + SqlText(Email_id) + "',NULL, NULL,N'" + SqlText(Subject.Trim()) + @"',
                                            null, '" + functionClassObj.StringToInt(category_id) + "',NULL, '" + functionClassObj.StringToInt(Status_id) + "',NULL, '" + functionClassObj.StringToInt(queue) + @"',
                                            '" + SqlText(Agentid) + "','none','none',0,0,'" + EmailMessId + "');select SCOPE_IDENTITY(); EXEC DBO.USP_INS_TICKET_LOG '" + NewTicketId + "','" + SqlText(Agentid) + "','New Ticket','New ticket generated On call' ");

                // Each status becomes NEW only when its template body is non-empty, and the
                // auto-reply row is written when either one does.
                Emailtatus = SMSStatus = "none";
                if (!string.IsNullOrEmpty(EmailBody))
                {
                    EmailBody = functionClassObj.ReplaceTemplateContent(EmailBody, ticketid, PhoneNo, "", "", Conbody, Subject, "", "", "",
                        CustomerName, fromemail, Email_id, "", HappyCode, "", "", "");
                    Emailtatus = "NEW";
                }
                if (!string.IsNullOrEmpty(SMSBody))
                {
                    SMSBody = functionClassObj.ReplaceTemplateContent(SMSBody, ticketid, PhoneNo, "", "", Conbody, Subject, "", "", "",
                        CustomerName, fromemail, Email_id, "", HappyCode, "", "", "");
                    SMSStatus = "NEW";
                }
                if (SMSStatus == "NEW" || Emailtatus == "NEW")
                {
                    var EmailMessId1 = functionClassObj.GenerateGuid("");
                    functionClassObj.SaveXmlFile(EmailBody, Email_id, "", subject, fromemail, EmailMessId1, DateTime.Now.ToString("yyyyMMdd"));

                    // The auto-reply row carries the templated subject, the HTML-encoded SMS body
                    // and both statuses, with a message id that matches the XML saved just above,
                    // and it logs a Manual Reply entry.
                    functionClassObj.ExecuteScalarString(@"INSERT INTO conversation_master(conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,sms_conversation,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,sms_status,no_of_try,max_try,email_message_id) 
                                            values(GETDATE(),'Auto Reply Email','" + NewTicketId + "','" + ticketid + "','" + PhoneNo.Trim().Replace("'", "''") + "', '" + functionClassObj.StringToInt(fromemailId) + "','" + fromemail + "','" + Email_id.Trim().Replace("'", "''") + "',NULL, NULL,N'" + SqlText(subject) + @"',
                                            N'" + HttpContext.Current.Server.HtmlEncode(SMSBody) + "', '" + functionClassObj.StringToInt(category_id) + "',NULL, '" + functionClassObj.StringToInt(Status_id) + "',NULL, '" + functionClassObj.StringToInt(queue) + @"',
                                            '" + SqlText(Agentid) + "','" + Emailtatus + "','" + SMSStatus + "',0,0,'" + EmailMessId1 + "');select SCOPE_IDENTITY(); EXEC DBO.USP_INS_TICKET_LOG '" + NewTicketId + "','" + SqlText(Agentid) + "','Manual Reply','Auto Reply Manual' ");
                }
                // dt still holds the queue lookup row, so the ticket goes to the least-loaded user
                // chosen there.
                functionClassObj.GenerateXMLFile_ManualAssign(NewTicketId, dt.Rows[0]["user_id"].ToString(), "", queue);

                _Response = @"Ticket Generate Successfully";
                // phoneNo in this answer is the assigned user's phone from the lookup, not the
                // caller's.
                strresponse = Privelor_GenerateResponse(NewTicketId, _Response, "101", UserMobile);

            }
            else if (Ticket_Status.ToLower() == "yes")
            {
                // Reached when Ticket_Status is yes in any letter case. A null Ticket_Status
                // together with a non-empty Ticket_id makes ToLower throw, which answers 404.
                if (String.IsNullOrEmpty(Ticket_id))
                {
                    strresponse = Privelor_GenerateResponse("", "ticket id is required", "202", "");
                    return strresponse;
                }
                else if (String.IsNullOrEmpty(Agent_PhoneNo))
                {
                    strresponse = Privelor_GenerateResponse("", "Agent Phone no required", "202", "");
                    return strresponse;
                }
                else
                {
                    // A close result of "1" maps to 101, "0" to 102 (already closed), and anything
                    // else to 202; the agent phone goes where CloseTicket expects the phone.
                    closeresp = functionClassObj.CloseTicket(Ticket_id, "closed", "", Agent_PhoneNo);
                    if(closeresp == "1")
                    {
                        strresponse = Privelor_GenerateResponse(Ticket_id, "Ticket Closed Successfully", "101", Agent_PhoneNo);
                    }
                    else if(closeresp == "0")
                    {
                        strresponse = Privelor_GenerateResponse(Ticket_id, "Ticket Already Closed", "102", Agent_PhoneNo);
                    }
                    else
                    {
                        strresponse = Privelor_GenerateResponse(Ticket_id, "try again later", "202", Agent_PhoneNo);
                    }
                }              

            }    
            else if (Ticket_Status.ToLower() == "no")
            {
                // _Response is still empty on this path, so the answer is 202 with an empty
                // result.
                strresponse = Privelor_GenerateResponse("", _Response, "202","");
            }
            else
            {
                // Any other Ticket_Status, including empty text with a Ticket_id given, answers
                // 202 "try again later".
                strresponse = Privelor_GenerateResponse("", "try again later", "202", "");
            }

        }
        catch (System.Exception ex)
        {
            strresponse = Privelor_GenerateResponse("", ex.Message, "404", "");
        }
        return strresponse;

    }

    /// <summary>
    /// Builds {result, responsecode, ticketid, phoneNo} from the strings passed in, logs that JSON
    /// to APILog, and returns the same JSON.
    /// </summary>
    private static string Privelor_GenerateResponse(string Ticketid, string Response, string ResponseCode,string PhoneNo)
    {
        FunciotnClass functionClassObj = new FunciotnClass();

        var Jsonresponse = new
        {
            result = Response,
            responsecode = ResponseCode,
            ticketid = Ticketid,
            phoneNo = PhoneNo
        };
        functionClassObj.GenerateTextLog(JsonConvert.SerializeObject(Jsonresponse), "APILog");
        return JsonConvert.SerializeObject(Jsonresponse);
    }

    /// <summary>
    /// Holds the ticket id, happy code, code, message and phone for one ticket-check answer.
    /// </summary>
    private class cls_TicketClose
    {
        public string Ticketid { get; set; }
        public string HappyCode { get; set; }
        public string ResponseCode { get; set; }
        public string Response { get; set; }
        public string PhoneNo { get; set; }
    }

    /// <summary>
    /// Returns ResponseCode alone, serialized as a JSON string, so "202" comes back as the quoted
    /// text "202"; the ticket id, phone, happy code and message are not part of the output.
    /// </summary>
    private static string GenerateResponse(string Happycode, string Ticketid, string Response, string ResponseCode, string PhoneNo)
    {


        cls_TicketClose closeobj = new cls_TicketClose();
        closeobj.HappyCode = Happycode;
        closeobj.Response = Response;
        closeobj.ResponseCode = ResponseCode;
        closeobj.Ticketid = Ticketid;
        closeobj.PhoneNo =  PhoneNo;
        return JsonConvert.SerializeObject(closeobj.ResponseCode);
    }

    /// <summary>
    /// Lists the status and ticket_id of every non-closed ticket for a ten-character phone number,
    /// answering {result, responsecode, phoneNo} with numeric codes: 202 for an invalid phone, 101
    /// with the rows as result, and 404 with the exception message.
    /// </summary>
    [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
    [WebMethod]
    public static string TotalTicket(string PhoneNo)
    {
        FunciotnClass functionClassObj = new FunciotnClass();

        // Prebuilt invalid-phone answer that the check below returns unchanged.
        var Jsonresponse = new
        {
            result = "Invalid Phone no",
            responsecode = 202,
            phoneNo = PhoneNo
        };
        try
        {
            if ((String.IsNullOrEmpty(PhoneNo)) || (PhoneNo.Length != 10))
            {
                return JsonConvert.SerializeObject(Jsonresponse);
            }
            else
            {
                DataTable dt;
                // The DataTable serializes as an array of {status, ticket_id} objects, and an
                // empty array means the number has no open tickets.
                dt = functionClassObj.GetData("select b.status,ticket_id from Ticket_Master a WITH(NOLOCK) join status_master b on a.status_id=b.status_id WHERE phone_no='" + SqlText(PhoneNo) + "' AND b.status!='closed' ");
                var Jsonresponsstatus = new
                {
                    result = dt,
                    responsecode = 101,
                    phoneNo = PhoneNo
                };
                return JsonConvert.SerializeObject(Jsonresponsstatus);
            }

        }
        catch (System.Exception ex)
        {
            var Jsonresponseex = new
            {
                result = ex.Message,
                responsecode = 404,
                phoneNo = PhoneNo
            };
            return JsonConvert.SerializeObject(Jsonresponseex);
        }


    }
    /// <summary>
    /// Ticket creation for the page path. It follows the same sequence as Privelor_Generate_Ticket,
    /// but the queue lookup ignores user rights, the category comes from category_master by name,
    /// the agent is given by user name, Log_id is stored, a ManagerAlert SMS goes to Engg_PhoneNo,
    /// and results are written as plain text.
    /// </summary>
    public void GenerateTicket(string PhoneNo, string Email_id, string QueueName, string Content, string Subject, string Category, string CustomerName, string Agentid, string Engg_PhoneNo,string Log_id)
    {
        FunciotnClass functionClassObj = new FunciotnClass();
        try
        {
            string Status_id = "", AgentUser_Id = "";
            functionClassObj.GenerateTextLog("ip:-" + functionClassObj.IPAddress + " phoneno:- " + PhoneNo + " Email_id:- " + Email_id + " Content:- " + Content + " Subject:- " + Subject + " CustomerName:- " + CustomerName + " Agentid:- " + Agentid + "", "APILog");
            // Empty values rejected here already passed Page_Load's presence checks; validation
            // stops at the first failure.
            if ((String.IsNullOrEmpty(PhoneNo)) || (PhoneNo.Length != 10))
            {
                Response.Write("Invalid Phone no");
            }
            else if (String.IsNullOrEmpty(Subject))
            {
                Response.Write("Subject is Required");
            }
            else if (String.IsNullOrEmpty(Content))
            {
                Response.Write("Content is Required");
            }
            else if (String.IsNullOrEmpty(Log_id))
            {
                Response.Write("Log_id is Required");
            }
            else
            {

                // The category subquery matches Category by name and yields NULL when no name
                // matches; the queue must be active and have a default email account.
                DataTable dt = functionClassObj.GetData(" SELECT TOP 1 (select top 1 status_id from status_master where status='Open')Status_id,a.queue_id,emailaccount_id,email_id," +
                                            "(SELECT TOP 1 category_id FROM category_master WHERE NAME='" + SqlText(Category) + "')Category  " +
                                            " from queue_master a JOIN queue_account_master qa ON qa.queue_id=a.queue_id JOIN emailaccount_master b ON qa.default_account_id=b.emailaccount_id where a.name='" + SqlText(QueueName) + "' AND a.isactive=1  ");

                if (dt.Rows.Count > 0)
                {
                    queue = dt.Rows[0]["queue_id"].ToString();
                    Status_id = dt.Rows[0]["Status_id"].ToString();
                    category_id = dt.Rows[0]["Category"].ToString();
                    fromemail = dt.Rows[0]["email_id"].ToString();
                    fromemailId = dt.Rows[0]["emailaccount_id"].ToString();
                    // Agentid is a user_name. Its user_id becomes assigned_by, ticket_created_by
                    // and login_id, and its phone goes into UserMobile; an unknown name stops
                    // before anything is inserted.
                    DataTable dt2 = functionClassObj.GetData("SELECT TOP 1 phoneno,User_id FROM USER_MASTER WHERE USER_Name='" + SqlText(Agentid) + "'");
                    if (dt2.Rows.Count > 0)
                    {
                        UserMobile = dt2.Rows[0]["phoneno"].ToString();
                        AgentUser_Id = dt2.Rows[0]["User_id"].ToString();
                    }
                    else
                    {
                        Response.Write("Invalid Agentid");
                        return;
                    }

                }
                else
                {
                    _Response = "No record found in queue and email account";
                    Response.Write(_Response);
                    return;
                
                }
                // Prefix choice and the ## split work as in Privelor_Generate_Ticket; a value
                // without ## makes strSplit[1] throw, and the catch writes the exception message.
                if (!functionClassObj.StringToBool(functionClassObj.ExecuteScalarString("select isqueuewiseprefix from company_setup with(nolock)")))
                {
                    dateformat = functionClassObj.ExecuteScalarString("select ticket_prefix from company_setup with(nolock)");

                    if (dateformat == "")
                    {
                        _Response = "Please set ticket prefix";
                        Response.Write(_Response);
                        return;
                    }
                
                string[] strSplit = dateformat.Split(new[] { "##" }, StringSplitOptions.None);
                ticketprefix = strSplit[0];
                dateformat = strSplit[1];
            }
            else
            {
                dateformat=functionClassObj.ExecuteScalarString("select ticket_prefix from queue_master with(nolock) where queue_id=" + functionClassObj.StringToInt(queue));

                    if (dateformat == "")
                    {
                        _Response = "Please set ticket prefix";
                        Response.Write(_Response);
                        return;
                    }
            
                string[] strSplit = dateformat.Split(new[] { "##" }, StringSplitOptions.None);
                ticketprefix = strSplit[0];
                dateformat = strSplit[1];
            }

                var resp = functionClassObj.GetTemplate(queue, "Open");
                var subject = resp.Item1;
                var EmailBody = resp.Item2;
                var SMSBody = resp.Item3;

                // A new four-digit code for each ticket, later required by CloseTicket.
                HappyCode = NewHappyCode();

            // Same insert as the static path plus the Log_id column, with the agent's user_id as
            // assigned_by and ticket_created_by.
            SQLQuery = @"INSERT INTO Ticket_Master(Incoming_Mail_id,Happy_Code,subject,ticket_prefix,start_mode,start_date,customer_name," +
                   "unique_id,phone_no,queue_id,category_id, subcategory_id,[from],[to],cc,bcc,priority_id,status_id,assigned_to,isassigned," +
                   "assigned_by,assigned_on,ticket_created_by,Log_id)" +
                   "values( '" + fromemail + "','" + HappyCode + "','" + SqlText(Subject.Trim()) + "','" + ticketprefix + "','" + conversationmode + "'" +
                   ",GETDATE(),'" + CustomerName.Trim().Replace("'", "''") + "'," +
                   " NULL,'" + PhoneNo.Trim().Replace("'", "''") + "','" + functionClassObj.StringToInt(queue) + "', '" + functionClassObj.StringToInt(category_id) + "',0," +
                   "'" + Email_id.Trim().Replace("'", "''") + "','" + fromemail + "',NULL,NULL,NULL,  '" + functionClassObj.StringToInt(Status_id) + "',NULL,NULL,'" + AgentUser_Id + "',GETDATE()," +
                            "'" + AgentUser_Id + "','"+ SqlText(Log_id) + "');SELECT SCOPE_IDENTITY()";
                NewTicketId = functionClassObj.ExecuteScalarString(SQLQuery);

                // Built after the insert because the display id embeds the new identity.
                ticketid = @"[#" + ticketprefix + "" + DateTime.Now.ToString(dateformat) + "-" + NewTicketId + "]";

                #region Send Mail
                var Conbody = Content;
                subject = functionClassObj.ReplaceTemplateContent(subject, ticketid, PhoneNo, "", "", Conbody, Subject, "", "", "",
                            CustomerName, fromemail, Email_id, "", HappyCode, "", "", "");
                var EmailMessId = functionClassObj.GenerateGuid("");
                functionClassObj.SaveXmlFile(Conbody, Email_id, "", Subject, fromemail, EmailMessId, DateTime.Now.ToString("yyyyMMdd"));

                #endregion
                if (string.IsNullOrEmpty(subject))
                {
                    functionClassObj.ExecuteCommand("UPDATE Ticket_Master SET ticket_id='" + ticketid + "' where ticket_unique_id=" + NewTicketId + "");
                }
                else
                {
                    functionClassObj.ExecuteCommand("UPDATE Ticket_Master SET ticket_id='" + ticketid + "',subject='" + SqlText(subject) + "' where ticket_unique_id=" + NewTicketId + "");
                }

                functionClassObj.ExecuteScalarString(@"INSERT INTO conversation_master(conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,sms_conversation,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,sms_status,no_of_try,max_try,email_message_id) 
                                            values(GETDATE(),'" + conversationmode + "','" + NewTicketId + "','" + ticketid + "','" + PhoneNo.Trim().Replace("'", "''") + "', '" + functionClassObj.StringToInt(fromemailId) + "','" + fromemail + "','" + SqlText(Email_id) + "',NULL, NULL,N'" + SqlText(Subject.Trim()) + @"',
                                            null, '" + functionClassObj.StringToInt(category_id) + "',NULL, '" + functionClassObj.StringToInt(Status_id) + "',NULL, '" + functionClassObj.StringToInt(queue) + @"',
                                            '" + AgentUser_Id + "','none','none',0,0,'" + EmailMessId + "');select SCOPE_IDENTITY(); EXEC DBO.USP_INS_TICKET_LOG '" + NewTicketId + "','" + AgentUser_Id + "','New Ticket','New ticket generated On call' ");

                // The email and SMS statuses start at none and become NEW only for non-empty
                // templates, deciding whether the auto-reply row is added.
                Emailtatus = SMSStatus = "none";
                if (!string.IsNullOrEmpty(EmailBody))
                {
                    EmailBody = functionClassObj.ReplaceTemplateContent(EmailBody, ticketid, PhoneNo, "", "", Conbody, Subject, "", "", "",
                        CustomerName, fromemail, Email_id, "", HappyCode, "", "", "");
                    Emailtatus = "NEW";
                }
                if (!string.IsNullOrEmpty(SMSBody))
                {
                    SMSBody = functionClassObj.ReplaceTemplateContent(SMSBody, ticketid, PhoneNo, "", "", Conbody, Subject, "", "", "",
                        CustomerName, fromemail, Email_id, "", HappyCode, "", "", "");
                    SMSStatus = "NEW";
                }
                if (SMSStatus == "NEW" || Emailtatus == "NEW")
                {
                    var EmailMessId1 = functionClassObj.GenerateGuid("");
                    functionClassObj.SaveXmlFile(EmailBody, Email_id, "", subject, fromemail, EmailMessId1, DateTime.Now.ToString("yyyyMMdd"));

                    functionClassObj.ExecuteScalarString(@"INSERT INTO conversation_master(conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,sms_conversation,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,sms_status,no_of_try,max_try,email_message_id) 
                                            values(GETDATE(),'Auto Reply Email','" + NewTicketId + "','" + ticketid + "','" + PhoneNo.Trim().Replace("'", "''") + "', '" + functionClassObj.StringToInt(fromemailId) + "','" + fromemail + "','" + Email_id.Trim().Replace("'", "''") + "',NULL, NULL,N'" + SqlText(subject) + @"',
                                            N'" + HttpContext.Current.Server.HtmlEncode(SMSBody) + "', '" + functionClassObj.StringToInt(category_id) + "',NULL, '" + functionClassObj.StringToInt(Status_id) + "',NULL, '" + functionClassObj.StringToInt(queue) + @"',
                                            '" + AgentUser_Id + "','" + Emailtatus + "','" + SMSStatus + "',0,0,'" + EmailMessId1 + "');select SCOPE_IDENTITY(); EXEC DBO.USP_INS_TICKET_LOG '" + NewTicketId + "','" + AgentUser_Id + "','Manual Reply','Auto Reply Manual' ");
                }


                // Reads the ManagerAlert template's user SMS body; with no such template, no alert
                // is sent.
                var alert = FunctionClassObj.ExecuteScalarString("SELECT TOP 1 sms_template_body_user FROM template_master WHERE template_name='ManagerAlert'");
                if (!string.IsNullOrEmpty(alert))
                {
                    alert = functionClassObj.ReplaceTemplateContent(alert, ticketid, PhoneNo, "", "", Conbody, Subject, "", "", "",
                        CustomerName, fromemail, Email_id, "", HappyCode, "", "", "");
                    // The alert uses the SMS_API value stored on the ticket's queue.
                    var SMS_API = FunctionClassObj.ExecuteScalarString("SELECT TOP 1 SMS_API FROM QUEUE_MASTER where queue_id='" + queue + "'");
                    // AlertToManger contains no await, so its body runs to completion before this
                    // call returns, and it catches its own exceptions, so alert failures do not
                    // reach this method's catch.
                    AlertToManger(Engg_PhoneNo, alert, SMS_API);
                }

                // Assigns the ticket to the agent found by user name.
                functionClassObj.GenerateXMLFile_ManualAssign(NewTicketId, AgentUser_Id, "", queue);

                // The success text includes the raw identity, not the bracketed display id.
                _Response = @"Ticket ID:- " + NewTicketId + " Generate Successfully";
                Response.Write(_Response);
            }

        }
        catch (System.Exception ex)
        {
            Response.Write(ex.Message);
        }
    }

    /// <summary>
    /// IVR ticket creation without an agent: Agentid stays empty, so assigned_by,
    /// ticket_created_by, login_id and the log entry receive an empty value, and neither an
    /// assignment nor a manager alert follows. The answer is the bare ticket number rather than a
    /// message.
    /// </summary>
    public void GenerateTicketIVR(string PhoneNo, string Email_id, string QueueName, string Content, string Subject, string Category, string CustomerName)
    {
        FunciotnClass functionClassObj = new FunciotnClass();
        try
        {
            string Status_id = "", Agentid = "";
            functionClassObj.GenerateTextLog("ip:-" + functionClassObj.IPAddress + " phoneno:- " + PhoneNo + " Email_id:- " + Email_id + " Content:- " + Content + " Subject:- " + Subject + " CustomerName:- " + CustomerName + "", "APILog");
            if ((String.IsNullOrEmpty(PhoneNo)) || (PhoneNo.Length != 10))
            {
                Response.Write("Invalid Phone no");
                return;
            }
            else
            {

                // Same queue and category lookup as GenerateTicket, without user rights.
                DataTable dt = functionClassObj.GetData(" SELECT TOP 1 (select top 1 status_id from status_master where status='Open')Status_id,a.queue_id,emailaccount_id,email_id," +
                                            "(SELECT TOP 1 category_id FROM category_master WHERE NAME='" + SqlText(Category) + "')Category  " +
                                            " from queue_master a JOIN queue_account_master qa ON qa.queue_id=a.queue_id JOIN emailaccount_master b ON qa.default_account_id=b.emailaccount_id where a.name='" + SqlText(QueueName) + "' AND a.isactive=1  ");

                if (dt.Rows.Count > 0)
                {
                    queue = dt.Rows[0]["queue_id"].ToString();
                    Status_id = dt.Rows[0]["Status_id"].ToString();
                    category_id = dt.Rows[0]["Category"].ToString();
                    fromemail = dt.Rows[0]["email_id"].ToString();
                    fromemailId = dt.Rows[0]["emailaccount_id"].ToString();

                }
                else
                {
                    _Response = "No record found in queue and email account";
                    Response.Write(_Response);
                    return;
                }
                // Company-wide or queue-specific prefix, split on ## exactly as in the other
                // creation paths.
                if (!functionClassObj.StringToBool(functionClassObj.ExecuteScalarString("select isqueuewiseprefix from company_setup with(nolock)")))
                {
                    dateformat = functionClassObj.ExecuteScalarString("select ticket_prefix from company_setup with(nolock)");

                    if(dateformat=="")
                    {
                        _Response = "Please set ticket prefix";
                        Response.Write(_Response);
                        return;
                    }
                    string[] strSplit = dateformat.Split(new[] { "##" }, StringSplitOptions.None);
                    ticketprefix = strSplit[0];
                    dateformat = strSplit[1];
                }
                else
                {
                     dateformat = functionClassObj.ExecuteScalarString("select ticket_prefix from queue_master with(nolock) where queue_id=" + functionClassObj.StringToInt(queue));

                    if(dateformat=="")
                    {
                        _Response = "Please set ticket prefix";
                        Response.Write(_Response);
                        return;
                    }
                    string[] strSplit = dateformat.Split(new[] { "##" }, StringSplitOptions.None);
                    ticketprefix = strSplit[0];
                    dateformat = strSplit[1];
                }

                var resp = functionClassObj.GetTemplate(queue, "Open");
                var subject = resp.Item1;
                var EmailBody = resp.Item2;
                var SMSBody = resp.Item3;

                // The code is stored on the ticket and put into templates, as in the other
                // creation paths.
                HappyCode = NewHappyCode();

                SQLQuery = @"INSERT INTO Ticket_Master(Incoming_Mail_id,Happy_Code,subject,ticket_prefix,start_mode,start_date,customer_name," +
                   "unique_id,phone_no,queue_id,category_id, subcategory_id,[from],[to],cc,bcc,priority_id,status_id,assigned_to,isassigned,assigned_by,assigned_on,ticket_created_by)" +
                   "values( '" + fromemail + "','" + HappyCode + "','" + SqlText(Subject.Trim()) + "','" + ticketprefix + "','" + conversationmode + "'" +
                   ",GETDATE(),'" + CustomerName.Trim().Replace("'", "''") + "'," +
                   " NULL,'" + PhoneNo.Trim().Replace("'", "''") + "','" + functionClassObj.StringToInt(queue) + "', '" + functionClassObj.StringToInt(category_id) + "',0," +
                   "'" + Email_id.Trim().Replace("'", "''") + "','" + fromemail + "',NULL,NULL,NULL,  '" + functionClassObj.StringToInt(Status_id) + "',NULL,NULL,'" + Agentid + "',GETDATE()," +
                            "'" + Agentid + "');SELECT SCOPE_IDENTITY()";
                NewTicketId = functionClassObj.ExecuteScalarString(SQLQuery);

                ticketid = @"[#" + ticketprefix + "" + DateTime.Now.ToString(dateformat) + "-" + NewTicketId + "]";

                // The prefix and the dash are dropped as well: format yyMMdd and identity 57 give
                // the current date as yyMMdd followed directly by 57.
                var resultTicketId = DateTime.Now.ToString(dateformat) + NewTicketId;  //Without [#  ] 

                #region Send Mail
                var Conbody = Content;
                subject = functionClassObj.ReplaceTemplateContent(subject, ticketid, PhoneNo, "", "", Conbody, Subject, "", "", "",
                            CustomerName, fromemail, Email_id, "", HappyCode, "", "", "");
                var EmailMessId = functionClassObj.GenerateGuid("");
                functionClassObj.SaveXmlFile(Conbody, Email_id, "", Subject, fromemail, EmailMessId, DateTime.Now.ToString("yyyyMMdd"));

                #endregion
                if (string.IsNullOrEmpty(subject))
                {
                    functionClassObj.ExecuteCommand("UPDATE Ticket_Master SET ticket_id='" + ticketid + "' where ticket_unique_id=" + NewTicketId + "");
                }
                else
                {
                    functionClassObj.ExecuteCommand("UPDATE Ticket_Master SET ticket_id='" + ticketid + "',subject='" + SqlText(subject) + "' where ticket_unique_id=" + NewTicketId + "");
                }

                functionClassObj.ExecuteScalarString(@"INSERT INTO conversation_master(conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,sms_conversation,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,sms_status,no_of_try,max_try,email_message_id) 
                                            values(GETDATE(),'" + conversationmode + "','" + NewTicketId + "','" + ticketid + "','" + PhoneNo.Trim().Replace("'", "''") + "', '" + functionClassObj.StringToInt(fromemailId) + "','" + fromemail + "','" + SqlText(Email_id) + "',NULL, NULL,N'" + SqlText(Subject.Trim()) + @"',
                                            null, '" + functionClassObj.StringToInt(category_id) + "',NULL, '" + functionClassObj.StringToInt(Status_id) + "',NULL, '" + functionClassObj.StringToInt(queue) + @"',
                                            '" + Agentid + "','none','none',0,0,'" + EmailMessId + "');select SCOPE_IDENTITY(); EXEC DBO.USP_INS_TICKET_LOG '" + NewTicketId + "','" + Agentid + "','New Ticket','New ticket generated On call' ");

                Emailtatus = SMSStatus = "none";
                if (!string.IsNullOrEmpty(EmailBody))
                {
                    EmailBody = functionClassObj.ReplaceTemplateContent(EmailBody, ticketid, PhoneNo, "", "", Conbody, Subject, "", "", "",
                        CustomerName, fromemail, Email_id, "", HappyCode, "", "", "");
                    // The email status stays none even when an email template exists, so in this
                    // path only a non-empty SMS template triggers the auto-reply row and its XML
                    // file.
                    Emailtatus = "none";
                }
                if (!string.IsNullOrEmpty(SMSBody))
                {
                    SMSBody = functionClassObj.ReplaceTemplateContent(SMSBody, ticketid, PhoneNo, "", "", Conbody, Subject, "", "", "",
                        CustomerName, fromemail, Email_id, "", HappyCode, "", "", "");
                    SMSStatus = "NEW";
                }
                if (SMSStatus == "NEW" || Emailtatus == "NEW")
                {
                    var EmailMessId1 = functionClassObj.GenerateGuid("");
                    functionClassObj.SaveXmlFile(EmailBody, Email_id, "", subject, fromemail, EmailMessId1, DateTime.Now.ToString("yyyyMMdd"));

                    functionClassObj.ExecuteScalarString(@"INSERT INTO conversation_master(conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,sms_conversation,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,sms_status,no_of_try,max_try,email_message_id) 
                                            values(GETDATE(),'Auto Reply Email','" + NewTicketId + "','" + ticketid + "','" + PhoneNo.Trim().Replace("'", "''") + "', '" + functionClassObj.StringToInt(fromemailId) + "','" + fromemail + "','" + Email_id.Trim().Replace("'", "''") + "',NULL, NULL,N'" + SqlText(subject) + @"',
                                            N'" + HttpContext.Current.Server.HtmlEncode(SMSBody) + "', '" + functionClassObj.StringToInt(category_id) + "',NULL, '" + functionClassObj.StringToInt(Status_id) + "',NULL, '" + functionClassObj.StringToInt(queue) + @"',
                                            '" + Agentid + "','" + Emailtatus + "','" + SMSStatus + "',0,0,'" + EmailMessId1 + "');select SCOPE_IDENTITY(); EXEC DBO.USP_INS_TICKET_LOG '" + NewTicketId + "','" + Agentid + "','Manual Reply','Auto Reply Manual' ");
                }
                // The short number is the whole response body.
                _Response = resultTicketId;
                Response.Write(_Response);

            }

        }
        catch (System.Exception ex)
        {
            Response.Write(ex.Message);
        }
    }

    /// <summary>
    /// Sends the alert to each comma-separated entry that is exactly ten characters long. The split
    /// keeps spaces, so "1111111111, 2222222222" sends only to the first number. Any exception ends
    /// the loop, and the method still returns an empty string.
    /// </summary>
    public async Task<string> AlertToManger(string PhoneNo, string SMSBody,string SMS_API)
    {
        string[] PhoneNoArry;

        try
        {
            PhoneNoArry = PhoneNo.Split(',');
            foreach (String x in PhoneNoArry)
            {
                if (x.Length == 10)
                {
                    FunctionClassObj.SendSMS(SMS_API, x, SMSBody, "");
                }
            }
            return "";
        }
        catch (System.Exception)
        {
            return "";
        }
    }
}
