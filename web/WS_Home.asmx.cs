/*
 * Exposes script-callable ASMX web methods for a home dashboard, each reading the logged-in user's
 * id and type from session state. Most methods turn a JSON formData string into cls_Home, build a
 * T-SQL batch by string concatenation, run it through FunctionClassObj and return a hand-built
 * JSON envelope with Status, Message, Error and the serialized DataSet. The envelope's Status is
 * true on both success and failure. Only Message, "101" from the try block or "404" from the
 * catch, tells the caller which branch ran.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Services;
using Newtonsoft.Json;


/// <summary>
/// Summary description for WS_Home
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WS_Home : System.Web.Services.WebService
{
    /// <summary>
    /// Field initializers run before this body, so FunctionClassObj already exists when
    /// CheckSession is called for each new service instance.
    /// </summary>
    public WS_Home()
    {
        FunctionClassObj.CheckSession();
    }

    #region Variables
    /// <summary>
    /// Shared helper for every database call, session check, integer parsing and error text in this
    /// class.
    /// </summary>
    FunciotnClass FunctionClassObj = new FunciotnClass();
    /// <summary>
    /// Holds the last result; every success path overwrites it before serializing, and CheckLogin
    /// serializes whatever it holds.
    /// </summary>
    DataSet dataset = new DataSet();
    String Response = string.Empty;
    MyDataPage MDPobj = new MyDataPage();
    #endregion

    #region Json Deserilize
    /// <summary>
    /// Target of every formData deserialization; properties missing from the JSON keep their
    /// defaults, so an absent FromDate becomes DateTime.MinValue and an absent Queue stays null.
    /// </summary>
    private class cls_Home
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int userid { get; set; }
        public string GraphType { get; set; }
        public string LoginType { get; set; }
        public string Queue { get; set; }
    }
    #endregion
    #region Methods

    [System.Web.Services.WebMethod(EnableSession = true)]
    public string TotalCount(string formData)
    {
        try
        {
            // Builds one batch that returns the per-user ticket grid, the doughnut-chart data and,
            // for agents, dashboard counts.
            cls_Home Obj = JsonConvert.DeserializeObject<cls_Home>(formData);
            var user_id = System.Web.HttpContext.Current.Session["user_id"].ToString();
            // A Queue of "0" is expanded to an explicit comma list of queue ids before it is used.
            if (Obj.Queue == "0")
            {
                // User id "1" gets every queue; any other user gets only queues with queue_view =
                // 1 in their rights rows.
                if (user_id == "1")
                {
                    // COALESCE starts the list with no leading comma: ids 3, 5 and 9 give "3,5,9".
                    Obj.Queue = FunctionClassObj.ExecuteScalarString(@"DECLARE @List VARCHAR(8000); select @List = COALESCE(@List + ',', '') + CAST(queue_id AS VARCHAR) 
                        from queue_master; select @List");
                }
                else
                {
                    Obj.Queue = FunctionClassObj.ExecuteScalarString(@"DECLARE @List VARCHAR(8000); select @List = COALESCE(@List + ',', '') + CAST(queue_id AS VARCHAR) 
                        from queuerights_master where user_id = '" + user_id + "' and queue_view = 1; select @List");
                }
            }
            // A null Queue becomes empty, and apostrophes are doubled so the value stays inside
            // its quoted literal, e.g. a'b becomes a''b.
            Obj.Queue = (Obj.Queue ?? string.Empty).Replace("'", "''");

            var sqlQry = @"EXEC USP_SET_TicketCount '" + user_id + "','" + Obj.FromDate.ToString("yyyy-MM-dd") + "','" + Obj.ToDate.ToString("yyyy-MM-dd") + "','" + Obj.Queue + "','" + System.Web.HttpContext.Current.Session["user_type"].ToString() + @"'"
                + " SELECT A.*,um.user_name Agent,case when Last_Login is not null then convert(varchar(5),ULL.Last_Login,108) else '00:00' end [Login]"
            + " ,case when Last_Login is not null then 'On Work' else 'Logout' end[State]";

            // When the dates are exactly 1999-01-01 and 9999-01-01, the ticket-count function gets
            // GETDATE() for both bounds instead of the posted dates.
            if (Obj.FromDate.ToString("yyyy-MM-dd") == "1999-01-01" && Obj.ToDate.ToString("yyyy-MM-dd") == "9999-01-01")
            {
                sqlQry += " FROM USER_MASTER UM join dbo.FN_SEL_HIERARCHY('" + user_id + "') hie on hie.user_id=um.user_id CROSS APPLY DBO.FN_USER_TICKET_COUNT(UM.USER_ID,'" + Obj.Queue + "',GETDATE(),GETDATE()) A ";
            }
            else
            {
                sqlQry += " FROM USER_MASTER UM join dbo.FN_SEL_HIERARCHY('" + user_id + "') hie on hie.user_id=um.user_id CROSS APPLY DBO.FN_USER_TICKET_COUNT(UM.USER_ID,'" + Obj.Queue + "','" + Obj.FromDate.ToString("yyyy-MM-dd") + "','" + Obj.ToDate.ToString("yyyy-MM-dd") + "') A ";
            }
            // The derived table takes each user's highest userlogin_log id, and the join back to
            // userlogin_log fetches that latest row, which feeds the Login and State columns.
            sqlQry += " LEFT JOIN(select user_id, max(id)id from userlogin_log group by user_id)LLog ";
            sqlQry += " on UM.user_id = LLog.user_id ";
            sqlQry += " left join userlogin_log ULL ";
            sqlQry += " on LLog.id = ULL.id";
            // Excludes users whose type is 'admin'.
            sqlQry += " where um.user_type in (select id from UserType_Master where UserType!='admin')";

            // The match ignores case, so "Login" and "LOGIN" both filter; any other value,
            // including an empty one, applies no login filter, while a null LoginType throws and
            // reaches the catch.
            if (Obj.LoginType.ToLower() == "login")
            {
                sqlQry += " AND Last_Login is not null";
            }
            else if (Obj.LoginType.ToLower() == "logout")
            {
                sqlQry += " AND Last_Login is null";
            }
            sqlQry += @" EXEC TicketCountForDoughnutChart '" + user_id + "','" + Obj.FromDate.ToString("yyyy-MM-dd") + "','" + Obj.ToDate.ToString("yyyy-MM-dd") + "','" + Obj.Queue + "','" + System.Web.HttpContext.Current.Session["user_type"].ToString() + @"'";
            // Only for an agent, compared without case, does a further EXEC go into the batch,
            // with an empty second argument.
            if (System.Web.HttpContext.Current.Session["user_type"].ToString().ToLower() == "agent")
            {
                sqlQry += @" EXEC sp_AgentDashboard_Count '" + user_id + "','','" + Obj.FromDate.ToString("yyyy-MM-dd") + "','" + Obj.ToDate.ToString("yyyy-MM-dd") + "','" + Obj.Queue + "'";
            }
            // The statements run in the order they were appended, because the whole batch is
            // passed as one string.
            dataset = FunctionClassObj.GetDataSet(sqlQry);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception Ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(Ex) + "\"}";
        }
    }

    [System.Web.Services.WebMethod(EnableSession = true)]
    public string AgentLogOut(string formData)
    {
        try
        {
            // The acting user from session is logged as ActionBy, separate from the user being
            // logged out.
            int user_id = FunctionClassObj.StringToInt(Convert.ToString(System.Web.HttpContext.Current.Session["user_id"]));
            cls_Home Obj = JsonConvert.DeserializeObject<cls_Home>(formData);
            // For the posted userid, a userlogin_log row is added with Logout set to the server
            // time and the caller's IP address, and Is_login is cleared; both statements go in one
            // command.
            FunctionClassObj.ExecuteCommand(@"Insert into userlogin_log(user_id,Logout,Ip_address,ActionBy)values('" + Obj.userid + @"',GETDATE(),'" + MDPobj.IP_Address() + "','" + user_id + "');update user_master set Is_login=0 where user_id='" + Obj.userid + "';");

            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" }";
        }
        catch (Exception Ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(Ex) + "\"}";
        }
    }

    [System.Web.Services.WebMethod(EnableSession = true)]
    public string GetGraphData(string formData)
    {
        try
        {
            cls_Home Obj = JsonConvert.DeserializeObject<cls_Home>(formData);
            var user_id = System.Web.HttpContext.Current.Session["user_id"].ToString();
            // Same "0" expansion as in TotalCount, but the result is not null-coalesced.
            if (Obj.Queue == "0")
            {
                if (user_id == "1")
                {
                    Obj.Queue = FunctionClassObj.ExecuteScalarString(@"DECLARE @List VARCHAR(8000); select @List = COALESCE(@List + ',', '') + CAST(queue_id AS VARCHAR) 
                        from queue_master; select @List");
                }
                else
                {
                    Obj.Queue = FunctionClassObj.ExecuteScalarString(@"DECLARE @List VARCHAR(8000); select @List = COALESCE(@List + ',', '') + CAST(queue_id AS VARCHAR) 
                        from queuerights_master where user_id = '" + user_id + "' and queue_view = 1; select @List");
                }
            }
            // If Obj.Queue or Obj.GraphType is null here, Replace throws and the catch returns the
            // 404 envelope. The two procedures run in sequence in one batch and take the same four
            // arguments.
            var sqlQry = "EXEC USP_SEL_GRAPH '" + Obj.GraphType.Replace("'", "''") + "'," + user_id + ",'" + Obj.Queue.Replace("'", "''") + "','" + System.Web.HttpContext.Current.Session["user_type"].ToString() + "'; EXEC [USP_SEL_STATUSWISEGRAPH] '" + Obj.GraphType.Replace("'", "''") + "'," + user_id + ",'" + Obj.Queue.Replace("'", "''") + "','" + System.Web.HttpContext.Current.Session["user_type"].ToString() + "';";
            dataset = FunctionClassObj.GetDataSet(sqlQry);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception Ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(Ex) + "\"}";
        }
    }

    [System.Web.Services.WebMethod(EnableSession = true)]
    public string BindQueue()
    {
        try
        {
            var user_id = System.Web.HttpContext.Current.Session["user_id"].ToString();
            // DISTINCT collapses a queue that several rights rows point to into one row.
            var sqlQry = "SELECT DISTINCT QM.queue_id,QM.name FROM queue_master QM JOIN queuerights_master QRM ON QM.queue_id = QRM.queue_id ";
            // Users other than "1" see only queues granted to users in the hierarchy returned for
            // their id.
            if (user_id != "1") sqlQry += " JOIN DBO.FN_SEL_HIERARCHY(" + user_id + ") A ON A.user_id = QRM.user_id ";
            sqlQry += " WHERE queue_view = 1 ";
            dataset = FunctionClassObj.GetDataSet(sqlQry);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception Ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(Ex) + "\"}";
        }
    }

    [System.Web.Services.WebMethod(EnableSession = true)]
    public string GetChilsUser(string formData)
    {
        try
        {
            // Returns the same grid columns as TotalCount for users whose manager_id equals the
            // posted userid.
            cls_Home Obj = JsonConvert.DeserializeObject<cls_Home>(formData);
            var user_id = System.Web.HttpContext.Current.Session["user_id"].ToString();
            // Unlike TotalCount, a Queue of "0" is passed through as is, not expanded to a list.
            Obj.Queue = (Obj.Queue ?? string.Empty).Replace("'", "''");

            var sqlQry = string.Empty;
            sqlQry += " SELECT A.*,um.user_name Agent,case when Last_Login is not null then convert(varchar(5),ULL.Last_Login,108) else '00:00' end [Login]"
            + " ,case when Last_Login is not null then 'On Work' else 'Logout' end[State]";
            // The same date pair as in TotalCount makes the ticket-count function use GETDATE()
            // for both bounds.
            if (Obj.FromDate.ToString("yyyy-MM-dd") == "1999-01-01" && Obj.ToDate.ToString("yyyy-MM-dd") == "9999-01-01")
            {
                sqlQry += " FROM USER_MASTER UM JOIN DBO.[FN_SEL_HIERARCHY] ('" + user_id + "') HIE ON HIE.user_id=um.user_id CROSS APPLY DBO.FN_USER_TICKET_COUNT(UM.USER_ID,'" + Obj.Queue + "',GETDATE(),GETDATE()) A ";
            }
            else
            {
                sqlQry += " FROM USER_MASTER UM JOIN DBO.[FN_SEL_HIERARCHY] ('" + user_id + "') HIE ON HIE.user_id=um.user_id CROSS APPLY DBO.FN_USER_TICKET_COUNT(UM.USER_ID,'" + Obj.Queue + "','" + Obj.FromDate.ToString("yyyy-MM-dd") + "','" + Obj.ToDate.ToString("yyyy-MM-dd") + "') A ";
            }
            sqlQry += " LEFT JOIN(select user_id, max(id)id from userlogin_log group by user_id)LLog ";
            sqlQry += " on UM.user_id = LLog.user_id ";
            sqlQry += " left join userlogin_log ULL ";
            // userid is an int, so it is appended as a bare number; neither the admin filter nor
            // the LoginType filter is applied here.
            sqlQry += " on LLog.id = ULL.id WHERE manager_id = " + Obj.userid;
            dataset = FunctionClassObj.GetDataSet(sqlQry);
            Response = "101";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception Ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(Ex) + "\"}";
        }
    }

    [System.Web.Services.WebMethod(EnableSession = true)]
    public string CheckLogin()
    {
        try
        {
            // Runs no query and serializes the current values of the Response and dataset fields.
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";
        }
        catch (Exception Ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(Ex) + "\"}";
        }
    }
    #endregion
}
