/*
 * Serves an ASP.NET script web service behind a user login log page: one method fills a user
 * picker and the other returns login and logout history as JSON. Both methods first check the same
 * page right, then deserialize the posted JSON into cls_UserLogin_Log and build a SQL string from
 * it and the session's user id. The result of FunctionClassObj.GetDataSet comes back inside a
 * hand-built JSON envelope. User id "1" sees every user, any other id only the users returned by
 * DBO.FN_SEL_HIERARCHY for that id, and a queue_id other than "0" narrows results to users with
 * view rights on that queue.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Data;
using System.Data.SqlClient;
using System.Web.Services.Protocols;
using Newtonsoft.Json;


[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]

public class WS_UserLogin_Log : System.Web.Services.WebService
{
    /// <summary>
    /// Supplies the session check, the rights check, query execution and error text; each service
    /// instance creates its own.
    /// </summary>
    FunciotnClass FunctionClassObj = new FunciotnClass();
    /// <summary>
    /// Each method overwrites this before reading it, so nothing carries over between calls.
    /// </summary>
    System.Data.DataSet dataset = new DataSet();
    /// <summary>
    /// Holds the Message code: "101" on success and "404" after a caught exception.
    /// </summary>
    string Response = string.Empty;

    public WS_UserLogin_Log()
    {
        // Running the session check in the constructor means it happens before any web method body
        // on this instance.
        FunctionClassObj.CheckSession();
    }

    private static string SqlText(string value)
    {
        // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Brien
        // becomes O''Brien; null becomes an empty string.
        return value == null ? "" : value.Replace("'", "''");
    }

    [WebMethod(EnableSession = true)]
    public string User_BindDropDown(string formData)
    {
        try
        {

            // A refusal still reports Status true, so callers must tell outcomes apart by Message
            // ("999" here), not by Status.
            if (!FunctionClassObj.ActionRights(@"User_Right", @"UserLoginLog.aspx", "form_open"))// validation for user_rights    
            { return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }"; }
            string strQry = "";
            cls_UserLogin_Log getFormValues = JsonConvert.DeserializeObject<cls_UserLogin_Log>(formData);
            // If either session key is missing, ToString throws; the catch below turns that into a
            // "404" reply.
            string userid = System.Web.HttpContext.Current.Session["user_id"].ToString();
            string queueids = System.Web.HttpContext.Current.Session["queueids"].ToString();

            // User "1" is matched as a string and lists every user; other users only get their
            // hierarchy.
            if (userid == "1")
            {
                strQry += @"select user_master.user_id,User_name from user_master with(nolock)";
                // "0" means no queue filter. A null queue_id is not equal to "0", so it still adds
                // the join, with an empty queue id.
                if(getFormValues.queue_id!="0")
                {
                    strQry += @" join queuerights_master on queuerights_master.user_id=user_master.user_id and queue_view=1 and queue_id='" + SqlText(getFormValues.queue_id) + "' ";
                }
                // Leaves the caller out of the list; "order by 2" sorts by User_name, the second
                // selected column.
                strQry += @" where user_master.user_id!=" + userid + " order by 2";
            }
            else
            {
                // Joining the table function limits the list to the user ids it returns for the
                // caller.
                strQry += @"select a.user_id,User_name from user_master a with(nolock) JOIN DBO.FN_SEL_HIERARCHY('" +userid+"') hh on hh.USER_ID=a.USER_ID ";
                if (getFormValues.queue_id != "0")
                {
                    strQry += @" join queuerights_master on queuerights_master.user_id=a.user_id and queue_view=1 and queue_id='" + SqlText(getFormValues.queue_id) + "' ";
                }
                strQry += @" where a.user_id!=" + userid + " order by 2";
            }
            dataset = FunctionClassObj.GetDataSet(strQry);
            Response = "101";
            // Json.NET serializes the whole DataSet, so every table GetDataSet returns ends up
            // under Data.
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";

        }
        catch (Exception ex)
        {
            Response = "404";
            // Any exception, including a failed deserialize or SQL error, gives Message "404" with
            // Error_Message's text and no Data.
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }
    [WebMethod(EnableSession = true)]
    public string SearchLogRecords(string formData)
    {
        try
        {
            if (!FunctionClassObj.ActionRights(@"User_Right", @"UserLoginLog.aspx", "form_open"))
            { return "{\"Status\":true , \"Message\":\"999\" ,\"Error\":\"UnAuthorize Action\" }"; }

            string Query = "";
            // Only a single space, which separates "where 1 =1" from the "and" clauses appended
            // after it.
            string Restriction = " ";
            string userid = System.Web.HttpContext.Current.Session["user_id"].ToString();
            cls_UserLogin_Log getFormValues = JsonConvert.DeserializeObject<cls_UserLogin_Log>(formData);
            // An empty or null ExportToExcel selects the paged on-screen queries. Any other value
            // selects the export queries below, which return every matching row.
            if(getFormValues.ExportToExcel == "" || getFormValues.ExportToExcel == null)
            {
                // ReportType 2 gives one summary row per user name, 1 gives one row per log entry,
                // and any other value leaves Query as "".
                if (getFormValues.ReportType == 2)
                {
                    // Login_Hrs spans the earliest login to the latest logout. For example, 93784
                    // seconds gives 93784/86400 = 1 day and a remainder of 7384 seconds, which
                    // style 108 shows as "1d 02:03:04". The isnull guards only the time part. When
                    // either bound is NULL the day part is NULL, so under SQL Server's default
                    // null concatenation the whole value is NULL.
                    Query = @"select  ROW_NUMBER() over(order by usm.name)[SNo], usm.name ,min(Last_Login)Login_date,max(Logout) Logout_Date,SUM(CASE WHEN Last_Login is not null THEN 1 ELSE 0 END) Login_Count, 
                             SUM(CASE WHEN Logout is not null THEN 1 ELSE 0 END) Logout_Count,
                             Convert(varchar,Datediff(ss, MIN(Last_Login), max(Logout))/86400)+'d '+convert(varchar,dateadd(ss,isnull(Datediff(ss, MIN(Last_Login), max(Logout))%86400,0),0),108) Login_Hrs
                             from UserLogin_Log USL join User_master usm on USL.user_id = usm.user_id ";

                    if (getFormValues.queue_id != "0")
                    {
                        Query += @" JOIN queuerights_master qrm on qrm.user_id=USL.user_id and queue_id='" + SqlText(getFormValues.queue_id) + "' AND queue_view=1 ";
                    }
                    // Same scoping rule as in User_BindDropDown: only user "1" skips the hierarchy
                    // join.
                    if (userid != "1")
                    {
                        Query += " JOIN DBO.FN_SEL_HIERARCHY('" + userid + "') HIE ON HIE.USER_ID=usm.user_id ";
                    }
                    // "1 =1" lets every later condition start with "and" whether or not the user
                    // filter is added.
                    Query += @"where 1 =1 " + Restriction;
                    // A UserId of 0 (the default when the JSON omits it) or below means all users.
                    if (getFormValues.UserId > 0)
                        Query += @"and usm.user_id='" + getFormValues.UserId.ToString().Trim().Replace("'", "''") + "'";
                    
                    // Dates are compared without their time part and both ends are inclusive. A
                    // row matches when either its login date or its logout date falls in the
                    // range, e.g. a login on todate at 23:59 is kept.
                    Query += @"and (convert(date,USL.Last_Login) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "')" +
                             @" or convert(date,USL.Logout) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "'))";
                    // Grouping is by display name, so rows are summed per name rather than per
                    // user id.
                    Query += " GROUP BY usm.name ";

                    // The offset is (PageIndex-1)*PageSize, e.g. page 3 with size 20 skips 40 and
                    // returns rows 41 to 60. Because ROW_NUMBER is computed before OFFSET, SNo
                    // keeps counting across pages. The second SELECT in the same batch returns a
                    // second table with RecordCount, PageSize and PageIndex for the pager.
                    Query += " ORDER BY usm.name asc " +
                             "OFFSET CASE WHEN " + getFormValues.PageIndex + "=1 THEN 0 ELSE (" + getFormValues.PageIndex + "-1)*" + getFormValues.PageSize + " END ROWS " +
                             "FETCH NEXT " + getFormValues.PageSize + " ROWS ONLY " +
                             " SELECT Count(1) RecordCount," + getFormValues.PageSize + " PageSize," + getFormValues.PageIndex + " PageIndex FROM (SELECT Count(usm.name) RecordCount FROM UserLogin_Log USL join User_master usm on USL.user_id = usm.user_id ";

                    // The count query repeats every join and filter of the page query; the two
                    // must change together or RecordCount will not match the rows paged through.
                    if (getFormValues.queue_id != "0")
                    {
                        Query += @" JOIN queuerights_master qrm on qrm.user_id=USL.user_id and queue_id='" + SqlText(getFormValues.queue_id) + "' AND queue_view=1 ";
                    }
                    if (userid != "1")
                    {
                        Query += " JOIN DBO.FN_SEL_HIERARCHY('" + userid + "') HIE ON HIE.USER_ID=usm.user_id ";
                    }
                    Query += @"where 1 =1 " + Restriction;
                    if (getFormValues.UserId > 0)
                        Query += @"and usm.user_id='" + getFormValues.UserId.ToString().Trim().Replace("'", "''") + "'";

                    Query += @"and (convert(date,USL.Last_Login) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "')" +
                             @" or convert(date,USL.Logout) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "'))";
                    Query += " GROUP BY usm.name ";

                    // Wrapping the grouped query in a derived table makes RecordCount the number
                    // of name groups, not the number of log rows.
                    Query += " ) AS ddd";
                }
                else if (getFormValues.ReportType == 1)
                {
                    // Time and State come from Last_Login when it is set, otherwise from Logout,
                    // so each log row reads as either a login or a logout event.
                    Query = @"select ROW_NUMBER() over(order by usm.name)[SNo],usm.name,case when Last_Login is not null then Last_Login when Logout is not null then Logout End [Time] ,case when Last_Login is not null then 'Login' when Logout is not null then 'Logout' End [State],Ip_address 
                                 from UserLogin_Log USL join User_master usm on USL.user_id = usm.user_id ";

                    if (getFormValues.queue_id != "0")
                    {
                        Query += @" JOIN queuerights_master qrm on qrm.user_id=USL.user_id and queue_id='" + SqlText(getFormValues.queue_id) + "' AND queue_view=1 ";
                    }
                    if (userid != "1")
                    {
                        Query += " JOIN DBO.FN_SEL_HIERARCHY('" + userid + "') HIE ON HIE.USER_ID=usm.user_id ";
                    }
                    Query += @"where 1 =1 " + Restriction;
                    if (getFormValues.UserId > 0)
                        Query += @"and usm.user_id='" + getFormValues.UserId.ToString().Trim().Replace("'", "''") + "'";
                    Query += @"and (convert(date,USL.Last_Login) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "')" +
                             @" or convert(date,USL.Logout) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "'))";

                    // Here the count runs over the raw joined rows with no grouping, matching one
                    // output row per log entry.
                    Query += " ORDER BY usm.name asc " +
                             "OFFSET CASE WHEN " + getFormValues.PageIndex + "=1 THEN 0 ELSE (" + getFormValues.PageIndex + "-1)*" + getFormValues.PageSize + " END ROWS " +
                             "FETCH NEXT " + getFormValues.PageSize + " ROWS ONLY " +
                             " SELECT Count(1) RecordCount," + getFormValues.PageSize + " PageSize," + getFormValues.PageIndex + " PageIndex FROM UserLogin_Log USL join User_master usm on USL.user_id = usm.user_id  ";

                    if (getFormValues.queue_id != "0")
                    {
                        Query += @" JOIN queuerights_master qrm on qrm.user_id=USL.user_id and queue_id='" + SqlText(getFormValues.queue_id) + "' AND queue_view=1 ";
                    }
                    if (userid != "1")
                    {
                        Query += " JOIN DBO.FN_SEL_HIERARCHY('" + userid + "') HIE ON HIE.USER_ID=usm.user_id ";
                    }
                    Query += @"where 1 =1 " + Restriction;
                    if (getFormValues.UserId > 0)
                        Query += @"and usm.user_id='" + getFormValues.UserId.ToString().Trim().Replace("'", "''") + "'";
                    Query += @"and (convert(date,USL.Last_Login) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "')" +
                             @" or convert(date,USL.Logout) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "'))";

                }
              
            }

            else
            {
                // The export branch builds the same selects as above but without OFFSET/FETCH and
                // without the count query, so the DataSet holds a single table.
                if (getFormValues.ReportType == 2)
                {
                    Query = @"select  ROW_NUMBER() over(order by usm.name)[SNo], usm.name ,min(Last_Login)Login_date,max(Logout) Logout_Date,SUM(CASE WHEN Last_Login is not null THEN 1 ELSE 0 END) Login_Count, 
                             SUM(CASE WHEN Logout is not null THEN 1 ELSE 0 END) Logout_Count,
                             Convert(varchar,Datediff(ss, MIN(Last_Login), max(Logout))/86400)+'d '+convert(varchar,dateadd(ss,isnull(Datediff(ss, MIN(Last_Login), max(Logout))%86400,0),0),108) Login_Hrs
                             from UserLogin_Log USL join User_master usm on USL.user_id = usm.user_id ";

                    if (getFormValues.queue_id != "0")
                    {
                        Query += @" JOIN queuerights_master qrm on qrm.user_id=USL.user_id and queue_id='" + SqlText(getFormValues.queue_id) + "' AND queue_view=1 ";
                    }
                    if (userid != "1")
                    {
                        Query += " JOIN DBO.FN_SEL_HIERARCHY('" + userid + "') HIE ON HIE.USER_ID=usm.user_id ";
                    }
                    Query += @"where 1 =1 " + Restriction;
                    if (getFormValues.UserId > 0)
                        Query += @"and usm.user_id='" + getFormValues.UserId.ToString().Trim().Replace("'", "''") + "'";

                    Query += @"and (convert(date,USL.Last_Login) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "')" +
                             @" or convert(date,USL.Logout) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "'))";
                    Query += " GROUP BY usm.name ";

                    // Only the ordering is added here, so an export returns every matching group
                    // at once.
                    Query += " ORDER BY usm.name asc ";
                }
                else if (getFormValues.ReportType == 1)
                {
                    Query = @"select ROW_NUMBER() over(order by usm.name)[SNo],usm.name,case when Last_Login is not null then Last_Login when Logout is not null then Logout End [Time] ,case when Last_Login is not null then 'Login' when Logout is not null then 'Logout' End [State],Ip_address 
                                 from UserLogin_Log USL join User_master usm on USL.user_id = usm.user_id ";

                    if (getFormValues.queue_id != "0")
                    {
                        Query += @" JOIN queuerights_master qrm on qrm.user_id=USL.user_id and queue_id='" + SqlText(getFormValues.queue_id) + "' AND queue_view=1 ";
                    }
                    if (userid != "1")
                    {
                        Query += " JOIN DBO.FN_SEL_HIERARCHY('" + userid + "') HIE ON HIE.USER_ID=usm.user_id ";
                    }
                    Query += @"where 1 =1 " + Restriction;
                    if (getFormValues.UserId > 0)
                        Query += @"and usm.user_id='" + getFormValues.UserId.ToString().Trim().Replace("'", "''") + "'";
                    Query += @"and (convert(date,USL.Last_Login) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "')" +
                             @" or convert(date,USL.Logout) between Convert(date,'" + getFormValues.fromdate.ToString("yyyy-MM-dd") + "') and Convert(date,'" + getFormValues.todate.ToString("yyyy-MM-dd") + "'))";

                    // As with the summary export, the detail export returns all matching log rows
                    // in name order.
                    Query += " ORDER BY usm.name asc ";
                }
            }

            
            
            Response = "101";
            // Query is sent as one batch; in the paged branch it holds two statements, so
            // GetDataSet's result carries both tables.
            dataset = FunctionClassObj.GetDataSet(Query);
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"\" ,\"Data\": " + JsonConvert.SerializeObject(dataset) + "}";

        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }


    /// <summary>
    /// Json.NET fills these properties by name from formData; fields absent from the JSON keep
    /// their defaults: 0 for the integers, null for the strings and DateTime.MinValue for the
    /// dates.
    /// </summary>
    private class cls_UserLogin_Log
    {
        public Int32 UserId { get; set; }
        /// <summary>
        /// Compared only against 1 and 2 in SearchLogRecords.
        /// </summary>
        public Int32 ReportType { get; set; }
        /// <summary>
        /// Only its emptiness matters: null or "" means paged output, any other text means full
        /// export.
        /// </summary>
        public string ExportToExcel { get; set; }

        //pagination purpose//
        public Int32 PageIndex { get; set; }
        /// <summary>
        /// Written into the FETCH NEXT clause and echoed back in the count table alongside
        /// PageIndex.
        /// </summary>
        public Int32 PageSize { get; set; }
        /// <summary>
        /// Only the date part is used, formatted as yyyy-MM-dd inside the SQL.
        /// </summary>
        public DateTime fromdate { get; set; }
        public DateTime todate { get; set; }
        /// <summary>
        /// Kept as a string so "0" can mean no queue filter; other values are quoted with SqlText
        /// before use.
        /// </summary>
        public string queue_id { get; set; }
    }
}
