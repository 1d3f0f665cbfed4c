/*
 * Wraps SQL Server access, value conversions, schema changes, mail, SMS and the inbound-email
 * ticket workflow of a help-desk in one helper class. Each database call opens a new connection
 * from the "ConnectionString" setting, stores it in con, and closes it before returning;
 * ExecuteReader is the exception and leaves closing to the reader it returns. ExecuteCommand,
 * ExecuteScalar and ExecuteScalarString retry when SQL Server reports a deadlock and rewrap every
 * other error. saveEmail returns the conversation id that updateMessageMaster and updateTicketId
 * take, and generateNewTicketId returns the ticket key and bracketed ticket id written onto it.
 * Outgoing replies become Conversation_Master rows plus XML files, and progress goes to hourly
 * trace files.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Configuration;
using System.Threading;
using System.Management;
using Chilkat;
using System.IO;
using System.Net.Mail;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Data.Odbc;
using System.Drawing;
using System.Globalization;

/// <summary>
/// Every data call replaces the instance fields con and command, so one instance must not run two
/// data calls at the same time. The static members fingerPrint and LastException are shared by all
/// instances.
/// </summary>
public class FunctionClass : IDisposable
{

    static int UniqueQueryId = 0;
    public static bool flag;
    public static bool mflag;
    /// <summary>
    /// Holds the connection opened by the latest data call. Each OpenConnection call overwrites it,
    /// and CloseConnection acts on whatever it holds at that moment.
    /// </summary>
    public SqlConnection con;
    public static string userName = "";
    /// <summary>
    /// Cache for the hardware id. FingerPrint fills it on first use, and each later call returns
    /// the stored string without querying WMI again.
    /// </summary>
    private static string fingerPrint = string.Empty;

    public OdbcConnection odbcCon;
    /// <summary>
    /// Shared by the query methods, and each of them assigns a new SqlCommand here before running
    /// it.
    /// </summary>
    SqlCommand command;

    /// <summary>
    /// Static, so a single value is shared by every instance in the process.
    /// </summary>
    private static Exception _LastException;

    public static Exception LastException
    {
        get { return _LastException; }
        set
        {
            if (!ReferenceEquals(value, _LastException)) _LastException = value;
        }
    }

    public FunctionClass() { }

    /// <summary>
    /// Doubles single quotes so the value can sit inside a T-SQL string literal: O'Brien becomes
    /// O''Brien, and null becomes an empty string. It does not add the surrounding quotes, so
    /// callers must still wrap the result in '...'.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value == null ? "" : value.Replace("'", "''");
    }

    /// <summary>
    /// Creates and opens a new SqlConnection from the "ConnectionString" entry and stores it in
    /// con. If the entry is missing, the indexer yields null and ToString throws, which surfaces as
    /// "Application Error: ...". SQL failures surface as "Database Error: ...". In both cases the
    /// original exception is kept as InnerException.
    /// </summary>
    public void OpenConnection()
    {
        try
        {
            con = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ToString());
            con.Open();
        }
        catch (SqlException er)
        {
            throw new Exception("Database Error: " + er.Message, er);
        }
        catch (Exception er)
        {
            throw new Exception("Application Error: " + er.Message, er);
        }
    }

    /// <summary>
    /// Closes and disposes con only when it is not already closed. Calling it twice, or before any
    /// OpenConnection, does nothing.
    /// </summary>
    public void CloseConnection()
    {
        if (con != null && con.State != ConnectionState.Closed)
        {
            con.Close();
            con.Dispose();
        }
    }

    /// <summary>
    /// Runs a query and returns its first result set as a DataTable. The connection is opened here
    /// and closed in the finally block whether Fill succeeds or throws, so no connection stays open
    /// after the call.
    /// </summary>
    public DataTable GetData(string sqlString)
    {
        OpenConnection();
        command = new SqlCommand();
        command.CommandText = sqlString;
        command.Connection = con;
        // The timeout is in seconds, so a slow query may run for about 33 minutes before failing.
        command.CommandTimeout = 2000;
        SqlDataAdapter adapter = new SqlDataAdapter(command);
        DataTable table = new DataTable();
        try
        {
            // Fill loads only the first result set of a batch. Statements such as UPDATE or SELECT
            // ... INTO produce no result set, so the first plain SELECT in a batch decides which
            // table comes back.
            adapter.Fill(table);
        }
        catch (SqlException er)
        {
            // The error number is glued to the message with no separator, e.g. 208 followed
            // directly by its text.
            throw new Exception("Database Error: " + er.Number + er.Message, er);
        }
        catch (Exception er)
        {
            throw new Exception("Application Error: " + er.Message, er);
        }
        finally
        {
            adapter.Dispose();
            CloseConnection();
        }
        return (table);
    }

    /// <summary>
    /// Reads FoxPro/dBase tables through the Visual FoxPro ODBC driver. dbfPath is the folder
    /// holding the .dbf files, and sqlString is written in that driver's dialect. Exclusive=No lets
    /// other programs keep the files open. The reader is fully loaded into the table before the
    /// connection closes. Unlike the SQL Server overload, errors are not rewrapped.
    /// </summary>
    public DataTable GetData(string dbfPath, string sqlString)
    {
        odbcCon = new OdbcConnection("Driver={Microsoft Visual FoxPro Driver};SourceType=DBF;SourceDB=" + dbfPath + ";" + "Exclusive=No; Collate=Machine;NULL=NO;DELETED=NO;BACKGROUNDFETCH=NO;");
        OdbcCommand command = new OdbcCommand(sqlString, odbcCon);
        DataTable table = new DataTable();
        odbcCon.Open();
        table.Load(command.ExecuteReader());
        odbcCon.Close();
        return (table);
    }

    /// <summary>
    /// The WHERE 1 = 2 filter matches no rows, so Fill returns only the column definitions of
    /// tableName (names, types and order) without reading any data. tableName is pasted in as
    /// written, so a name containing spaces must already be bracketed.
    /// </summary>
    public DataTable GetSchema(string tableName)
    {
        OpenConnection();
        SqlDataAdapter adapter = new SqlDataAdapter("SELECT * FROM " + tableName + " WHERE 1 = 2 ", con);
        DataTable table = new DataTable();
        try
        {
            adapter.Fill(table);
        }
        catch (SqlException  er)
        {
            throw new Exception("Database Error: " + er.Number + er.Message, er);
        }
        catch (Exception er)
        {
            throw new Exception("Application Error: " + er.Message, er);
        }
        finally
        {
            adapter.Dispose();
            CloseConnection();
        }
        return (table);
    }

    /// <summary>
    /// Runs a non-query and returns the affected row count; for a batch of statements, the counts
    /// are summed. When SQL Server chooses this command as a deadlock victim (error 1205), it
    /// sleeps a random 1000–4999 ms and retries on a fresh connection, with no retry limit. Any
    /// other error ends the loop by throwing, with the SQL text appended to the message.
    /// </summary>
    public int ExecuteCommand(string sqlString, params SqlParameter[] parameters)
    {
        bool success = false;
        int val = -1;

        // One Random per call gives sessions that deadlocked together different waits, so their
        // retries are less likely to collide again.
        Random rnd = new Random();

        while (!success)
        {
            try
            {
                OpenConnection();
                command = new SqlCommand(sqlString, con);
                // The same SqlParameter objects are added again on each retry. This works only
                // because the finally block releases them from the previous command, since a
                // parameter can belong to only one collection at a time.
                command.Parameters.AddRange(parameters);
                val = command.ExecuteNonQuery();                
                success = true;

            }
            catch (SqlException er)
            {
                if (er.Number == 1205)
                {
                    int waitPeroid = rnd.Next(1000, 5000);
                    Thread.Sleep(waitPeroid);
                }
                else
                {
                    throw new Exception("Database Error : " + er.Message + " in " + sqlString, er);
                }
            }
            catch (Exception er)
            {
                throw new Exception("Application Error : " + er.Message + " in " + sqlString, er);
            }
            finally
            {
                // Clearing here lets the next loop pass add the same parameters to a new
                // SqlCommand without an "already contained" error.
                command.Parameters.Clear();
                command.Dispose();
                CloseConnection();
            }
        }
        return (val);
    }

    /// <summary>
    /// Returns the first column of the first row as an int, with the same deadlock retry as
    /// ExecuteCommand. No rows gives null, which converts to 0. A NULL value (DBNull) cannot be
    /// converted and ends as an "Application Error". Batches that end with SELECT SCOPE_IDENTITY()
    /// return the new identity through this conversion.
    /// </summary>
    public int ExecuteScalar(string sqlString)
    {
        bool success = false;
        int val = -1;
        Random rnd = new Random();
        while (!success)
        {
            try
            {
                OpenConnection();
                command = new SqlCommand(sqlString, con);
                val = Convert.ToInt32(command.ExecuteScalar());
                success = true;
            }
            catch (SqlException er)
            {
                if (er.Number == 1205)
                {
                    int waitPeroid = rnd.Next(1000, 5000);
                    Thread.Sleep(waitPeroid);
                }
                else
                {
                    throw new Exception("Database Error: " + er.Message + " " + sqlString, er);
                }

            }
            catch (Exception er)
            {
                throw new Exception("Application Error: " + er.Message, er);
            }
            finally
            {
                command.Dispose();
                CloseConnection();
            }
        }
        return (val);
    }

    /// <summary>
    /// Same retry loop as ExecuteScalar, but the value is returned as text. No rows and a NULL
    /// value both come back as "" through Convert.ToString, never as null, so callers test with
    /// string.IsNullOrEmpty or StringToInt.
    /// </summary>
    public string ExecuteScalarString(string sqlString)
    {
        bool success = false;
        string val = null;
        Random rnd = new Random();
        while (!success)
        {
            try
            {
                OpenConnection();
                command = new SqlCommand(sqlString, con);
                val = Convert.ToString(command.ExecuteScalar());
                success = true;
            }
            catch (SqlException er)
            {
                if (er.Number == 1205)
                {
                    int waitPeroid = rnd.Next(1000, 5000);
                    Thread.Sleep(waitPeroid);
                }
                else
                {
                    throw new Exception("Database Error: " + er.Message, er);
                }
            }
            catch (Exception er)
            {
                throw new Exception("Application Error: " + er.Message, er);
            }
            finally
            {
                command.Dispose();
                CloseConnection();
            }
        }
        return (val);
    }

    /// <summary>
    /// Returns an open reader. CommandBehavior.CloseConnection ties the connection's lifetime to
    /// the reader, so the caller must close or dispose the reader, and until then con stays open.
    /// Deadlocks are not retried here and errors are not rewrapped.
    /// </summary>
    public SqlDataReader ExecuteReader(string sqlString)
    {
        OpenConnection();
        command = new SqlCommand(sqlString, con);
        return (command.ExecuteReader(CommandBehavior.CloseConnection));
    }

    /// <summary>
    /// Swaps the first two slash-separated parts, turning day/month/year into month/day/year:
    /// "31/01/&lt;year&gt;" becomes "01/31/&lt;year&gt;".
    /// </summary>
    public string DateToMDY(string dt)
    {
        string[] date = dt.Split(new char[] { '/' });

        // Text made only of slashes and spaces, such as "" or "/ /", counts as empty and returns
        // "". Anything else needs at least three parts, or reading date[2] throws
        // IndexOutOfRangeException.
        if (dt.Replace('/', ' ').Trim() == "")
        {
            return ("");
        }
        else
        {
            return (date[1] + "/" + date[0] + "/" + date[2]);
        }
    }

    /// <summary>
    /// Performs the same day/month swap as DateToMDY, but only the exact empty string is passed
    /// back unchanged. A string of spaces has a single part and throws when date[1] is read.
    /// </summary>
    public string ConvertMdy(string dmy)
    {
        if (dmy == "")
        {
            return dmy;
        }
        string[] date = dmy.Split(new char[] { '/' });
        return date[1] + "/" + date[0] + "/" + date[2];
    }

    /// <summary>
    /// Accepts a day-first date optionally followed by a time. "5/3/&lt;year&gt; 10:30" loses
    /// everything from the first space and becomes "3/5/&lt;year&gt;". Strings shorter than 8
    /// characters return "" without parsing.
    /// </summary>
    public string DateToMDYDate(string dt)
    {
        if (dt.Length < 8)
        {
            return ("");
        }

        // IndexOf > 0 ignores a space at position 0, so a leading space is kept and becomes part
        // of the first piece.
        if (dt.IndexOf(' ') > 0)
        {
            dt = dt.Substring(0, dt.IndexOf(' '));
        }

        string[] date = dt.Split(new char[] { '/' });

        return (date[1] + "/" + date[0] + "/" + date[2]);
    }

    /// <summary>
    /// Validates day/month/year text by letting the DateTime constructor reject impossible values:
    /// "31/02/&lt;year&gt;" fails because February has no day 31. A part StringToInt cannot read
    /// becomes 0 or throws, and either way the catch turns the result into false. Any time after
    /// the first space is ignored.
    /// </summary>
    public bool IsDate(string sDate)
    {
        if (sDate.Trim() == "") return false;

        if (sDate.IndexOf(' ') > 0)
        {
            sDate = sDate.Substring(0, sDate.IndexOf(' '));
        }
        
        string[] splitDate = sDate.Split(new char[] { '/' });

        // Exactly three parts are required, so "1/2" and "1/2/3/4" are rejected before any
        // conversion.
        if (splitDate.GetLength(0) != 3) return false;
        bool isValidDate = true;
        try
        {
            DateTime result = new DateTime(StringToInt(splitDate[2]), StringToInt(splitDate[1]), StringToInt(splitDate[0]));
        }
        catch
        {
            isValidDate = false;
        }
        return (isValidDate);
    }

    /// <summary>
    /// Clamped Substring in which nEndPos is a length, not an end index: ("abcdef", 2, 10) returns
    /// "cdef". A start past the last character returns "" instead of throwing, but a negative start
    /// or length still throws.
    /// </summary>
    public string SubString(string str, int nStartPos, int nEndPos)
    {
        if (nStartPos > str.Length - 1)
        {
            return "";
        }
        else if ((nStartPos + nEndPos) > str.Length)
        {
            return str.Substring(nStartPos);
        }
        else
        {
            return str.Substring(nStartPos, nEndPos);
        }
    }
    
    /// <summary>
    /// Counts rows whose time_stamp, converted to int, equals rowId, and returns true when at least
    /// one exists. The count comes back through GetData as a one-row, one-column table.
    /// </summary>
    public bool CheckTimeStamp(string tableName, int rowId)
    {
        string sqlString = "Select Count(*) as cnt from " + tableName + " where Convert(int, time_stamp) = " + rowId;

        if (Convert.ToInt32(GetData(sqlString).Rows[0][0].ToString()) == 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Duplicate test that counts rows matching condition, a raw WHERE fragment such as "Name =
    /// 'X'". With addFlag "Edit", the row whose converted time_stamp equals rowId is excluded, so a
    /// record being edited is not counted as its own duplicate. Any other flag counts every match.
    /// </summary>
    public bool CheckExisting(string tableName, string condition, string addFlag, int rowId)
    {
        string sqlString = "Select Count(*) as cnt from " + tableName + " where " + condition;

        if (addFlag == "Edit")
        {
            sqlString = sqlString + " and convert(int,time_stamp) <> " + rowId;
        }


        if (ExecuteScalar(sqlString) > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the same count query as the overload above and runs it through ExecuteScalar, which
    /// opens its own connection from configuration.
    /// </summary>
    public bool CheckExisting(SqlConnection sqlCon, string tableName, string condition, string addFlag, int rowId)
    {
        string sqlString = "Select Count(*) as cnt from " + tableName + " where " + condition;

        if (addFlag == "Edit")
        {
            sqlString = sqlString + " and convert(int,time_stamp) <> " + rowId;
        }


        if (ExecuteScalar(sqlString) > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// decimal.TryParse follows the current thread culture, so whether "1,5" or "1.5" passes
    /// depends on that culture; null returns false.
    /// </summary>
    public bool IsDecimal(string Value)
    {
        decimal parsedValue;
        if (decimal.TryParse(Value, out parsedValue) == true)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// After trimming, accepts 1 to 16 characters, each a digit or '+'. "+919876543210" passes,
    /// while "98-765" fails on the hyphen. Null input throws on Trim.
    /// </summary>
    public bool IsPhoneNo(string Value)
    {
        Value = Value.Trim();
        if (!string.IsNullOrEmpty(Value))
        {
            if (Value.Length > 16)
            {
                return false;
            }
            foreach (char i in Value)
            {
                if (i >= '0' && i <= '9')
                {
                    continue;
                }
                if (i == '+')
                {
                    continue;
                }
                return false;
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Matches column names case-insensitively, so "phone_no" finds a column named "Phone_No".
    /// </summary>
    public bool IsColumnInTable(DataTable dtPara, string columnName)
    {
        for (int i = 0; i < dtPara.Columns.Count; i++)
        {
            if (dtPara.Columns[i].ColumnName.ToLower() == columnName.ToLower())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns 0 for empty text or for any character other than digits, '.' and '-': "1,200" gives
    /// 0 and "12.5" gives 12.5. Text that passes the filter but is not a number, such as "-" or
    /// "1.2.3", reaches Convert.ToDecimal and throws FormatException. The input is not trimmed, so
    /// " 5" gives 0, and parsing follows the current culture.
    /// </summary>
    public decimal StringToDecimal(string Value)
    {
        if (Value != "")
        {
            foreach (char c in Value)
            {
                if ((c < '0' || c > '9') && c != '.' && c != '-')
                {
                    return 0;
                }
            }

            return Convert.ToDecimal(Value);
        }

        return decimal.Zero;
    }

    /// <summary>
    /// Trims, then returns 0 for empty text or for any character other than digits, '.' and '-':
    /// "42" gives 42 and "4a" gives 0. A '.' passes the filter but Convert.ToInt32 rejects it, so
    /// "4.5" throws FormatException. A value outside the Int32 range throws OverflowException.
    /// </summary>
    public int StringToInt(string Value)
    {
        Value = Value.Trim();
        if (Value == "")
        {
            return (0);
        }

        foreach (char c in Value)
        {
            if ((c < '0' || c > '9') && c != '.' && c != '-')
            {
                return (0);
            }
        }

        return (Convert.ToInt32(Value));
    }

    /// <summary>
    /// Removes hyphens, then returns "" unless every remaining character is a digit. The digits
    /// pass through decimal, which drops leading zeros: "098-765-4321" becomes "987654321".
    /// </summary>
    public string StringToPhoneNo(string Value)
    {
        Value = Value.Trim().Replace("-", "");
        if (Value != "")
        {
            foreach (char i in Value)
            {
                if (i >= '0' && i <= '9')
                {
                    continue;
                }
                return string.Empty;
            }
            return Convert.ToDecimal(Value).ToString().Replace("-", "");
        }
        return string.Empty;
    }

    /// <summary>
    /// Normalises boolean text to "1" or "0". "1" and "0" pass through, "true" and "false" in any
    /// case map to "1" and "0", and everything else, including "yes" and "", gives "0".
    /// </summary>
    public string StringToBool(string Value)
    {
        Value = Value.Trim();
        if (Value != "")
        {
            if (Value == "0" || Value == "1")
            {
                return (Value);
            }
            if (Value.ToLower() == "true")
            {
                return ("1");
            }
            else if (Value.ToLower() == "false")
            {
                return ("0");
            }
        }

        return ("0");
    }

    /// <summary>
    /// True only for "1" or "true" (any case) after trimming; null input throws on Trim.
    /// </summary>
    public bool StringToBoolean(string Value)
    {
        if (Value.Trim() == "1" || Value.Trim().ToLower() == "true")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Parses "#RRGGBB": "#FF8000" gives red 255, green 128, blue 0. Any other shape, such as
    /// "#F80" or a string without the '#', returns White. A correctly shaped string with non-hex
    /// characters, such as "#GG0000", throws FormatException from HexToInt.
    /// </summary>
    public Color HexToColor(string hexString)
    {
        Color val;
        int r = 0;
        int g = 0;
        int b = 0;
        if (hexString.StartsWith("#") && (hexString.Length == 7))
        {
            r = HexToInt(hexString.Substring(1, 2));
            g = HexToInt(hexString.Substring(3, 2));
            b = HexToInt(hexString.Substring(5, 2));

            val = Color.FromArgb(r, g, b);
        }
        else
        {
            val = Color.White;
        }

        return (val);
    }

    /// <summary>
    /// AllowHexSpecifier reads bare hex digits without a "0x" prefix: "FF" gives 255, while "0x1F"
    /// throws FormatException.
    /// </summary>
    public int HexToInt(string hexValue)
    {
        //Convert hex value to integer;
        return (Int32.Parse(hexValue, System.Globalization.NumberStyles.AllowHexSpecifier));
    }

    /// <summary>
    /// Left-pads the decimal text of value with zeros up to length: (7, 3) gives "007". A value
    /// already that long or longer is returned unchanged, so (1234, 2) gives "1234".
    /// </summary>
    public string CharSlNo(int value, int length)
    {
        string slno = value.ToString();
        for (int i = slno.Length; i < length; i++)
        {
            slno = "0" + slno;
        }
        return slno;
    }

    /// <summary>
    /// field is a DataView sort expression such as "Name DESC, Id". ToTable copies the rows into a
    /// new table in that order and leaves dt unchanged.
    /// </summary>
    public DataTable SortDataTable(DataTable dt, string field)
    {
        DataView dView = new DataView(dt);
        dView.Sort = field;
        DataTable newTable = dView.ToTable();
        return (newTable);
    }

    /// <summary>
    /// Returns MAX(fieldName) + 1 from tableName, or 1 when the table is empty, because MAX is then
    /// NULL and prints as "". Any failure is rethrown with an "Error: " prefix.
    /// </summary>
    public int GenerateNewRecId(string tableName, string fieldName)
    {
        DataTable newTable = new DataTable();
        int id;
        try
        {
            newTable = GetData("Select Max(" + fieldName + ") as MaxNo from " + tableName);
            if (newTable.Rows[0][0].ToString() == "")
            {
                return (1);
            }
            else
            {
                id = Convert.ToInt32(newTable.Rows[0][0].ToString()) + 1;
                return (id);
            }
        }
        catch (Exception er)
        {
            throw new Exception("Error: " + er.Message, er);
        }
    }

    /// <summary>
    /// Clone copies only the schema, then ImportRow copies each row chosen by the DataTable.Select
    /// filter, e.g. "Status = 'Open'". The result is detached from dtRecords, so editing it leaves
    /// the source unchanged.
    /// </summary>
    public DataTable FilterRecords(DataTable dtRecords, string filterCondition)
    {
        DataTable dt = dtRecords.Clone();

        foreach (DataRow row in dtRecords.Select(filterCondition))
        {
            dt.ImportRow(row);
        }

        return dt;
    }

    /// <summary>
    /// Same as the overload above, but rows arrive in sortExpression order, e.g. "Priority DESC".
    /// </summary>
    public DataTable FilterRecords(DataTable dtRecords, string filterCondition, string sortExpression)
    {
        DataTable dt = dtRecords.Clone();

        foreach (DataRow row in dtRecords.Select(filterCondition, sortExpression))
        {
            dt.ImportRow(row);
        }

        return dt;
    }

    /// <summary>
    /// Inserts a new column at position 0 and numbers the rows: row i-1 gets i for i = seed, seed +
    /// increment, and so on up to the row count. With 3 rows, seed 1 and increment 1, rows get 1,
    /// 2, 3. With increment 2, rows 0 and 2 get 1 and 3, and row 1 stays empty. The column has no
    /// type given, so it holds strings. increment must be positive, and an existing column of that
    /// name makes Add throw.
    /// </summary>
    public DataTable addIdentityColumn(DataTable dtPara, string columnName, int seed, int increment)
    {
        dtPara.Columns.Add(columnName).SetOrdinal(0);
        for (int i = seed; i <= dtPara.Rows.Count; i = i + increment)
        {
            dtPara.Rows[i - 1][0] = i;
        }
        return dtPara;
    }

    /// <summary>
    /// Numbers rows from 1 in steps of 1 in a new leading "SrNo" column.
    /// </summary>
    public DataTable addIdentityColumn(DataTable dtPara)
    {
        return addIdentityColumn(dtPara, "SrNo", 1, 1);
    }

    /// <summary>
    /// Numbers rows from 1 in steps of 1 in a new leading column named columnName.
    /// </summary>
    public DataTable addIdentityColumn(DataTable dtPara, string columnName)
    {
        return addIdentityColumn(dtPara, columnName, 1, 1);
    }

    /// <summary>
    /// Inserts each row of dtSubRecords that matches condition into dbTableName, one INSERT per
    /// row, each through ExecuteCommand with its own connection and deadlock retry. The column list
    /// is every DataTable column in order, optionally preceded by primaryFieldName. primaryValue is
    /// placed first in each VALUES list as raw SQL, so both must be given or both left empty to
    /// keep columns and values aligned. DataTable column names must match the database column
    /// names.
    /// </summary>
    public void InsertSubRecords(string dbTableName, DataTable dtSubRecords, string condition, string primaryFieldName, string primaryValue)
    {
        string columns = string.Empty;
        string values = string.Empty;
        string value = string.Empty;
        string sqlString = string.Empty;
        string sValue = string.Empty;

        // An empty condition keeps every row, because DataTable.Select treats it as no filter.
        dtSubRecords = FilterRecords(dtSubRecords, condition);

        if (primaryFieldName != "")
        {
            columns = "[" + primaryFieldName + "]";
        }

        for (int j = 0; j < dtSubRecords.Columns.Count; j++)
        {
            if (columns == "")
            {
                columns = "[" + dtSubRecords.Columns[j].ColumnName.ToString() + "]";
            }
            else
            {
                columns = columns + ", [" + dtSubRecords.Columns[j].ColumnName.ToString() + "]";
            }
        }

        for (int i = 0; i < dtSubRecords.Rows.Count; i++)
        {
            values = "";
            // A new list for each row lets the names @p0, @p1, ... repeat on every row without
            // clashing, since each INSERT runs on its own command.
            System.Collections.Generic.List<SqlParameter> parameters = new System.Collections.Generic.List<SqlParameter>();

            if (primaryValue != "")
            {
                values = primaryValue;
            }

            for (int j = 0; j < dtSubRecords.Columns.Count; j++)
            {
                value = dtSubRecords.Rows[i][j].ToString();

                // Values are rendered by column type. Integer and decimal text goes in as a bare
                // literal, with "" becoming 0. Strings and all unlisted types go in as @p<column
                // index> parameters. Dates are written as quoted MM/dd/yyyy, which drops the time
                // of day.
                switch (dtSubRecords.Columns[j].DataType.ToString())
                {
                    case "System.Int16":
                    case "System.Int32":
                    case "System.Int64":
                    case "System.Decimal":
                        {
                            sValue = value == "" ? "0" : value;
                            break;
                        }
                    case "System.String":
                        {
                            sValue = "@p" + j;
                            parameters.Add(new SqlParameter(sValue, value));
                            break;
                        }
                    case "System.DateTime":
                        {
                            if (value == "")
                            {
                                // SqlDateTime.Null prints as "Null", which T-SQL reads as the NULL
                                // keyword, so an empty date cell inserts NULL.
                                SqlDateTime dateTime = SqlDateTime.Null;
                                sValue = dateTime.ToString();
                            }
                            else
                            {
                                sValue = "'" + DateTime.Parse(value).ToString("MM/dd/yyyy") + "'";
                            }
                            break;
                        }
                    default:
                        {
                            sValue = "@p" + j;
                            parameters.Add(new SqlParameter(sValue, dtSubRecords.Rows[i][j]));
                            break;
                        }
                }
                // Values are joined with commas: primary value 12, then an int column holding 5,
                // then a string column gives "12,5,@p1".
                if (values == "")
                {
                    values = sValue;
                }
                else
                {
                    values = values + "," + sValue;
                }
            }
            sqlString = "insert into [" + dbTableName + "] (" + columns + ") Values (" + values + ")";
            ExecuteCommand(sqlString, parameters.ToArray());
        }
    }

    /// <summary>
    /// Reverses the text, then maps each character c to the character with code 155 - c. "AB"
    /// reverses to "BA" and becomes codes 89 and 90, i.e. "YZ". For characters with codes up to
    /// 155, applying the method twice returns the original, because the reversal and the
    /// subtraction each undo themselves.
    /// </summary>
    public string EncryptString(string strString)
    {
        string strValue = "";
        string strEncrypted = "";

        strValue = ReverseString(strString);

        foreach (char c in strValue)
        {
            strEncrypted = strEncrypted + ((char)(155 - c)).ToString();
        }
        return (strEncrypted);
    }

    /// <summary>
    /// Reverses by UTF-16 code unit, so a surrogate pair (a character outside the Basic
    /// Multilingual Plane) comes out with its two halves swapped.
    /// </summary>
    public string ReverseString(string strString)
    {
        int i;
        int strLength;
        char[] newstring;
        strLength = strString.Length;
        newstring = new char[(strLength)];

        for (i = 0; i < strLength; i++)
        {
            newstring[i] = strString[(strLength - 1) - i];
        }
        return new string(newstring);
    }

    /// <summary>
    /// Looks the name up in sys.tables of the current database without a schema filter, so a table
    /// of that name in any schema counts.
    /// </summary>
    public bool IsTableExist(string tableName)
    {
        if (ExecuteScalar("select count(name) from sys.Tables where name='" + tableName + "'") > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Computes the hardware id once through getId and keeps it in the static field. An empty
    /// result is not cached, so the next call queries WMI again.
    /// </summary>
    public static string FingerPrint()
    {
        if (string.IsNullOrEmpty(fingerPrint))
        {
            fingerPrint = getId();
        }
        return fingerPrint;
    }

    /// <summary>
    /// Returns wmiProperty from the first instance of wmiClass whose wmiMustBeTrue property prints
    /// as "True". An instance whose wanted property cannot be read, for example because it is null
    /// and ToString throws, is skipped and the search continues. "" means no instance qualified.
    /// </summary>
    public static string identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
    {
        string retVal = "";
        ManagementClass mc = new ManagementClass(wmiClass);
        foreach (ManagementObject mo in mc.GetInstances())
        {
            if (mo[wmiMustBeTrue].ToString() == "True")
            {
                //Only get the first one
                if (retVal == "")
                {
                    try
                    {
                        retVal = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Returns the first readable, non-null value of wmiProperty among the instances of wmiClass,
    /// or "" when there is none. Only the property read is guarded; a failing WMI query, such as an
    /// unknown class name, throws out of the method.
    /// </summary>
    public static string identifier(string wmiClass, string wmiProperty)
    {
        //Return a hardware identifier
        string retVal = "";
        ManagementClass mc = new ManagementClass(wmiClass);
        foreach (ManagementObject mo in mc.GetInstances())
        {
            //Only get the first one
            if (retVal == "")
            {
                try
                {
                    retVal = mo[wmiProperty].ToString();
                    break;
                }
                catch
                {
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Tries hardware sources in order and stops at the first non-empty result: processor UniqueId,
    /// then ProcessorId, then BIOS serial number plus version, then motherboard model, name and
    /// serial number, then disk signature. Values within one step are concatenated, so a BIOS with
    /// an empty serial still yields its version alone.
    /// </summary>
    public static string getId()
    {
        string fingerPrint = string.Empty;
        fingerPrint = identifier("Win32_Processor", "UniqueId");
        if (string.IsNullOrEmpty(fingerPrint))
        {
            fingerPrint = identifier("Win32_Processor", "ProcessorId");
            if (string.IsNullOrEmpty(fingerPrint))
            {
                fingerPrint = identifier("Win32_BIOS", "SerialNumber") +
                          identifier("Win32_BIOS", "Version");
                if (string.IsNullOrEmpty(fingerPrint))
                {
                    fingerPrint = identifier("Win32_BaseBoard", "Model") +
                              identifier("Win32_BaseBoard", "Name") +
                              identifier("Win32_BaseBoard", "SerialNumber");
                    if (string.IsNullOrEmpty(fingerPrint))
                        fingerPrint = identifier("Win32_DiskDrive", "Signature");
                }
            }
        }
        return fingerPrint;
    }

    /// <summary>
    /// Computes MD5 over the ASCII bytes of s, where characters outside ASCII become '?', so
    /// different non-ASCII strings can hash alike. convertString then shortens the 16-byte digest
    /// to an 11-character code such as "6B-0F-A3-9C".
    /// </summary>
    public string GetHash(string s)
    {
        System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hashedBytes;
        System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();
        hashedBytes = md5Hasher.ComputeHash(encoder.GetBytes(s));
        return convertString(hashedBytes);
    }

    /// <summary>
    /// Folds each byte pair into one hex digit: the two bytes are added and only the low four bits
    /// kept. For example, 0x12 + 0x34 = 70, and 70 &amp; 15 = 6 gives "6", while 11 would give 'B'
    /// (11 - 10 + 65). A dash follows every second digit except at the end. The array length must
    /// be even, or reading bt[i + 1] throws.
    /// </summary>
    public static string convertString(byte[] bt)
    {
        string str = string.Empty;
        for (int i = 0; i < bt.Length; i += 2)
        {
            byte b1 = bt[i];
            byte b2 = bt[i + 1];

            int ibCombined = b1 + b2;
            ibCombined = ibCombined & 15;

            if (ibCombined > 9)
            {
                str = str + Convert.ToChar(ibCombined - 10 + 65);
            }
            else
            {
                str = str + ibCombined;
            }
            if (i + 2 != bt.Length)
            {
                if (((i + 2) % 4) == 0)
                    str = str + "-";
            }
        }

        return str;
    }

    /// <summary>
    /// Creates tableName with columns as raw definitions, e.g. "Id int, Name varchar(50)", but only
    /// when sys.tables has no table of that name, so repeat calls do nothing.
    /// </summary>
    public void CreateTable(string tableName, string columns)
    {
        if (!IsTableExist(tableName))
        {
            ExecuteCommand("Create Table " + tableName + "(" + columns + ")");
        }
    }

    /// <summary>
    /// Drops the table only when it exists, so calling it for a missing table does nothing.
    /// </summary>
    public void DropTable(string tableName)
    {
        if (IsTableExist(tableName))
        {
            ExecuteCommand("DROP TABLE " + tableName);
        }
    }

    /// <summary>
    /// sp_rename with 'OBJECT' renames the table. newTableName is used literally as the new name,
    /// so a schema prefix in it would become part of the name.
    /// </summary>
    public void RenameTable(string tableName, string newTableName)
    {
        if (IsTableExist(tableName))
        {
            ExecuteCommand("SP_RENAME '" + tableName + "','" + newTableName + "','OBJECT'");
        }
    }

    /// <summary>
    /// OBJECT_ID resolves tableName in the current database, and schema-qualified names work. An
    /// unknown table yields NULL, which matches no sys.columns rows and gives a count of 0.
    /// </summary>
    public bool IsColumnExist(string tableName, string columnName)
    {
        if (ExecuteScalar("SELECT Count(NAME) FROM Sys.Columns WHERE NAME = '" + columnName + "' AND Object_Id = OBJECT_ID(N'" + tableName + "')") > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds the column only when it is missing. datatype is raw SQL such as "varchar(100) NULL".
    /// </summary>
    public void AddColumn(string tableName, string columnName, string datatype)
    {
        if (!IsColumnExist(tableName, columnName))
        {
            ExecuteCommand("ALTER TABLE " + tableName + " ADD " + columnName + " " + datatype);
        }
    }

    /// <summary>
    /// Adds the column if missing, then sets it to value on every existing row as a quoted literal:
    /// value 5 runs UPDATE ... SET col = '5'. The fill is skipped when dataType is exactly
    /// "datetime" or value is exactly "NULL". Nothing happens when the column already exists, so
    /// existing data is never overwritten.
    /// </summary>
    public void AddColumn(string tableName, string columnName, string dataType, string value)
    {
        if (!IsColumnExist(tableName, columnName))
        {
            ExecuteCommand("ALTER TABLE " + tableName + " ADD " + columnName + " " + dataType);
            if (dataType != "datetime" && value != "NULL")
            {
                // Re-checks that the ALTER took effect before touching every row.
                if (IsColumnExist(tableName, columnName))
                {
                    ExecuteCommand("UPDATE " + tableName + " SET " + columnName + " = '" + value + "'");
                }
            }
        }
    }

    /// <summary>
    /// Runs ALTER COLUMN only when the column exists. If SQL Server refuses the type change for the
    /// existing data, ExecuteCommand rethrows the error.
    /// </summary>
    public void AlterColumn(string tableName, string columnName, string datatype)
    {
        if (IsColumnExist(tableName, columnName))
        {
            ExecuteCommand("ALTER TABLE " + tableName + " ALTER COLUMN " + columnName + " " + datatype);
        }
    }

    public void DropColumn(string tableName, string columnName)
    {
        if (IsColumnExist(tableName, columnName))
        {
            ExecuteCommand("ALTER TABLE " + tableName + " DROP COLUMN " + columnName);
        }
    }

    /// <summary>
    /// sp_rename with 'COLUMN' needs the old name as 'table.column' and the new name alone.
    /// </summary>
    public void RenameColumn(string tableName, string oldColumnName, string newColumnName)
    {
        if (IsColumnExist(tableName, oldColumnName))
        {
            ExecuteCommand("SP_RENAME '" + tableName + "." + oldColumnName + "','" + newColumnName + "','COLUMN'");
        }
    }

    /// <summary>
    /// Index names are unique only within a table, so the lookup is scoped to OBJECT_ID(tableName).
    /// </summary>
    public bool IsIndexExist(string tableName, string indexName)
    {
        if (ExecuteScalar("SELECT Count(NAME) FROM Sys.Indexes WHERE NAME = '" + indexName + "' AND Object_Id = OBJECT_ID(N'" + tableName + "')") > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Drops any existing index with the same name first, so each call rebuilds the index on the
    /// given columns, e.g. "Ticket_Id, Status_Id".
    /// </summary>
    public void CreateIndex(string indexName, string tableName, string columns)
    {
        if (IsIndexExist(tableName, indexName))
        {
            DropIndex(indexName, tableName);
        }
        ExecuteCommand("CREATE INDEX " + indexName + " ON " + tableName + " (" + columns + ")");
    }

    /// <summary>
    /// Uses the table.index form of DROP INDEX, and only when the index exists.
    /// </summary>
    public void DropIndex(string indexName, string tableName)
    {
        if (IsIndexExist(tableName, indexName))
        {
            ExecuteCommand("DROP INDEX " + tableName + "." + indexName);
        }
    }

    /// <summary>
    /// A null or empty indexName rebuilds every index on the table, and a name rebuilds just that
    /// one; the overload below passes null.
    /// </summary>
    public void ReIndex(string indexName, string tableName)
    {
        if (string.IsNullOrEmpty(indexName))
        {
            ExecuteCommand("ALTER INDEX ALL ON " + tableName + " REBUILD ");
        }
        else
        {
            ExecuteCommand("ALTER INDEX " + indexName + " ON " + tableName + " REBUILD ");
        }
    }

    public void ReIndex(string tableName)
    {
        ReIndex(null, tableName);
    }

    /// <summary>
    /// Searches sys.procedures by name only, whatever the schema.
    /// </summary>
    public bool IsProcedureExist(string procedureName)
    {
        if (ExecuteScalar("SELECT Count(NAME) FROM Sys.Procedures WHERE NAME = '" + procedureName + "'") > 0)
        {
            return true;
        }
        return false;

    }

    public void CreateProcedure(string procedureName, string arguments, string procedureString)
    {
        if (!IsProcedureExist(procedureName))
        {
            ExecuteCommand("CREATE PROCEDURE " + procedureName + " " + arguments + " AS BEGIN " + procedureString + " END");
        }
    }

    /// <summary>
    /// Replaces the body of an existing procedure. A missing procedure is left missing, so
    /// CreateProcedure must have run first.
    /// </summary>
    public void AlterProcedure(string procedureName, string arguments, string procedureString)
    {
        if (IsProcedureExist(procedureName))
        {
            ExecuteCommand("ALTER PROCEDURE " + procedureName + " " + arguments + " AS BEGIN " + procedureString + " END");
        }
    }

    public void DropProcedure(string procedureName)
    {
        if (IsProcedureExist(procedureName))
        {
            ExecuteCommand("DROP PROCEDURE " + procedureName);
        }
    }

    /// <summary>
    /// Sends one HTML mail through System.Net.Mail, taking the port and SSL flag from the first
    /// Company_Setup row. The settings query runs before the try block, so its database errors
    /// throw, while any sending error is returned as the exception text. When emailServer is empty,
    /// nothing is sent but the success text is still returned.
    /// </summary>
    public string SendMail(string emailTo, string emailFrom, string subject, string content, string emailServer, bool isPasswordRequired, string userName, string password)
    {
        DataTable dtConfig = GetData("Select Top 1 SMTP_Port,Enable_Ssl FROM Company_Setup");

        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {
                // Sets the process-wide protocol list, which affects every later connection made
                // through ServicePointManager in this process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                MailMessage msg = new MailMessage();
                msg.To.Add(emailTo);
                msg.From = new MailAddress(emailFrom);
                msg.Subject = subject;
                msg.Body = content;
                Guid g = Guid.NewGuid();
                // Builds Message-Id from a new GUID and the SMTP host, e.g. "<guid@host>", so each
                // message gets a unique id.
                msg.Headers.Add("Message-Id", string.Format("<{0}@{1}>", g.ToString(), emailServer));

                msg.IsBodyHtml = true;
                SmtpClient client = new SmtpClient();
                client.Host = emailServer;
                client.Credentials = new NetworkCredential(userName, password);

                if (Convert.ToBoolean(dtConfig.Rows[0]["Enable_Ssl"]) && dtConfig.Rows[0]["Enable_Ssl"] != null)
                {
                    client.EnableSsl = true;
                }

                // An empty SMTP_Port leaves SmtpClient's default port 25; otherwise the stored
                // number is used.
                if (dtConfig.Rows[0]["SMTP_Port"].ToString() != "" && dtConfig.Rows[0]["SMTP_Port"] != null)
                {
                    client.Port = Convert.ToInt32(dtConfig.Rows[0]["SMTP_Port"]);
                }

                client.Send(msg);
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }

        return "E-Mail has been sent successfully.";
    }

    /// <summary>
    /// Same flow as the overload above, but port and SSL come from the arguments. A blank smtpPort
    /// means 587. Non-numeric port text fails in Convert.ToInt32 and is returned as the message. A
    /// null smtpPort fails on Trim and likewise returns the exception text.
    /// </summary>
    public string SendMail(string emailTo, string emailFrom, string subject, string content, string emailServer, string userName, string password, string smtpPort, bool enableSsl)
    {
        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                MailMessage msg = new MailMessage();
                msg.To.Add(emailTo);
                msg.From = new MailAddress(emailFrom);
                msg.Subject = subject;
                msg.Body = content;
                Guid g = Guid.NewGuid();
                msg.Headers.Add("Message-Id", string.Format("<{0}@{1}>", g.ToString(), emailServer));
                msg.IsBodyHtml = true;
                SmtpClient client = new SmtpClient();
                client.Host = emailServer;
                client.Credentials = new NetworkCredential(userName, password);

                if (enableSsl == true)
                {
                    client.EnableSsl = true;
                }

                if (smtpPort.Trim() == "")
                {
                    client.Port = 587;
                }
                else
                {
                    client.Port = Convert.ToInt32(smtpPort);
                }

                client.Send(msg);
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }

        return "E-Mail has been sent successfully.";
    }

    /// <summary>
    /// Sends through the Chilkat MailMan component, which is unlocked first; a failed unlock
    /// returns "Error in Key :" plus its error text. Unlike the System.Net.Mail overloads, it
    /// supports CC, BCC, file attachments, and caller-supplied Message-ID and References headers,
    /// so a reply can thread under an earlier message. After the send attempt, the SMTP connection
    /// is closed and MailMan disposed; exceptions are returned as their message.
    /// </summary>
    public string SendMail(string emailTo, string CC, string BCC, string emailFrom, string subject, string content, string[] emailAttachement, string emailServer, string userName, string password, string smtpPort, bool enableSsl, string email_message_id, string Mailref)
    {

        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {
                MailMan mailMan = new MailMan();
                if (mailMan != null)
                {
                    if (mailMan.UnlockComponent("CHILKAT_UNLOCK_CODE") == false)
                    {
                        return "Error in Key :" + mailMan.LastErrorText;
                    }
                }

                mailMan.SmtpHost = emailServer;
                mailMan.SmtpUsername = userName;
                mailMan.SmtpPassword = password;
                mailMan.SmtpSsl = enableSsl;
                mailMan.StartTLS = enableSsl;
                // StringToInt turns a blank or non-numeric port into 0.
                mailMan.SmtpPort = StringToInt(smtpPort);
                Email email = new Email();
                email.Subject = subject;
                email.AddHeaderField("Message-ID", email_message_id);
                email.AddHeaderField("References", Mailref);
                email.SetHtmlBody(content);
                email.FromAddress = emailFrom;

                // AddMultipleTo takes a comma-separated list, and so do the CC and BCC variants
                // below.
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
                    // Each entry is a path to a file on disk.
                    foreach (string file in emailAttachement)
                    {
                        email.AddFileAttachment(file);
                    }
                }

                mailMan.ConnectTimeout = 300;
                // SendEmail reports failure by returning false. LastErrorText is captured before
                // the connection closes, so the reason survives.
                if (mailMan.SendEmail(email) == true)
                {
                    mailMan.CloseSmtpConnection();
                    mailMan.Dispose();
                    return "E-Mail has been sent successfully.";
                }
                else
                {
                    var strError = mailMan.LastErrorText;
                    mailMan.CloseSmtpConnection();
                    mailMan.Dispose();
                    return strError;
                }

            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }

        return "E-Mail has been sent successfully.";
    }

    /// <summary>
    /// System.Net.Mail variant that adds CC and BCC, each a possibly comma-separated list that is
    /// skipped when empty. Port and SSL rules match the overload that takes smtpPort and enableSsl.
    /// </summary>
    public string SendMail(string emailTo, string emailCc, string emailBcc, string emailFrom, string subject, string content, string emailServer, string userName, string password, string smtpPort, bool enableSsl)
    {
        try
        {
            if (!string.IsNullOrEmpty(emailServer))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                MailMessage msg = new MailMessage();
                msg.To.Add(emailTo);
                if (!string.IsNullOrEmpty(emailCc))
                {
                    msg.CC.Add(emailCc);
                }
                if (!string.IsNullOrEmpty(emailBcc))
                {
                    msg.Bcc.Add(emailBcc);
                }
                msg.From = new MailAddress(emailFrom);
                msg.Subject = subject;
                msg.Body = content;
                Guid g = Guid.NewGuid();
                msg.Headers.Add("Message-Id", string.Format("<{0}@{1}>", g.ToString(), emailServer));
                msg.IsBodyHtml = true;
                SmtpClient client = new SmtpClient();
                client.Host = emailServer;
                client.Credentials = new NetworkCredential(userName, password);

                if (enableSsl == true)
                {
                    client.EnableSsl = true;
                }

                if (smtpPort.Trim() == "")
                {
                    client.Port = 587;
                }
                else
                {
                    client.Port = Convert.ToInt32(smtpPort);
                }

                client.Send(msg);
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }

        return "E-Mail has been sent successfully.";
    }

    public void generateEMailLog(string fromEMail, string toEmail, string emailSubject, string emailMessage, string Status)
    {
        string[] arrToEmail = toEmail.Split(',');

        string sqlQuery = string.Empty;

        for (int i = 0; i < arrToEmail.Length; i++)
        {
            if (!string.IsNullOrEmpty(arrToEmail[i]))
            {
                sqlQuery = sqlQuery + "INSERT INTO Ticket_Response_Log(Log_Date,From_Email,To_EMail,Subject,EMail_Message,Status)" + "Values(GetDate(),'" + EscapeSql(fromEMail) + "','" + EscapeSql(arrToEmail[i]) + "','" + EscapeSql(emailSubject) + "','" + EscapeSql(emailMessage) + "','" + EscapeSql(Status) + "');";
            }
        }

        if (sqlQuery != string.Empty)
        {
            ExecuteCommand(sqlQuery);
        }
    }

    /// <summary>
    /// APIString is a format template in which {0} receives phoneNo and {1} the URL-encoded
    /// message. The text is HTML-decoded first, so a stored "&amp;amp;" is sent as "&amp;" and
    /// encoded as "%26". Every reply the gateway returns counts as sent, and its body is only
    /// traced. Errors, including HTTP error statuses that make GetResponse throw WebException, come
    /// back as the exception message.
    /// </summary>
    public string SendSMS(string APIString, string phoneNo, string SMS)
    {
        string ReturnString = string.Empty;

        StreamReader sr = null;
        try
        {
            if (string.IsNullOrEmpty(APIString) || string.IsNullOrEmpty(phoneNo))
            {
                ReturnString = "Invalid API String or Phone No";
            }
            else
            {
                SMS = WebUtility.HtmlDecode(SMS);
                string strWebURL = string.Format(APIString, phoneNo, WebUtility.UrlEncode(SMS));

                traceWithTime("request SMS to " + phoneNo, "OutboxSMS");

                // Get the response stream  
                sr = new StreamReader(((HttpWebResponse)((HttpWebRequest)WebRequest.Create(strWebURL)).GetResponse()).GetResponseStream());

                ReturnString = sr.ReadToEnd();

                traceWithTime("SMS API Response " + ReturnString, "OutboxSMS");

                // The fixed success text replaces the gateway's reply body.
                ReturnString = "SMS has been sent successfully.";
            }
        }
        catch (Exception ex)
        {

            ReturnString = ex.Message;
        }
        finally
        {
            if (sr != null)
            {
                sr.Close();
            }
        }

        return ReturnString;
    }

    //This function use to generate logs of SMSes sent out from system.
    public void generateSMSLog(string phoneNo, string smsMessage, string DeliveryStatus, string userId, string pid)
    {
        // Splits phoneNo on commas and builds one SMS_Log insert per non-empty number, all sent as
        // a single batch. With no numbers, nothing is executed.
        string[] arrTophoneNo = phoneNo.Split(',');

        string sqlQuery = string.Empty;

        for (int i = 0; i < arrTophoneNo.Length; i++)
        {
            if (!string.IsNullOrEmpty(arrTophoneNo[i]))
            {
                sqlQuery = sqlQuery + "INSERT INTO SMS_Log(Log_Date,Phone_No,SMS_Message,Delivery_Status,User_Name,Pid) Values(GetDate(),'" + EscapeSql(arrTophoneNo[i]) + "','" + EscapeSql(smsMessage) + "','" + EscapeSql(DeliveryStatus) + "','" + EscapeSql(userId) + "','" + EscapeSql(pid) + "');";
            }
        }

        if (sqlQuery != string.Empty)
        {
            ExecuteCommand(sqlQuery);
        }
    }

    public string FilterEmailAddress(string sRawEmailAddress)
    {
        string strEmailAddresses = string.Empty;
        string[] arrEmails = sRawEmailAddress.Split(',');

        foreach (string email in arrEmails)
        {
            Match m = Regex.Match(email, @"^(?<Name>.*)\s\<(?<Email>.*)\>$");
            string address = m.Groups["Email"].Value;

            if (string.IsNullOrEmpty(address))
            {
                address = email;
            }


            if (string.IsNullOrEmpty(strEmailAddresses))
            {
                strEmailAddresses = address;
            }
            else
            {
                strEmailAddresses = strEmailAddresses + "," + address;
            }
        }

        return strEmailAddresses;
    }

    //Convert first letter of name to Upper case.
    public string FirstLetterToUpper(string input)
    {
        // Splits on single spaces, drops empty pieces and rejoins with one space, capitalising
        // each word's first letter and lower-casing the rest: "  mARY  ann " gives "Mary Ann".
        // Null input throws.
        string returnString = string.Empty;

        foreach (string str in input.Split(' '))
        {
            if (!string.IsNullOrEmpty(str.Trim()))
            {
                if (!string.IsNullOrEmpty(returnString))
                    returnString += " ";

                if (str.Length >= 1)
                    returnString += (str.Trim().Substring(0, 1).ToUpper() + str.Trim().Substring(1).ToLower());
                else
                    returnString += str.ToUpper();
            }
        }

        return returnString;
    }

    /// <summary>
    /// Returns the same column-only result as GetSchema, but errors come through GetData's wrapper.
    /// </summary>
    public DataTable getTableSchema(string tableName)
    {
        return GetData("SELECT * FROM " + tableName + " WHERE 1 = 2");
    }

    /// <summary>
    /// Comma-joins the column names of tableName in table order, e.g. "Id,Name,Phone_No", without
    /// brackets, so names containing spaces need bracketing before reuse in SQL.
    /// </summary>
    public string getColumns(string tableName)
    {
        string returnString = string.Empty;

        DataTable dtParams = getTableSchema(tableName);

        for (int i = 0; i < dtParams.Columns.Count; i++)
        {
            returnString += (returnString == string.Empty) ? dtParams.Columns[i].ColumnName : "," + dtParams.Columns[i].ColumnName;
        }

        return returnString;
    }

    /// <summary>
    /// Removes every &lt;...&gt; run, so "&lt;b&gt;Hi&lt;/b&gt; there" becomes "Hi there". Entities
    /// such as &amp;nbsp; stay, and a lone "&lt;" with no closing "&gt;" is kept.
    /// </summary>
    public string StripTags(string HTML)
    {
        Regex exp = new Regex("<[^>]*>");
        return exp.Replace(HTML, "");
    }

    /// <summary>
    /// Sends one ICMP echo with Ping's default timeout. An empty address returns false without
    /// pinging, while an unresolvable host name throws PingException out of the method.
    /// </summary>
    public bool isPing(string ipToPing)
    {
        Ping pingSender = new Ping();
        bool result = false;

        if (!string.IsNullOrEmpty(ipToPing))
        {
            if (pingSender.Send(ipToPing).Status == IPStatus.Success)
            {
                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Finds or creates the master record for PhoneNo in the per-process table
    /// Process_&lt;ProcessId&gt;_Master, so ProcessId "7" uses Process_7_Master. A direct match on
    /// Phone_No returns at once. Otherwise the phone-type fields configured in Process_Master for
    /// that process become extra OR tests, and one batch either returns the first match or inserts
    /// a row marked 'Incoming Call' and returns its identity.
    /// </summary>
    public string GetMasterId(string ProcessId, string PhoneNo)
    {
        string sqlString = " ";
         string columns = "";
        string masterId = "";
        PhoneNo = EscapeSql(PhoneNo);
        masterId = ExecuteScalarString("SELECT Master_Id FROM Process_" + ProcessId + "_Master WHERE Phone_No ='" + PhoneNo + "'");

        // StringToInt maps both an empty result (no row) and a non-numeric one to 0, and both take
        // the wider search.
        if (StringToInt(masterId) == 0)
        {
            DataTable dt = GetData("SELECT Field_Name FROM Process_Master WHERE Pid = " + ProcessId + " AND Field_Type = 'Phone No'");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // With Field_Name rows Alt_Phone and Office_Phone and PhoneNo 12345, this builds "
                // OR Alt_Phone = '12345' OR Office_Phone = '12345'", which is appended after the
                // Phone_No test.
                columns = columns + " OR " + dt.Rows[i][0].ToString() + " = '" + PhoneNo + "'";
            }
            
            // The IF test and the SELECT share the same WHERE text, so the existence check and the
            // returned row agree. SCOPE_IDENTITY gives the id of the row inserted in this batch.
            sqlString = " if((SELECT COUNT(Master_Id) FROM Process_" + ProcessId + "_Master WHERE Phone_No = '" + PhoneNo + "' " + columns + " )>0) " +
                        "    SELECT TOP 1 Master_Id FROM Process_" + ProcessId + "_Master WHERE Phone_No = '" + PhoneNo + "' " + columns + " else begin" +
                        "         INSERT INTO Process_" + ProcessId + "_Master(Phone_No,ELVARO_InsertDate,ELVARO_FileName) VALUES('" + PhoneNo + "',GETDATE(),'Incoming Call')" +
                        "         SELECT SCOPE_IDENTITY()\t     " +
                        "end    ";

            masterId = ExecuteScalarString(sqlString);
        }

        return masterId;
    }

    /// <summary>
    /// Formats seconds as hh:mm:ss: 3725 gives "01:02:05" (1 hour, leaving 125 s, which is 2
    /// minutes and 5 s). A negative input is formatted by its absolute value with a leading '-', so
    /// -90 gives "-00:01:30". Hours beyond 99 keep all their digits, so 360000 gives "100:00:00".
    /// </summary>
    public string SecToHour(int ilpSeconds)
    {
        bool blnMinus = false;
        if (ilpSeconds == 0)
        {
            return "00:00:00";
        }
        if (ilpSeconds < 0)
        {
            blnMinus = true;
            ilpSeconds = ilpSeconds * (-1);
        }
        int intHours = ilpSeconds / 3600;
        int intMinutes = ilpSeconds - intHours * 60 * 60;
        if (intMinutes < 0) intMinutes = 0; else intMinutes = intMinutes / 60;
        int intSeconds = ilpSeconds - intHours * 60 * 60 - intMinutes * 60;

        return ((blnMinus == true) ? "-" : "") + CharSlNo(intHours, 2) + ":" + CharSlNo(intMinutes, 2) + ":" + CharSlNo(intSeconds, 2);
    }

    /// <summary>
    /// Reads the trimmed text as a number through StringToDecimal, then requires at most 10
    /// characters starting with 9, 8 or 7, so "9876543210" passes. Text that StringToDecimal
    /// rejects, such as "+91 98765", becomes "0" and fails. Leading zeros vanish in the conversion,
    /// so "09876543210" is judged as "9876543210".
    /// </summary>
    public bool IsMobileNo(string Value)
        {
            Value = StringToDecimal(Value.Trim()).ToString();
            if (!string.IsNullOrEmpty(Value))
            {
                if (Value.Length > 10)
                {
                    return (false);
                }
                if (Value.Substring(0, 1) == "9" || Value.Substring(0, 1) == "8" || Value.Substring(0, 1) == "7")
                {
                    return (true);
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Turns hh:mm:ss text back into seconds: "01:02:05" gives 3600 + 120 + 5 = 3725. "" and
        /// "00:00:00" give 0. Text with fewer than three colon-separated parts throws
        /// IndexOutOfRangeException. A leading '-' only negates the hours part, so "-00:01:30"
        /// gives 90.
        /// </summary>
        public int HourToSec(string strTime)
        {
            int secCount = 0;

            if (strTime != "00:00:00" && strTime != "")
            {
                string[] arrTime = strTime.Split(':');

                // Skipping parts equal to "00" is only a shortcut; "0" or "5" are converted
                // normally.
                if (arrTime[0] != "00")
                {
                    secCount = secCount + (Convert.ToInt32(arrTime[0]) * 3600);
                }

                if (arrTime[1] != "00")
                {
                    secCount = secCount + (Convert.ToInt32(arrTime[1]) * 60);
                }

                if (arrTime[2] != "00")
                {
                    secCount = secCount + (Convert.ToInt32(arrTime[2]));
                }

                return secCount;
            }
            return secCount;
        }

        /// <summary>
        /// Appends one Ticket_action_log row stamped with the server's GETDATE(). The ids are
        /// written as numbers and the text fields are escaped.
        /// </summary>
        public void TicketActionLog(int iTicket_Id, int iLogin_Id, string sLog_Action, string sAction_Detail)
        {
            ExecuteCommand("INSERT INTO Ticket_action_log(Log_Date,Ticket_Id,Login_Id,Log_Action,Action_Detail) Values(GETDATE()," + (iTicket_Id) + "," + (iLogin_Id) + ",'" + EscapeSql(sLog_Action) + "','" + EscapeSql(sAction_Detail) + "')");
        }

        /// <summary>
        /// Loads the template linked to Queueid for Action and fills in its placeholders. The query
        /// blanks each part unless its switch is on: customer email needs IsCustomerEmail, customer
        /// SMS needs IsCustomerSMS, and likewise for the user side. Tuple order is customer
        /// subject, customer body, customer SMS, user subject, user body, user SMS. No matching
        /// row, or any exception, gives six empty strings.
        /// </summary>
        public virtual Tuple<string, string, string, string, string, string> GetTemplateAndReplaceContent(string Queueid, string Action, string ticketid, string Mobile, string Remark, string Other, string Email_Message, string Subject, string Agent_Name, string User_Signature, string UniqueId, string CustomerName, string from, string to, string cc, string HappyCode, string LastUpdateDate, string Queue_EmailID, string Agent_Mobile)
        {
            try
            {
                DataTable dt = GetData("SELECT top 1 CASE WHEN IsCustomerEmail = 1 THEN ISNULL(email_subject,'') ELSE '' END email_subject,\r\n" +
                                    "CASE WHEN IsCustomerEmail = 1 THEN ISNULL(template_body,'') ELSE '' END template_body,\r\n" +
                                    "CASE WHEN IsCustomerSMS = 1 THEN ISNULL(sms_template_body,'') ELSE '' END sms_template_body,\r\n" +
                                    "CASE WHEN IsUserEmail = 1 THEN ISNULL(email_subject_user,'') ELSE '' END email_subject_user,\r\n" +
                                    "CASE WHEN IsUserEmail = 1 THEN ISNULL(template_body_user,'') ELSE '' END template_body_user,\r\n" +
                                    "CASE WHEN IsUserSMS = 1 THEN ISNULL(sms_template_body_user,'') ELSE '' END sms_template_body_user\r\n" +
                                    "FROM Queue_Template_Grid a JOIN template_master b ON a.Template_Id = b.template_id WHERE Queue_Id = " + Queueid + " AND Actions = '" + Action + "'");

                if (dt.Rows.Count > 0)
                {
                    // Each part is HTML-decoded here and again inside ReplaceTemplateContent, so
                    // text stored as "&amp;lt;" ends up as "<".
                    return new Tuple<string, string, string, string, string, string>(
                        ReplaceTemplateContent(WebUtility.HtmlDecode(dt.Rows[0]["email_subject"].ToString()), ticketid, Mobile, Remark, Other, Email_Message, Subject, Agent_Name, User_Signature, UniqueId, CustomerName, from, to, cc, HappyCode, LastUpdateDate, Queue_EmailID, Agent_Mobile),
                        ReplaceTemplateContent(WebUtility.HtmlDecode(dt.Rows[0]["template_body"].ToString()), ticketid, Mobile, Remark, Other, Email_Message, Subject, Agent_Name, User_Signature, UniqueId, CustomerName, from, to, cc, HappyCode, LastUpdateDate, Queue_EmailID, Agent_Mobile),
                        ReplaceTemplateContent(WebUtility.HtmlDecode(dt.Rows[0]["sms_template_body"].ToString()), ticketid, Mobile, Remark, Other, Email_Message, Subject, Agent_Name, User_Signature, UniqueId, CustomerName, from, to, cc, HappyCode, LastUpdateDate, Queue_EmailID, Agent_Mobile),
                        ReplaceTemplateContent(WebUtility.HtmlDecode(dt.Rows[0]["email_subject_user"].ToString()), ticketid, Mobile, Remark, Other, Email_Message, Subject, Agent_Name, User_Signature, UniqueId, CustomerName, from, to, cc, HappyCode, LastUpdateDate, Queue_EmailID, Agent_Mobile),
                        ReplaceTemplateContent(WebUtility.HtmlDecode(dt.Rows[0]["template_body_user"].ToString()), ticketid, Mobile, Remark, Other, Email_Message, Subject, Agent_Name, User_Signature, UniqueId, CustomerName, from, to, cc, HappyCode, LastUpdateDate, Queue_EmailID, Agent_Mobile),
                        ReplaceTemplateContent(WebUtility.HtmlDecode(dt.Rows[0]["sms_template_body_user"].ToString()), ticketid, Mobile, Remark, Other, Email_Message, Subject, Agent_Name, User_Signature, UniqueId, CustomerName, from, to, cc, HappyCode, LastUpdateDate, Queue_EmailID, Agent_Mobile));
                }
                else
                {
                    return new Tuple<string, string, string, string, string, string>("", "", "", "", "", "");
                }
            }
            catch (Exception)
            {
                return new Tuple<string, string, string, string, string, string>("", "", "", "", "", "");
            }
        }

        /// <summary>
        /// Replaces each ##name## placeholder case-sensitively, in the fixed order listed, so
        /// "##Remarks##" stays because only "##remarks##" is handled. Replacements run in sequence,
        /// so a value containing a later placeholder also gets that text replaced: a Remark holding
        /// "##from##" receives the from value. A null value removes its placeholder, since
        /// string.Replace treats null as empty.
        /// </summary>
        public string ReplaceTemplateContent(string Template, string ticketid, string Mobile, string Remark, string Other, string Email_Message, string Subject, string Agent_Name, string User_Signature, string UniqueId, string CustomerName, string from, string to, string cc, string HappyCode, string LastUpdateDate, string Queue_EmailID, string Agent_Mobile)
        {
            return WebUtility.HtmlDecode(Template)
                .Replace("##ticketid##", ticketid)
                .Replace("##Mobile##", Mobile)
                .Replace("##remarks##", Remark)
                .Replace("##Other##", Other)
                .Replace("##CustomerName##", CustomerName)
                .Replace("##Email_Message##", Email_Message)
                .Replace("##UniqueId##", UniqueId)
                .Replace("##subject##", Subject)
                .Replace("##User_Signature##", User_Signature)
                .Replace("##Agent_Name##", Agent_Name)
                .Replace("##to##", to)
                .Replace("##cc##", cc)
                .Replace("##HappyCode##", HappyCode)
                .Replace("##from##", from)
                .Replace("##LastUpdateDate##", LastUpdateDate)
                .Replace("##Queue_EmailID##", Queue_EmailID)
                .Replace("##Agent_Mobile##", Agent_Mobile);
        }

        public string GetMultipleEmail(Email email_Obj, string RemoveEmail, string EmailType)
        {
            RemoveEmail = RemoveEmail.ToLower();
            string emails = string.Empty;
            int count = 0;

            if (EmailType == "TO")
            {
                count = email_Obj.NumTo;
            }
            else if (EmailType == "CC")
            {
                count = email_Obj.NumCC;
            }

            for (int i = 0; i < count; i++)
            {
                if (EmailType == "TO")
                {
                    if (RemoveEmail != email_Obj.GetToAddr(i).ToLower())
                    {
                        emails = emails + email_Obj.GetToAddr(i) + ",";
                    }
                }
                else if (EmailType == "CC" && RemoveEmail != email_Obj.GetCcAddr(i).ToLower())
                {
                    emails = emails + email_Obj.GetCcAddr(i) + ",";
                }
            }

            if (string.IsNullOrEmpty(emails))
            {
                return "";
            }

            return emails.Substring(0, emails.Length - 1).Replace("'", "");
        }

        #region IDisposable Support
        /// <summary>
        /// Set by the first Dispose call, so later calls do nothing further.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only the flag changes here. Connections are closed by each data method's finally block
        /// or, for ExecuteReader, by the returned reader.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    #endregion

    /// <summary>
    /// Looks for an earlier conversation in the same queue that has the same subject once reply and
    /// forward prefixes are removed, was received since midnight sDays days ago, and shares From
    /// and To addresses with the given ones. Returns that conversation's ticket_unique_id as text.
    /// Returns "" when nothing matches or the query fails, and a failure is traced to the "inbox"
    /// file.
    /// </summary>
    public string check_Old_Subject(string sSubject, string sDays, string sFromEmail,string sToEmail, string queue_id)
        {
            string sqlQuery = "";
            try
            {
                // A blank window becomes 0, which means conversations since today's midnight only.
                if (sDays == "")
                {
                    sDays = "0";
                }

                // Built as "yyyyMMdd 00:00:00.000", which SQL Server reads the same under any
                // language setting. DATEADD then moves it back sDays days, so sDays "3" starts the
                // window at midnight three days ago.
                string dtfromDate = DateTime.Now.ToString("yyyyMMdd") + " 00:00:00.000";
                // Prefixes are removed case-sensitively in the listed spellings and wherever they
                // occur, not only at the start: "Re: Fwd: Printer down" loses "Re:" and "Fwd:" and
                // trims to "Printer down". Quotes are then doubled for the SQL literal.
                sSubject = sSubject.Replace("RE:", "").Replace("FWD:", "").Replace("RE :", "").Replace("FWD :", "").Replace("RE : ", "").Replace("FWD : ", "").Replace("Re:", "").Replace("Fwd:", "").Replace("Re :", "").Replace("Fwd :", "").Replace("Re : ", "").Replace("Fwd : ", "").Trim().Replace("'", "''");
                sFromEmail = EscapeSql(sFromEmail);
                sToEmail = EscapeSql(sToEmail);

                sqlQuery = "select top 1 ticket_unique_id from conversation_master a with(nolock)\r\n" +
                    "                " +
                    "WHERE isnull(queue_id,0)='" + queue_id + "' AND [subject]='" + sSubject + "' AND conversation_date>=dateadd(day,-" + sDays + ",'" + dtfromDate + "') AND (CHARINDEX([from],'" + sFromEmail + "')>0 OR CHARINDEX('" + sFromEmail + "',[from])>0)  AND (CHARINDEX([to],'" + sToEmail + "')>0 OR CHARINDEX('" + sToEmail + "',[to])>0)  ";


                return ExecuteScalarString(sqlQuery);

            }
            catch (Exception er)
            {
                traceWithTime("check old subject :- " + sqlQuery + " error is " + er.ToString(), "inbox");
                return "";
            }
        }

        /// <summary>
        /// Handles incoming mail that answers a closed ticket. It finds one conversation with the
        /// cleaned subject inside the sDays window, then requires that conversation's ticket to be
        /// 'Closed' and to share From and To addresses with the mail. On a match it stores the mail
        /// as an 'Incoming Reopen Email' conversation, sets the ticket to the 'reopen' status,
        /// saves the 'reopen' auto-replies, adds an unread entry and returns true. No match, or any
        /// exception, returns false.
        /// </summary>
        public bool ReOpenTicket(Email email, string uid, string sDays, string Accountid, string Queue_id, string Priority_id, string Email_id, string Fetch_XML_UID, string SendMail_Accountid)
        {
            try
            {
                string sSubject = email.Subject;
                string sFromEmail = EscapeSql(email.FromAddress);
                traceWithTime("check Reopen case for " + sSubject + " subject", "inbox");
                if (sDays == "")
                {
                    sDays = "0";
                }
                sSubject = sSubject.Replace("RE:", "").Replace("FWD:", "").Replace("RE :", "").Replace("FWD :", "").Replace("RE : ", "").Replace("FWD : ", "").Replace("Re:", "").Replace("Fwd:", "").Replace("Re :", "").Replace("Fwd :", "").Replace("Re : ", "").Replace("Fwd : ", "").Trim().Replace("'", "''");

                // Only traces when the subject lacks "Ticket Id"; processing continues either way.
                if (sSubject.Split(new[] { "Ticket Id" }, StringSplitOptions.None).Length < 2)
                {
                    traceWithTime("ticket id not found", "inbox");
                }
                string dtfromDate = DateTime.Now.ToString("yyyyMMdd") + " 00:00:00.000";


                // The variable takes the ticket of one matching conversation (TOP 1 with no ORDER
                // BY), and only that ticket is tested by the second query, which also looks up the
                // status_id named 'reopen'.
                string sqlQuery = " DECLARE @ticket_unique_id int=0;\r\n " +
                    "            SELECT TOP 1 @ticket_unique_id=ticket_unique_id from conversation_master a with(nolock)                        \r\n" +
                    "                        WHERE [subject]='" + sSubject + "' AND conversation_date>=dateadd(day,-" + sDays + ",'" + dtfromDate + "');\r\n" +
                    "            SELECT TOP 1 c.user_id,a.Happy_Code,c.user_id,signature,c.name User_Name,a.customer_name,a.unique_id,d.subject,a.phone_no,c.email User_Emailid,c.phoneno User_Phoneno\r\n" +
                    "                            ,a.ticket_unique_id,a.ticket_id,(select top 1 status_id from status_master WITH(NOLOCK) where status='reopen')status_id \r\n" +
                    "                                FROM ticket_master a with(nolock) \r\n" +
                    "                                 JOIN User_Master c with(nolock) ON c.user_id=a.assigned_to\r\n" +
                    "                                 JOIN Conversation_Master d ON a.ticket_unique_id=d.ticket_unique_id\r\n" +
                    "                                 JOIN Status_Master e ON a.status_id=e.status_id\r\n" +
                    "                WHERE a.ticket_unique_id=@ticket_unique_id AND(CHARINDEX(a.[from], '" + sFromEmail + "') > 0  OR CHARINDEX('" + sFromEmail + "',a.[from]) > 0) AND e.status='Closed'  AND (CHARINDEX(a.[to],'" + GetMultipleEmail(email, "", "TO") + "')>0 OR CHARINDEX('" + GetMultipleEmail(email, "", "TO") + "',a.[to])>0) ORDER BY conversation_id ";

                traceWithTime("check reopen case :- " + sqlQuery, "inbox");


                // GetData returns the second SELECT's rows, because assigning to a variable in the
                // first SELECT produces no result set.
                DataTable dt = GetData(sqlQuery);

                if (dt.Rows.Count > 0)
                {
                    traceWithTime("saving reopen email with unique id : " + uid, "Inbox");
                    // One batch inserts the conversation row with the reopen status_id and then
                    // sets the ticket to that status. The batch returns no value, so ExecuteScalar
                    // yields 0, which is ignored.
                    ExecuteScalar("INSERT INTO Conversation_Master" +
                         "(Fetch_XML_UID,ticket_unique_id,ticket_id,conversation_date,account_id,email_message_id,[From],[To],Bcc,Cc" +
                         ",Subject,status_id,queue_id,priority_id,login_id,conversation_type,email_status,no_of_try)" +
                         "Values('" + Fetch_XML_UID + "'," + dt.Rows[0]["ticket_unique_id"].ToString() + ", '" + dt.Rows[0]["ticket_id"].ToString() + "',GETDATE(),'" + Accountid + "'" +
                         ",'" + email.GetHeaderField("Message-ID").Replace("'", "''") + "'" +
                         ",'" + FilterEmailAddress(email.FromAddress.Replace("'", "''")) + "'" +
                         ",'" + GetMultipleEmail(email, "", "TO") + "'" +
                         ",'" + GETccBcc(email, "BCC").Replace("'", "''") + "'" +
                         ",'" + GETccBcc(email, "CC").Replace("'", "''") + "'" +
                         ",'" + email.Subject.Replace("'", "''") + "'" +
                         "," + dt.Rows[0]["status_id"].ToString() + "," + Queue_id + "," + Priority_id + ",0,'Incoming Reopen Email','None',0);" +
                         " update  Ticket_Master set status_id=" + dt.Rows[0]["status_id"].ToString() + " where ticket_unique_id=" + dt.Rows[0]["ticket_unique_id"].ToString() + " ");

                    traceWithTime("reopen email with unique id : " + uid + " saved successfully", "Inbox");



                    // Renders the queue's 'reopen' template with values from the ticket row and
                    // the incoming mail.
                    Tuple<string, string, string, string, string, string> curr_template_data = GetTemplateAndReplaceContent(Queue_id, "reopen", dt.Rows[0]["ticket_id"].ToString(), dt.Rows[0]["phone_no"].ToString(), dt.Rows[0]["phone_no"].ToString(), "", "", dt.Rows[0]["subject"].ToString(), dt.Rows[0]["User_Name"].ToString(), dt.Rows[0]["signature"].ToString(), "", dt.Rows[0]["customer_name"].ToString(), email.FromAddress, GetMultipleEmail(email, "", "TO"), GetMultipleEmail(email, "", "CC"), dt.Rows[0]["Happy_Code"].ToString(), "", Email_id, "");

                    string subject = curr_template_data.Item1;
                    string content = curr_template_data.Item2;
                    string phoneContent = curr_template_data.Item3;
                    string userEmailSubject = curr_template_data.Item4;
                    string userEmailContent = curr_template_data.Item5;
                    string userPhoneContent = curr_template_data.Item6;

                    string EmailSentStatus = "none";

                    string userEmailSentStatus = "none";

                    // Email_Status is stored as "NEW" only when the matching body text exists;
                    // otherwise it stays "none".
                    if (!string.IsNullOrEmpty(content))
                    {
                        EmailSentStatus = "NEW";
                    }

                    if (!string.IsNullOrEmpty(userEmailContent))
                    {
                        userEmailSentStatus = "NEW";
                    }

                    if (!string.IsNullOrEmpty(content))
                    {
                        saveReplyEmail(dt.Rows[0]["ticket_unique_id"].ToString(), dt.Rows[0]["ticket_id"].ToString(), "Reopen Auto Reply Email", SendMail_Accountid, Email_id, email.FromAddress + (string.IsNullOrEmpty(GetMultipleEmail(email, Email_id, "TO")) ? "" : "," + GetMultipleEmail(email, Email_id, "TO")), subject, content, EmailSentStatus, dt.Rows[0]["status_id"].ToString(), "0", Queue_id, "0", GETccBcc(email, "CC"), "", phoneContent, dt.Rows[0]["phone_no"].ToString());
                    }


                    // The agent copy needs both a user body and an email address on the assigned
                    // user.
                    if (!string.IsNullOrEmpty(userEmailContent) && !string.IsNullOrEmpty(dt.Rows[0]["User_Emailid"].ToString()))
                    {
                        saveReplyEmail(dt.Rows[0]["ticket_unique_id"].ToString(), dt.Rows[0]["ticket_id"].ToString(), "Reopen Auto Reply Email", SendMail_Accountid, Email_id, dt.Rows[0]["User_Emailid"].ToString(), userEmailSubject, userEmailContent, userEmailSentStatus, dt.Rows[0]["status_id"].ToString(), "0", Queue_id, "0", "", "", userPhoneContent, dt.Rows[0]["User_Phoneno"].ToString());
                    }


                    // Adds an UnreadConversationCount entry of type 'Reopen' for the assigned
                    // user.
                    ExecuteScalar(" insert into UnreadConversationCount(ticket_unique_id,ticket_id,Conversation_date,UserId,Subject,ConversationType) " +
                    " VALUES ('" + dt.Rows[0]["ticket_unique_id"].ToString() + "','" + dt.Rows[0]["ticket_id"].ToString() + "'," +

                         " '" + email.LocalDate.ToString("yyyy-MM-dd HH:mm:ss.sss") + "'," +
                         "'" + dt.Rows[0]["user_id"].ToString() + "','" + EscapeSql(email.Subject) + "','Reopen')");

                    traceWithTime("Add-on as a reopen mail in same subject :" + email.Subject, "Inbox");

                    return true;

                }
                else
                {
                    traceWithTime("reopen mail not found ", "Inbox");
                    return false;
                }
            }
            catch (Exception er)
            {
                traceWithTime("check reopen condition error is : " + er.ToString(), "inbox");

                return false;
            }
        }

        public virtual bool SaveXmlFile(string Content, string To, string CC, string Subject, string From, string Uid, string date)
        {
            try
            {
                // chck directory exist or not if not then create directory
                string root = ConfigurationManager.AppSettings["EmailFolder"].ToString() + @"\" + date;
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }

                Chilkat.Email objEmail = new Email();
                objEmail.SetHtmlBody(WebUtility.HtmlDecode(Content));
                objEmail.AddMultipleCC(CC == null ? "" : CC.Trim());
                objEmail.AddMultipleTo(To == null ? "" : To.Trim());
                objEmail.FromAddress = From == null ? "" : From.Trim();
                objEmail.Subject = Subject == null ? "" : Subject.Trim();
                return objEmail.SaveXml(root + @"\" + Uid.Replace("<", "").Replace(">", "") + ".xml");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the same template query as GetTemplateAndReplaceContent, with NOLOCK hints, but
        /// returns the six parts raw, with placeholders and HTML encoding untouched. The query runs
        /// on a separate FunctionClass instance. A missing row or any error gives six empty
        /// strings.
        /// </summary>
        public Tuple<string, string, string, string, string, string> GetTemplate(string Queueid, string Action)
        {
            FunctionClass function = new FunctionClass();

            try
            {
                DataTable dt = function.GetData("SELECT top 1 CASE WHEN IsCustomerEmail = 1 THEN ISNULL(email_subject,'') ELSE '' END email_subject,\r\n" +
                                    "CASE WHEN IsCustomerEmail = 1 THEN ISNULL(template_body,'') ELSE '' END template_body,\r\n" +
                                    "CASE WHEN IsCustomerSMS = 1 THEN ISNULL(sms_template_body,'') ELSE '' END sms_template_body,\r\n" +
                                    "CASE WHEN IsUserEmail = 1 THEN ISNULL(email_subject_user,'') ELSE '' END email_subject_user,\r\n" +
                                    "CASE WHEN IsUserEmail = 1 THEN ISNULL(template_body_user,'') ELSE '' END template_body_user,\r\n" +
                                    "CASE WHEN IsUserSMS = 1 THEN ISNULL(sms_template_body_user,'') ELSE '' END sms_template_body_user\r\n" +
                                    "FROM Queue_Template_Grid a with(nolock) JOIN template_master b with(nolock) ON a.Template_Id = b.template_id WHERE Queue_Id = " + Queueid + " AND Actions = '" + Action + "'");


                if (dt.Rows.Count > 0)
                {
                    return new Tuple<string, string, string, string, string, string>(dt.Rows[0]["email_subject"].ToString(), dt.Rows[0]["template_body"].ToString(), dt.Rows[0]["sms_template_body"].ToString(), dt.Rows[0]["email_subject_user"].ToString(), dt.Rows[0]["template_body_user"].ToString(), dt.Rows[0]["sms_template_body_user"].ToString());
                }
                else
                {
                    return new Tuple<string, string, string, string, string, string>("", "", "", "", "", "");
                }
            }
            catch (Exception)
            {
                return new Tuple<string, string, string, string, string, string>("", "", "", "", "", "");
            }
        }

        /// <summary>
        /// Assigns tickets to AssignUser and saves 'Manual Assign' notifications. ticket_unique_id
        /// may be a comma-separated list, which dbo.Split breaks up in SQL. One transactional batch
        /// updates the assignments, inserts notification conversations, logs each assignment and
        /// returns the inserted rows. The loop then writes each notification's XML body, built from
        /// the ticket's first email. Any error is traced to the "AutoAssign" file and not rethrown.
        /// </summary>
        public void GenerateXMLFile_AutoAssign(string ticket_unique_id, string AssignUser, string Queueid)
        {
            string sqlquery = "";
            FunctionClass function = new FunctionClass();
            try
            {
                Tuple<string, string, string, string, string, string> curr_template_data = GetTemplate(Queueid, "Manual Assign");

                string subject = curr_template_data.Item1;
                string content = curr_template_data.Item2;
                string phoneContent = curr_template_data.Item3;
                string userEmailSubject = curr_template_data.Item4;
                string userEmailContent = curr_template_data.Item5;
                string userPhoneContent = curr_template_data.Item6;

                string EmailSentStatus = "none";

                string userEmailSentStatus = "none";

                // Each channel's status becomes "NEW" only when its template text exists;
                // otherwise "none" is stored.
                if (!string.IsNullOrEmpty(content))
                {
                    EmailSentStatus = "NEW";
                }

                string phonoSentStatus = "none";

                if (!string.IsNullOrEmpty(phoneContent))
                {
                    phonoSentStatus = "NEW";
                }

                string userPhonoSentStatus = "none";

                if (!string.IsNullOrEmpty(userEmailContent))
                {
                    userEmailSentStatus = "NEW";
                }

                if (!string.IsNullOrEmpty(userPhoneContent))
                {
                    userPhonoSentStatus = "NEW";
                }
                // Assignments made here are recorded as made by user 0.
                string logged_User_Id = "0";



                // Old temp tables are dropped before SELECT INTO recreates them. #ConvTemp keeps
                // only the first conversation of each ticket (ROW = 1 by conversation_id), whose
                // xml_file_name or message id later locates the original email. #TEMP joins each
                // ticket to the queue's sending account whose address equals the ticket's [to].
                sqlquery = " BEGIN TRANSACTION [Tran1]" +
                    "  BEGIN TRY" +
                    "  IF OBJECT_ID('tempdb..#TEMP') IS NOT NULL" +
                    "  DROP TABLE #TEMP" +
                    "  IF OBJECT_ID('tempdb..#ConvTemp') IS NOT NULL" +
                    "  DROP TABLE #ConvTemp" +
                    "  SELECT ROW_NUMBER() OVER(PARTITION BY ticket_unique_id ORDER BY conversation_id)" +
                    "  ROW,conversation_id,email_message_id,xml_file_name" +
                    "  ,[subject],ticket_unique_id INTO #ConvTemp" +
                    "  FROM conversation_master a WITH(NOLOCK) JOIN[dbo].[Split] ('" + ticket_unique_id + "',',') F" +
                    "  ON a.ticket_unique_id = F.Data" +
                    "  DELETE FROM #ConvTemp WHERE ROW !=1" +
                    "  DECLARE @temp as table(conversation_id int)" +
                    "  UPDATE A SET assigned_to=" + AssignUser + ",isassigned=1,assigned_by=" + logged_User_Id + " FROM TICKET_MASTER A with(nolock)" +
                    "  JOIN " +
                    "  [dbo].[Split]('" + ticket_unique_id + "',',') F ON a.ticket_unique_id = F.Data" +


                    "  SELECT b.category_id,b.subcategory_id,GETDATE() date,B.ticket_unique_id,B.ticket_id,e.Send_Account_Id,email_id,customer_name,  " +
                    "  ISNULL(f.IsHappyCode,0)IsHappyCode,b.Happy_Code,b.[to],b.[from],b.CC,c.subject,B.status_id,B.priority_id,B.queue_id,B.phone_no,assigned_to,coalesce(c.xml_file_name,c.email_message_id)Pre_email_message_id INTO #TEMP  " +
                    "  FROM Ticket_Master B WITH(NOLOCK)  " +
                    "  JOIN #ConvTemp c ON c.ticket_unique_id=b.ticket_unique_id" +
                    "  JOIN queue_account_master E WITH(NOLOCK) ON E.queue_id = B.queue_id" +
                    "  JOIN emailaccount_master G WITH(NOLOCK) ON G.emailaccount_id = E.Send_Account_Id and G.email_id=B.[to]" +
                    " join queue_master f on f.queue_id=b.queue_id ";



                // The INSERT header with OUTPUT INTO @temp is added only when at least one SELECT
                // will follow. @temp collects the new conversation ids for the final SELECT.
                if (!string.IsNullOrEmpty(subject) || !string.IsNullOrEmpty(userEmailSubject) || !string.IsNullOrEmpty(phoneContent) || !string.IsNullOrEmpty(userPhoneContent))
                {
                    sqlquery += " INSERT INTO Conversation_Master(category_id,subcategory_id,SMS_max_try,max_try,Conversation_Date,Conversation_Type,ticket_unique_id,Ticket_Id,Account_Id,[From],[To],Cc,Subject,Status_Id,Priority_Id,Queue_Id,Login_Id,Email_Status,No_Of_Try,xml_file_name,email_message_id,sms_conversation,sms_status,SMS_no_of_try,phone_no)" +
                       " OUTPUT Inserted.conversation_id" +
                       " INTO @temp";
                }

                if (!string.IsNullOrEmpty(subject) || !string.IsNullOrEmpty(phoneContent))
                {
                    sqlquery += " SELECT category_id,subcategory_id,0,0,GETDATE(),'Auto Assign Customer',B.ticket_unique_id,B.ticket_id,Send_Account_Id,email_id,B.[from]+ CASE WHEN LEN(REPLACE(REPLACE(REPLACE(REPLACE(b.[to],','+email_id,''),email_id+',',''),','+email_id+',',''),email_id,''))=0 THEN '' ELSE ','+REPLACE(REPLACE(REPLACE(REPLACE(b.[to],','+email_id,''),email_id+',',''),','+email_id+',',''),email_id,'') END ,B.CC," +
                                " " +
                                " " +
                                (!string.IsNullOrEmpty(subject) ? "REPLACE( REPLACE( REPLACE( REPLACE( REPLACE('" + EscapeSql(subject) + "','##ticketid##',B.ticket_id) ,'##subject##',b.subject) ,'##Mobile##',ISNULL(B.phone_no,'')) ,'##Agent_Name##',ISNULL(c.name,'')) ,'##CustomerName##',ISNULL(b.customer_name,''))" : "NULL") + "" +
                                "" +

                                ",B.status_id,B.priority_id,B.queue_id," + logged_User_Id + ",'" + EmailSentStatus + "',0,REPLACE(NEWID(),'-',''),'<'+CONVERT(varchar(50),NEWID())+'@mail.helpdesk.example>'," +
                                "" + (!string.IsNullOrEmpty(phoneContent) ? "REPLACE( REPLACE( REPLACE( REPLACE( REPLACE('" + EscapeSql(phoneContent) + "','##ticketid##',B.ticket_id) ,'##subject##',b.subject) ,'##Mobile##',ISNULL(B.phone_no,'')) ,'##Agent_Name##',ISNULL(c.name,'')) ,'##CustomerName##',ISNULL(b.customer_name,''))" : " NULL ") + "" +
                                ",'" + phonoSentStatus + "' ,0,B.phone_no FROM #TEMP B " +
                                "  JOIN User_Master c WITH(NOLOCK) ON b.assigned_to=c.user_id ";

                }

                // UNION ALL joins the customer and agent SELECTs when both exist, so a single
                // INSERT takes both sets of rows.
                if ((!string.IsNullOrEmpty(subject) || !string.IsNullOrEmpty(phoneContent)) && (!string.IsNullOrEmpty(userEmailSubject) || !string.IsNullOrEmpty(userPhoneContent)))
                {
                    sqlquery += " UNION ALL ";
                }

                // Agent rows go to the assigned user's email with an empty CC, and only when that
                // email is not blank.
                if (!string.IsNullOrEmpty(userEmailSubject) || !string.IsNullOrEmpty(userPhoneContent))
                {
                    sqlquery += " SELECT category_id,subcategory_id,0,0,GETDATE(),'Auto Assign Agent',B.ticket_unique_id,B.ticket_id,Send_Account_Id,email_id,c.email " +
                                " ,''," +
                                " " +
                                (!string.IsNullOrEmpty(userEmailSubject) ? "REPLACE( REPLACE( REPLACE( REPLACE( REPLACE('" + EscapeSql(userEmailSubject) + "','##ticketid##',B.ticket_id) ,'##subject##',b.subject) ,'##Mobile##',ISNULL(B.phone_no,'')) ,'##Agent_Name##',ISNULL(c.name,'')) ,'##CustomerName##',ISNULL(b.customer_name,''))" : "NULL") + "" +
                                ",B.status_id,B.priority_id,B.queue_id," + logged_User_Id + ",'" + userEmailSentStatus + "',0,REPLACE(NEWID(),'-',''),'<'+CONVERT(varchar(50),NEWID())+'@mail.helpdesk.example>'," +
                                "" + (!string.IsNullOrEmpty(userPhoneContent) ? "REPLACE( REPLACE( REPLACE( REPLACE( REPLACE('" + EscapeSql(userPhoneContent) + "','##ticketid##',B.ticket_id) ,'##subject##',b.subject) ,'##Mobile##',ISNULL(B.phone_no,'')) ,'##Agent_Name##',ISNULL(c.name,'')) ,'##CustomerName##',ISNULL(b.customer_name,''))" : " NULL ") + "" +
                                ",'" + userPhonoSentStatus + "' ,0,c.phoneno FROM #TEMP B " +
                                "  JOIN User_Master c WITH(NOLOCK) ON b.assigned_to=c.user_id WHERE ISNULL(c.email,'')!=''; ";



                }
                // After the assignment is logged, the final SELECT returns the new conversations
                // with ticket and agent details. It is the batch's first result set, so GetData
                // returns it. On an error the CATCH block rolls back all changes and no rows come
                // back.
                sqlquery += "" +
                      " insert into AssignLogs(TicketId,AssignedBy,AssignedTo,LastAssigned,AssignedOn) " +
                     "  SELECT ticket_unique_id , " + logged_User_Id + "," + AssignUser + ",assigned_to,Getdate() FROM #TEMP ;" +
                    "  SELECT a.subject,a.cc,a.[to],a.[from],a.email_message_id,a.xml_file_name,a.conversation_type,CONVERT(varchar(10),a.conversation_date,112)date,  " +
                    "  c.Pre_email_message_id,c.ticket_id,c.phone_no,d.name,c.customer_name,d.signature " +
                    "  ,c.cc Pri_cc,c.[from] Pri_from,d.phoneno,c.[to] Pri_to,c.Happy_Code,c.IsHappyCode,c.email_id " +
                     "  FROM conversation_master a with(nolock) JOIN @temp b ON a.conversation_id=b.conversation_id " +
                     "  JOIN #TEMP c ON c.ticket_unique_id=a.ticket_unique_id " +
                     "  JOIN User_Master d WITH(NOLOCK) ON c.assigned_to=d.user_id " +
                     "  COMMIT TRANSACTION [Tran1] " +
                     "  END TRY " +
                     "  BEGIN CATCH" +
                     "  ROLLBACK TRANSACTION[Tran1]" +
                     "END CATCH" +
                     "";

                DataTable dt = function.GetData(sqlquery);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string paraXMLFilePath = ConfigurationManager.AppSettings["EmailFolder"].ToString();
                    Email mailMailMessage = new Email();
                    // The original email XML is looked for directly under EmailFolder first, then
                    // in the yyyyMMdd subfolder named by the conversation date.
                    if (!mailMailMessage.LoadXml(paraXMLFilePath + "//" + dt.Rows[i]["Pre_email_message_id"].ToString().Replace("<", "").Replace(">", "") + ".xml"))
                    {
                        mailMailMessage.LoadXml(paraXMLFilePath + "//" + dt.Rows[i]["date"].ToString() + "//" + dt.Rows[i]["Pre_email_message_id"].ToString().Replace("<", "").Replace(">", "") + ".xml");
                    }
                    // ##Email_Message## receives the original mail's decoded body, and
                    // ##HappyCode## is filled only when the queue's IsHappyCode is true.
                    string rowUserEmailContent = function.ReplaceTemplateContent(userEmailContent, dt.Rows[i]["ticket_id"].ToString(), dt.Rows[i]["phone_no"].ToString(), "", "", WebUtility.HtmlDecode(mailMailMessage.Body), dt.Rows[i]["subject"].ToString(), dt.Rows[i]["name"].ToString(), dt.Rows[i]["signature"].ToString(), "", dt.Rows[i]["customer_name"].ToString(), dt.Rows[i]["Pri_from"].ToString(), dt.Rows[i]["Pri_to"].ToString(), dt.Rows[i]["Pri_cc"].ToString(), Convert.ToBoolean(dt.Rows[i]["IsHappyCode"].ToString()) ? dt.Rows[i]["Happy_Code"].ToString() : "", "", dt.Rows[i]["email_id"].ToString(),dt.Rows[i]["phoneno"].ToString());
                    string rowContent = function.ReplaceTemplateContent( content, dt.Rows[i]["ticket_id"].ToString(), dt.Rows[i]["phone_no"].ToString(), "", "", WebUtility.HtmlDecode(mailMailMessage.Body), dt.Rows[i]["subject"].ToString(), dt.Rows[i]["name"].ToString(), dt.Rows[i]["signature"].ToString(), "", dt.Rows[i]["customer_name"].ToString(), dt.Rows[i]["Pri_from"].ToString(), dt.Rows[i]["Pri_to"].ToString(), dt.Rows[i]["Pri_cc"].ToString(), Convert.ToBoolean(dt.Rows[i]["IsHappyCode"].ToString()) ? dt.Rows[i]["Happy_Code"].ToString() : "", "", dt.Rows[i]["email_id"].ToString(),dt.Rows[i]["phoneno"].ToString());

                    // Rows typed 'Auto Assign Agent' get the user template and all others get the
                    // customer template. Files are written to today's folder under the new row's
                    // xml_file_name.
                    if (dt.Rows[i]["conversation_type"].ToString() == "Auto Assign Agent")
                    {
                        SaveXmlFile(rowUserEmailContent, dt.Rows[i]["to"].ToString(), dt.Rows[i]["cc"].ToString(), dt.Rows[i]["subject"].ToString(), dt.Rows[i]["from"].ToString(), dt.Rows[i]["xml_file_name"].ToString(), System.DateTime.Now.ToString("yyyyMMdd"));

                    }
                    else
                    {
                        SaveXmlFile(rowContent, dt.Rows[i]["to"].ToString(), dt.Rows[i]["cc"].ToString(), dt.Rows[i]["subject"].ToString(), dt.Rows[i]["from"].ToString(), dt.Rows[i]["xml_file_name"].ToString(), System.DateTime.Now.ToString("yyyyMMdd"));
                    }



                }



            }
            catch (Exception er)
            {
                traceWithTime(er.ToString() + "query is" + sqlquery, "AutoAssign");
            }
        }

        #region senEmail

        /// <summary>
        /// Connects the POP3 session only when it is not already connected. Failures are traced to
        /// the "Inbox" file rather than thrown, so callers must check IsPop3Connected afterwards.
        /// </summary>
        public void reConnectToMailBox(ref MailMan paraEMailBox)
        {

            traceWithTime(paraEMailBox.PopUsername + " : Connecting to  MailBox(" + paraEMailBox.PopUsername + ") at : " +
                 paraEMailBox.MailHost, "Inbox");
            if (!paraEMailBox.IsPop3Connected)
            {
                try
                {
                    paraEMailBox.Pop3Connect();

                    traceWithTime(paraEMailBox.PopUsername + " : Connected to  MailBox(" + paraEMailBox.PopUsername + ") at : " +
                        paraEMailBox.MailHost, "Inbox");
                }
                catch (Exception ex)
                {

                    traceWithTime(paraEMailBox.PopUsername + " : Error Connecting to  MailBox(" + paraEMailBox.PopUsername + ") at : " +
                        paraEMailBox.MailHost + System.Environment.NewLine + "Error :" + ex.Message, "Inbox");
                }
            }
            else
            {
                traceWithTime(paraEMailBox.PopUsername + " : Already Connected to  MailBox(" + paraEMailBox.PopUsername + ") at : "
                    + paraEMailBox.MailHost, "Inbox");
            }

        }

        /// <summary>
        /// Ends the POP3 session if it is connected; errors are traced, not thrown.
        /// </summary>
        public void disconnectMailBox(ref MailMan paraEMailBox)
        {
            traceWithTime(paraEMailBox.PopUsername + " : Disconnecting MailBox(" + paraEMailBox.MailHost + ") at : " + paraEMailBox.PopUsername, "Inbox");

            if (paraEMailBox.IsPop3Connected)
            {
                try
                {
                    paraEMailBox.Pop3EndSession();
                    traceWithTime(paraEMailBox.PopUsername + " : MailBox(" + paraEMailBox.PopUsername + ") at : " +
                    paraEMailBox.MailHost + " : Disconnected successfully", "Inbox");
                }
                catch (Exception ex)
                {
                    traceWithTime(paraEMailBox.PopUsername + " : Error Disconnecting MailBox(" + paraEMailBox.PopUsername + ") at : " +
                    paraEMailBox.MailHost + System.Environment.NewLine + "Error :" + ex.Message, "Inbox");
                }
            }
            else
            {
                traceWithTime(paraEMailBox.PopUsername + " : MailBox(" + paraEMailBox.PopUsername + ") at : " +
                    paraEMailBox.MailHost + " : Already Disconnected ", "Inbox");
            }
        }

        /// <summary>
        /// Disconnects an IMAP session if connected. The trace for an already disconnected session
        /// includes LastErrorText.
        /// </summary>
        public void disconnectMailBox_Imap(ref Imap paraEMailBox)
        {

            if (paraEMailBox.IsConnected())
            {
                try
                {
                    paraEMailBox.Disconnect();
                    traceWithTime(" Disconnected successfully", "Inbox_Imap");
                }
                catch (Exception ex)
                {

                    traceWithTime(System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox_Imap");
                }
            }
            else
            {
                traceWithTime(" Already Disconnected " + paraEMailBox.LastErrorText, "Inbox_Imap");
            }
        }

        /// <summary>
        /// Checks whether a conversation with this Message-ID already exists in the same queue,
        /// where a NULL queue counts as 0. A database error is traced and reported as false, the
        /// same as not found.
        /// </summary>
        public bool isEmailExist(string sEmailId, string queue_id)
        {
            bool exists = false;

            try
            {
                traceWithTime("Checking email unique id exists in database Message id :" + sEmailId, "Inbox");

                if (ExecuteScalar("SELECT Count(1) FROM Conversation_Master WITH(NOLOCK) WHERE Email_Message_Id='" + EscapeSql(sEmailId) + "' AND ISNULL(queue_id,0)='" + EscapeSql(queue_id) + "'") > 0)
                {
                    exists = true;
                    traceWithTime("Email with Message Id " + sEmailId + " already exist", "Inbox");
                }
                else
                {
                    traceWithTime("Email with Message Id " + sEmailId + " not found in database", "Inbox");
                }
            }
            catch (Exception ex)
            {

                traceWithTime("checking email Message Id :" + sEmailId + " error" + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }
            return exists;
        }

        /// <summary>
        /// Stores an incoming mail as an 'Incoming Email' conversation with no ticket columns set,
        /// and returns its new Conversation_Id in SrNo via SELECT SCOPE_IDENTITY(). That id is what
        /// updateMessageMaster and updateTicketId take. A blank queue is stored as 0. Returns
        /// false, with SrNo 0, when the insert fails.
        /// </summary>
        public bool saveEmail(string Email_Id, int iMailBoxId, string sMailBoxName, string sEmailUniqueId, Email mailMailMessage, string sStatus, string sQueue, string sPriority, out int SrNo, string Fetch_XML_UID, string xmlfilename)
        {
            bool saved = false;
            SrNo = (0);

            if (string.IsNullOrEmpty(sQueue))
            {
                sQueue = "0";
            }

            try
            {

                traceWithTime("saving email with unique id : " + sEmailUniqueId, "Inbox");
                // The subject is written as an N'' literal so non-Latin characters survive.
                // sStatus, sQueue and sPriority go in unquoted, so they must be numeric text.
                SrNo = ExecuteScalar("INSERT INTO Conversation_Master" +
                    "(xml_file_name,Fetch_XML_UID,conversation_date,account_id,email_message_id,[From],[To],Bcc,Cc" +
                    ",Subject,status_id,queue_id,priority_id,login_id,conversation_type,email_status,no_of_try)" +
                    "Values('" + xmlfilename + "','" + Fetch_XML_UID + "',GETDATE(),'" + Convert.ToString(iMailBoxId) + "'" +
                    ",'" + mailMailMessage.GetHeaderField("Message-ID").Replace("'", "''") + "'" +
                    ",'" + EscapeSql(mailMailMessage.FromAddress) + "'" +
                    ",'" + GetMultipleEmail(mailMailMessage, "", "TO") + "'" +
                    ",'" + GETccBcc(mailMailMessage, "BCC").Replace("'", "''") + "'" +
                    ",'" + GETccBcc(mailMailMessage, "CC").Replace("'", "''") + "'" +
                    ",N'" + mailMailMessage.Subject.Replace("'", "''") + "'" +
                    "," + sStatus + "," + sQueue + "," + sPriority + ",0,'Incoming Email','None',0)" +
                    ";SELECT SCOPE_IDENTITY()");
                traceWithTime("email with unique id : " + sEmailUniqueId + " saved successfully", "Inbox");
                saved = true;
            }
            catch (Exception ex)
            {

                traceWithTime("Error email saving unique id : " + sEmailUniqueId + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }
            return saved;
        }

        /// <summary>
        /// Builds a comma list of bare CC or BCC addresses, each passed through FilterEmailAddress.
        /// sType must be exactly "CC" or "BCC"; anything else returns "".
        /// </summary>
        public string GETccBcc(Email mailMailMessage, string sType)
        {
            string sReturn = "";
            if (sType == "CC")
            {
                for (int i = 0; i < mailMailMessage.NumCC; i++)
                {
                    if (sReturn == "")
                    {
                        sReturn = FilterEmailAddress(mailMailMessage.GetCcAddr(i));
                    }
                    else
                    {
                        sReturn = sReturn + "," + FilterEmailAddress(mailMailMessage.GetCcAddr(i));
                    }
                }
            }

            if (sType == "BCC")
            {
                for (int i = 0; i < mailMailMessage.NumBcc; i++)
                {
                    if (sReturn == "")
                    {
                        sReturn = FilterEmailAddress(mailMailMessage.GetBccAddr(i));
                    }
                    else
                    {
                        sReturn = sReturn + "," + FilterEmailAddress(mailMailMessage.GetBccAddr(i));
                    }
                }
            }

            return sReturn;
        }

        /// <summary>
        /// Deletes message number paraEmailNo through the POP3 session; errors are traced, not
        /// thrown.
        /// </summary>
        public void deleteEmailFromMailBox(MailMan paraMailBox, int paraEmailNo)
        {
            try
            {
                traceWithTime(paraMailBox.MailHost + " : deleteing Email No. " + paraEmailNo, "Inbox");
                paraMailBox.DeleteByMsgnum(paraEmailNo);
                traceWithTime(paraMailBox.MailHost + " : Email No. " + paraEmailNo + " deleted from Mail Box", "Inbox");
            }
            catch (Exception ex)
            {

                traceWithTime(paraMailBox.MailHost + " : deleteing Email No. " + paraEmailNo + System.Environment.NewLine + "Error : " + ex.ToString(), "Inbox");
            }
        }

        /// <summary>
        /// Extracts a numeric ticket id from a subject containing "Ticket Id :-". The text after
        /// the last '-' is trimmed, ']' is removed, and the leading digits are kept, so "Re:
        /// [Ticket Id :- 1234] Printer" gives "1234". A later hyphen moves the cut: "[Ticket Id :-
        /// 12] re-sent" reads "sent" and finds nothing. Returns true when digits were found.
        /// </summary>
        public bool retriveTicketId(string sValue, out string sTicketId, out string sReplySubject)
        {
            bool found = false;
            sTicketId = "";
            sReplySubject = sValue;
            try
            {
                traceWithTime("Retriving Ticket Id from  \"" + sValue + "\" ", "Inbox");
                if (sValue.Contains("Ticket Id :-"))
                {
                    sValue = sValue.Substring(sValue.LastIndexOf("-") + 1).Trim().Replace("]", "");

                    foreach (char cNumber in sValue)
                    {
                        if (cNumber >= '0' && cNumber <= '9')
                        {
                            sTicketId = sTicketId + cNumber.ToString();
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(sTicketId))
                {
                    traceWithTime(sTicketId + " Ticket Id found in  \"" + sValue + "\" ", "Inbox");
                    found = true;

                    if (!sReplySubject.Contains("Ticket Id:-"))
                    {
                        sReplySubject = "Re:Ticket Id:-" + sTicketId + sValue;
                    }
                }
                else
                {
                    traceWithTime("No Ticket Id found in  \"" + sValue + "\" ", "Inbox");
                }
            }
            catch (Exception ex)
            {

                traceWithTime("Error reterving Ticket Id in " + sValue + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }
            return found;
        }

        /// <summary>
        /// Matches sTicketId against ticket_unique_id, the numeric key. Non-numeric text becomes 0
        /// through StringToInt and is not found. Errors are traced and reported as false.
        /// </summary>
        public bool isTicketIdExists(string sTicketId)
        {
            bool exists = false;

            try
            {
                traceWithTime("Checking Ticket Id :- " + sTicketId + " in database.", "Inbox");
                if (ExecuteScalar("SELECT Count(Ticket_Id) FROM Ticket_Master WITH(NOLOCK) WHERE ticket_unique_id = " + StringToInt(sTicketId)) > 0)
                {
                    traceWithTime(sTicketId + " Ticket Id found in  database", "Inbox");
                    exists = true;
                }
                else
                {
                    traceWithTime("Ticket Id not found", "Inbox");
                }
            }
            catch (Exception ex)
            {

                traceWithTime("Error checking Ticket Id " + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }
            return exists;
        }

        /// <summary>
        /// Matches against Ticket_Id and skips tickets whose Status is LIKE sFinalStatus, so '%'
        /// wildcards in sFinalStatus widen the exclusion.
        /// </summary>
        public bool isTicketIdExists(string sTicketId, string sFinalStatus)
        {
            bool exists = false;

            try
            {
                traceWithTime("Checking Ticket Id :- " + sTicketId + " in database.", "Inbox");
                if (ExecuteScalar("SELECT Count(Ticket_Id) FROM Ticket_Master WITH(NOLOCK) WHERE Ticket_Id = " + StringToInt(sTicketId) + " AND Status NOT LIKE '" + sFinalStatus + "'") > 0)
                {
                    traceWithTime(sTicketId + " Ticket Id found in  database", "Inbox");
                    exists = true;
                }
                else
                {
                    traceWithTime("Ticket Id not found", "Inbox");
                }
            }
            catch (Exception ex)
            {
                traceWithTime("Error checking Ticket Id " + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }
            return exists;
        }


        /// <summary>
        /// Inserts a Ticket_Master row for an incoming mail and returns its identity as text,
        /// giving the bracketed ticket id and the prefix through out parameters. The prefix setting
        /// comes from the queue when company_setup enables per-queue prefixes and the queue has
        /// one; otherwise it comes from company_setup. Failures are traced, and the return value is
        /// then "" or the id already created.
        /// </summary>
        public string generateNewTicketId(string sQueue, string sPriority, string sFrom, string sTo, string sSubject, string cc, string sReplyTo, string sInitialStatus, out string TicketWithPrefix, out string ticketprefix,DateTime emaildate,string Incoming_Emailid)
        {
            string uniqueId, ticketDateFormat = "";
            TicketWithPrefix = "";
            ticketprefix = "";
            uniqueId = "";
            try
            {
                traceWithTime("generating new Ticket Id ", "Inbox");
                string queryst;
                
                bool is_queuewise_prefix_allowed= StringToBoolean(ExecuteScalarString("select isqueuewiseprefix from company_setup with(nolock)"));

                string ticketPrefixSetting = string.Empty;

                if (!is_queuewise_prefix_allowed)
                {
                    ticketPrefixSetting = ExecuteScalarString("select ticket_prefix from company_setup with(nolock)");

                    // The setting has the form prefix##date-format: "HD##yyMM" gives prefix "HD"
                    // and format "yyMM". A setting without "##" has no second part, so
                    // prefixParts[1] throws and the catch returns "" before any insert.
                    string[] prefixParts = ticketPrefixSetting.Split(new string[] { "##" },StringSplitOptions.None);
                    traceWithTime(prefixParts[0], "query");
                    ticketprefix = prefixParts[0];
                    ticketDateFormat = prefixParts[1];                    
                }
                else
                {                    
                    ticketPrefixSetting = ExecuteScalarString("select ticket_prefix from queue_master with(nolock) where queue_id=" + StringToInt(sQueue));
                    
                    if (string.IsNullOrEmpty(ticketPrefixSetting))
                    {
                        ticketPrefixSetting = ExecuteScalarString("select ticket_prefix from company_setup with(nolock)");

                        string[] prefixParts = ticketPrefixSetting.Split(new string[] { "##" }, StringSplitOptions.None);
                        traceWithTime(prefixParts[0], "query");
                        ticketprefix = prefixParts[0];
                        ticketDateFormat = prefixParts[1];
                    }
                    else
                    {
                        string[] prefixParts = ticketPrefixSetting.Split(new string[] { "##" }, StringSplitOptions.None);
                        ticketprefix = prefixParts[0];
                        ticketDateFormat = prefixParts[1];
                    }
                }


                 // Happy_Code is the first four characters of a random number generated in SQL,
                 // and Start_Date stores the mail's own date. Quotes are removed from subject,
                 // from, to and cc.
                 queryst = "INSERT INTO Ticket_Master"
                        + " (Is_new,Incoming_Mail_id,Happy_Code,CAREATE_DATE,[queue_id],[Subject],[Start_Date],[From],[To],[Start_Mode],Status_Id,[Last_Updated_By],[Last_Updated_On],[isAssigned],[Assigned_To],[Assigned_By],[Assigned_On],priority_id,cc) "
                        + "VALUES(1,'"+ Incoming_Emailid + "',(LEFT(convert(numeric(12,0),rand() * 899999999999),4)),GETDATE(),'" + sQueue + "',N'" + sSubject.Replace("'", "").Trim() + "','" + emaildate.ToString("yyyy-MM-dd HH:mm:ss.sss") + "','" + sFrom.Replace("'", "").Trim() + "','" + sTo.Replace("'", "").Trim() + "','Incoming Mail'," + StringToInt(sInitialStatus) + ",0,GETDATE(),0,0,0,NULL," + sPriority + ",'" + cc.Replace("'", "") + "')"
                        + ";SELECT SCOPE_IDENTITY()";

                uniqueId = ExecuteScalarString(queryst);

                

                // Ticket ids take the form "[#" + prefix + current time in the date format + "-" +
                // identity + "]". With prefix "HD", format "yyMM" and identity 57, the result is
                // "[#HD", then the year and month digits, then "-57]".
                TicketWithPrefix = "[#" + ticketprefix + System.DateTime.Now.ToString(ticketDateFormat) + "-" + uniqueId + "]";

                // The bracketed id is written back onto the row just inserted, found by its
                // identity.
                ExecuteCommand("UPDATE Ticket_Master SET ticket_id='"+ TicketWithPrefix + "',ticket_prefix='"+ ticketprefix + "' where ticket_unique_id="+uniqueId);

                if (StringToInt(uniqueId) > 0)
                {
                    traceWithTime("Ticket Id " + uniqueId + " generated successfully. from : " + (sFrom.Replace("'", "").Trim()) +
                    " , TO : " + (sTo.Replace("'", "").Trim()) + ", TO : " + (sTo.Replace("'", "").Trim()) + ", Subject : " + (sSubject.Replace("'", "").Trim()), "Inbox");
                }
                else
                {
                    traceWithTime("Error generating Ticket Id", "Inbox");
                }


            }
            catch (Exception ex)
            {

                traceWithTime("Error generating new Ticket Id " + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }
            return uniqueId;
        }

        /// <summary>
        /// Attaches conversation sConversationId to ticket sTicketId (a ticket_unique_id), copying
        /// the ticket's Ticket_Id and status onto it, and sets Is_new = 1 on the ticket. When row's
        /// Incoming_Close_Status is not "0" and the ticket is Closed, that status is applied to
        /// both the conversation and the ticket instead. An 'Old' UnreadConversationCount entry is
        /// then added for the assigned user.
        /// </summary>
        public string updateTicketId(string sTicketId, int sConversationId, DataRow row)
        {
            try
            {
                traceWithTime("Updating Ticket Id ", "Inbox");

                DataTable dt = new DataTable();

                dt = GetData("SELECT TOP 1 ticket_unique_id,Ticket_Id,Status_Id,subject,assigned_to FROM Ticket_Master WITH(NOLOCK) where ticket_unique_id='"+sTicketId+"'");
                string strclosedstatusid = ExecuteScalarString("select top 1 status_id from status_master where status='Closed';");
                string incoming_closed_status = "";
                
                if (dt.Rows.Count>0)
                {
                    if (Convert.ToString(row["Incoming_Close_Status"])!="0" && dt.Rows[0]["Status_Id"].ToString()== strclosedstatusid)
                    {
                        incoming_closed_status = Convert.ToString(row["Incoming_Close_Status"]);
                    }

                    // ExecuteCommand returns the rows changed by both statements together, so a
                    // change by either one counts as success in the trace.
                    if (ExecuteCommand("UPDATE Conversation_Master SET ticket_unique_id = '" + sTicketId
                          + "',Ticket_Id ='" + dt.Rows[0]["Ticket_Id"].ToString()
                          + "'  ,Status_Id = '"+(string.IsNullOrEmpty(incoming_closed_status)? dt.Rows[0]["Status_Id"].ToString(): incoming_closed_status) + "' WHERE Conversation_Id = " + (sConversationId) + "; update Ticket_Master set Is_new=1,status_id="+(string.IsNullOrEmpty(incoming_closed_status)? "status_id": incoming_closed_status)+" where ticket_unique_id='"+sTicketId+"';") > 0)
                    {
                        traceWithTime("Ticket Id " + sTicketId + " updated successfully.", "Inbox");
                    }
                    else
                    {
                        traceWithTime("Error updating Ticket Id", "Inbox");
                    }

                    ExecuteScalar(" insert into UnreadConversationCount(ticket_unique_id,ticket_id,Conversation_date,UserId,Subject,ConversationType) " +
                    " VALUES ('" + dt.Rows[0]["ticket_unique_id"].ToString() + "','" + dt.Rows[0]["ticket_id"].ToString() + "'," +
                          
                          " GETDATE()," +
                          "'" + dt.Rows[0]["assigned_to"].ToString() + "','" + dt.Rows[0]["subject"].ToString().Replace("'", "''") + "','Old')");
                }

            }
            catch (Exception ex)
            {

                traceWithTime("Error updating new Ticket Id " + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }
            return sTicketId;
        }

        /// <summary>
        /// Reads the ticket's previous Status and Agent_Name into the out parameters, then sets
        /// Status to sInitialStatus and isChecked to 0. Both outs stay "" when no ticket matches.
        /// The success trace depends only on sTicketId being a positive number, not on the rows
        /// changed.
        /// </summary>
        public string updateTicketId(string sTicketId, string sInitialStatus, out string sLatestStatus, out string sAgentName)
        {
            sLatestStatus = "";
            sAgentName = "";

            try
            {
                traceWithTime("Updating Ticket Id ", "Inbox");
                DataTable dtReturn = GetData("SELECT Status,Agent_Name FROM Ticket_Master WITH(NOLOCK) WHERE Ticket_Id = " + sTicketId);
                if (dtReturn.Rows.Count > 0)
                {
                    sLatestStatus = dtReturn.Rows[0]["Status"].ToString();
                    sAgentName = dtReturn.Rows[0]["Agent_Name"].ToString();
                }

                ExecuteCommand("UPDATE Ticket_Master SET Status = '" + sInitialStatus + "',isChecked = 0,Last_Updated_On = GETDATE() WHERE Ticket_Id =" + (sTicketId));
                if (StringToInt(sTicketId) > 0)
                {

                    traceWithTime("Ticket Id " + sTicketId + " updated successfully.", "Inbox");
                }
                else
                {
                    traceWithTime("Error updating Ticket Id", "Inbox");
                }

            }
            catch (Exception ex)
            {

                traceWithTime("Error updating new Ticket Id " + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }
            return sTicketId;
        }

        /// <summary>
        /// Links conversation iSrNo to a ticket by writing both the numeric key and the bracketed
        /// id. The outcome is only traced.
        /// </summary>
        public void updateMessageMaster(int iSrNo, string sTicketId,string TicketWithPrefix, string sStatus, string sAgentName)
        {
            try
            {
                traceWithTime("updateing Ticket Id ", "Inbox");
                if (ExecuteCommand("UPDATE Conversation_Master SET ticket_unique_id = '" + sTicketId + "',Ticket_Id='" + TicketWithPrefix + "' WHERE Conversation_Id = " + (iSrNo)) > 0)
                {
                    traceWithTime("Ticket Id updated successfully.", "Inbox");
                }
                else
                {
                    traceWithTime("Error updating Ticket Id", "Inbox");
                }


            }
            catch (Exception ex)
            {

                traceWithTime("Error updating Ticket Id " + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }
        }

        /// <summary>
        /// Inserts into Message_Master without a column list, so the 20 values must match that
        /// table's column order exactly. Text fields are escaped, while sTicketId and sProcessId go
        /// in unquoted as numbers.
        /// </summary>
        public void generateTicketLogForAutoResponse(string sProcessId, string sProcessName, string sTicketId,
            string sEmailFrom, string sEmailTo, string sEmailCC, string sEmailBcc, string sEmailSubject, string sEmailContent,
            string sStatus, string sAgentName, string sEMailSentStatus)
        {
            try
            {
                traceWithTime("Generating Ticket Log For Auto Response Ticket Id :" + sTicketId, "Inbox");
                if (ExecuteCommand("INSERT INTO Message_Master Values" +
                    "(NULL,NULL,GETDATE()," + sTicketId + "," + sProcessId + ",'" + EscapeSql(sProcessName) + "'" +
                        ",'" + EscapeSql(sEmailFrom) + "','" + EscapeSql(sEmailTo) + "',NULL,NULL,'" + EscapeSql(sEmailSubject) + "','" + EscapeSql(sEmailContent) + "',NULL,'" + EscapeSql(sStatus) + "','None','None','" + EscapeSql(sAgentName) + "','Auto Response','" + EscapeSql(sEMailSentStatus) + "',1)")
                    > 0)
                {
                    traceWithTime("Ticket Log generated successfully For Auto Response Ticket Id :" + sTicketId, "Inbox");
                }
                else
                {
                    traceWithTime("Error generating Ticket Log For Auto Response  Ticket Id :" + sTicketId, "Inbox");
                }
            }
            catch (Exception ex)
            {

                traceWithTime("Error generating Ticket Log For Auto Response  Ticket Id :" + sTicketId + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }

        }

        //To be used in Autosuccreply & Auto-to standard format.
        public bool saveReplyEmail(string iTicketId,string TicketWithPrefix, string sEmailType, string iMailBoxId, string sEmailFrom, string sEmailTo, string sSubject,
                   string sConversation, string sStatus, string sStatus_Id, string sPriority_Id, string sQueue_Id, string sLogin_Id, string CC, string BCC, string SMS_Template, string Phoneno)
        {
            // Saves an outgoing message. The body is written to an XML file named by a fresh GUID,
            // and a Conversation_Master row carries the headers, a new Message-ID, the SMS text
            // and the statuses. sms_status is "New" when SMS_Template is non-empty and "none"
            // otherwise. The ticket's Subject is then overwritten with sSubject. Returns true only
            // when every step ran without an exception.
            bool saved = false;
            try
            {
                string sMessageId = GenerateGuid();
                string filename = GenerateFilename();


                //update all email formats.
                if (sSubject.Contains("Feedback (mail: "))
                {
                    sEmailTo = sSubject.Substring(16).Replace(")", "");
                }

                if (sSubject.Contains("Forgot Password Query (mail: "))
                {
                    sEmailTo = sSubject.Substring(29).Replace(")", "");
                }

                // The file is written first, and the row inserted next names it through
                // xml_file_name.
                SaveXmlFile(sConversation, sEmailTo, CC, sSubject, sEmailFrom, filename, DateTime.Now.ToString("yyyyMMdd"));
                traceWithTime("saving " + sEmailType + " for ticket id : " + iTicketId, "Inbox");
                ExecuteCommand("INSERT INTO Conversation_Master" +
                    "(xml_file_name,sms_status,sms_conversation,phone_no,Conversation_Date,Conversation_Type,ticket_unique_id,Ticket_Id,Account_Id,Email_Message_Id,[From],[To],Bcc,Cc" +
                    ",Subject,Status_Id,Priority_Id,Queue_Id,Login_Id,Email_Status,No_Of_Try)" +
                    "Values('" + filename + "','" + (SMS_Template != "" ? "New" : "none") + "','" + EscapeSql(SMS_Template) + "','" + EscapeSql(Phoneno) + "',GETDATE(),'" + sEmailType + "'," + iTicketId + ",'" + TicketWithPrefix + "'" +
                    ",'" + iMailBoxId + "','" + sMessageId + "'" +
                    ",'" + EscapeSql(sEmailFrom) + "'" +
                    ",'" + EscapeSql(sEmailTo) + "'" +
                    ",'" + EscapeSql(BCC) + "'" +
                    ",'" + EscapeSql(CC) + "'" +
                    ",N'" + EscapeSql(sSubject) + "'" +
                    ",'" + sStatus_Id + "','" + sPriority_Id + "','" + sQueue_Id + "','" + sLogin_Id + "'" +
                    ",'" + sStatus + "',0);");

                traceWithTime(sEmailType + " for ticket id : " + iTicketId + " saved successfully.", "Inbox");
                ExecuteCommand("update ticket_master set [Subject]=N'" + EscapeSql(sSubject) + "' where ticket_unique_id='"+iTicketId+"'");
                saved = true;
            }
            catch (Exception ex)
            {
                traceWithTime("Error saving " + sEmailType + " for ticket id : " + iTicketId + System.Environment.NewLine + "Error :" + ex.ToString(), "Inbox");
            }
            return saved;
        }

        public void EMailBox_Trace(string TraceText)
        {

        }

        /// <summary>
        /// Appends a time-stamped line to TracingFolder\&lt;fileprefix&gt;_&lt;ddMMyyyy_HH&gt;.txt,
        /// so each prefix gets a new file every hour. Writing happens only when enableTracingToFile
        /// parses as true. A missing setting, a value Convert.ToBoolean cannot read such as "1", or
        /// an I/O error is swallowed, so tracing never throws.
        /// </summary>
        public void traceWithTime(string message, string fileprefix)
        {
            try
            {
                message = DateTime.Now.ToString("HH:mm:ss ") + message;

                if (Convert.ToBoolean(ConfigurationManager.AppSettings["enableTracingToFile"].ToString()))
                {
                    File.AppendAllText(ConfigurationManager.AppSettings["TracingFolder"].ToString() + @"\" + fileprefix + "_" + DateTime.Now.ToString("ddMMyyyy_HH") + ".txt", message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Evaluates every rule in order_no order against the ticket's From, To, CC, Subject and
        /// Priority. These values are read once before any rule runs, so later rules do not see
        /// changes made by earlier actions. A match-any rule fires on its first true condition;
        /// otherwise a match-all rule fires only when every condition holds. Each firing rule runs
        /// its actions through PerformRuleAction.
        /// </summary>
        public void CheckRules(string TicketId)
        {
            DataTable dt = new DataTable();
            FunctionClass function = new FunctionClass();
            bool blnAnyFlag = false, blnAllFlag = false;

            dt = function.GetData("select rule_id,match_any_condition,match_all_condition from rule_Master order by order_no");

            if (dt.Rows.Count > 0)
            {
                DataTable dtTicket = GetData("select [from][Email_From],[to][Email_To],[cc][Email_Cc],[subject][Email_Subject],[Priority_id][Email_Priority] from Ticket_Master WITH(NOLOCK) where ticket_unique_id='" + TicketId + "'");

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    blnAnyFlag = false;
                    blnAllFlag = false;

                    string rule_id = dt.Rows[i]["rule_id"].ToString();

                    DataTable dtConditions = function.GetData("select * from rule_conditions WITH(NOLOCK) where rule_id='" + rule_id + "'");

                    //If any/all condition matches then perform rule otherwise skip and goto next rule.
                    if (StringToBool(dt.Rows[i]["match_any_condition"].ToString()) == "1")
                    {
                        for (int j = 0; j < dtConditions.Rows.Count; j++)
                        {
                            // In each case the inner break only leaves the switch; the check after
                            // the switch ends the loop once blnAnyFlag is set. evaluate_on is
                            // compared exactly here, e.g. "From Email", while the match-all branch
                            // upper-cases it first.
                            switch (dtConditions.Rows[j]["evaluate_on"].ToString())
                            {
                                case "From Email":
                                    if (checkCondition(Convert.ToString(dtTicket.Rows[0]["Email_From"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                    {
                                        blnAnyFlag = true;
                                        break;
                                    }
                                    break;
                                case "To Email":
                                    if (checkCondition(Convert.ToString(dtTicket.Rows[0]["Email_To"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                    {
                                        blnAnyFlag = true;
                                        break;
                                    }
                                    break;
                                case "CC Email":
                                    if (checkCondition(Convert.ToString(dtTicket.Rows[0]["Email_Cc"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                    {
                                        blnAnyFlag = true;
                                        break;
                                    }
                                    break;
                                case "Subject":
                                    if (checkCondition(Convert.ToString(dtTicket.Rows[0]["Email_Subject"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                    {
                                        blnAnyFlag = true;
                                        break;
                                    }
                                    break;
                                case "Priority":
                                    if (checkCondition(Convert.ToString(dtTicket.Rows[0]["Email_Priority"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString()))
                                    {
                                        blnAnyFlag = true;
                                        break;
                                    }
                                    break;
                            }
                            if (blnAnyFlag) break;
                        }
                    }
                    //If any/all condition matches then perform rule otherwise skip and goto next rule.
                    else if (StringToBool(dt.Rows[i]["match_all_condition"].ToString()) == "1")
                    {
                        // blnAllFlag holds the latest condition's result, and the loop stops at
                        // the first false, so the rule fires only when all conditions passed. A
                        // rule with no conditions never fires. An unlisted evaluate_on value
                        // leaves the previous result in place.
                        for (int j = 0; j < dtConditions.Rows.Count; j++)
                        {
                            switch (dtConditions.Rows[j]["evaluate_on"].ToString().ToUpper())
                            {
                                case "FROM EMAIL":
                                    blnAllFlag = checkCondition(Convert.ToString(dtTicket.Rows[0]["Email_From"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString());
                                    break;
                                case "TO EMAIL":
                                    blnAllFlag = checkCondition(Convert.ToString(dtTicket.Rows[0]["Email_To"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString());
                                    break;
                                case "CC EMAIL":
                                    blnAllFlag = checkCondition(Convert.ToString(dtTicket.Rows[0]["Email_Cc"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString());
                                    break;
                                case "SUBJECT":
                                    blnAllFlag = checkCondition(Convert.ToString(dtTicket.Rows[0]["Email_Subject"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString());
                                    break;
                                case "PRIORITY":
                                    blnAllFlag = checkCondition(Convert.ToString(dtTicket.Rows[0]["Email_Priority"]), dtConditions.Rows[j]["operator"].ToString(), dtConditions.Rows[j]["evaluate_value"].ToString());
                                    break;
                            }
                            if (!blnAllFlag) break;
                        }
                    }
                    // A rule flagged both match-any and match-all is handled as match-any, since
                    // that branch is tested first.
                    if (blnAnyFlag | blnAllFlag)
                    {
                        PerformRuleAction(TicketId, rule_id);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the ticket value with the rule value case-sensitively using "IS", "IS NOT",
        /// "CONTAINS" or "DOES NOT CONTAIN"; the operator itself may be in any case. An empty value
        /// on either side returns false for every operator, even "IS NOT", and an unknown operator
        /// also returns false. CONTAINS "printer" on "Printer down" is false.
        /// </summary>
        public bool checkCondition(string EvaluateOn, string Operator, string EvaluateValue)
        {
            bool returnValue = false;

            if (string.IsNullOrEmpty(EvaluateOn) || string.IsNullOrEmpty(EvaluateValue))
            {
                returnValue = false;
            }
            else if (Operator.ToUpper() == "IS")
            {
                if (EvaluateOn == EvaluateValue)
                {
                    returnValue = true;
                }
            }
            else if (Operator.ToUpper() == "IS NOT")
            {
                if (EvaluateOn != EvaluateValue)
                {
                    returnValue = true;
                }
            }
            else if (Operator.ToUpper() == "CONTAINS")
            {
                if (EvaluateOn.Contains(EvaluateValue))
                {
                    returnValue = true;
                }
            }
            else if (Operator.ToUpper() == "DOES NOT CONTAIN")
            {
                if (!EvaluateOn.Contains(EvaluateValue))
                {
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Runs sp_PerformRulesAction once for each action row of the rule, in the order the rows
        /// come back, passing the action name, ticket id and action value.
        /// </summary>
        protected void PerformRuleAction(string TicketId, string RuleId)
        {
            DataTable dt_Actions = GetData("select * from rule_actions WITH(NOLOCK) where rule_id='" + RuleId + "'");

            if (dt_Actions.Rows.Count > 0)
            {
                for (int i = 0; i < dt_Actions.Rows.Count; i++)
                {
                    ExecuteCommand("EXEC sp_PerformRulesAction '" + EscapeSql(Convert.ToString(dt_Actions.Rows[i]["action_name"])) + "','" + EscapeSql(TicketId) + "','" + EscapeSql(Convert.ToString(dt_Actions.Rows[i]["action_value"])) + "'");
                }
            }
        }

        public bool IsGenerateTicket(Email mailEmailMessage, string DoNotIfFrom)
        {
            try
            {
                DoNotIfFrom = DoNotIfFrom.ToLower();

                if (DoNotIfFrom.Contains(mailEmailMessage.FromAddress.ToLower()))
                {
                    return false;
                }

                string[] arrEmail = GETccBcc(mailEmailMessage, "CC").Split(',');

                foreach (string email in arrEmail)
                {
                    string CCemail = email.ToLower();

                    if (!string.IsNullOrEmpty(CCemail) && DoNotIfFrom.Contains(CCemail))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {

                traceWithTime("Invalid Email " + mailEmailMessage.FromAddress, "Error");
                return false;
            }
        }

        public bool IsGenerateTicket_Domain(Email mailEmailMessage, string DoNotIfFrom_Domain)
        {
            try
            {
                DoNotIfFrom_Domain = DoNotIfFrom_Domain.ToLower();

                if (DoNotIfFrom_Domain.Contains(mailEmailMessage.FromAddress.ToLower().Split('@')[1]))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {

                traceWithTime("Invalid Email " + mailEmailMessage.FromAddress + " for domain", "Error");
                return false;
            }
        }

        #region "For Auto responder"
        /// <summary>
        /// Builds a Message-ID of the form "&lt;guid@host&gt;", using servername as the host or the
        /// built-in host name when servername is empty.
        /// </summary>
        public string GenerateGuid(string servername = "")
        {
            return string.Format("<{0}@{1}>", (Guid.NewGuid()).ToString(), string.IsNullOrEmpty(servername) ? "mail.helpdesk.example" : servername);
        }

        /// <summary>
        /// Replaces each character listed by Path.GetInvalidFileNameChars with '_': "a:b?c" gives
        /// "a_b_c".
        /// </summary>
        public string RemoveInvalidChars(string filename)
        {
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// Returns a GUID's 32 hex digits without hyphens, used as the XML file name and the
        /// xml_file_name value.
        /// </summary>
        public string GenerateFilename()
        {
            return (Guid.NewGuid().ToString()).Replace("-", "");
        }



        #endregion

        #endregion
    }
