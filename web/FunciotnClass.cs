/*
 * Gathers the helpdesk web application's shared helpers: SQL Server, MySQL and ODBC data access,
 * schema changes, string, date and number conversions, WebForms list binding, mail, SMS and push
 * sending, software-key and session checks, per-user rights files, ticket assignment and closing,
 * and API token signing. Each SQL Server helper opens a new connection into the shared con field,
 * runs one statement and closes it in finally. ExecuteCommand, ExecuteScalar and
 * ExecuteScalarString also retry while SQL Server reports a deadlock, so con and command act as
 * per-call state and an instance serves one call at a time. Ticket work chains GetTemplate or
 * GetTemplateAndReplaceContent, ReplaceTemplateContent and SaveXmlFile, writing each mail as an
 * XML file in a yyyyMMdd folder under EmailFolder next to a conversation_master row. GenerateJSON
 * writes the per-user rights file that ActionRights reads later, and GenerateToken and
 * IsTokenValid must share the HMAC algorithm, salt and token layout.
 */
using System;
using System.Linq;
using System.Web;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Globalization;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;
using System.Data.Odbc;
using System.IO.Compression;
using MySql.Data.MySqlClient;
using Chilkat;

using Newtonsoft.Json;
using System.Drawing.Imaging;
using iTextSharp.text.pdf;
using System.Threading.Tasks;
/// <summary>
/// Summary description for FunciotnClass
/// </summary>
public class FunciotnClass
{
    /// <summary>
    /// GetData, GetDataSet and the three Execute helpers fill this only when the enableDebug
    /// setting is exactly "true", taking the value from MyDataPage.MyIPAddress(). Otherwise it
    /// keeps whatever a caller stored, or null.
    /// </summary>
    public string IPAddress
    {
        get { return _ipAddress; }
        set { _ipAddress = value; }
    }
    /// <summary>
    /// Static, so one value is shared by every instance and every request in the process. The
    /// setter skips the store when the same exception object is assigned again.
    /// </summary>
    public static Exception LastException
    {
        get { return _LastException; }
        set
        {
            if (value != _LastException)
            {
                _LastException = value;
            }
        }
    }
    private string _ipAddress;
    /// <summary>
    /// Replaced by every OpenConnection call. Each helper closes and disposes it before returning,
    /// except ExecuteReader, whose reader closes it when the caller closes the reader.
    /// </summary>
    public SqlConnection con;
    public OdbcConnection odbcCon;
    public MySqlConnection mySqlCon;
    /// <summary>
    /// Shared by the Execute helpers and ExecuteReader. Each one assigns a new command before use,
    /// and the scalar and non-query helpers dispose it in their finally blocks.
    /// </summary>
    private SqlCommand command;
    private static Exception _LastException;
    /// <summary>
    /// Static counter that is raised once for each query run while enableDebug is "true"; every
    /// instance shares it.
    /// </summary>
    private static int UniqueQueryId = 0;
    /// <summary>
    /// Cache filled by FingerPrint(). isDemoCopyOfSoftware and isRegisteredCopyOfSoftware read this
    /// field directly rather than through FingerPrint(), so they see only what an earlier
    /// FingerPrint() call stored in this process.
    /// </summary>
    private static string fingerPrint = string.Empty;
    /// <summary>
    /// Static and public, so it is shared across all requests. The SendMail overloads and
    /// generateEMailLog declare their own userName parameter, which hides this field inside those
    /// methods.
    /// </summary>
    public static string userName = "";


    /// <summary>
    /// Algorithm name passed to HMAC.Create. GenerateToken, GetHashedPassword and IsTokenValid all
    /// create their HMAC from it, so a token signed under one algorithm fails verification under
    /// another.
    /// </summary>
    const string _alg = "HmacSHA256";
    /// <summary>
    /// Serves as the HMAC key and as the suffix of the hashed text in GetHashedPassword. Changing
    /// it changes every derived signing key, so every token issued before the change stops
    /// validating.
    /// </summary>
    const string _salt = "SALT_PLACEHOLDER";

    /// <summary>
    /// Read from APILoginTimeInMin each time an instance is constructed. If the setting is missing,
    /// ToString() on null throws from this initializer, so no FunciotnClass can be created without
    /// it.
    /// </summary>
    int _expirationMinutes = Convert.ToInt32(ConfigurationManager.AppSettings["APILoginTimeInMin"].ToString());
    GetIPAddress getIPAddressObj = new GetIPAddress();


    public FunciotnClass()
    {

    }
    /// <summary>
    /// Creates a new connection from the ConnectionString entry and opens it, without closing any
    /// connection that con held before, so every call must be paired with CloseConnection. Failures
    /// are rethrown as a plain Exception whose message starts with "Database Error: " or
    /// "Application Error: ", with the original kept as InnerException.
    /// </summary>
    public void OpenConnection()
    {
        try
        {

            //Open connection to sql server
            con = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ToString());
            con.Open();
        }
        catch (SqlException e)
        {
            throw new Exception("Database Error: " + e.Message, e);
        }
        catch (Exception e)
        {
            throw new Exception("Application Error: " + e.Message, e);
        }
    }
    /// <summary>
    /// Does nothing when con is null or already Closed. Disposal happens only together with the
    /// close here, so a connection that something else already closed is not disposed by this
    /// method.
    /// </summary>
    public void CloseConnection()
    {
        if (con != null)
        {
            if (con.State != ConnectionState.Closed)
            {
                con.Close();
                con.Dispose();
            }
        }
    }
    /// <summary>
    /// Runs one query with optional parameters on a fresh connection and returns every row in a new
    /// DataTable. The finally block clears the parameters from the adapter's command so the same
    /// SqlParameter objects can go into a later command, because ADO.NET refuses a parameter that
    /// still belongs to another parameter collection.
    /// </summary>
    public DataTable GetData(string sqlString, params SqlParameter[] parameters)
    {
        DataTable dt = new DataTable();
        // Sits outside the try, so a failed open is reported by OpenConnection's own wrapping and
        // the finally below, with its Clear and CloseConnection, does not run.
        OpenConnection();
        SqlDataAdapter sqlAdapt = new SqlDataAdapter(sqlString, con);
        sqlAdapt.SelectCommand.Parameters.AddRange(parameters);
        try
        {
            // The setting is read with ToString(), so the enableDebug key must exist in
            // appSettings. If it is missing, the NullReferenceException is wrapped as an
            // "Application Error" and every query through this method fails.
            if (ConfigurationManager.AppSettings["enableDebug"].ToString() == "true")
            {
                MyDataPage myDataPage = new MyDataPage();
                IPAddress = myDataPage.MyIPAddress();
                UniqueQueryId++;
            }
            sqlAdapt.Fill(dt);
        }
        catch (SqlException e)
        {
            // The SQL Server error number is joined to the message with no separator. For example,
            // error 50000 with the message "boom" becomes "Database Error: 50000boom".
            throw new Exception("Database Error: " + e.Number + e.Message, e);
        }
        catch (Exception e)
        {

            throw new Exception("Application Error: " + e.Message, e);
        }
        finally
        {
            // Detaching the caller's parameters here is what allows them to be reused, such as
            // when the same array is passed to another helper straight after this one.
            sqlAdapt.SelectCommand.Parameters.Clear();
            sqlAdapt.Dispose();
            CloseConnection();
        }
        return dt;
    }
    /// <summary>
    /// Same flow as GetData, but it fills a DataSet. A batch with several SELECT statements yields
    /// one table per result set, in order, which is how GenerateJSON and CloseTicket address
    /// Tables[0], Tables[1] and so on. Statements that return no rows, such as UPDATE, add no
    /// table.
    /// </summary>
    public DataSet GetDataSet(string sqlString, params SqlParameter[] parameters)
    {
        DataSet ds = new DataSet();
        OpenConnection();
        SqlDataAdapter sqlAdapt = new SqlDataAdapter(sqlString, con);
        sqlAdapt.SelectCommand.Parameters.AddRange(parameters);
        try
        {
            if (ConfigurationManager.AppSettings["enableDebug"].ToString() == "true")
            {
                MyDataPage myDataPage = new MyDataPage();
                IPAddress = myDataPage.MyIPAddress();
                UniqueQueryId++;
            }
            sqlAdapt.Fill(ds);
        }
        catch (SqlException e)
        {
            throw new Exception("Database Error: " + e.Number + e.Message, e);
        }
        catch (Exception e)
        {

            throw new Exception("Application Error: " + e.Message, e);
        }
        finally
        {
            sqlAdapt.SelectCommand.Parameters.Clear();
            sqlAdapt.Dispose();
            CloseConnection();
        }
        return ds;
    }
    /// <summary>
    /// Reads the whole result of a query on the ConnectionStringMySql database into a DataTable.
    /// Unlike the SQL Server helpers, it takes no parameters, does not retry and does not wrap
    /// exceptions. Only BindDropDownMySql calls it here.
    /// </summary>
    public DataTable GetDataMySql(string sqlString)
    {
        mySqlCon = new MySqlConnection(ConfigurationManager.ConnectionStrings["ConnectionStringMySql"].ToString());

        MySqlCommand cmd = new MySqlCommand(sqlString, mySqlCon);

        DataTable dtReport = new DataTable();

        mySqlCon.Open();

        dtReport.Load(cmd.ExecuteReader());

        mySqlCon.Close();

        return dtReport;
    }
    /// <summary>
    /// Reads dBASE/FoxPro tables through the Visual FoxPro ODBC driver. dbfPath is the folder given
    /// as SourceDB, and the tables named in sqlString are the .dbf files inside it. Passing two
    /// strings picks this overload, while one string plus SqlParameters picks the SQL Server
    /// GetData.
    /// </summary>
    public DataTable GetData(string dbfPath, string sqlString)
    {
        odbcCon = new OdbcConnection("Driver={Microsoft Visual FoxPro Driver};" +
                                  "SourceType=DBF;" +
                                  "SourceDB=" + dbfPath + ";Exclusive=No; " + "Collate=Machine;NULL=NO;DELETED=NO;BACKGROUNDFETCH=NO;");
        odbcCon.Open();

        OdbcCommand cmd = new OdbcCommand(sqlString, odbcCon);
        DataTable dt = new DataTable();
        dt.Load(cmd.ExecuteReader());
        odbcCon.Close();
        return dt;
    }
    /// <summary>
    /// Returns an empty table that carries only the column names and types of tableName. WHERE 1 =
    /// 2 matches no row, so Fill builds the columns and adds nothing. getTableSchema does the same
    /// through GetData.
    /// </summary>
    public DataTable GetSchema(string tableName)
    {
        DataTable dt = new DataTable();
        //Open connection to sql server
        OpenConnection();
        SqlDataAdapter sqlAdapt = new SqlDataAdapter("SELECT * FROM " + tableName + " WHERE 1 = 2 ", con);
        try
        {
            sqlAdapt.Fill(dt);
        }
        catch (SqlException e)
        {
            throw new Exception("Database Error: " + e.Number + e.Message, e);
        }
        catch (Exception e)
        {
            throw new Exception("Application Error: " + e.Message, e);
        }
        finally
        {
            sqlAdapt.Dispose();
            CloseConnection();
        }
        return dt;
    }
    /// <summary>
    /// Summary for Execute Command
    /// </summary>
    public int ExecuteCommand(string sqlString, params SqlParameter[] parameters)
    {
        // Every path that leaves the loop normally assigns this first. ExecuteNonQuery returns the
        // number of affected rows, or -1 for statements such as DDL that report no row count, or
        // when NOCOUNT is on.
        int returnValue = -1;

        bool blnCompleted = false;

        // Supplies the random wait of 1000 to 4999 ms between deadlock retries, because the upper
        // bound of Next is exclusive.
        Random random = new Random();

        // Repeats the whole open, execute and close cycle until one attempt completes. Only SQL
        // error 1205 leads to another pass, and the number of passes has no cap.
        while (blnCompleted == false)
        {

            try
            {
                //Open connection to sql server
                OpenConnection();
                // A new SqlCommand is built on each pass, and the same parameters array is added
                // again. That works because the finally block of the previous pass cleared those
                // parameters from the old command.
                command = new SqlCommand(sqlString, con);
                command.Parameters.AddRange(parameters);
                if (ConfigurationManager.AppSettings["enableDebug"].ToString() == "true")
                {
                    MyDataPage myDataPage = new MyDataPage();
                    IPAddress = myDataPage.MyIPAddress();
                    UniqueQueryId++;
                }
                returnValue = command.ExecuteNonQuery();
                blnCompleted = true;
            }
            catch (SqlException e)
            {
                // SQL Server raises error 1205 on the session it picks as a deadlock victim and
                // rolls back that session's transaction. The statement is therefore run again from
                // the start after a random pause.
                if (e.Number == 1205)
                {
                    System.Threading.Thread.Sleep(random.Next(1000, 5000));
                }
                else
                {
                    // Any other SQL error ends the loop. The message ends with " in " and the full
                    // SQL text, which shows literals concatenated into sqlString but not parameter
                    // values.
                    throw new Exception("Database Error : " + e.Message + " in " + sqlString, e);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Application Error : " + e.Message + " in " + sqlString, e);

            }
            finally
            {
                // Runs after every pass, including deadlocked ones, so each retry starts with a
                // new connection and a new command.
                command.Parameters.Clear();
                command.Dispose();
                CloseConnection();
            }
        }
        return returnValue;
    }
    /// <summary>
    /// Returns the first column of the first row through Convert.ToInt32. No row gives null, which
    /// becomes 0. A DBNull or non-numeric text throws and is reported as "Application Error". A
    /// decimal 2.5 becomes 2 by banker's rounding. Deadlocks are retried as in ExecuteCommand.
    /// </summary>
    public int ExecuteScalar(string sqlString, params SqlParameter[] parameters)
    {

        int returnValue = -1;

        bool blnCompleted = false;

        Random random = new Random();

        while (blnCompleted == false)
        {

            try
            {
                //Open connection to sql server
                OpenConnection();

                command = new SqlCommand(sqlString, con);
                command.Parameters.AddRange(parameters);
                if (ConfigurationManager.AppSettings["enableDebug"].ToString() == "true")
                {
                    MyDataPage myDataPage = new MyDataPage();
                    IPAddress = myDataPage.MyIPAddress();
                    UniqueQueryId++;
                }
                returnValue = Convert.ToInt32(command.ExecuteScalar());
                blnCompleted = true;
            }
            catch (SqlException e)
            {
                if (e.Number == 1205)
                {
                    System.Threading.Thread.Sleep(random.Next(1000, 5000));
                }
                else
                {
                    // Unlike ExecuteCommand, this message separates the SQL text from the error
                    // message with a single space.
                    throw new Exception("Database Error: " + e.Message + " " + sqlString, e);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Application Error: " + e.Message, e);
            }
            finally
            {
                command.Parameters.Clear();
                command.Dispose();
                CloseConnection();
            }
        }
        return returnValue;
    }
    /// <summary>
    /// Returns the first column of the first row as text. No row, or a NULL value, gives an empty
    /// string, because Convert.ToString turns both null and DBNull into "". The loop ends only
    /// after an assignment, so the result is never null, and callers test it with IsNullOrEmpty.
    /// </summary>
    public string ExecuteScalarString(string sqlString, params SqlParameter[] parameters)
    {
        string returnString = null;
        bool blnCompleted = false;
        Random random = new Random();
        while (blnCompleted == false)
        {
            try
            {
                //Open connection to sql server
                OpenConnection();
                command = new SqlCommand(sqlString, con);
                command.Parameters.AddRange(parameters);
                if (ConfigurationManager.AppSettings["enableDebug"].ToString() == "true")
                {
                    MyDataPage myDataPage = new MyDataPage();
                    IPAddress = myDataPage.MyIPAddress();
                    UniqueQueryId++;
                }
                returnString = Convert.ToString(command.ExecuteScalar());
                blnCompleted = true;
            }
            catch (SqlException e)
            {
                if (e.Number == 1205)
                {
                    System.Threading.Thread.Sleep(random.Next(1000, 5000));
                }
                else
                {
                    throw new Exception("Database Error: " + e.Message, e);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Application Error: " + e.Message, e);
            }
            finally
            {
                // The null check covers an instance whose very first OpenConnection call throws,
                // because the command field has not been assigned yet at that point.
                if (command != null)
                {
                    command.Parameters.Clear();
                    command.Dispose();
                }

                CloseConnection();
            }
        }

        return returnString;
    }
    /// <summary>
    /// Returns an open reader on the shared connection with CommandBehavior.CloseConnection, so the
    /// connection closes only when the caller closes or disposes the reader. Until then, another
    /// call on this instance replaces con and command. There are no parameters, no retry and no
    /// error wrapping.
    /// </summary>
    public SqlDataReader ExecuteReader(string sqlString)
    {
        OpenConnection();
        command = new SqlCommand(sqlString, con);
        return command.ExecuteReader(CommandBehavior.CloseConnection);
    }



    /// <summary>
    /// Summary for date functions are here in this area.
    /// </summary>
    public string DateToMDY(string dt)
    {
        // Swaps the first two slash-separated parts, so "1/2/3" gives "2/1/3". The blank test
        // ignores slashes, so "" or "//" returns "" before the parts are indexed. Any other input
        // needs at least two slashes, or s[2] throws IndexOutOfRangeException.
        string[] s = dt.Split('/');
        string withoutSlashes = dt.Replace('/', ' ');

        if (withoutSlashes.Trim() == "")
            return "";
        return s[1] + "/" + s[0] + "/" + s[2];
    }
    /// <summary>
    /// Same day/month swap, but "" and the literal "Null" pass through unchanged. The software-key
    /// checks apply it to the EncryptString result of AMC_Upto.
    /// </summary>
    public string ConvertMdy(string dmy)
    {
        if (dmy == "" || dmy == "Null") return dmy;
        string[] s = dmy.Split('/');
        string sMDY = s[1] + "/" + s[0] + "/" + s[2];
        return sMDY;
    }
    /// <summary>
    /// Keeps the text before the first space, so "1/2/3 10:00" gives "1/2/3". An empty input gives
    /// "", and null throws on Split.
    /// </summary>
    public string Removetime(string dmy)
    {
        string RemainTime = string.Empty;
        if (dmy != "")
        {
            string[] st = dmy.Split(' ');
            RemainTime = st[0];

        }
        return RemainTime;
    }
    /// <summary>
    /// Produces a SQL literal for concatenation. null, "" and "Null" give the unquoted keyword
    /// NULL. Anything else gives the swapped date inside single quotes, so "1/2/3" gives '2/1/3'.
    /// </summary>
    public string ConvertMdyWithNull(string dmy)
    {
        if (string.IsNullOrEmpty(dmy))
        {
            return "NULL";
        }
        if (dmy == "Null")
        {
            return "NULL";
        }
        string[] s = dmy.Split('/');
        string sMDY = s[1] + "/" + s[0] + "/" + s[2];

        return "'" + sMDY + "'";
    }
    /// <summary>
    /// Inputs shorter than 8 characters give "". Otherwise any time after the first space is cut
    /// off before the swap, so "dd/mm/yyyy hh:mm" gives "mm/dd/yyyy".
    /// </summary>
    public string DateToMDYDate(string dt)
    {
        if (dt.Length < 8) return "";
        if (dt.IndexOf(" ") > 0)  //remove time part
            dt = dt.Substring(0, dt.IndexOf(" "));

        string[] s = dt.Split('/');
        return s[1] + "/" + s[0] + "/" + s[2];
    }
    public string DateToMDYDateTime(string dt)
    {
        if (dt.Length < 20) return "";
        if (dt.IndexOf(" ") > 0)  //remove time part
            dt = dt.Substring(0, 18);

        string[] s = dt.Split('/');
        return s[1] + "/" + s[0] + "/" + s[2];
    }
    /// <summary>
    /// Treats the text before the first space as day/month/year and lets the DateTime constructor
    /// decide. Day 31 in month 2 throws and gives false. A part that StringToInt cannot read
    /// becomes 0, which also fails, because no DateTime has a year, month or day of 0. A part such
    /// as "1.5" makes StringToInt throw, which the bare catch also turns into false.
    /// </summary>
    public bool IsDate(string sDate)
    {
        //get rid of time portion
        if (sDate.Trim() == "") return false;



        if (sDate.IndexOf(" ") > 0)  //remove time part
            sDate = sDate.Substring(0, sDate.IndexOf(" "));

        //split it at /
        string[] s = sDate.Split('/');
        // Exactly three parts are required, so "1/2" and "1/2/3/4" are rejected before any
        // parsing.
        if (s.GetLength(0) != 3) return false;
        //is valid?
        bool bDate = true;
        try
        {
            DateTime d = new DateTime(StringToInt(s[2]), StringToInt(s[1]), StringToInt(s[0]));
        }
        catch
        {
            bDate = false;
        }
        return bDate;

    }
    /// <summary>
    /// 0-hh 1-mm 2-ss 3-dd
    /// </summary>
    public string[] DateToTime(string dt)
    {
        //holds hh,mm,ss,am/pm in that order
        string[] s = { "12", "00", "00", "PM" };
        // Without a space, the default parts 12, 00, 00 and PM are returned. With a space, the
        // text after the first space has its remaining spaces turned into colons and is split.
        // "d/m/y 10:20:30 AM" gives {"10","20","30","AM"}, but "d/m/y 10:20" gives only two parts,
        // so callers must check the length before reading index 2 or 3.
        if (dt.IndexOf(" ") > 0)  //remove time part
        {
            dt = dt.Substring(dt.IndexOf(" ") + 1);
            dt = dt.Replace(' ', ':');  //replace space with colon
            s = dt.Split(':');
        }

        return s;
    }

    /// <summary>
    /// Summary for String Functions
    /// </summary>
    public string SubString(string str, int nStartPos, int nLength)
    {
        // Does not throw for a start at or past the end: it returns "" when nStartPos is beyond
        // the last index, and the remaining tail when the length runs past the end, so ("abcdef",
        // 4, 10) gives "ef". A negative start or length still throws from string.Substring.
        if (nStartPos > str.Length - 1)
            return "";
        if (nStartPos + nLength > str.Length)
            return str.Substring(nStartPos);
        return (str.Substring(nStartPos, nLength));

    }

    /// <summary>
    /// Common Methods Summary
    /// </summary>
    public bool CheckTimeStamp(string tableName, int rowId)
    {
        // Returns true when at least one row of tableName has CONVERT(int, time_stamp) equal to
        // rowId. The count arrives as the single cell Rows[0][0] of the result.
        DataTable dtData = new DataTable();
        int iCnt;
        string sqlString = "Select Count(*) as cnt from " + tableName + " where Convert(int, time_stamp) = " + rowId;
        dtData = this.GetData(sqlString);
        iCnt = Convert.ToInt32(dtData.Rows[0][0].ToString());
        if (iCnt == 0)
            return false;
        else
            return true;
    }
    /// <summary>
    /// Counts rows that match condition, which must be a complete SQL predicate. When addFlag is
    /// exactly "Edit", the row whose time_stamp converts to rowId is excluded, so a record being
    /// edited does not count as its own duplicate. Any other addFlag, including "edit", skips that
    /// exclusion.
    /// </summary>
    public bool CheckExisting(string tableName, string condition, string addFlag, int rowId)
    {
        string sqlString = "Select Count(*) as cnt from " + tableName + " where " + condition;
        if (addFlag == "Edit")
            sqlString = sqlString + " and convert(int,time_stamp) <> " + rowId;
        if (this.ExecuteScalar(sqlString) > 0)
            return true;
        else
            return false;
    }
    /// <summary>
    /// Builds the same query as the four-argument overload and runs it through ExecuteScalar, which
    /// opens its own connection.
    /// </summary>
    public bool CheckExisting(SqlConnection sqlCon, string tableName, string condition, string addFlag, int rowId)
    {
        string sqlString = "Select Count(*) as cnt from " + tableName + " where " + condition;
        if (addFlag == "Edit")
            sqlString = sqlString + " and convert(int,time_stamp) <> " + rowId;
        if (this.ExecuteScalar(sqlString) > 0)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Common Methods End here
    /// </summary>
    public bool IsValidEmail(string email)
    {
        try
        {
            // Validity is whatever the MailAddress constructor accepts, including a display name
            // followed by the address in angle brackets. null and "" make the constructor throw,
            // so they return false.
            MailAddress m = new MailAddress(email);
            return true;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Parses with the current culture. On a server whose culture uses a comma as the decimal
    /// separator, "1.5" is read with '.' as a group separator and still passes. A null input
    /// returns false.
    /// </summary>
    public bool IsDecimal(string Value)
    {
        decimal d;
        if (decimal.TryParse(Value, out d))
            return true;
        else
            return false;
    }
    /// <summary>
    /// Accepts 1 to 16 characters after trimming, each one a digit or '+', with '+' allowed
    /// anywhere. So "+12+" passes, while "12 34" fails on the space. A null input throws on Trim.
    /// </summary>
    public bool IsPhoneNo(string Value)
    {
        string strValue = Value.Trim();

        if (!string.IsNullOrEmpty(strValue))
        {
            if (strValue.Length > 16)
            {
                return false;
            }
            foreach (var chr in strValue)
            {
                if (((chr < '0') || (chr > '9')) && (chr != '+'))
                    return false;
            }
            return true;

        }
        else
            return false;

    }
    /// <summary>
    /// Compares names case-insensitively through ToLower on both sides, so "UserName" matches a
    /// column named "username". A null columnName throws when the table has at least one column.
    /// </summary>
    public bool IsColumnInTable(DataTable dtPara, string columnName)
    {

        for (int j = 0; j < dtPara.Columns.Count; j++)
        {
            if (dtPara.Columns[j].ColumnName.ToLower() == columnName.ToLower())
                return true;
        }
        return false;
    }
    /// <summary>
    /// Returns 0 for "" or for any character other than digits, '.' and '-'; spaces are not
    /// trimmed, so " 5" gives 0. Text that passes the filter can still throw in Convert.ToDecimal,
    /// such as "1.2.3" or "--1".
    /// </summary>
    public decimal StringToDecimal(string Value)
    {
        if (Value != "")
        {
            foreach (var chr in Value)
            {
                if (((chr < '0') || (chr > '9')) && (chr != '.' && chr != '-'))
                    return 0;
            }
            return Convert.ToDecimal(Value);
        }
        else
            return 0;
    }
    /// <summary>
    /// After trimming, "" or any character other than digits, '.' and '-' gives 0. A '.' passes the
    /// filter but then makes Convert.ToInt32 throw, so "12a" returns 0 while "12.0" throws
    /// FormatException. Values outside the int range throw OverflowException.
    /// </summary>
    public int StringToInt(string Value)
    {
        Value = Value.Trim();
        if (Value == "")
            return 0;
        foreach (var chr in Value)
        {
            if (((chr < '0') || (chr > '9')) && (chr != '.' && chr != '-'))
                return 0;
        }
        return Convert.ToInt32(Value);

    }
    /// <summary>
    /// Only all-digit input gets through: any '+', space or dash gives "". The decimal round trip
    /// drops leading zeros, so "00123" becomes "123".
    /// </summary>
    public string StringToPhoneNo(string Value)
    {
        Value = Value.Trim();
        if (Value != "")
        {
            foreach (var chr in Value)
            {
                if (((chr < '0') || (chr > '9')))
                    return string.Empty;
            }
            return Convert.ToDecimal(Value).ToString().Replace("-", "");
        }
        else
            return string.Empty;
    }
    /// <summary>
    /// Maps to the text "1" or "0". "1" and "0" pass through, "true" and "false" in any case are
    /// mapped, and anything else, including "", "yes" and "2", gives "0". A null input throws on
    /// Trim.
    /// </summary>
    public string StringToBoolString(string Value)
    {
        Value = Value.Trim();
        if (Value != "")
        {
            if (Value == "0" || Value == "1")
            {
                return Value;
            }


            if (Value.ToLower() == "true")
                return "1";
            if (Value.ToLower() == "false")
                return "0";
        }
        return "0";
    }

    /// <summary>
    /// Only "1" or "true" in any case, with optional surrounding spaces, gives true. A null input
    /// throws.
    /// </summary>
    public bool StringToBool(string Value)
    {
        if (Value.Trim() == "1" || Value.Trim().ToLower() == "true")
            return true;
        else
            return false;
    }
    /// <summary>
    /// Accepts only "#RRGGBB" with exactly seven characters; "#FF8000" gives red 255, green 128 and
    /// blue 0. Any other length, or a missing '#', gives White. A non-hex digit in the right shape
    /// throws FormatException from HexToInt.
    /// </summary>
    public Color HexToColor(string hexString)
    {
        Color col;
        int red = 0;
        int green = 0;
        int blue = 0;
        if (hexString.StartsWith("#") && hexString.Length == 7)
        {
            red = HexToInt(hexString.Substring(1, 2));
            green = HexToInt(hexString.Substring(3, 2));
            blue = HexToInt(hexString.Substring(5, 2));
            col = Color.FromArgb(red, green, blue);
        }
        else
            col = Color.White;
        return col;
    }
    /// <summary>
    /// AllowHexSpecifier accepts bare hex digits only, with no "0x" prefix, so "80" gives 128 and
    /// "0x80" throws FormatException.
    /// </summary>
    public int HexToInt(string hexValue)
    {
        return int.Parse(hexValue, System.Globalization.NumberStyles.AllowHexSpecifier);
    }
    /// <summary>
    /// Left-pads with zeros up to length, so (7, 4) gives "0007". Longer numbers are not cut, so
    /// (12345, 4) stays "12345". For a negative value the zeros go before the sign, so (-7, 4)
    /// gives "00-7".
    /// </summary>
    public string CharSlNo(int value, int length)
    {
        string s;
        s = value.ToString();
        for (int i = s.Length; i < length; i++)
            s = "0" + s;
        return s;

    }
    /// <summary>
    /// field is a DataView sort expression, such as "Name DESC, Id". ToTable returns a new table in
    /// that order and leaves dt as it was.
    /// </summary>
    public DataTable SortDataTable(DataTable dt, string field)
    {
        DataView dv = new DataView(dt);
        dv.Sort = field;
        return dv.ToTable();
    }
    /// <summary>
    /// Returns MAX(fieldName) + 1, or 1 when MAX yields NULL, which ToString() turns into "". The
    /// maximum is parsed with Convert.ToInt32, so it must fit in an int. Any failure is rethrown
    /// with an "Error: " prefix.
    /// </summary>
    public int GenerateNewRecId(string tableName, string fieldName)
    {
        DataTable dt = new DataTable();
        int Id;
        try
        {
            dt = this.GetData("Select Max(" + fieldName + ") as MaxNo from " + tableName);
            if (dt.Rows[0][0].ToString() == "")
                return 1;
            Id = Convert.ToInt32(dt.Rows[0][0].ToString()) + 1;
            return Id;
        }
        catch (Exception e)
        {
            throw new Exception("Error: " + e.Message, e);
        }

    }
    /// <summary>
    /// Clone copies only the columns, and ImportRow copies each matching row with its values and
    /// row state, so the result shares no rows with dtRecords. filterCondition uses
    /// DataTable.Select expression syntax, and "" selects every row.
    /// </summary>
    public DataTable FilterRecords(DataTable dtRecords, string filterCondition)
    {
        DataTable dtFilteredRecords = dtRecords.Clone();
        DataRow[] rows = dtRecords.Select(filterCondition);
        foreach (DataRow dr in rows)
        {
            dtFilteredRecords.ImportRow(dr);
        }
        return dtFilteredRecords;
    }
    /// <summary>
    /// Delete only marks the rows; AcceptChanges then removes them for good. AcceptChanges also
    /// commits every other pending edit in dt, so a later DataAdapter.Update will not see those
    /// edits.
    /// </summary>
    public void DeleteRowFromDataTable(DataTable dt, string FilterCondition)
    {
        DataRow[] dr = dt.Select(FilterCondition);

        foreach (DataRow row in dr)
        {
            row.Delete();
        }

        dt.AcceptChanges();
    }
    /// <summary>
    /// Same copy as the two-argument overload, with the rows added in sortExpression order.
    /// </summary>
    public DataTable FilterRecords(DataTable dtRecords, string filterCondition, string sortExpression)
    {
        DataTable dtFilteredRecords = dtRecords.Clone();
        DataRow[] rows = dtRecords.Select(filterCondition, sortExpression);
        foreach (DataRow dr in rows)
        {
            dtFilteredRecords.ImportRow(dr);
        }
        return dtFilteredRecords;
    }
    //------------------------------------------------
    //Function Name : addIdentityColumn
    //Purpose       : To add identity field in DataTable
    //Description   : Adding identity field at the 1st position in DataTable starting with given seed and incrementing by increment.
    //Parameters    : dtPara - DataTable, columnName - new field name, seed & increment - numeric value
    //------------------------------------------------
    public DataTable addIdentityColumn(DataTable dtPara, string columnName, int seed, int increment)
    {
        // The new column has no type, so it holds strings, and SetOrdinal(0) shifts every existing
        // column one place to the right. The seed also picks the first row filled. With seed 1 and
        // increment 1 on three rows, rows 0 to 2 get 1, 2 and 3. With seed 2 and increment 2 on
        // five rows, only rows 1 and 3 are filled, with 2 and 4.
        dtPara.Columns.Add(columnName).SetOrdinal(0);
        for (int i = seed; i <= dtPara.Rows.Count; i = i + increment)
        {
            dtPara.Rows[i - 1][0] = i;
        }
        return dtPara;
    }

    //------------------------------------------------
    //Function Name : addIdentityColumn
    //Purpose       : To add identity field in DataTable
    //Description   : Adding identity field at the 1st position in DataTable starting with 1 and incrementing by 1.
    //Parameters    : dtPara - DataTable
    //------------------------------------------------
    public DataTable addIdentityColumn(DataTable dtPara)
    {
        // With the defaults, a string column SrNo is numbered 1, 2, 3 and so on down every row.
        return addIdentityColumn(dtPara, "SrNo", 1, 1);
    }

    //------------------------------------------------
    //Function Name : addIdentityColumn
    //Purpose       : To add identity field in DataTable
    //Description   : Adding identity field at the 1st position in DataTable starting with 1 and incrementing by 1.
    //Parameters    : dtPara - DataTable, columnName - new field name
    //------------------------------------------------
    public DataTable addIdentityColumn(DataTable dtPara, string columnName)
    {
        return addIdentityColumn(dtPara, columnName, 1, 1);
    }

    //------------------------------------------------
    //Function Name : InsertSubRecords
    //Purpose       : Function to Insert Sub Records
    //------------------------------------------------
    public void InsertSubRecords(string dbTableName, DataTable dtSubRecords, string condition, string primaryFieldName, string primaryValue)
    {
        string value = string.Empty; string strOutput = string.Empty; string strSql = string.Empty;
        string Column = string.Empty;
        string Column_Value = string.Empty;
        // Only rows that match condition are inserted. FilterRecords works on a copy, so the
        // caller's table is not changed.
        dtSubRecords = FilterRecords(dtSubRecords, condition);
        // When primaryFieldName is given, it becomes the first column, and primaryValue is placed
        // first in every VALUES list as raw SQL text. A string key must therefore arrive already
        // quoted.
        if (primaryFieldName != "")
        {
            Column += "[" + primaryFieldName + "]";
        }
        for (int j = 0; j < dtSubRecords.Columns.Count; j++)
        {
            if (Column == "")
                Column += "[" + dtSubRecords.Columns[j].ColumnName.ToString() + "]";
            else
                Column += ", [" + dtSubRecords.Columns[j].ColumnName.ToString() + "]";
        }

        for (int i = 0; i < dtSubRecords.Rows.Count; i++)
        {
            Column_Value = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (primaryValue != "")
            {
                Column_Value += primaryValue;
            }
            for (int j = 0; j < dtSubRecords.Columns.Count; j++)
            {
                value = dtSubRecords.Rows[i][j].ToString();
                // Each value is written according to its column type. Integer and decimal values
                // go in as literal text, with "" becoming 0. Strings and other types go in as
                // parameters named after the column index. Dates become quoted literals, or the
                // text "Null" when empty, which SQL reads as NULL.
                switch (dtSubRecords.Columns[j].DataType.ToString())
                {
                    case "System.Int16":
                    case "System.Int32":
                    case "System.Int64":
                    case "System.Decimal":
                        if (value == "")
                            strOutput = "0";
                        else
                            strOutput = value;
                        break;
                    case "System.String":
                        // Parameter names follow the column index j, for example @p2 for the third
                        // column, and a new list is built for each row. Names repeat across rows
                        // but never within one INSERT.
                        strOutput = "@p" + j;
                        parameters.Add(new SqlParameter(strOutput, value));
                        break;
                    case "System.DateTime":
                        if (value == "")
                        {
                            strOutput = System.Data.SqlTypes.SqlDateTime.Null.ToString();
                        }
                        else
                        {
                            DateTime DBDateTime_Value = DateTime.Parse(value);
                            // DateTime.Parse reads the value with the current culture, and the
                            // time of day is dropped. The '/' in the format string is the
                            // culture's date separator, so a culture that uses '.' writes
                            // "MM.dd.yyyy".
                            strOutput = "'" + DBDateTime_Value.ToString("MM/dd/yyyy") + "'";
                        }
                        break;
                    default:
                        strOutput = "@p" + j;
                        parameters.Add(new SqlParameter(strOutput, dtSubRecords.Rows[i][j]));
                        break;
                }
                if (Column_Value == "")
                {
                    Column_Value = strOutput;
                }
                else
                {
                    Column_Value = Column_Value + "," + strOutput;
                }
            }

            // One INSERT per row, each through its own ExecuteCommand call and connection. Rows
            // already written stay in the table if a later row fails.
            strSql = "insert into [" + dbTableName + "] (" + Column + ") Values (" + Column_Value + ")";
            this.ExecuteCommand(strSql, parameters.ToArray());
        }
    }
    //------------------------------------------------
    //Function Name : EncryptString
    //Purpose       : Encrpt string for Softweare Key
    //------------------------------------------------
    public string EncryptString(string strString)
    {
        // Reverses the text, then maps each character c to the character with code 155 - c. So
        // "AB" becomes "BA" and then codes 89 and 90, "YZ". Applying it twice returns the input,
        // and the software-key checks apply this same method to the stored columns.
        string strReverseString = ReverseString(strString);
        string strEncript = "";

        foreach (var chr in strReverseString)
        {
            strEncript = strEncript + ((char)(155 - chr)).ToString();
        }
        return strEncript;

    }
    //------------------------------------------------
    //Function Name : ReverseString
    //Purpose       : Reverse the string for String Encryption
    //------------------------------------------------
    public string ReverseString(string strString)
    {
        // Reverses the text one UTF-16 code unit at a time, so "abc" gives "cba"; a null input
        // throws on Length.
        int stringLength = strString.Length;
        char[] chararry = new char[stringLength];

        for (int i = 0; i < stringLength; i++)
            chararry[i] = strString[stringLength - 1 - i];

        return new string(chararry);
    }
    //------------------------------------------------
    //Function Name : IsTableExist
    //Purpose       : Check Table Exist
    //------------------------------------------------
    public bool IsTableExist(string tableName)
    {
        // Looks only in sys.tables of the current database, by bare name. A table with that name
        // in any schema counts, while views do not.
        int iCount = this.ExecuteScalar("select count(name) from sys.Tables where name='" + tableName + "'");
        if (iCount > 0)
            return true;
        else
            return false;
    }
    //------------------------------------------------
    //Function Name : SelectValue
    //Purpose       : Select Value for dropdown
    //------------------------------------------------
    public void SelectValue(ref DropDownList ddlSelectDropDown, string value)
    {
        // Selects the item whose Value matches exactly, case-sensitively. When none matches, it
        // sets "0", which succeeds only if the list has an item with value "0", as BindDropDown
        // adds; otherwise the setter throws ArgumentOutOfRangeException.
        for (int i = 0; i < ddlSelectDropDown.Items.Count; i++)
        {
            if (ddlSelectDropDown.Items[i].Value == value)
            {
                ddlSelectDropDown.SelectedValue = value;
                return;
            }
        }
        ddlSelectDropDown.SelectedValue = "0";
    }
    //------------------------------------------------
    //Function Name : SelectValue
    //Purpose       : Select Value for ListBox
    //------------------------------------------------
    public void SelectValue(ref ListBox ddlSelectListBox, string value)
    {
        // Same lookup for a ListBox. A miss also sets "0", so the list needs an item with that
        // value; BindListBox gives its blank item the value "--Select--" instead.
        for (int i = 0; i < ddlSelectListBox.Items.Count; i++)
        {
            if (ddlSelectListBox.Items[i].Value == value)
            {
                ddlSelectListBox.SelectedValue = value;
                return;
            }
        }
        ddlSelectListBox.SelectedValue = "0";
    }
    //------------------------------------------------
    //Function Name : SelectValue
    //Purpose       : Select Value for RadioButtonList
    //------------------------------------------------
    public void SelectValue(ref RadioButtonList rdoSelectRadioButton, string value)
    {
        // A miss clears the selection with SelectedIndex -1, rather than picking a fallback item.
        for (int i = 0; i < rdoSelectRadioButton.Items.Count; i++)
        {
            if (rdoSelectRadioButton.Items[i].Value == value)
            {
                rdoSelectRadioButton.SelectedValue = value;
                return;
            }
        }
        rdoSelectRadioButton.SelectedIndex = -1;
    }
    //------------------------------------------------
    //Function Name : SelectValue
    //Purpose       : Select Value for CheckBox
    //------------------------------------------------
    public void SelectValue(ref CheckBox chkSelectCheckBox, string value)
    {
        // Convert.ToBoolean accepts only "true" or "false" in any case. "1" or "yes" throws and is
        // caught, which leaves the box unchecked. A null value throws on Trim inside the try and
        // also leaves it unchecked.
        try
        {
            chkSelectCheckBox.Checked = !String.IsNullOrEmpty(value.Trim()) ? Convert.ToBoolean(value.Trim()) : false;
        }
        catch (Exception)
        {
            chkSelectCheckBox.Checked = false;
        }
    }
    /// <summary>
    /// Method To Bind DropDown
    /// </summary>
    public void BindDropDown(ref DropDownList dropDownList, string sql)
    {

        // Binds the first result column as the item values and the second as the item text, so sql
        // must return at least two columns. A blank item with value "0" is then placed first and
        // becomes the selection, whether or not rows came back.
        dropDownList.Items.Clear();
        DataTable dt = GetData(sql);
        dropDownList.DataSource = dt;
        if (dt.Rows.Count > 0)
        {
            dropDownList.DataValueField = dt.Columns[0].ToString();
            dropDownList.DataTextField = dt.Columns[1].ToString();
            dropDownList.DataBind();

            // The blank item is inserted after DataBind because binding rebuilds Items and would
            // drop an item added earlier.
            dropDownList.Items.Insert(0, "");
            dropDownList.Items[0].Value = "0";
            // A DropDownList with items always has a selection, and after the insert it is the
            // item at index 0. This line therefore sets the text of the blank item just added.
            dropDownList.SelectedItem.Text = "";
        }
        else
        {
            // With no rows, DataBind is never called, so the list holds only the blank item with
            // value "0".
            dropDownList.Items.Clear();
            dropDownList.Items.Insert(0, "");
            dropDownList.Items[0].Value = "0";
            dropDownList.SelectedItem.Text = "";
        }
    }
    /// <summary>
    /// Same binding as BindDropDown, with the rows read through GetDataMySql from the MySQL
    /// connection.
    /// </summary>
    public void BindDropDownMySql(ref DropDownList dropDownList, string sql)
    {
        dropDownList.Items.Clear();
        DataTable dt = GetDataMySql(sql);
        dropDownList.DataSource = dt;

        if (dt.Rows.Count > 0)
        {
            dropDownList.DataValueField = dt.Columns[0].ToString();
            dropDownList.DataTextField = dt.Columns[1].ToString();
            dropDownList.DataBind();

            dropDownList.Items.Insert(0, "");
            dropDownList.Items[0].Value = "0";
            dropDownList.SelectedItem.Text = "";
        }
        else
        {
            dropDownList.Items.Clear();
            dropDownList.Items.Insert(0, "");
            dropDownList.Items[0].Value = "0";
            dropDownList.SelectedItem.Text = "";
        }
    }
    /// <summary>
    /// Method To select DropDown
    /// </summary>
    public void SelectDropDown(ref DropDownList dropDownList, string Value)
    {
        // Compares values case-insensitively after trimming both sides, then assigns the caller's
        // Value as given. Each non-matching item before the match resets the selection to index 0,
        // so a miss leaves the first item selected, and an empty list leaves the selection
        // unchanged.
        for (int i = 0; i < dropDownList.Items.Count; i++)
        {
            if (dropDownList.Items[i].Value.ToLower().Trim() == Value.ToLower().Trim())
            {
                dropDownList.SelectedValue = Value;
                return;
            }
            else
            {
                dropDownList.SelectedIndex = 0;
            }
        }
    }
    /// <summary>
    /// Method To Bind ListBox
    /// </summary>
    public void BindListBox(ref ListBox listBox, string sql)
    {
        // Same two-column binding as BindDropDown, but the blank first item carries the value
        // "--Select--", and a ListBox starts with nothing selected.
        listBox.Items.Clear();
        DataTable dt = GetData(sql);
        listBox.DataSource = dt;
        if (dt.Rows.Count > 0)
        {
            listBox.DataValueField = dt.Columns[0].ToString();
            listBox.DataTextField = dt.Columns[1].ToString();
            listBox.DataBind();

            listBox.Items.Insert(0, "");
            listBox.Items[0].Value = "--Select--";
        }
        else
        {
            listBox.Items.Clear();
            listBox.Items.Insert(0, "");
            listBox.Items[0].Value = "--Select--";
        }
    }
    //------------------------------------------------
    //Function Name : Finger print handlers
    //Purpose       : Handles Finger Print Algorithm
    //------------------------------------------------
    public static string FingerPrint()
    {
        // Computes the identifier on the first call and keeps it in the static fingerPrint for the
        // whole process. An empty result is not cached, so getId runs again on the next call.
        if (string.IsNullOrEmpty(fingerPrint))
        {
            fingerPrint = getId();
        }
        return fingerPrint;
    }
    private static string identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
    {
        string result = "";
        return result;
    }
    private static string identifier(string wmiClass, string wmiProperty)
    {
        string result = "";
        return result;
    }
    private static string getId()
    {
        string cpu = identifier("Win32_Processor", "UniqueId");
        if (cpu == "") //Uniqueid is sometimes not supported
        {
            cpu = identifier("Win32_Processor", "ProcessorId");
            if (cpu == "")
            {
                cpu = identifier("Win32_BIOS", "SerialNumber") + identifier("Win32_BIOS", "Version");
                if (cpu == "") //Motherboard serial
                {
                    cpu = identifier("Win32_BaseBoard", "Model") + identifier("Win32_BaseBoard", "Name") + identifier("Win32_BaseBoard", "SerialNumber");
                    if (cpu == "") //no serial for motherboard, last resort, ideal for VPS or Virtual machine
                    {
                        cpu = identifier("Win32_DiskDrive", "Signature");
                    }
                }
            }
        }
        return cpu;
    }
    /// <summary>
    /// Takes the MD5 of the ASCII bytes of s and passes it to convertString. ASCIIEncoding turns
    /// every character above 127 into '?', so inputs that differ only in such characters hash the
    /// same.
    /// </summary>
    public string GetHash(string s)
    {
        MD5 md5 = new MD5CryptoServiceProvider();
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(s);
        return convertString(md5.ComputeHash(bytes));
    }
    /// <summary>
    /// Turns the 16-byte MD5 into eight characters grouped as XX-XX-XX-XX. Each pair of bytes is
    /// summed and only the low four bits are kept, shown as 0-9 or A-F. For example, bytes 0x1F and
    /// 0x22 sum to 0x41, whose low four bits give "1". The array length must be even, or bt[i + 1]
    /// throws.
    /// </summary>
    private static string convertString(byte[] bt)
    {
        string returnValue = string.Empty;
        for (int i = 0; i < bt.Length; i += 2)
        {
            //First we get the 2 bytes as numbers.
            byte bt1 = bt[i];
            byte bt2 = bt[i + 1];
            //Then we add them together
            int sum = bt1 + bt2;
            //Keep only the low four bits of the sum.
            sum &= 0x0f;
            if (sum > 9)
            {
                // sum - 10 + 'A' maps 10 to 15 onto 'A' to 'F', so 12 gives 'C'.
                returnValue += ((char)(sum - 10 + 'A')).ToString();
            }
            else
            {
                returnValue += sum.ToString();
            }
            //Add a "-" after every two characters, except at the end
            if ((i + 2 != bt.Length) && ((i + 2) % 4 == 0)) { returnValue += "-"; }
        }
        return returnValue;
    }
    /// <summary>
    /// columns is the raw column-definition list placed inside the parentheses. Nothing happens if
    /// sys.tables already has a table of that name, even one with different columns.
    /// </summary>
    public void CreateTable(string tableName, string columns)
    {
        if (!this.IsTableExist(tableName))
        {
            this.ExecuteCommand("Create Table " + tableName + "(" + columns + ")");
        }
    }
    public void DropTable(string tableName)
    {
        if (this.IsTableExist(tableName))
        {
            this.ExecuteCommand("DROP TABLE " + tableName);
        }
    }
    /// <summary>
    /// sp_rename with 'OBJECT' renames the table, and only when the old name is found in
    /// sys.tables.
    /// </summary>
    public void RenameTable(string tableName, string newTableName)
    {
        if (this.IsTableExist(tableName))
        {
            this.ExecuteCommand("SP_RENAME '" + tableName + "','" + newTableName + "','OBJECT'");
        }
    }
    /// <summary>
    /// OBJECT_ID resolves tableName in the default schema unless the name is schema-qualified. A
    /// name it cannot resolve gives NULL, so the count is 0 and the result is false.
    /// </summary>
    public bool IsColumnExist(string tableName, string columnName)
    {
        if (this.ExecuteScalar("SELECT Count(NAME) FROM Sys.Columns WHERE NAME = '" + columnName + "' AND Object_Id = OBJECT_ID(N'" + tableName + "')") > 0)
            return true;
        else
            return false;
    }
    /// <summary>
    /// datatype is raw SQL, such as "varchar(50) NULL". The column name is bracketed here, but not
    /// in the four-argument overload.
    /// </summary>
    public void AddColumn(string tableName, string columnName, string datatype)
    {
        if (!this.IsColumnExist(tableName, columnName))
        {
            this.ExecuteCommand("ALTER TABLE " + tableName + " ADD [" + columnName + "] " + datatype);
        }
    }
    /// <summary>
    /// After adding the column, fills every existing row with value as a quoted literal. That step
    /// is skipped when dataType is exactly "datetime" or value is the text "NULL". The second
    /// IsColumnExist call confirms the ALTER took effect before the UPDATE runs.
    /// </summary>
    public void AddColumn(string tableName, string columnName, string dataType, string value)
    {
        if (!this.IsColumnExist(tableName, columnName))
        {
            this.ExecuteCommand("ALTER TABLE " + tableName + " ADD " + columnName + " " + dataType + "");
            if (dataType != "datetime" && value != "NULL" && this.IsColumnExist(tableName, columnName))
            {
                this.ExecuteCommand("UPDATE " + tableName + " SET " + columnName + " = '" + value + "'");
            }
        }
    }
    public void AlterColumn(string tableName, string columnName, string datatype)
    {
        if (this.IsColumnExist(tableName, columnName))
        {
            this.ExecuteCommand("ALTER TABLE " + tableName + " ALTER COLUMN [" + columnName + "] " + datatype);
        }
    }
    /// <summary>
    /// SQL Server refuses to drop a column that still has a default constraint or an index. That
    /// error comes back as a "Database Error" from ExecuteCommand.
    /// </summary>
    public void DropColumn(string tableName, string columnName)
    {
        if (this.IsColumnExist(tableName, columnName))
        {
            this.ExecuteCommand("ALTER TABLE " + tableName + " DROP COLUMN " + columnName);
        }
    }
    /// <summary>
    /// sp_rename takes the old name in the form 'table.column' and the new name on its own.
    /// </summary>
    public void RenameColumn(string tableName, string oldColumnName, string newColumnName)
    {
        if (this.IsColumnExist(tableName, oldColumnName))
        {
            this.ExecuteCommand("SP_RENAME '" + tableName + "." + oldColumnName + "','" + newColumnName + "','COLUMN'");
        }
    }
    public bool IsIndexExist(string tableName, string indexName)
    {
        if (this.ExecuteScalar("SELECT Count(NAME) FROM Sys.Indexes WHERE NAME = '" + indexName + "' AND Object_Id = OBJECT_ID(N'" + tableName + "')") > 0)
            return true;
        else
            return false;
    }
    /// <summary>
    /// An existing index with the same name is dropped first. This method therefore always
    /// recreates the index with the given columns, unlike CreateTable, which skips an existing
    /// table.
    /// </summary>
    public void CreateIndex(string indexName, string tableName, string columns)
    {
        if (this.IsIndexExist(tableName, indexName))
        {
            this.DropIndex(indexName, tableName);
        }
        this.ExecuteCommand("CREATE INDEX " + indexName + " ON " + tableName + " (" + columns + ")");
    }
    /// <summary>
    /// Uses the DROP INDEX table.index form and runs only when IsIndexExist finds the name on that
    /// table.
    /// </summary>
    public void DropIndex(string indexName, string tableName)
    {
        if (this.IsIndexExist(tableName, indexName))
        {
            this.ExecuteCommand("DROP INDEX " + tableName + "." + indexName);
        }
    }
    /// <summary>
    /// A null or empty indexName rebuilds every index on the table with ALTER INDEX ALL; the
    /// one-argument overload passes null to get that behavior.
    /// </summary>
    public void ReIndex(string indexName, string tableName)
    {
        if (string.IsNullOrEmpty(indexName))
        {
            this.ExecuteCommand("ALTER INDEX ALL ON " + tableName + " REBUILD ");
        }
        else
        {
            this.ExecuteCommand("ALTER INDEX " + indexName + " ON " + tableName + " REBUILD ");
        }
    }
    public void ReIndex(string tableName)
    {
        this.ReIndex(null, tableName);
    }
    /// <summary>
    /// sys.procedures lists the procedures of the current database by bare name, in any schema.
    /// </summary>
    public bool IsProcedureExist(string procedureName)
    {
        if (this.ExecuteScalar("SELECT Count(NAME) FROM Sys.Procedures WHERE NAME = '" + procedureName + "'") > 0)
            return true;
        else
            return false;
    }
    /// <summary>
    /// Builds "CREATE PROCEDURE name args AS BEGIN body END", where arguments is the raw parameter
    /// list and may be empty. CREATE PROCEDURE must be the only statement in its batch, which holds
    /// because ExecuteCommand sends just this text.
    /// </summary>
    public void CreateProcedure(string procedureName, string arguments, string procedureString)
    {
        if (!this.IsProcedureExist(procedureName))
        {
            this.ExecuteCommand("CREATE PROCEDURE " + procedureName + " " + arguments + " AS BEGIN " + procedureString + " END");
        }
    }
    /// <summary>
    /// Alters only an existing procedure; a missing one stays missing, so creating it is left to
    /// CreateProcedure.
    /// </summary>
    public void AlterProcedure(string procedureName, string arguments, string procedureString)
    {
        if (this.IsProcedureExist(procedureName))
        {
            this.ExecuteCommand("ALTER PROCEDURE " + procedureName + " " + arguments + " AS BEGIN " + procedureString + " END");
        }
    }
    public void DropProcedure(string procedureName)
    {
        if (this.IsProcedureExist(procedureName))
        {
            this.ExecuteCommand("DROP PROCEDURE " + procedureName);
        }
    }
    /// <summary>
    /// Requires the table to exist first, then counts triggers with that name whose parent object
    /// has the bare table name. Exactly one match is required for true.
    /// </summary>
    public bool IsTriggerExist(string TableName, string TriggerName)
    {
        if (this.IsTableExist(TableName))
        {
            if (this.ExecuteScalar("SELECT COUNT(*)  FROM sys.triggers WHERE name ='" + TriggerName + "' AND object_name(parent_id) ='" + TableName + "'") == 1)
                return true;
            else
                return false;
        }
        else
            return false;
    }
    /// <summary>
    /// After is the event list, such as "INSERT, UPDATE", and statement is the text that follows
    /// it, which must supply the AS and the trigger body.
    /// </summary>
    public void CreateTrigger(string TriggerName, string TableName, string After, string statement)
    {
        if (!this.IsTriggerExist(TableName, TriggerName))
        {
            string sCommand = "CREATE TRIGGER " + TriggerName + " ON " + TableName + " AFTER " + After + " " + statement;
            this.ExecuteCommand(sCommand);
        }
    }
    /// <summary>
    /// Sends high-priority HTML mail through the System.Web.Mail API. Credentials go into the CDO
    /// configuration fields only when isPasswordRequired is true and both userName and password are
    /// non-empty. Returns the success text, or the exception message instead of throwing. An empty
    /// emailServer sends nothing but still returns the success text.
    /// </summary>
    public string SendMail(string emailTo, string emailFrom, string subject, string content, string emailServer, bool isPasswordRequired, string userName, string password)
    {

        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {
                System.Web.Mail.MailMessage Message = new System.Web.Mail.MailMessage();
                Message.BodyFormat = System.Web.Mail.MailFormat.Html;
                Message.Priority = System.Web.Mail.MailPriority.High;

                Message.To = emailTo;
                Message.From = emailFrom;
                Message.Subject = subject;
                Message.Body = content;
                if (isPasswordRequired)
                {
                    if (userName != string.Empty && password != string.Empty)
                    {
                        Message.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = 1;
                        Message.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"] = userName;
                        Message.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"] = password;
                    }
                }
                // SmtpMail.SmtpServer is static, so concurrent sends through this overload share
                // one server setting.
                System.Web.Mail.SmtpMail.SmtpServer = emailServer;
                System.Web.Mail.SmtpMail.Send(Message);
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
        return "E-Mail has been sent successfully.";
    }
    /// <summary>
    /// Sets TLS 1.2 for the whole process through ServicePointManager, then sends with SmtpClient.
    /// A blank smtpPort means 587; otherwise StringToInt reads it. A non-numeric port becomes 0,
    /// which SmtpClient rejects, and that error text is returned. An empty emailServer returns the
    /// success text without sending.
    /// </summary>
    public string SendMail(string emailTo, string emailFrom, string subject, string content, string emailServer, string userName, string password, string smtpPort, bool enableSsl)
    {
        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                MailMessage Message = new MailMessage();
                // MailAddressCollection.Add accepts a comma-separated list, so several recipients
                // can share one string.
                Message.To.Add(emailTo);
                Message.From = new MailAddress(emailFrom);
                Message.Subject = subject;
                Message.Body = content;
                Message.IsBodyHtml = true;
                SmtpClient smtp = new SmtpClient();
                smtp.Host = emailServer;
                smtp.Credentials = new NetworkCredential(userName, password);
                smtp.EnableSsl = enableSsl;
                if (string.IsNullOrEmpty(smtpPort.Trim()))
                {
                    smtp.Port = 587;
                }
                else
                {
                    smtp.Port = StringToInt(smtpPort.Trim());
                }
                smtp.Send(Message);
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
        return "E-Mail has been sent successfully.";
    }
    /// <summary>
    /// Adds CC and BCC only when they are non-empty, and attaches the file at each path in
    /// emailAttachement. The array must not be null, although an empty array sends without
    /// attachments. The port rules match the previous overload.
    /// </summary>
    public string SendMail(string emailTo, string emailCc, string emailBcc, string emailFrom, string subject, string content, string[] emailAttachement, string emailServer, string userName, string password, string smtpPort, bool enableSsl)
    {
        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                MailMessage Message = new MailMessage();
                Message.To.Add(emailTo);
                if (!string.IsNullOrEmpty(emailCc))
                {
                    Message.CC.Add(emailCc);
                }
                if (!string.IsNullOrEmpty(emailBcc))
                {
                    Message.Bcc.Add(emailBcc);
                }
                Message.From = new MailAddress(emailFrom);
                Message.Subject = subject;
                Message.Body = content;
                Message.IsBodyHtml = true;
                foreach (var sAttach in emailAttachement)
                {
                    Message.Attachments.Add(new Attachment(sAttach));
                }
                SmtpClient smtp = new SmtpClient();
                smtp.Host = emailServer;
                smtp.Credentials = new NetworkCredential(userName, password);
                smtp.EnableSsl = enableSsl;
                if (string.IsNullOrEmpty(smtpPort.Trim()))
                {
                    smtp.Port = 587;
                }
                else
                {
                    smtp.Port = StringToInt(smtpPort.Trim());
                }
                smtp.Send(Message);
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
        return "E-Mail has been sent successfully.";
    }
    /// <summary>
    /// Unlike the previous two overloads, SSL is only ever switched on here, and a blank smtpPort
    /// keeps SmtpClient's own default port rather than 587.
    /// </summary>
    public string SendMail(string emailTo, string emailFrom, string subject, string content, string emailServer, bool isPasswordRequired, string userName, string password, string smtpPort, bool enableSsl)
    {
        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                MailMessage Message = new MailMessage();
                Message.To.Add(emailTo);
                Message.From = new MailAddress(emailFrom);
                Message.Subject = subject;
                Message.Body = content;
                Message.IsBodyHtml = true;
                SmtpClient smtp = new SmtpClient();
                smtp.Host = emailServer;
                smtp.Credentials = new NetworkCredential(userName, password);
                if (enableSsl)
                {
                    smtp.EnableSsl = true;
                }
                if (smtpPort.Trim() != "")
                {
                    smtp.Port = StringToInt(smtpPort.Trim());
                }
                smtp.Send(Message);
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
        return "E-Mail has been sent successfully.";
    }
    //------------------------------------------------
    //Function Name : generateEMailLog
    //Purpose       : Create Email Log
    //Description   : This Function Is Used for Generate Email Log.
    //------------------------------------------------
    public void generateEMailLog(string fromEMail, string toEmail, string emailSubject, string emailMessage, string Status, string userName)
    {
        //Email Log
        string[] strToEmail = toEmail.Split(',');
        // Writes one Email_Log row for each non-empty address in the comma-separated toEmail, all
        // in one batch and one ExecuteCommand call. Shared values are passed once, and each
        // address gets @to plus its index, so "x,,y" produces @to0 and @to2. Spaces after the
        // commas are kept in the stored address.
        string strSQLString = string.Empty;
        List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@from", fromEMail), new SqlParameter("@subject", emailSubject),
            new SqlParameter("@message", emailMessage), new SqlParameter("@status", Status), new SqlParameter("@user", userName) };
        for (int i = 0; i < strToEmail.Length; i++)
        {
            if (!String.IsNullOrEmpty(strToEmail[i]))
            {
                strSQLString = strSQLString + @"INSERT INTO Email_Log(Log_Date,From_Email,To_EMail,Subject,EMail_Message,Status,User_Id)Values(GetDate(),@from,@to" + i + ",@subject,@message,@status,@user);";
                parameters.Add(new SqlParameter("@to" + i, strToEmail[i]));
            }
        }
        if (strSQLString != string.Empty)
        {
            this.ExecuteCommand(strSQLString, parameters.ToArray());
        }
    }
    //------------------------------------------------
    //Function Name : SendSMS
    //Purpose       : Send SMS
    //------------------------------------------------
    public string SendSMS(string APIString, string phoneNo, string SMS, string SheduledDate)
    {
        string result = string.Empty; StreamReader rdr = null;
        try
        {
            if (string.IsNullOrEmpty(APIString) || String.IsNullOrEmpty(phoneNo))
            {
                result = "Invalid API String or Phone No";
            }
            else
            {
                // APIString is a composite format string: {0} receives phoneNo, {1} the
                // URL-encoded message and {2} SheduledDate. Any other brace in it makes
                // string.Format throw, and that message is returned.
                string URI = string.Format(APIString, phoneNo, System.Net.WebUtility.UrlEncode(SMS), SheduledDate);
                System.Net.WebRequest req = System.Net.WebRequest.Create(URI);
                System.Net.WebResponse resp = req.GetResponse();
                rdr = new StreamReader(resp.GetResponseStream());
                result = rdr.ReadToEnd();
                // The provider's reply is read to the end and then discarded. Any completed HTTP
                // exchange reports success, while an error status raises a WebException whose
                // message is returned.
                result = "SMS has been sent successfully.";
            }
        }
        catch (Exception ex)
        {
            result = ex.Message;
        }
        finally
        {
            if (rdr != null)
            {
                rdr.Close();
            }
        }
        return result;

    }
    //------------------------------------------------
    //Function Name : generateSMSLog
    //Purpose       : Generate SMS Log
    //Parameters    : phoneNo - Comma Separated
    //              : DeliveryStatus - Delived,Pending
    //------------------------------------------------
    public void generateSMSLog(string phoneNo, string smsMessage, string DeliveryStatus, string userId)
    {
        //SMS Log
        string[] strPhoneNo = phoneNo.Split(',');
        // Same batching as generateEMailLog, with @phone plus the index for each non-empty number
        // in the comma-separated phoneNo.
        string strSQLString = string.Empty;
        List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@message", smsMessage), new SqlParameter("@status", DeliveryStatus), new SqlParameter("@user", userId) };
        for (int i = 0; i < strPhoneNo.Length; i++)
        {
            if (!String.IsNullOrEmpty(strPhoneNo[i]))
            {
                strSQLString = strSQLString + @"INSERT INTO SMS_Log(Log_Date,Phone_No,SMS_Message,Delivery_Status,User_Id) Values(GetDate(),@phone" + i + ",@message,@status,@user);";
                parameters.Add(new SqlParameter("@phone" + i, strPhoneNo[i]));
            }
        }
        if (strSQLString != string.Empty)
        {
            this.ExecuteCommand(strSQLString, parameters.ToArray());
        }
    }
    //------------------------------------------------
    //Function Name : FirstLetterToUpper
    //Purpose       : Make Captital First Letter of Input String.
    //------------------------------------------------
    public string FirstLetterToUpper(string input)
    {
        // Splits on single spaces, skips empty pieces and rejoins with one space, so "  hELLO
        // wORLD " gives "Hello World". Every letter after the first in a word is lowered, so "ABC"
        // becomes "Abc".
        string output = string.Empty;
        string[] splitString = input.Split(' ');
        foreach (string str in splitString)
        {
            if (!string.IsNullOrEmpty(str.Trim()))
            {
                if (output != string.Empty)
                {
                    output = output + " ";
                }
                if (str.Length >= 1)
                {
                    output = output + str.Trim().Substring(0, 1).ToUpper() + str.Trim().Substring(1).ToLower();
                }
                else
                {
                    output = output + str.ToUpper();
                }
            }
        }
        return output;
    }
    /// <summary>
    /// Method To get Table Schema
    /// </summary>
    public DataTable getTableSchema(string tableName)
    {
        string strSQL = "SELECT * FROM " + tableName + " WHERE 1 = 2";
        return GetData(strSQL);
    }
    /// <summary>
    /// Method To get Columns of Table
    /// </summary>
    public string getColumns(string tableName)
    {
        // Joins the column names of tableName with commas and no spaces, such as
        // "Id,Name,Phone_No", in table order.
        string output = string.Empty;
        DataTable tblSchema = getTableSchema(tableName);
        for (int i = 0; i < tblSchema.Columns.Count; i++)
        {
            output = output + (output == string.Empty ? tblSchema.Columns[i].ColumnName : "," + tblSchema.Columns[i].ColumnName);
        }
        return output;
    }
    /// <summary>
    /// Method To Bind Columns
    /// </summary>
    public void bindColumns(ref DropDownList ddlBindColumns, string tableName)
    {
        string strColumns = getColumns(tableName);
        if (!string.IsNullOrEmpty(strColumns))
        {
            string[] strTemp = strColumns.Replace("_", " ").Split(',');
            string[] strValue = strColumns.Split(',');
        }
    }
    /// <summary>
    /// Method To Strip Tags
    /// </summary>
    public string StripTags(string HTML)
    {
        // Regular Expression for removing HTML tags
        var objRegExp = new Regex("<[^>]*>");
        // Removes everything from each '<' to the next '>', so "a<b>c</b>" gives "ac". Entities
        // such as &amp; are left as they are.
        return objRegExp.Replace(HTML, "");
    }
    //------------------------------------------------
    //Function Name : Ping IpAddress
    //Purpose       : Ping IpAddress
    //------------------------------------------------
    public bool isPing(string ipToPing)
    {
        // Sends one ICMP echo with Ping's default timeout. ipToPing may also be a host name; one
        // that cannot be resolved throws PingException rather than returning false. null or ""
        // returns false without sending.
        Ping ping = new Ping();

        bool isValid = false;

        if (!string.IsNullOrEmpty(ipToPing))
        {

            PingReply reply = ping.Send(ipToPing);



            if (reply.Status == IPStatus.Success)
            {
                isValid = true;
            }
        }
        return isValid;
    }
    //------------------------------------------------
    //Function Name : Checkfinanceyear
    //Purpose       : Check financeyear
    //------------------------------------------------
    public bool CheckfinancialYear(string year)
    {
        // Accepts "YYYY-YYYY" only when both halves are four-digit numbers and the second is the
        // first plus one, so "1234-1235" is true and "1234-1236" is false. StringToDecimal drops
        // leading zeros before the length test, so "0999-1000" fails.
        string[] arrayCheckFinYear = year.Split('-');
        if (arrayCheckFinYear.Length == 2)
        {
            if (IsDecimal(arrayCheckFinYear[0]) && IsDecimal(arrayCheckFinYear[1]))
            {
                if (StringToDecimal(arrayCheckFinYear[0]).ToString().Length == 4)
                {
                    if (StringToDecimal(arrayCheckFinYear[1]).ToString().Length == 4)
                    {
                        if (Convert.ToInt32(arrayCheckFinYear[0]) + 1 == Convert.ToInt32(arrayCheckFinYear[1]))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Method To get GroupCode
    /// </summary>
    public string GetGroupCode(string strBehaviour, string strFieldName, string strTableName)
    {
        // Maps the behaviour text, compared case-insensitively, to a two-letter prefix. An unknown
        // behaviour leaves the prefix empty, and the code is then just the number.
        string output = string.Empty;
        if (strBehaviour.ToLower() == "assets")
        {
            output = "AS";
        }
        else if (strBehaviour.ToLower() == "capital & liabilities")
        {
            output = "LI";
        }
        else if (strBehaviour.ToLower() == "income(trading)")
        {
            output = "TI";
        }
        else if (strBehaviour.ToLower() == "expense(trading)")
        {
            output = "TE";
        }
        else if (strBehaviour.ToLower() == "income(p&l)")
        {
            output = "PI";
        }
        else if (strBehaviour.ToLower() == "expense(p&l)")
        {
            output = "PE";
        }

        // SUBSTRING(field, 3, 5) skips the two-letter prefix and reads up to five digits, so if
        // "AS12" is the highest existing code, the next one is "AS13". With no matching rows,
        // ISNULL gives 0 and the result is the prefix plus "1". Rows are chosen by their Beha
        // column.
        int maxCodeNo = this.ExecuteScalar("SELECT IsNull(MAX(CONVERT(Int,(SUBSTRING(" + strFieldName + ",3,5)))),0) GrCode FROM " + strTableName + " WHERE Beha = '" + strBehaviour + "'");
        if (maxCodeNo > 0)
        {
            return output + (maxCodeNo + 1).ToString();
        }
        else
        {
            return output + "1";
        }
    }
    /// <summary>
    /// Method To get AAC_Code
    /// </summary>
    public string GetAAC_Code(string strBehaviour, string strFieldName, string strTableName)
    {
        string output = string.Empty;
        if (strBehaviour.ToLower() == "assets")
        {
            output = "AS";
        }
        else if (strBehaviour.ToLower() == "capital & liabilities")
        {
            output = "LI";
        }
        else if (strBehaviour.ToLower() == "income(trading)")
        {
            output = "TI";
        }
        else if (strBehaviour.ToLower() == "expense(trading)")
        {
            output = "TE";
        }
        else if (strBehaviour.ToLower() == "income(p&l)")
        {
            output = "PI";
        }
        else if (strBehaviour.ToLower() == "expense(p&l)")
        {
            output = "PE";
        }


        // Unlike GetGroupCode, rows are chosen by AAC_No starting with the prefix. An empty prefix
        // makes the pattern '%', which matches every row.
        int maxCodeNo = this.ExecuteScalar("SELECT IsNull(MAX(CONVERT(Int,(SUBSTRING(" + strFieldName + ",3,5)))),0) GrCode FROM " + strTableName + " WHERE AAC_No Like '" + output + "%'");
        if (maxCodeNo > 0)
        {
            return output + (maxCodeNo + 1).ToString();
        }
        else
        {
            return output + "1";
        }
    }
    /// <summary>
    /// Keeps only ASCII letters and digits, so "A-1 b_2" gives "A1b2"; accented letters are dropped
    /// as well.
    /// </summary>
    public string RemoveSpCharacters(String Value)
    {
        string output = "";
        foreach (var chr in Value)
        {
            if (((chr >= '0') && (chr <= '9'))
                || ((chr >= 'a') && (chr <= 'z'))
                || ((chr >= 'A') && (chr <= 'Z')))
            {
                output += chr;
            }
        }
        return output;
    }
    /// <summary>
    /// Keeps the first 10 characters, which is the whole date only for zero-padded forms. A
    /// non-padded "d/m/yyyy hh:mm" keeps "d/m/yyyy h".
    /// </summary>
    public string DateTimeToDate(string dt)
    {
        if (dt.Length > 10)
        {
            return dt.Substring(0, 10);
        }
        else
        {
            return dt;
        }
    }
    /// <summary>
    /// Empties the folder but keeps it. Files, including read-only ones, are deleted first; then
    /// each subfolder is cleared recursively and removed. A missing folder is ignored.
    /// </summary>
    public void ClearFolder(string FolderName)
    {
        DirectoryInfo dir = new DirectoryInfo(FolderName);
        if (dir.Exists)
        {
            foreach (FileInfo fi in dir.GetFiles())
            {
                fi.IsReadOnly = false;
                fi.Delete();
            }
            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                ClearFolder(di.FullName);
                di.Delete();
            }
        }
    }
    /// <summary>
    /// Method To insert log 
    /// </summary>
    public void TicketActionLog(int iTicket_Id, int iLogin_Id, string sLog_Action, string sAction_Detail)
    {
        // Ticket and login ids go into the SQL as numbers, and the two texts go inside single
        // quotes. Any quote in those texts must already be doubled, which Trim_Replace does.
        this.ExecuteCommand("INSERT INTO TMS_Ticket_Log(Log_Date,Ticket_Id,Login_Id,Log_Action,Action_Detail) Values(GETDATE()," + iTicket_Id + "," + iLogin_Id + ",'" + sLog_Action + "','" + sAction_Detail + "')");
    }
    /// <summary>
    /// Method To Convert Mobile Number to (+91)00000000000 to 00000000000
    /// </summary>
    public string ConvertToPhoneNo(string Value)
    {
        // Keeps only the digits and drops everything else, so "(+12) 34-56" gives "123456". The
        // country-code digits stay in the result.
        Value = Value.Trim();
        string output = string.Empty;
        if (Value != "")
        {
            foreach (var chr in Value)
            {
                if (((chr >= '0') && ((chr < '9') || chr == '9')))
                {
                    output = output + chr;
                }
            }
            return output;
        }
        else
            return string.Empty;
    }
    /// <summary>
    /// Method To Check Demo Copy
    /// </summary>
    public bool isDemoCopyOfSoftware()
    {
        // Reads the first Company_Setup row and turns Software_Key, Max_Agent, SW_Modules and
        // AMC_Upto back with EncryptString. It then hashes the same string twice, once prefixed
        // with the cached fingerprint and once with "DEMO". A key matching the fingerprint hash
        // returns false. A match with the DEMO hash, no match, or no row returns true.
        DataTable dt = GetData("SELECT Max_Agent,Software_Key,SW_Modules,AMC_Upto,Start_Date FROM Company_Setup");
        if (dt.Rows.Count > 0)
        {
            string fingerPring = FunciotnClass.fingerPrint;
            string strSoftwareKey = EncryptString(dt.Rows[0]["Software_Key"].ToString());
            string strMaxAgent = EncryptString(dt.Rows[0]["Max_Agent"].ToString());
            string strModule = EncryptString(dt.Rows[0]["SW_Modules"].ToString());
            string strAMCUpto = ConvertMdy(EncryptString(dt.Rows[0]["AMC_Upto"].ToString()));

            // Agent and module counts are zero-padded to four digits and the slashes are removed
            // from the date. So 5 agents, module 3 and "mm/dd/yyyy" give the prefix plus "0005",
            // "0003" and "mmddyyyy" before GetHash.
            string hashAgentKey = GetHash(fingerPring + CharSlNo(StringToInt(strMaxAgent), 4) + CharSlNo(StringToInt(strModule), 4) + strAMCUpto.Replace("/", ""));
            string hashDemoKey = GetHash("DEMO" + CharSlNo(StringToInt(strMaxAgent), 4) + CharSlNo(StringToInt(strModule), 4) + strAMCUpto.Replace("/", ""));

            if (strSoftwareKey == hashAgentKey)
            {
                return false;
            }
            if (strSoftwareKey == hashDemoKey)
            {
                return true;
            }
        }
        return true;
    }
    /// <summary>
    /// Method To Check AMC Expired
    /// </summary>
    public bool isAMCExpired(out int iDays)
    {
        // Reads AMC_Upto from the Company table, unlike isDemoCopyOfSoftware, which uses
        // Company_Setup. It turns the value back with EncryptString and lets SQL Server count the
        // days from now to that date. The result is true, meaning expired, when the count is 0 or
        // less, and also when any step throws, in which case iDays stays 0.
        iDays = 0;
        try
        {
            string strAMCUpto = EncryptString(ExecuteScalarString("SELECT AMC_Upto FROM Company"));

            iDays = ExecuteScalar("SELECT DateDiff(d,GETDATE(),'" + strAMCUpto + "')");
            if (iDays > 0)
            {
                return false;
            }
        }
        catch (Exception)
        {

        }
        return true;
    }
    /// <summary>
    /// Method To Check Registered Copy
    /// </summary>
    public bool isRegisteredCopyOfSoftware()
    {
        // Like isDemoCopyOfSoftware, but it reads the Company table and fixes both agents and
        // modules at 1, which puts "0001" twice into the hashed text. Returns true only when the
        // stored key matches. It relies on the same cached fingerprint.
        DataTable dt = GetData("SELECT Software_Key,AMC_Upto FROM Company");
        if (dt.Rows.Count > 0)
        {
            string fingerPring = FunciotnClass.fingerPrint;
            string strSoftwareKey = EncryptString(dt.Rows[0]["Software_Key"].ToString());
            string strAMCUpto = ConvertMdy(EncryptString(dt.Rows[0]["AMC_Upto"].ToString()));

            string hashAgentKey = GetHash(fingerPring + CharSlNo(1, 4) + CharSlNo(1, 4) + strAMCUpto.Replace("/", ""));

            if (strSoftwareKey == hashAgentKey)
            {
                return true;
            }
        }
        return false;
    }
    //Method To Return DataTable 
    public DataTable selectData(string StoredProcedureName, string[,] aryParameters = null)
    {
        // Runs a stored procedure with a 300-second timeout and returns its first result set.
        // aryParameters is an n-by-2 array of names and values, so {{"@id","5"}} adds @id with the
        // string "5". A null array makes GetLength throw inside the try, and the empty catch
        // absorbs it, so the procedure runs without parameters.
        OpenConnection();
        using (SqlCommand cmd = new SqlCommand())
        {
            cmd.CommandType = CommandType.StoredProcedure;
            SqlDataAdapter sda = new SqlDataAdapter();
            DataTable dt = new DataTable();
            cmd.CommandText = StoredProcedureName;
            cmd.CommandTimeout = 300;
            try
            {
                for (int i = 0; i < aryParameters.GetLength(0); i++)
                {
                    cmd.Parameters.Add(new SqlParameter(aryParameters[i, 0], aryParameters[i, 1]));
                }
            }
            catch (Exception)
            {

            }
            cmd.Connection = con;
            sda.SelectCommand = cmd;
            sda.Fill(dt);
            con.Close();
            return dt;
        }
    }

    /// <summary>
    /// Method To Check Session
    /// </summary>
    public void CheckSession()
    {
        try
        {
            // Redirects to ~/login.aspx when the session has no user_id. The catch sends there too
            // when there is no session at all, because reading from a null Session throws.
            if (HttpContext.Current.Session["user_id"] == null)
            {
                HttpContext.Current.Response.Redirect("~/login.aspx");
            }
        }
        catch (Exception)
        {
            HttpContext.Current.Response.Redirect("~/login.aspx");
        }
    }
    /// <summary>
    /// Method For Ruturn Right
    /// </summary>
    public bool ActionRights(string ActionName, string whereClause, string ActionType)
    {
        try
        {
            // User id "1" gets every right without any file being read. Every other user is
            // checked against the JSON/<user_name>_Json.js file that GenerateJSON writes. A
            // missing file, a missing entry or any exception gives false.
            if (HttpContext.Current.Session["user_id"].ToString()=="1")
            {
                return true;
            }
            
            string path = HttpContext.Current.Server.MapPath("~/JSON/" + HttpContext.Current.Session["user_name"] + "_Json.js");
            if (!File.Exists(path))
            {
                return false;
            }
            string[] arrString = System.IO.File.ReadAllLines(path);


            if (ActionName == "User_Right")
            {
                // A page name without a dot gets ".aspx" appended, so "Users" and "Users.aspx"
                // match the same form_url entry, and the comparison ignores case.
                string[] urlParts = whereClause.Split('.');

                if (urlParts.Length == 1)
                {
                    whereClause = whereClause + ".aspx";
                }

                var data = JsonConvert.DeserializeObject<List<Cls_UserRight>>(arrString[0].Split('=')[1]);

                if (ActionType.ToLower() == "exportto_excel")
                {

                    // FindAll(...)[0] takes the first matching entry. When nothing matches,
                    // indexing throws ArgumentOutOfRangeException, which the outer catch turns
                    // into false.
                    return data.FindAll(x => x.form_url.ToLower() == whereClause.ToLower())[0].exportto_excel;


                }

                else if (ActionType.ToLower() == "form_delete")
                {
                    return data.FindAll(x => x.form_url.ToLower() == whereClause.ToLower())[0].Form_Delete;
                }
                else if (ActionType.ToLower() == "form_insert")
                {
                    return data.FindAll(x => x.form_url.ToLower() == whereClause.ToLower())[0].Form_Insert;
                }
                else if (ActionType.ToLower() == "form_open")
                {
                    return data.FindAll(x => x.form_url.ToLower() == whereClause.ToLower())[0].Form_Open;
                }
                else if (ActionType.ToLower() == "form_update")
                {
                    return data.FindAll(x => x.form_url.ToLower() == whereClause.ToLower())[0].Form_Update;
                }

                else
                {
                    return false;
                }
            }
            else if (ActionName == "Action_Right")
            {
                // Action names are matched case-insensitively against the name field; again, no
                // match throws and ends as false.
                var data = JsonConvert.DeserializeObject<List<Cls_ActionRight>>(arrString[2].Split('=')[1]);

                return data.FindAll(x => x.name.ToLower() == whereClause.ToLower())[0].action_view;

            }
            return false;
        }
        catch (Exception)
        {
            return false;
        }

    }
    /// <summary>
    /// Shape of one Action_Right entry. Newtonsoft matches JSON property names to these properties
    /// case-insensitively, so the name and action_view columns that GenerateJSON selects fill them.
    /// </summary>
    private class Cls_ActionRight
    {
        public string name { get; set; }
        public bool action_view { get; set; }

    }
    /// <summary>
    /// Shape of one User_Right entry, filled from the form_url, Form_Insert, Form_Open,
    /// Form_Update, Form_Delete and exportto_excel columns that GenerateJSON selects.
    /// </summary>
    private class Cls_UserRight
    {
        public string form_url { get; set; }
        public bool Form_Delete { get; set; }
        public bool Form_Insert { get; set; }
        public bool Form_Open { get; set; }
        public bool Form_Update { get; set; }
        public bool exportto_excel { get; set; }

    }

    /// <summary>
    /// Method to trim and replace '
    /// </summary>
    public string Trim_Replace(string value)
    {
        // Doubles single quotes so the value can sit inside a SQL string literal, so " it's "
        // gives "it''s". A null value throws on Trim.
        string NewValue = value.Trim().Replace("'", "''");
        return NewValue;
    }
    /// <summary>Whether the session's user may see the ticket: the admin sees every ticket, others those of their queues.</summary>
    public bool IsUserTicket(string ticketUniqueId, string ticketTable)
    {
        // queueids from the session is a comma-separated list that dbo.Split turns into rows with
        // a Data column. The ticket counts as the user's when its queue_id is among them in
        // ticketTable. Both values are passed as parameters, while the table name is concatenated.
        return Convert.ToString(HttpContext.Current.Session["user_id"]) == "1" || ExecuteScalar("select count(1) from " + ticketTable + " where ticket_unique_id=@ticket and queue_id in (select Data from dbo.Split(@queueids,','))",
            new SqlParameter("@ticket", ticketUniqueId), new SqlParameter("@queueids", Convert.ToString(HttpContext.Current.Session["queueids"]))) > 0;
    }
    /// <summary>Whether every posted file has an extension that the uploadfiletype setting lists.</summary>
    public bool IsUploadAllowed(HttpFileCollection files)
    {
        // Entries are compared with Path.GetExtension output, which includes the dot, so the
        // setting must read like ".pdf,.jpg", with no spaces after the commas. A file without an
        // extension gives "", which passes only if the list holds an empty entry, as a trailing
        // comma creates. An empty collection returns true.
        string[] allowed = ConfigurationManager.AppSettings["uploadfiletype"].ToString().ToLower().Split(',');
        for (int i = 0; i < files.Count; i++)
        {
            if (!allowed.Contains(Path.GetExtension(files[i].FileName).ToLower()))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Replaces single and double quotes with spaces, line breaks with spaces, and backslashes with
    /// '/', so the text can be embedded between quotes. A message "can't read C:\x" gives " Message
    /// : can t read C:/x".
    /// </summary>
    public string Error_Message(Exception ex)
    {
        return (" Message : " + ex.Message).Replace("'", " ").Replace("\"", " ").Replace("\r\n", " ").Replace("\n", " ").Replace("\\", "/");
    }
    /// <summary>
    /// Method To Generate JSON Of Rights 
    /// </summary>
    public void GenerateJSON(DataTable dtuser)
    {
        try
        {
            string sql = string.Empty;
            DataSet ds = new DataSet();
            // Session user "1" gets every form with all five rights set to 1, and every active
            // menu. Other users get their rights from UserTypeRights through their user type, and
            // their menus from rights_master rows where form_open is 1.
            if (Convert.ToString(HttpContext.Current.Session["user_id"]) == "1")
            {
                sql = " SELECT form_url,convert(bit,1) Form_Insert,convert(bit,1) Form_Open,convert(bit,1) Form_Update,convert(bit,1) Form_Delete,convert(bit,1) exportto_excel from  menu_master ";
                sql = sql + " select b.menu_name menu,b.form_url menu_form_url,b.mainmenuicon,b.mainmenuicon_color,a.menu_name,a.form_url,a.submenuicon_color,a.submenuicon from menu_master B JOIN  menu_master a  on a.parent_menu_id=b.form_id where b.isactive = 1 and a.isactive = 1 order by b.mainmenuorder, a.submenuorder; ";
            }
            else
            {
                sql = " SELECT form_url,Form_Insert,Form_Open,Form_Update,Form_Delete,exportto_excel from UserTypeRights a JOIN menu_master b ON a.Form_Id=b.form_id join user_master c on c.user_type=a.UserType_Id WHERE c.User_Id=" + dtuser.Rows[0]["user_id"] + " ";
                sql = sql + " select b.menu_name menu,b.form_url menu_form_url,b.mainmenuicon,b.mainmenuicon_color,a.menu_name,a.form_url,a.submenuicon_color,a.submenuicon from menu_master B JOIN  menu_master a  on a.parent_menu_id=b.form_id JOIN rights_master rm ON a.form_id = rm.Form_Id where rm.form_open=1 and b.isactive = 1 and a.isactive = 1 and User_Id = " + Convert.ToString(HttpContext.Current.Session["user_id"]) + " order by b.mainmenuorder ,a.submenuorder;";
            }
            // The action-rights and Paging SELECTs follow without a separating semicolon; each
            // still produces its own result set, so ds ends up with Tables[0] to Tables[3].
            sql = sql + @" select b.name,a.action_view from actionrights_master a JOIN Action_master b on a.action_id=b.action_id where a.user_id =" + dtuser.Rows[0]["user_id"] + " order by name " +
                             " SELECT Paging FROM COMPANY_SETUP";
            ds = GetDataSet(sql);

            string fileName = dtuser.Rows[0]["user_name"] + "_Json.js";
            string path = System.Web.HttpContext.Current.Server.MapPath("~/JSON");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            if (!File.Exists(path + "/" + fileName))
            {
                System.IO.File.Delete(path + "/" + fileName);
            }
            // Each line is a JavaScript var assignment. ActionRights relies on this line order and
            // on the '=' after each name.
            System.IO.File.WriteAllText(path + "/" + fileName, " var User_Right=" + Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]) + Environment.NewLine + " var Menu=" + Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[1]) + Environment.NewLine + " var Action_Right=" + Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[2]) + Environment.NewLine + " var Pager=" + Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[3]) + Environment.NewLine);
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Appends one line to &lt;LogFolder&gt;\&lt;filename&gt;_ddMMyyyy.txt, so a new file starts
    /// each day. Any "\WebService" segment is removed from the mapped folder. Every failure, such
    /// as running without an HttpContext, is ignored.
    /// </summary>
    public void GenerateTextLog(string response, string filename)
    {

        try
        {

            string logFolder = ConfigurationManager.AppSettings["LogFolder"].ToString();
            string path = HttpContext.Current.Server.MapPath(logFolder).Replace(@"\WebService", "");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string newpath = path + "\\" + filename + "_" + DateTime.Now.ToString("ddMMyyyy") + ".txt";

            // "hh" is a 12-hour clock and no AM/PM is written, so morning and evening entries show
            // the same time text.
            File.AppendAllText(newpath, DateTime.Now.ToString("hh:mm:ss ") + " @@ " + response + Environment.NewLine);
        }
        catch (Exception)
        {

        }
    }
    /// <summary>
    /// Assigns one or more tickets to AssignUser and queues the "Manual Assign" notifications. One
    /// SQL batch updates Ticket_Master, inserts the customer and agent rows into
    /// Conversation_Master, writes AssignLogs and returns the new conversations. Each returned row
    /// then has its mail saved as XML and its UnreadConversationCount row pointed at the assignee.
    /// Nothing runs unless company_setup has IsManual_Assign set.
    /// </summary>
    public void GenerateXMLFile_ManualAssign(string ticket_unique_id, string AssignUser, string AssignType, string Queueid)
    {
        try
        {
            // Convert.ToBoolean reads the text of a bit value, "True" or "False". With no
            // company_setup row the result is "", which throws and is caught below, so nothing is
            // assigned.
            if (Convert.ToBoolean(ExecuteScalarString("select top 1 isnull(IsManual_Assign,0)IsManual_Assign from company_setup ")))
            {
                // Items 1 to 6 are the customer subject, customer body, customer SMS, agent
                // subject, agent body and agent SMS, in the column order of GetTemplate's query.
                Tuple<string, string, string, string, string, string> template = GetTemplate(Queueid, "Manual Assign");
                string ManualAssignSubjectCustomer = template.Item1;
                string ManualAssignTemplateCustomer = template.Item2;
                string ManualAssignSmsCustomer = template.Item3;
                string ManualAssignSubjectAgent = template.Item4;
                string ManualAssignTemplateAgent = template.Item5;
                string ManualAssignSmsAgent = template.Item6;
                // A part's status becomes "NEW" only when its template is present, and stays
                // "none" otherwise. The email statuses follow the body templates, while the
                // inserts below are chosen by subject or SMS templates.
                string QueueCustomermmEmaiStatus = "none";
                string QueueCustomerSmsStatus = "none";
                string QueueAgentmmEmaiStatus = "none";
                string QueueAgentSmsStatus = "none";

                if (!string.IsNullOrEmpty(ManualAssignTemplateCustomer))
                {
                    QueueCustomermmEmaiStatus = "NEW";
                }
                if (!string.IsNullOrEmpty(ManualAssignSmsCustomer))
                {
                    QueueCustomerSmsStatus = "NEW";
                }
                if (!string.IsNullOrEmpty(ManualAssignTemplateAgent))
                {
                    QueueAgentmmEmaiStatus = "NEW";
                }
                if (!string.IsNullOrEmpty(ManualAssignSmsAgent))
                {
                    QueueAgentSmsStatus = "NEW";
                }
                // Falls back to "0" when there is no session or no user_id. The id is written
                // straight into the SQL text as assigned_by and login_id.
                string iUserId = "0";
                try
                {
                    iUserId = HttpContext.Current.Session["user_id"].ToString();
                }
                catch (Exception)
                {
                }
                // ticket_unique_id may hold several ids separated by commas, which dbo.Split turns
                // into rows. #ConvTemp keeps only the first conversation of each ticket by
                // conversation_id; its XML name or message id later locates the earlier mail.
                // #TEMP holds one row per ticket, joined to the send account whose email_id equals
                // the ticket's [to].
                string sSql = @" BEGIN TRANSACTION [Tran1]  BEGIN TRY  IF OBJECT_ID('tempdb..#TEMP') IS NOT NULL DROP TABLE #TEMP  IF OBJECT_ID('tempdb..#ConvTemp') IS NOT NULL DROP TABLE #ConvTemp  SELECT ROW_NUMBER() OVER(PARTITION BY ticket_unique_id ORDER BY conversation_id) ROW,conversation_id,email_message_id,xml_file_name,[subject],ticket_unique_id INTO #ConvTemp  FROM conversation_master a WITH(NOLOCK,INDEX(conversation_master_ticket_unique_id)) JOIN" +
                @"[dbo].[Split] (@ticket_unique_id,',') F ON a.ticket_unique_id = F.Data" +
                @"  DELETE FROM #ConvTemp WHERE ROW !=1" +
                @"  DECLARE @temp as table(conversation_id int)"+
                @"  UPDATE A SET assigned_to=@AssignUser,isassigned=1,assigned_by=" + iUserId + " FROM TICKET_MASTER A WITH(NOLOCK) JOIN " +
                @"[dbo].[Split](@ticket_unique_id,',') F ON a.ticket_unique_id = F.Data" +
                @"  SELECT b.category_id,b.subcategory_id,GETDATE() date,B.ticket_unique_id,B.ticket_id,e.Send_Account_Id,email_id,customer_name,b.[from],  ISNULL(f.IsHappyCode,0)IsHappyCode,b.Happy_Code,b.[to],b.CC,c.subject,B.status_id,B.priority_id,B.queue_id,B.phone_no,assigned_to,coalesce(c.xml_file_name,c.email_message_id)Pre_email_message_id INTO #TEMP" +
                @"  FROM Ticket_Master B WITH(NOLOCK)  JOIN #ConvTemp c ON c.ticket_unique_id=b.ticket_unique_id JOIN queue_account_master E WITH(NOLOCK) ON E.queue_id = B.queue_id " +
                @" JOIN emailaccount_master G WITH(NOLOCK) ON G.emailaccount_id = E.Send_Account_Id and G.email_id=B.[to] join queue_master f on f.queue_id=b.queue_id ";

                // The INSERT header is added only when at least one subject or SMS template
                // exists. The SELECTs below supply its rows, joined by UNION ALL when both parts
                // are present, and OUTPUT stores each new conversation_id in @temp.
                if (!string.IsNullOrEmpty(ManualAssignSubjectCustomer) || !string.IsNullOrEmpty(ManualAssignSmsCustomer) || !string.IsNullOrEmpty(ManualAssignSubjectAgent) || !String.IsNullOrEmpty(ManualAssignSmsAgent))
                {
                    sSql += @" INSERT INTO Conversation_Master(category_id,subcategory_id,SMS_max_try,max_try,Conversation_Date,Conversation_Type,ticket_unique_id,Ticket_Id,Account_Id,[From],[To],Cc,Subject,Status_Id,Priority_Id,Queue_Id,Login_Id,Email_Status,No_Of_Try,xml_file_name,email_message_id,sms_conversation,sms_status,SMS_no_of_try,phone_no) OUTPUT Inserted.conversation_id  INTO @temp ";
                }
                if (!string.IsNullOrEmpty(ManualAssignSubjectCustomer) || !string.IsNullOrEmpty(ManualAssignSmsCustomer))
                {
                    // The customer row goes from the queue address email_id to the ticket's [from]
                    // plus every other address in [to]. The nested REPLACE calls strip email_id
                    // wherever it sits in the comma list, so [to] "Q,A" with email_id "Q" leaves
                    // "A", giving [from] + ",A".
                    sSql += @" SELECT category_id,subcategory_id,0,0,GETDATE(),'Manual Assign Customer',B.ticket_unique_id,B.ticket_id,Send_Account_Id,email_id,B.[from]+ CASE WHEN LEN(REPLACE(REPLACE(REPLACE(REPLACE(b.[to],','+email_id,''),email_id+',',''),','+email_id+',',''),email_id,''))=0 THEN '' ELSE ','+REPLACE(REPLACE(REPLACE(REPLACE(b.[to],','+email_id,''),email_id+',',''),','+email_id+',',''),email_id,'') END ,B.CC,";
                    if (!string.IsNullOrEmpty(ManualAssignSubjectCustomer))
                    {
                        // SQL REPLACE fills ##ticketid##, ##subject##, ##Mobile##, ##Agent_Name##
                        // and ##CustomerName## in each row. The template text is spliced into an
                        // N'...' literal, so any quote in it must already be doubled.
                        sSql = sSql + @"REPLACE( REPLACE( REPLACE( REPLACE( REPLACE(N'" + ManualAssignSubjectCustomer + "','##ticketid##',B.ticket_id) ,'##subject##',b.subject) ,'##Mobile##',ISNULL(B.phone_no,'')) ,'##Agent_Name##',ISNULL(c.name,'')) ,'##CustomerName##',ISNULL(b.customer_name,''))";
                    }
                    else
                    {
                        sSql = sSql + @"NULL";
                    }
                    // xml_file_name becomes a NEWID without dashes, and email_message_id a new id
                    // in angle brackets. The loop below saves each row's mail under that
                    // xml_file_name.
                    sSql = sSql + @",B.status_id,B.priority_id,B.queue_id," + iUserId + ",'" + QueueCustomermmEmaiStatus + "',0,REPLACE(NEWID(),'-',''),'<'+CONVERT(varchar(50),NEWID())+'@mail.helpdesk.example>',";
                    if (!string.IsNullOrEmpty(ManualAssignSmsCustomer))
                    {
                        sSql = sSql + @"REPLACE( REPLACE( REPLACE( REPLACE( REPLACE(N'" + ManualAssignSmsCustomer + "','##ticketid##',B.ticket_id) ,'##subject##',b.subject) ,'##Mobile##',ISNULL(B.phone_no,'')) ,'##Agent_Name##',ISNULL(c.name,'')) ,'##CustomerName##',ISNULL(b.customer_name,''))";
                    }
                    else
                    {
                        sSql = sSql + " NULL ";
                    }

                    // Joining User_Master on assigned_to supplies c.name for ##Agent_Name##. A
                    // ticket whose assignee has no user row gets no customer conversation.
                    sSql = sSql + " ,'" + QueueCustomerSmsStatus + "' ,0,B.phone_no FROM #TEMP B  JOIN User_Master c WITH(NOLOCK) ON b.assigned_to=c.user_id ";
                }
                if (!string.IsNullOrEmpty(ManualAssignSubjectCustomer) || !string.IsNullOrEmpty(ManualAssignSmsCustomer))
                {
                    if (!string.IsNullOrEmpty(ManualAssignSubjectAgent) || !string.IsNullOrEmpty(ManualAssignSmsAgent))
                    {
                        sSql = sSql + " UNION ALL ";
                    }
                }

                if (!string.IsNullOrEmpty(ManualAssignSubjectAgent) || !string.IsNullOrEmpty(ManualAssignSmsAgent))
                {
                    // The agent row goes from the queue address to the assignee's User_Master
                    // email with an empty Cc, and the WHERE clause skips assignees with no email.
                    sSql += @" SELECT category_id,subcategory_id,0,0,GETDATE(),'Manual Assign Agent',B.ticket_unique_id,B.ticket_id,Send_Account_Id,email_id,c.email  ,'',";
                    if (!string.IsNullOrEmpty(ManualAssignSubjectAgent))
                    {
                        sSql = sSql + @"REPLACE( REPLACE( REPLACE( REPLACE( REPLACE(N'" + ManualAssignSubjectAgent + "','##ticketid##',B.ticket_id) ,'##subject##',b.subject) ,'##Mobile##',ISNULL(B.phone_no,'')) ,'##Agent_Name##',ISNULL(c.name,'')) ,'##CustomerName##',ISNULL(b.customer_name,''))";
                    }
                    else
                    {
                        sSql = sSql + "NULL";
                    }
                    sSql = sSql + @",B.status_id,B.priority_id,B.queue_id," + iUserId + ",'" + QueueAgentmmEmaiStatus + "',0,REPLACE(NEWID(),'-',''),'<'+CONVERT(varchar(50),NEWID())+'@mail.helpdesk.example>',";
                    if (!string.IsNullOrEmpty(ManualAssignSmsAgent))
                    {
                        sSql = sSql + @"REPLACE( REPLACE( REPLACE( REPLACE( REPLACE(N'" + ManualAssignSmsAgent + "','##ticketid##',B.ticket_id) ,'##subject##',b.subject) ,'##Mobile##',ISNULL(B.phone_no,'')) ,'##Agent_Name##',ISNULL(c.name,'')) ,'##CustomerName##',ISNULL(b.customer_name,''))";
                    }
                    else
                    {
                        sSql = sSql + " NULL ";
                    }
                    sSql = sSql + " ,'" + QueueAgentSmsStatus + "' ,0,c.phoneno FROM #TEMP B  JOIN User_Master c WITH(NOLOCK) ON b.assigned_to=c.user_id WHERE ISNULL(c.email,'')!=''; ";
                }
                // AssignLogs gets one row per ticket. The final SELECT returns each new
                // conversation with its ticket and assignee data, and that is the table GetData
                // returns. An error inside the batch rolls everything back in the CATCH block
                // without raising it, so GetData returns no rows and nothing is sent.
                sSql = sSql + " insert into AssignLogs(TicketId,AssignedBy,AssignedTo,LastAssigned,AssignedOn)  SELECT ticket_unique_id , " + iUserId + ",@AssignUser,assigned_to,Getdate() FROM #TEMP ; SELECT a.subject,a.cc,a.[to],a.[from],a.email_message_id,a.conversation_type,CONVERT(varchar(10),a.conversation_date,112)date,  c.Pre_email_message_id,c.ticket_id,c.phone_no,d.name,c.customer_name,d.signature,c.ticket_unique_id  ,c.cc Pri_cc,c.[from] Pri_from,d.phoneno,c.[to] Pri_to,a.xml_file_name,c.Happy_Code,ISNULL(c.IsHappyCode,0)IsHappyCode,c.assigned_to,c.email_id  FROM conversation_master a WITH(NOLOCK) JOIN @temp b ON a.conversation_id=b.conversation_id  JOIN #TEMP c ON c.ticket_unique_id=a.ticket_unique_id  JOIN User_Master d WITH(NOLOCK) ON c.assigned_to=d.user_id  COMMIT TRANSACTION [Tran1]  END TRY  BEGIN CATCH ROLLBACK TRANSACTION[Tran1] END CATCH ";

                DataTable dttable = GetData(sSql, new SqlParameter("@ticket_unique_id", ticket_unique_id), new SqlParameter("@AssignUser", AssignUser));


                for (int iRow = 0; iRow < dttable.Rows.Count; iRow++)
                {
                    string path_Customer = ConfigurationManager.AppSettings["EmailFolder"].ToString();
                    Email email = new Email();
                    // The earlier mail is looked for first directly under EmailFolder, then in the
                    // subfolder named by the row's date column, using the id with its angle
                    // brackets removed.
                    bool success = email.LoadXml(path_Customer + "//" + dttable.Rows[iRow]["Pre_email_message_id"].ToString().Replace("<", "").Replace(">", "") + ".xml");
                    if (!success)
                    {
                        success = email.LoadXml(path_Customer + "//" + dttable.Rows[iRow]["date"].ToString() + "//" + dttable.Rows[iRow]["Pre_email_message_id"].ToString().Replace("<", "").Replace(">", "") + ".xml");
                    }

                    // Each row fills the queue's templates for its own ticket.
                    string TemplateAgent = ReplaceTemplateContent(ManualAssignTemplateAgent, dttable.Rows[iRow]["ticket_id"].ToString(), dttable.Rows[iRow]["phone_no"].ToString(), "", "", System.Web.HttpContext.Current.Server.HtmlDecode(email.Body), dttable.Rows[iRow]["subject"].ToString(), dttable.Rows[iRow]["name"].ToString(), dttable.Rows[iRow]["signature"].ToString(), "", dttable.Rows[iRow]["customer_name"].ToString(), dttable.Rows[iRow]["Pri_from"].ToString(), dttable.Rows[iRow]["Pri_to"].ToString(), dttable.Rows[iRow]["Pri_cc"].ToString(), Convert.ToBoolean(dttable.Rows[iRow]["IsHappyCode"].ToString()) ? dttable.Rows[iRow]["Happy_Code"].ToString() : "", dttable.Rows[iRow]["email_id"].ToString(), dttable.Rows[iRow]["phoneno"].ToString(),"");
                    // Both templates are filled for every row, but only the one that matches
                    // conversation_type is saved. The loaded earlier body fills ##Email_Message##,
                    // and ##HappyCode## is filled only when the queue's IsHappyCode flag is set.
                    string TemplateCustomer = ReplaceTemplateContent(ManualAssignTemplateCustomer, dttable.Rows[iRow]["ticket_id"].ToString(), dttable.Rows[iRow]["phone_no"].ToString(), "", "", System.Web.HttpContext.Current.Server.HtmlDecode(email.Body), dttable.Rows[iRow]["subject"].ToString(), dttable.Rows[iRow]["name"].ToString(), dttable.Rows[iRow]["signature"].ToString(), "", dttable.Rows[iRow]["customer_name"].ToString(), dttable.Rows[iRow]["Pri_from"].ToString(), dttable.Rows[iRow]["Pri_to"].ToString(), dttable.Rows[iRow]["Pri_cc"].ToString(), Convert.ToBoolean(dttable.Rows[iRow]["IsHappyCode"].ToString()) ? dttable.Rows[iRow]["Happy_Code"].ToString() : "", dttable.Rows[iRow]["email_id"].ToString(), dttable.Rows[iRow]["phoneno"].ToString(),"");

                    // Rows typed "Manual Assign Agent" get the agent body and all others get the
                    // customer body. Each is saved under the row's xml_file_name in today's
                    // yyyyMMdd folder.
                    if (dttable.Rows[iRow]["conversation_type"].ToString() == "Manual Assign Agent")
                    {
                        SaveXmlFile(TemplateAgent, dttable.Rows[iRow]["to"].ToString(), dttable.Rows[iRow]["cc"].ToString(), dttable.Rows[iRow]["subject"].ToString(), dttable.Rows[iRow]["from"].ToString(), dttable.Rows[iRow]["xml_file_name"].ToString(), DateTime.Now.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        SaveXmlFile(TemplateCustomer, dttable.Rows[iRow]["to"].ToString(), dttable.Rows[iRow]["cc"].ToString(), dttable.Rows[iRow]["subject"].ToString(), dttable.Rows[iRow]["from"].ToString(), dttable.Rows[iRow]["xml_file_name"].ToString(), DateTime.Now.ToString("yyyyMMdd"));
                    }
                    // Points the ticket's UnreadConversationCount row at the new assignee,
                    // inserting one with type "New" when the ticket has none. It runs once per
                    // returned row, so a ticket with both a customer and an agent row passes
                    // through it twice with the same result.
                    ExecuteScalarString("IF EXISTS(SELECT TOP 1 1 FROM UnreadConversationCount WITH(NOLOCK) WHERE ticket_unique_id='" + dttable.Rows[iRow]["ticket_unique_id"].ToString() + "')" +
                                         " BEGIN" +
                                          " UPDATE UnreadConversationCount SET UserId='" + dttable.Rows[iRow]["assigned_to"].ToString() + "' WHERE ticket_unique_id='" + dttable.Rows[iRow]["ticket_unique_id"].ToString() + "'" +
                                        " END " +
                                        " ELSE " +
                                        " INSERT INTO UnreadConversationCount (UserId,ticket_unique_id,ticket_id,Conversation_date,Subject,ConversationType) " +
                                        " VALUES ('" + dttable.Rows[iRow]["assigned_to"].ToString() + "','" + dttable.Rows[iRow]["ticket_unique_id"].ToString() + "','" + dttable.Rows[iRow]["ticket_id"].ToString() + "',GETDATE() "+
                                        " ,@Subject,'New')", new SqlParameter("@Subject", dttable.Rows[iRow]["Subject"].ToString()));
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are written only to the console, so the caller receives no sign that the
            // assignment failed.
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Method To IfExits Value
    /// </summary>

    public virtual bool IfExits(Button btnupate, Button btnsave, string TableName, string InsertCondition, string UpdateCondition)
    {
        // Chooses the condition from the button state: UpdateCondition when btnupate is enabled,
        // otherwise InsertCondition. Returns true when any row of TableName matches. Both
        // conditions are raw SQL predicates.
        if (btnupate.Enabled == true)
        {
            if (ExecuteScalar("select count(1) from " + TableName + " where " + UpdateCondition + " ") > 0)
                return true;
            else
                return false;
        }
        else
        {
            if (ExecuteScalar("select count(1) from " + TableName + " where " + InsertCondition + " ") > 0)
                return true;
            else
                return false;
        }
    }
    /// <summary>
    /// HTML-decodes the template, then replaces each ##name## token everywhere it occurs, in a
    /// fixed order and case-sensitively, so "##Ticketid##" stays as written. ##Email_Message## is
    /// filled sixth, so a quoted earlier mail that contains ##subject## or ##to## has those tokens
    /// filled too. It needs HttpContext.Current.
    /// </summary>
    public string ReplaceTemplateContent(string Template, string ticketid, string Mobile, string Remark, string Other, string Email_Message, string Subject, string Agent_Name, string User_Signature, string UniqueId, string CustomerName, string from, string to, string cc, string HappyCode ,string Queue_EmailID,string Agent_Mobile, string item3)
    {
        string output = System.Web.HttpContext.Current.Server.HtmlDecode(Template);
        output = output.Replace("##ticketid##", ticketid);
        output = output.Replace("##Mobile##", Mobile);
        output = output.Replace("##remarks##", Remark);
        output = output.Replace("##Other##", Other);
        output = output.Replace("##CustomerName##", CustomerName);
        output = output.Replace("##Email_Message##", Email_Message);
        output = output.Replace("##UniqueId##", UniqueId);
        output = output.Replace("##subject##", Subject);
        output = output.Replace("##User_Signature##", User_Signature);
        output = output.Replace("##Agent_Name##", Agent_Name);
        output = output.Replace("##to##", to);
        output = output.Replace("##cc##", cc);
        output = output.Replace("##from##", from);
        output = output.Replace("##HappyCode##", HappyCode);
        output = output.Replace("##Queue_EmailID##", Queue_EmailID);
        output = output.Replace("##Agent_Mobile##", Agent_Mobile);
        return output;
    }
    /// <summary>
    /// Writes the mail as a Chilkat XML file named after Uid with its angle brackets removed, in
    /// the date subfolder of EmailFolder, creating the folder if needed. Null address and subject
    /// values become empty strings. Returns the SaveXml result, or false on any exception.
    /// </summary>
    public virtual bool SaveXmlFile(string Content, string To, string CC, string Subject, string From, string Uid, string date)
    {
        try

        {

            string path = ConfigurationManager.AppSettings["EmailFolder"].ToString() + "//" + date;

            if (!Directory.Exists(path))

            {

                Directory.CreateDirectory(path);

            }

            Chilkat.Email email = new Chilkat.Email();

            email.SetHtmlBody(System.Web.HttpContext.Current.Server.HtmlDecode(Content));

            email.AddMultipleCC(CC == null ? "" : CC.Trim());

            email.AddMultipleTo(To == null ? "" : To.Trim());

            email.FromAddress = From == null ? "" : From.Trim();

            email.Subject = Subject == null ? "" : Subject.Trim();

            return email.SaveXml(path + "//" + Uid.Replace("<", "").Replace(">", "") + ".xml");
        }

        catch (Exception)

        {

            return false;

        }
    }
    /// <summary>
    /// Reads the first Queue_Template_Grid match for the queue and action. Each part is "" unless
    /// its switch (IsCustomerEmail, IsCustomerSMS, IsUserEmail or IsUserSMS) is 1, and each subject
    /// shares its email switch with the body. No row or any error gives six empty strings, so
    /// callers test each item with IsNullOrEmpty.
    /// </summary>
    public Tuple<string, string, string, string, string, string> GetTemplate(string Queueid, string Action)
    {
        try
        {
            DataTable dttable = GetData("SELECT top 1 CASE WHEN IsCustomerEmail = 1 THEN ISNULL(email_subject,'') ELSE '' END email_subject,"+
                                    " CASE WHEN IsCustomerEmail = 1 THEN ISNULL(template_body,'') ELSE '' END template_body,"+
                                    " CASE WHEN IsCustomerSMS = 1 THEN ISNULL(sms_template_body,'') ELSE '' END sms_template_body,"+
                                    " CASE WHEN IsUserEmail = 1 THEN ISNULL(email_subject_user,'') ELSE '' END email_subject_user,"+
                                    " CASE WHEN IsUserEmail = 1 THEN ISNULL(template_body_user,'') ELSE '' END template_body_user,"+
                                    " CASE WHEN IsUserSMS = 1 THEN ISNULL(sms_template_body_user,'') ELSE '' END sms_template_body_user"+
                                    " FROM Queue_Template_Grid a JOIN template_master b ON a.Template_Id = b.template_id "+
                                    " WHERE Queue_Id = @queue AND Actions = @action", new SqlParameter("@queue", Queueid ?? ""), new SqlParameter("@action", Action ?? ""));
                if (dttable.Rows.Count > 0)
                {
                    return new Tuple<string, string, string, string, string, string>(dttable.Rows[0]["email_subject"].ToString(),
                                                                               dttable.Rows[0]["template_body"].ToString(),
                                                                               dttable.Rows[0]["sms_template_body"].ToString(),
                                                                               dttable.Rows[0]["email_subject_user"].ToString(),
                                                                               dttable.Rows[0]["template_body_user"].ToString(),
                                                                                dttable.Rows[0]["sms_template_body_user"].ToString());
                }
                else
                {
                    return new Tuple<string, string, string, string, string, string>("",
                                                                               "",
                                                                               "",
                                                                               "",
                                                                               "","");
                }

            }
            
        
        catch (Exception)
            {
                return new Tuple<string, string, string, string, string, string>("",
                                                                              "",
                                                                              "",
                                                                              "",
                                                                              "","");
            }

        }

        /// <summary>
        /// Same query and the same six items as GetTemplate. Each item is HTML-decoded and then
        /// passed through ReplaceTemplateContent with the caller's values, so the subjects, bodies
        /// and SMS texts come back filled in. No row or any error gives six empty strings.
        /// </summary>
        public virtual Tuple<string, string, string, string, string, string> GetTemplateAndReplaceContent(string Queueid, string Action, string ticketid, string Mobile, string Remark, string Other, string Email_Message, string Subject, string Agent_Name, string User_Signature, string UniqueId, string CustomerName, string from, string to, string cc, string HappyCode,string Queue_EmailID, string Agent_Mobile, string item3)
        {
            try
            {
                DataTable dttable = GetData("SELECT top 1 CASE WHEN IsCustomerEmail = 1 THEN ISNULL(email_subject,'') ELSE '' END email_subject,"+
                                      " CASE WHEN IsCustomerEmail = 1 THEN ISNULL(template_body,'') ELSE '' END template_body,"+
                                      " CASE WHEN IsCustomerSMS = 1 THEN ISNULL(sms_template_body,'') ELSE '' END sms_template_body,"+
                                       " CASE WHEN IsUserEmail = 1 THEN ISNULL(email_subject_user,'') ELSE '' END email_subject_user,"+
                                       " CASE WHEN IsUserEmail = 1 THEN ISNULL(template_body_user,'') ELSE '' END template_body_user,"+
                                       " CASE WHEN IsUserSMS = 1 THEN ISNULL(sms_template_body_user,'') ELSE '' END sms_template_body_user"+
                                        " FROM Queue_Template_Grid a JOIN template_master b ON a.Template_Id = b.template_id "+
                                       " WHERE Queue_Id = @queue AND Actions = @action", new SqlParameter("@queue", Queueid ?? ""), new SqlParameter("@action", Action ?? ""));
                if (dttable.Rows.Count > 0)
                {
                    return new Tuple<string, string, string, string, string, string>(ReplaceTemplateContent(System.Web.HttpContext.Current.Server.HtmlDecode(dttable.Rows[0]["email_subject"].ToString()),
                                                                                        ticketid,
                                                                                        Mobile,
                                                                                        Remark,
                                                                                        Other,
                                                                                        Email_Message,
                                                                                        Subject,
                                                                                        Agent_Name,
                                                                                        User_Signature,
                                                                                        UniqueId,
                                                                                        CustomerName,
                                                                                        from,
                                                                                        to,
                                                                                        cc,
                                                                                        HappyCode,Queue_EmailID,Agent_Mobile,item3),
                                                                   ReplaceTemplateContent(System.Web.HttpContext.Current.Server.HtmlDecode(dttable.Rows[0]["template_body"].ToString()),
                                                                                           ticketid,
                                                                                           Mobile,
                                                                                           Remark,
                                                                                           Other,
                                                                                           Email_Message,
                                                                                           Subject,
                                                                                           Agent_Name,
                                                                                           User_Signature,
                                                                                           UniqueId,
                                                                                           CustomerName,
                                                                                           from,
                                                                                           to,
                                                                                           cc,
                                                                                           HappyCode,Queue_EmailID,Agent_Mobile,item3),
                                                                    ReplaceTemplateContent(System.Web.HttpContext.Current.Server.HtmlDecode(dttable.Rows[0]["sms_template_body"].ToString()),
                                                                                            ticketid,
                                                                                            Mobile,
                                                                                            Remark,
                                                                                            Other,
                                                                                            Email_Message,
                                                                                            Subject,
                                                                                            Agent_Name,
                                                                                            User_Signature,
                                                                                            UniqueId,
                                                                                            CustomerName,
                                                                                        from, 
                                                                                        to, 
                                                                                        cc,
                                                                                            HappyCode, Queue_EmailID, Agent_Mobile, item3),
                                                                    ReplaceTemplateContent(System.Web.HttpContext.Current.Server.HtmlDecode(dttable.Rows[0]["email_subject_user"].ToString()),
                                                                                         ticketid,
                                                                                         Mobile,
                                                                                         Remark,
                                                                                         Other,
                                                                                         Email_Message,
                                                                                         Subject,
                                                                                         Agent_Name,
                                                                                         User_Signature,
                                                                                         UniqueId,
                                                                                         CustomerName,
                                                                                        from,
                                                                                        to,
                                                                                        cc,
                                                                                        HappyCode, Queue_EmailID, Agent_Mobile, item3),
                                                                     ReplaceTemplateContent(System.Web.HttpContext.Current.Server.HtmlDecode(dttable.Rows[0]["template_body_user"].ToString()),
                                                                                            ticketid,
                                                                                            Mobile,
                                                                                            Remark,
                                                                                            Other,
                                                                                            Email_Message,
                                                                                            Subject,
                                                                                            Agent_Name,
                                                                                            User_Signature,
                                                                                            UniqueId,
                                                                                            CustomerName,
                                                                                        from,
                                                                                        to,
                                                                                        cc,
                                                                                        HappyCode, Queue_EmailID, Agent_Mobile, item3),
                                                                    ReplaceTemplateContent(System.Web.HttpContext.Current.Server.HtmlDecode(dttable.Rows[0]["sms_template_body_user"].ToString()),
                                                                                            ticketid,
                                                                                            Mobile,
                                                                                            Remark,
                                                                                            Other,
                                                                                            Email_Message,
                                                                                            Subject,
                                                                                            Agent_Name,
                                                                                            User_Signature,
                                                                                            UniqueId,
                                                                                            CustomerName,
                                                                                        from,
                                                                                        to,
                                                                                        cc,
                                                                                        HappyCode, Queue_EmailID, Agent_Mobile, item3)
                                                                            );
                }
                else
                {
                    return new Tuple<string, string, string, string, string, string>("",
                                                                               "",
                                                                               "",
                                                                               "",
                                                                               "","");
                }

            }
            catch (Exception)
            {
                return new Tuple<string, string, string, string, string, string>("",
                                                                               "",
                                                                               "",
                                                                               "",
                                                                               "","");
            }

        }
        
        /// <summary>
        /// Closes a ticket for an agent identified by phone number and queues the "closed"
        /// notifications. Returns "-1" when no phone is given, "0" when the ticket is already
        /// closed or not found, "1" on success, and the exception message on failure. When no user
        /// has that phoneno, the phone number itself is used as the user id in the updates and
        /// logs.
        /// </summary>
        public string CloseTicket(string Ticketid, string status,string HappyCode, string Agent_PhoneNo)
        {
            try
            {
                string sSql = string.Empty;
                string UniqueId = GenerateGuid();
                string path = ConfigurationManager.AppSettings["EmailFolder"].ToString();
                System.Text.StringBuilder HtmlEmailBody = new System.Text.StringBuilder();
                //ds.Tables[1] Ticket Master
                DataSet ds = new DataSet();
                if (string.IsNullOrEmpty(Agent_PhoneNo))
                {
                    return "-1";
                }
                // CloseFlag is "0" when the ticket's status_id equals the 'closed' status and "1"
                // otherwise. A missing ticket gives "" from ExecuteScalarString, which is treated
                // like an already closed ticket.
                string CloseFlag = ExecuteScalarString("SELECT CASE WHEN (select top 1 status_id from status_master where status='closed' )=status_id THEN 0 ELSE 1 END FROM TICKET_MASTER WITH(NOLOCK) WHERE ticket_unique_id = @ticketid ", new SqlParameter("@ticketid", Ticketid));
                if (string.IsNullOrEmpty(CloseFlag) || CloseFlag == "0")
                {
                    return "0";
                }
                // Takes the first user whose phoneno matches, since TOP 1 stops at one even when
                // several users share the number.
                string loginUserId = ExecuteScalarString("select TOP 1 User_id FROM user_master where phoneno=@phone", new SqlParameter("@phone", Agent_PhoneNo));
                if (string.IsNullOrEmpty(loginUserId))
                {
                    loginUserId = Agent_PhoneNo;
                }

                // One batch closes the ticket, lowers the agent's Ticket_Assigned by 1 and returns
                // two tables. Tables[0] holds the ticket's conversations, newest first, without
                // 'Details Updated' or 'Auto Reply Email' entries. Tables[1] holds the ticket with
                // its assignee and send account.
                ds = GetDataSet(" UPDATE TICKET_MASTER set status_id=(select top 1 status_id from status_master where status='closed' ),last_updated_on=GETDATE() WHERE ticket_unique_id = @ticketid Update user_master set Ticket_Assigned=isnull(Ticket_Assigned,0)-1 where user_id=@user; SELECT  email_message_id,convert(varchar(20), conversation_date, 100)conversation_date,CONVERT(varchar(10),conversation_date,112)date, [From],[to],[cc],[bcc],[subject] FROM conversation_master WITH(NOLOCK) WHERE ticket_unique_id = @ticketid AND conversation_type not in('Details Updated','Auto Reply Email')  ORDER BY conversation_id DESC SELECT Top 1 subcategory_id,Category_id,priority_id,status_id,unique_id,ticket_id,d.send_account_id,customer_name,a.queue_id,[From],[to],[cc],[bcc],[subject],ticket_id,phone_no,b.name,b.email,b.phoneno,b.signature,c.email_id,a.Happy_Code  FROM TICKET_MASTER a WITH(NOLOCK) JOIN USer_Master b WITH(NOLOCK) ON a.assigned_to=b.user_id  JOIN queue_account_master d WITH(NOLOCK) ON a.queue_id=d.queue_id JOIN emailaccount_master c WITH(NOLOCK) ON c.emailaccount_id=d.Send_Account_Id WHERE ticket_unique_id = @ticketid ", new SqlParameter("@ticketid", Ticketid), new SqlParameter("@user", loginUserId));

                // Builds the quoted history. Each conversation, newest first, gets an "Original
                // Message" header with its subject, date, from, to and any non-empty cc or bcc,
                // followed by the body loaded from its XML file in the yyyyMMdd folder of its
                // conversation date.
                for (int iRow = 0; iRow < ds.Tables[0].Rows.Count; iRow++)
                {
                    Chilkat.Email email = new Chilkat.Email();
                    email.LoadXml(path + "//" + ds.Tables[0].Rows[iRow]["date"].ToString() + "//" + ds.Tables[0].Rows[iRow]["email_message_id"].ToString().Replace("<", "").Replace(">", "") + ".xml");

                    HtmlEmailBody.Append("<br/><span style='font-size:13px;font-family:tahoma;'> -----------------------------Original Message-------------------------------</span></br>");
                    HtmlEmailBody.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>Subject : " + ds.Tables[0].Rows[iRow]["subject"].ToString() + "</span></br>");
                    HtmlEmailBody.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>Date : " + ds.Tables[0].Rows[iRow]["conversation_date"].ToString() + "</span></br>");
                    HtmlEmailBody.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>From : " + ds.Tables[0].Rows[iRow]["From"].ToString() + "</span></br>");
                    HtmlEmailBody.Append("<span style='font-size:13px;font-family:tahoma;font-weight:bold'>To: " + ds.Tables[0].Rows[iRow]["To"].ToString() + "</span></br>");
                    HtmlEmailBody.Append(ds.Tables[0].Rows[iRow]["cc"].ToString() == "" ? "" : "<span style='font-size:13px;font-family:tahoma;font-weight:bold'>CC : " + ds.Tables[0].Rows[iRow]["cc"].ToString() + "</span></br>");
                    HtmlEmailBody.Append(ds.Tables[0].Rows[iRow]["bcc"].ToString() == "" ? "" : "<span style='font-size:13px;font-family:tahoma;font-weight:bold'>BCC : " + ds.Tables[0].Rows[iRow]["bcc"].ToString() + "</span></br>");

                    HtmlEmailBody.Append("<Div style='font-size:13px;font-family:tahoma'>" + email.Body + "</Div></br>");
                }
                // The value passed for ##subject## comes from the last row of Tables[0], which is
                // the oldest conversation because the list is newest first. With no conversations,
                // the index Rows.Count - 1 is -1, which throws, and the exception message is
                // returned.
                Tuple<string, string, string, string, string, string> EmailTemplate = GetTemplateAndReplaceContent(ds.Tables[1].Rows[0]["queue_id"].ToString(),
                                                                                            "closed",
                                                                                            ds.Tables[1].Rows[0]["ticket_id"].ToString().Replace("'", "''"),
                                                                                            ds.Tables[1].Rows[0]["phone_no"].ToString(),
                                                                                            "",
                                                                                            "",
                                                                                            HtmlEmailBody.ToString(),
                                                                                            ds.Tables[0].Rows[ds.Tables[0].Rows.Count - 1]["subject"].ToString(),
                                                                                            ds.Tables[1].Rows[0]["name"].ToString(),
                                                                                            ds.Tables[1].Rows[0]["signature"].ToString(),
                                                                                            "",
                                                                                            ds.Tables[1].Rows[0]["customer_name"].ToString(),
                                                                                            ds.Tables[1].Rows[0]["From"].ToString(),
                                                                                            ds.Tables[1].Rows[0]["to"].ToString(),
                                                                                            ds.Tables[1].Rows[0]["cc"].ToString(),
                                                                                            HappyCode
                                                                                            ,"","","");
                string Subject = EmailTemplate.Item1;
                string EmailBody = EmailTemplate.Item2;
                string SmsBodyCustomer = EmailTemplate.Item3;
                string EmailSubjectAgent = EmailTemplate.Item4;
                string emailBodyagent = EmailTemplate.Item5;
                string SmsBodyAgent = EmailTemplate.Item6;

                string EmailCustomermmEmaiStatus = "none";
                string EmailCustomerSmsStatus = "none";

                if (!string.IsNullOrEmpty(EmailBody))//Close ticket Template-Customer for Email
                {
                    EmailCustomermmEmaiStatus = "NEW";
                }
                if (!string.IsNullOrEmpty(SmsBodyCustomer))
                {
                    EmailCustomerSmsStatus = "NEW";
                }
                // The customer copy is addressed to the ticket's [from] plus its other [to]
                // addresses, with the queue address email_id removed from both before they are
                // joined into @to.
                if (!string.IsNullOrEmpty(EmailBody))
                {
                    //Save email template in conversation
                    string newEmailUnique = GenerateFilename();
                    // Removes email_id whether it appears as ",id", as "id," or alone, then trims
                    // any leftover commas, so "Q,A" with email_id "Q" gives "A".
                    string from = ds.Tables[1].Rows[0]["From"].ToString().Replace("," + ds.Tables[1].Rows[0]["email_id"].ToString(), "").Replace(ds.Tables[1].Rows[0]["email_id"].ToString() + ",", "").Replace(ds.Tables[1].Rows[0]["email_id"].ToString(), "").Trim(',');
                    string to = ds.Tables[1].Rows[0]["to"].ToString().Replace("," + ds.Tables[1].Rows[0]["email_id"].ToString(), "").Replace(ds.Tables[1].Rows[0]["email_id"].ToString() + ",", "").Replace(ds.Tables[1].Rows[0]["email_id"].ToString(), "").Trim(',');
                    SaveXmlFile(EmailBody, ds.Tables[1].Rows[0]["to"].ToString(), ds.Tables[1].Rows[0]["cc"].ToString(), Subject, ds.Tables[1].Rows[0]["from"].ToString(), newEmailUnique, DateTime.Now.ToString("yyyyMMdd"));
                    // SCOPE_IDENTITY makes the first result of the batch the new conversation id,
                    // and USP_INS_TICKET_LOG then records the status change in the same batch.
                    sSql = "INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,sms_conversation,sms_status,email_message_id) values('" + newEmailUnique + "',GETDATE(),'Status Changed',@ticketid,@ticket_id,@phone_no,'" + ds.Tables[1].Rows[0]["send_account_id"].ToString() + "',@email_id,@to,@cc,@bcc,@subject,'" + ds.Tables[1].Rows[0]["category_id"].ToString() + "','" + ds.Tables[1].Rows[0]["subcategory_id"].ToString() + "','" + ds.Tables[1].Rows[0]["status_id"].ToString() + "','" + ds.Tables[1].Rows[0]["priority_id"].ToString() + "','" + ds.Tables[1].Rows[0]["queue_id"].ToString() + "',@user,'" + EmailCustomermmEmaiStatus + "',0,0,@sms,'" + EmailCustomerSmsStatus + "','" + UniqueId + "'); select SCOPE_IDENTITY();";//EMAIL Template-Customer   
                    sSql += " EXEC DBO.USP_INS_TICKET_LOG @ticketid,@user,'" + ds.Tables[1].Rows[0]["status_id"].ToString() + "','Status change' ";
                    ExecuteScalarString(sSql, new SqlParameter("@ticketid", Ticketid), new SqlParameter("@user", loginUserId), new SqlParameter("@ticket_id", ds.Tables[1].Rows[0]["ticket_id"].ToString()),
                        new SqlParameter("@phone_no", ds.Tables[1].Rows[0]["phone_no"].ToString()), new SqlParameter("@email_id", ds.Tables[1].Rows[0]["email_id"].ToString()),
                        new SqlParameter("@to", from + (string.IsNullOrEmpty(to) ? "" : "," + to)), new SqlParameter("@cc", ds.Tables[1].Rows[0]["cc"].ToString()), new SqlParameter("@bcc", ds.Tables[1].Rows[0]["bcc"].ToString()),
                        new SqlParameter("@subject", Subject), new SqlParameter("@sms", SmsBodyCustomer));//Inserting into Conversation Master
                }
                // The two statuses are reset and reused for the agent copy, where they now follow
                // the agent body and agent SMS templates.
                EmailCustomermmEmaiStatus = "none";
                EmailCustomerSmsStatus = "none";
                if (!string.IsNullOrEmpty(emailBodyagent))
                {
                    EmailCustomermmEmaiStatus = "NEW";
                }
                if (!string.IsNullOrEmpty(SmsBodyAgent))
                {
                    EmailCustomerSmsStatus = "NEW";
                }
                // The agent copy is created only when there is an agent body and the assignee has
                // an email. In the database row it is addressed to that email, with empty Cc and
                // Bcc and the agent subject.
                if (!string.IsNullOrEmpty(emailBodyagent) && !string.IsNullOrEmpty(ds.Tables[1].Rows[0]["email"].ToString()))//Close ticket Template-Agent for Email
                {
                    string UniqueId1 = GenerateGuid();

                    string NewEmailFileId = GenerateFilename();

                    SaveXmlFile(emailBodyagent, ds.Tables[1].Rows[0]["to"].ToString(), ds.Tables[1].Rows[0]["cc"].ToString(), Subject, ds.Tables[1].Rows[0]["from"].ToString(), NewEmailFileId, DateTime.Now.ToString("yyyyMMdd"));
                    sSql = "INSERT INTO conversation_master(xml_file_name,conversation_date,conversation_type,ticket_unique_id,ticket_id,phone_no,account_id,[from],[to],cc,bcc,subject,category_id,subcategory_id,status_id,priority_id,queue_id,login_id,email_status,no_of_try,max_try,sms_conversation,sms_status,email_message_id) values('" + NewEmailFileId + "',GETDATE(),'Agent Status Changed',@ticketid,@ticket_id,@phone_no,'" + ds.Tables[1].Rows[0]["send_account_id"].ToString() + "',@email_id,@email,'','',@subject,'" + ds.Tables[1].Rows[0]["category_id"].ToString() + "','" + ds.Tables[1].Rows[0]["subcategory_id"].ToString() + "','" + ds.Tables[1].Rows[0]["status_id"].ToString() + "','" + ds.Tables[1].Rows[0]["priority_id"].ToString() + "','" + ds.Tables[1].Rows[0]["queue_id"].ToString() + "',@user,'" + EmailCustomermmEmaiStatus + "',0,0,@sms,'" + EmailCustomerSmsStatus + "','" + UniqueId1 + "'); ";//Email Template-Agent
                    ExecuteScalarString(sSql, new SqlParameter("@ticketid", Ticketid), new SqlParameter("@user", loginUserId), new SqlParameter("@ticket_id", ds.Tables[1].Rows[0]["ticket_id"].ToString()),
                        new SqlParameter("@phone_no", ds.Tables[1].Rows[0]["phone_no"].ToString()), new SqlParameter("@email_id", ds.Tables[1].Rows[0]["email_id"].ToString()),
                        new SqlParameter("@email", ds.Tables[1].Rows[0]["email"].ToString()), new SqlParameter("@subject", EmailSubjectAgent), new SqlParameter("@sms", SmsBodyAgent));//Inserting into Conversation Master
                }

                // Clear Unreadcount Table

                ExecuteScalarString("DELETE FROM UnreadConversationCount WHERE UserId=@user", new SqlParameter("@user", loginUserId));

                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Lists the TO or CC addresses of a Chilkat email as a comma-separated string, leaving out
        /// RemoveEmail, which is compared case-insensitively. TO "A,B,C" with RemoveEmail "b" gives
        /// "A,C". Any EmailType other than "TO" or "CC" gives "", and a null RemoveEmail throws.
        /// </summary>
        public string GetMultipleEmail(Chilkat.Email email_Obj, string RemoveEmail, string EmailType)
        {

            RemoveEmail = RemoveEmail.ToLower();
            string stringValue = String.Empty;
            int iCount = 0;

            if (EmailType == "TO")
            {
                iCount = email_Obj.NumTo;
            }
            else if (EmailType == "CC")
            {
                iCount = email_Obj.NumCC;
            }

            for (int i = 0; i < iCount; i++)
            {
                if (EmailType == "TO")
                {

                    if (RemoveEmail != email_Obj.GetToAddr(i).ToLower())
                    {
                        stringValue = stringValue + email_Obj.GetToAddr(i) + ",";
                    }

                }
                else if (EmailType == "CC")
                {


                    if (RemoveEmail != email_Obj.GetCcAddr(i).ToLower())
                    {
                        stringValue = stringValue + email_Obj.GetCcAddr(i) + ",";
                    }
                }
            }


            if (String.IsNullOrEmpty(stringValue))
            {
                return "";
            }

            // Cuts the comma that was appended after the last kept address.
            return stringValue.Substring(0, stringValue.Length - 1);
        }
        public bool Resend_Mail(string Conversation_Id)
        {
            bool flag = false;

            return flag;
        }
    /// <summary>
    /// Sends through Chilkat MailMan after unlocking the component. Returns (true, "") on success,
    /// (false, LastErrorText) when the unlock or the send fails, and (false, exception text) when
    /// an exception is thrown. Send failures and exceptions are also logged through GenerateTextLog
    /// under "MailError". A blank emailServer returns (false, "").
    /// </summary>
    public Tuple<bool, String> SendMail_Chilkat(string emailTo, string CC, string BCC, string emailFrom, string subject, string content, string[] emailAttachement, string emailServer, string userName, string password, string smtpPort, bool enableSsl)
    {
        bool ReturnFlag = false;
        string strErrorString = string.Empty;
        try

        {

            if (!string.IsNullOrEmpty(emailServer))

            {

                Chilkat.MailMan smtp = new Chilkat.MailMan();

                if (smtp != null)

                {

                    bool success = smtp.UnlockComponent("CHILKAT_UNLOCK_CODE");

                    if (success != true)

                    {

                        return Tuple.Create(ReturnFlag, "Error in Key :" + smtp.LastErrorText);

                    }

                }

                smtp.SmtpHost = emailServer;

                smtp.SmtpUsername = userName;

                smtp.SmtpPassword = password;

                smtp.SmtpSsl = enableSsl;

                smtp.StartTLS = enableSsl;

                // StringToInt gives 0 for a blank or non-numeric port string.
                smtp.SmtpPort = StringToInt(smtpPort);



                Email email = new Email();

                email.Subject = subject;

                email.SetHtmlBody(content);



                email.FromAddress = emailFrom;

                // AddMultipleTo, AddMultipleCC and AddMultipleBcc accept comma-separated lists.
                // Attachments are added only when the array is not null.
                email.AddMultipleTo(emailTo);

                if (!string.IsNullOrEmpty(CC))

                {

                    email.AddMultipleCC(CC);

                }

                if (!string.IsNullOrEmpty(BCC))

                {

                    email.AddMultipleBcc(BCC);

                }

                if (emailAttachement != null)

                {

                    foreach (var sAttach in emailAttachement)

                    {

                        email.AddFileAttachment(sAttach);

                    }

                }

                // ConnectTimeout applies to the connection that SendEmail opens, so it has to be
                // set before that call.
                smtp.ConnectTimeout = 300;

                if (smtp.SendEmail(email))

                {

                    smtp.CloseSmtpConnection();

                    smtp.Dispose();

                    ReturnFlag = true;

                }

                else

                {

                    GenerateTextLog(smtp.LastErrorText, "MailError");
                    
                    strErrorString = smtp.LastErrorText;
                    smtp.CloseSmtpConnection();

                    smtp.Dispose();

                }

            }

        }

        catch (Exception ex)

        {

            GenerateTextLog(ex.ToString(), "MailError");

            strErrorString = ex.ToString();

        }

        return Tuple.Create(ReturnFlag, strErrorString);
    }
    
        /// <summary>
        /// Generates the user session response.
        /// </summary>
        /// <returns>The user session response.</returns>
        /// <param name="code">Code.</param>
        /// <param name="message">Message.</param>
        public string GenerateJsonResponse(string code, string message, DataSet ds, string Token)
        {
            // Wraps the code, message, DataSet and token in cls_Response and serializes it with
            // Newtonsoft, which writes each DataTable of ds as a property named after the table
            // that holds an array of row objects. Backslashes, double quotes, CR, LF and tabs are
            // trimmed only from the ends of message, so inner quotes are left for the serializer
            // to escape; a null message throws.
            var response = new cls_Response
            {
                Code = code,
                data = ds,
                Token = Token,
                Message = message.Trim('\\', '"', '\r', '\n', '\t')
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Generates the token.
        /// </summary>
        /// <returns>The token.</returns>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public string GenerateToken(string username, string password,string ip, string userid)
        {
        // Signs "username:ip:userid:timestamp" with an HMAC keyed by GetHashedPassword(password),
        // then Base64-encodes "hash:username:ip:userid:timestamp". IsTokenValid expects exactly
        // five colon-separated parts, so a ':' inside the username or ip makes the token fail
        // validation. Expiry is measured from the UTC timestamp, which is recorded to
        // ten-thousandths of a second.
        var time=DateTime.UtcNow;
        var timeStamp = time.ToString("yyyyMMddHHmmssffff");
        string toSign = String.Join(":", username, ip, userid, timeStamp);

        string hash =""; string signToken = "";
            using (HMAC hmac = HMAC.Create(_alg))
            {
                hmac.Key = Encoding.UTF8.GetBytes(GetHashedPassword(password));
                var utf8Bytes = Encoding.UTF8.GetBytes(toSign);
                // ComputeHash also stores its result in hmac.Hash, which the next line reads.
                hmac.ComputeHash(utf8Bytes);
                hash = Convert.ToBase64String(hmac.Hash);
                signToken = String.Join(":", username, ip, userid, timeStamp);
            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(String.Join(":" , hash, signToken)));
        }
         
        /// <summary>
        /// Gets the hashed password.
        /// </summary>
        /// <returns>The hashed password.</returns>
        /// <param name="password">Password.</param>
        private string GetHashedPassword(string password)
        {
            // Hashes "password:salt" with an HMAC keyed by the salt and returns Base64. The same
            // password always gives the same text, and that text becomes the signing key for
            // tokens.
            string key = String.Join(":", password, _salt);


            using (HMAC hmac = HMAC.Create(_alg))
            {
                // Hash the key.
                hmac.Key = Encoding.UTF8.GetBytes(_salt);
                hmac.ComputeHash(Encoding.UTF8.GetBytes(key));
                return Convert.ToBase64String(hmac.Hash);
            }
        }

        /// <summary>
        /// Determines whether the token is valid.
        /// </summary>
        /// <param name="token">The token to validate.</param>
    public Tuple<bool, string, string, string> IsTokenValid(string token)
    {
        // Reverses GenerateToken. It decodes the Base64, requires exactly five ':' parts, rejects
        // timestamps more than APILoginTimeInMin minutes from now, rebuilds the HMAC with the
        // user's stored password and compares the result. Finally it asks API_USERID_EXISTS about
        // the user and device. Returns (valid, username, userid, ip), and those three texts are
        // filled whenever the token splits into five parts, even if it is rejected.
        string username, userid, ip, time;
        bool tokenValidFlag = false;
        username = ""; userid = ""; ip = ""; time = "";
        try
        {
            // Base 64 Decode the string, obtaining the token:username.timeStamp.
            string credentials = ASCIIEncoding.UTF8.GetString(Convert.FromBase64String(token));

            var parts = credentials.Split(new char[] { ':' });

            if (parts.Length == 5)
            {
                // The parts are hash, username, ip, userid and timestamp, the order in which
                // GenerateToken joins them.
                var hash = parts[0];
                username = parts[1];
                userid = parts[3];
                ip = parts[2];
                time = parts[4];
                DateTime actualTime = DateTime.ParseExact(time, "yyyyMMddHHmmssffff", CultureInfo.InvariantCulture);
                // Math.Abs makes future timestamps expire too. With a 60-minute setting, a token
                // stamped 61 minutes ahead is rejected just like one that is 61 minutes old.
                bool blnTimeExpired = ((Math.Abs((DateTime.UtcNow - actualTime).TotalMinutes) > _expirationMinutes));
                // The signature is made again with the user's password, as GenerateToken made it.
                string password = ExecuteScalarString("SELECT CONVERT(varchar(100), DECRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER', password)) FROM user_master WHERE user_id=@id", new SqlParameter("@id", Convert.ToInt32(userid)));
                // The HMAC is recomputed over the four parts taken from the token itself. A
                // changed username, ip, userid or timestamp, or a password changed since the token
                // was issued, gives a different hash. A non-numeric userid throws in the password
                // lookup and ends as invalid.
                bool blnSigned;
                using (HMAC hmac = HMAC.Create(_alg))
                {
                    hmac.Key = Encoding.UTF8.GetBytes(GetHashedPassword(password));
                    blnSigned = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(String.Join(":", username, ip, userid, time)))) == hash;
                }
                // A signed token is good for APILoginTimeInMin minutes while its user stays logged in on its device.
                if (!blnTimeExpired && blnSigned)
                {
                    DataLayer dbobject = new DataLayer();
                    SqlParameter[] paramValue = new SqlParameter[]
                            {                   
                                                new SqlParameter("@USER_ID",SqlDbType.Int ){ Value = userid },
                           new SqlParameter("@deviceid", SqlDbType.VarChar,200){ Value = ip },
                                                new SqlParameter("@result", SqlDbType.VarChar, 200){ Direction = ParameterDirection.Output },
                            };
                    // The token ip is sent as @deviceid, and only a returned "101" marks the token
                    // valid.
                    string sOUTPUT = dbobject.ExecuteInsertQuery("[API_USERID_EXISTS]", paramValue);
                    if (sOUTPUT == "101")
                    {
                        tokenValidFlag = true;
                    }
                    else
                    {
                        tokenValidFlag = false;
                    }
                }

            }
        }
        catch (Exception)
        {
        }
        return Tuple.Create(tokenValidFlag,username, userid, ip);
        
    }
    /// <summary>
    /// Starts a background task that POSTs one high-priority JSON message for a single device to
    /// PushServiceUrl, with "key=" plus Server_key as the Authorization header and a Sender header.
    /// The returned Task completes normally even when sending fails, because every exception inside
    /// it is swallowed.
    /// </summary>
    public System.Threading.Tasks.Task SendNotificationFromFirebaseCloud(string Server_key, string Sender_Id, string Device_Id,string ticketid)
    {
        System.Threading.Tasks.Task TskObj = System.Threading.Tasks.Task.Run(() =>
        {
            try
            {

                WebRequest tRequest = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["PushServiceUrl"]);

                tRequest.ContentType = "application/json";

                tRequest.Headers.Add(HttpRequestHeader.Authorization, "key=" + Server_key);

                tRequest.Headers.Add(string.Format("Sender: id={0}", Sender_Id));

                tRequest.Method = "POST";

                // Newtonsoft writes the anonymous object's property names as written, so the JSON
                // keys are to, priority, content_available, notification and data. The data part
                // has Title and Context set to "Email".
                var body = new { to = Device_Id, priority = "high", content_available = true, notification = new { title = "Helpdesk TMS" }, data = new { Title = "Helpdesk TMS",Context="Email" } };

                var json = JsonConvert.SerializeObject(body);

                using (var sw = new StreamWriter(tRequest.GetRequestStream()))
                {

                    sw.Write(json);
                }
                WebResponse tResponse = tRequest.GetResponse();

                using (var reader = new StreamReader(tResponse.GetResponseStream()))
                {

                    reader.ReadToEnd();
                }



            }
            catch (Exception)
            {


            }
            return;

        });
        return TskObj;
    }
    /// <summary>
    /// Same request as SendNotificationFromFirebaseCloud, but for a list of devices in
    /// registration_ids. The message has only a data part, with Title and Email set to "true", and
    /// no notification part.
    /// </summary>
    public System.Threading.Tasks.Task SendNotificationMutipleDevice(string Server_key, string Sender_Id, List<string> Device_Id, string NotificationType)
    {
        System.Threading.Tasks.Task taskObj = System.Threading.Tasks.Task.Run(() =>
        {
            try
            {

                WebRequest tRequest = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["PushServiceUrl"]);

                tRequest.ContentType = "application/json";

                tRequest.Headers.Add(HttpRequestHeader.Authorization, "key=" + Server_key);

                tRequest.Headers.Add(string.Format("Sender: id={0}", Sender_Id));

                tRequest.Method = "POST";

                var body = new { registration_ids = Device_Id, priority = "high", content_available = true, data = new { Title = "Helpdesk TMS",Email= "true" } };

                var json = JsonConvert.SerializeObject(body);

                using (var sw = new StreamWriter(tRequest.GetRequestStream()))
                {

                    sw.Write(json);
                }
                WebResponse tResponse = tRequest.GetResponse();

                using (var reader = new StreamReader(tResponse.GetResponseStream()))
                {

                    reader.ReadToEnd();
                }

            }
            catch (Exception)
            {


            }
            return;

        });
        return taskObj;
    }

    /// <summary>
    /// Returns a message-id style value "&lt;guid@host&gt;", using a fixed default host when
    /// servername is empty; CloseTicket stores it as email_message_id.
    /// </summary>
    public string GenerateGuid(string servername = "")
    {
        return String.Format("<{0}@{1}>", Guid.NewGuid().ToString(), string.IsNullOrEmpty(servername) ? "mail.helpdesk.example" : servername);
    }

    /// <summary>
    /// A GUID as 32 hex digits without dashes. CloseTicket uses it as the XML file name for new
    /// conversations.
    /// </summary>
    public string GenerateFilename()
    {
        string newEmailFile = Guid.NewGuid().ToString();
        string filewithoutHypen = newEmailFile.Replace("-", "");
        return filewithoutHypen;
    }
    /// <summary>
    /// Replaces each character that is invalid in a file name with '_', so "a:b?c" gives "a_b_c".
    /// Neighboring invalid characters each leave their own '_', so "a&lt;&gt;b" gives "a__b".
    /// </summary>
    public string RemoveInvalidChars(string filename)
    {
        return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
    }

    /// <summary>
    /// Model To GetToken
    /// </summary>
    private class cls_Response
    {
        /// <summary>
        /// Newtonsoft's default naming writes the JSON keys as the property names stand: Code,
        /// Message, data and Token.
        /// </summary>
        public string Code { get; set; }
        public string Message { get; set; }

        public DataSet data { get; set; }
        public string Token { get; set; }
    }

}
