/*
 * Answers two client questions: what the session user may do on a given page, and what access
 * token is stored in company settings. IsAuthenticated maps the page URL to a Form_Id through
 * Menu_Master, then reads that user's row in Rights_Master. User "1" skips the rights lookup and
 * gets every flag. JSON is concatenated by hand, and Status false means the page must not open.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Data;
using System.Data.SqlClient;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class WS_IsAuthenticatedUser : System.Web.Services.WebService
{
    /// <summary>
    /// Throws or redirects only as far as CheckSession does; it runs before either web method.
    /// </summary>
    public WS_IsAuthenticatedUser()
    {
      FunctionClassObj.CheckSession();
    }

    FunciotnClass FunctionClassObj = new FunciotnClass();
    MyDataPage mydata = new MyDataPage();
    DataSet dataset = new DataSet();
    string Response = String.Empty;
   

    [WebMethod(EnableSession = true)]
    public string IsAuthenticated(string Url)
    {
        try
        {
            bool add = false, edit = false, del = false, export = false;
           
            // The URL is quote-escaped and matched exactly against Form_Url, so query strings or
            // case differences produce no match.
            int FORM_ID = FunctionClassObj.ExecuteScalar("SELECT Form_Id FROM Menu_Master WHERE Form_Url = '" + Url.Replace("'", "''") + "'");
            // Convert.ToString turns a missing session value into an empty string instead of
            // throwing, so a missing user falls through to the rights lookup.
            if (Convert.ToString(HttpContext.Current.Session["user_id"]) == "1")
            {
                add = true; edit = true; del = true; export = true;

                // Response still holds its initial empty string on this path, so Message is "".
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"add\":" + add.ToString().ToLower() + ",\"edit\":" + edit.ToString().ToLower() + ",\"del\":" + del.ToString().ToLower() + ",\"export\":" + export.ToString().ToLower() + " }";
            }
            else
            {
                DataTable DataTable = FunctionClassObj.GetData("SELECT Form_Open,Form_Insert,Form_Update,Form_Delete,exportto_excel FROM Rights_Master WHERE Form_Id = " + FORM_ID + " AND User_Id = '" + HttpContext.Current.Session["user_id"] + "'");
                // No rights row for this form and user means no access: Status false and all four
                // flags false.
                if (DataTable.Rows.Count > 0)
                {
                    // A bit column converts to "True" or "False". A NULL flag becomes an empty
                    // string, which Convert.ToBoolean rejects with an exception, so the catch
                    // answers Status false with 404.
                    if (DataTable.Rows[0]["Form_Open"].ToString() == "False")
                    {
                        return "{\"Status\":false , \"Message\":\"" + Response + "\" ,\"add\":" + add.ToString().ToLower() + ",\"edit\":" + edit.ToString().ToLower() + ",\"del\":" + del.ToString().ToLower() + ",\"export\":" + export.ToString().ToLower() + " }"; 
                    }
                    else
                    {
                        add = Convert.ToBoolean(DataTable.Rows[0]["Form_Insert"].ToString());
                        edit = Convert.ToBoolean(DataTable.Rows[0]["Form_Update"].ToString());
                        del = Convert.ToBoolean(DataTable.Rows[0]["Form_Delete"].ToString());
                        export = Convert.ToBoolean(DataTable.Rows[0]["exportto_excel"].ToString());
                    }
                }
                else
                {
                    return "{\"Status\":false , \"Message\":\"" + Response + "\" ,\"add\":" + add.ToString().ToLower() + ",\"edit\":" + edit.ToString().ToLower() + ",\"del\":" + del.ToString().ToLower() + ",\"export\":" + export.ToString().ToLower() + " }"; 
                }
                return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"add\":" + add.ToString().ToLower() + ",\"edit\":" + edit.ToString().ToLower() + ",\"del\":" + del.ToString().ToLower() + ",\"export\":" + export.ToString().ToLower() + " }";

            }
        }
        catch (Exception ex)
        {
            Response = "404";
            // Unlike the other services, this error envelope carries Status false.
            return "{\"Status\":false , \"Message\":\"" + Response + "\" ,\"Error\":\"" + FunctionClassObj.Error_Message(ex) + "\"}";
        }
    }

    [WebMethod(EnableSession = true)]
    public string AcessToken()
    {
        try
        {
            // ISNULL turns a NULL token into an empty string. With several company_Setup rows, TOP
            // 1 without ORDER BY leaves the choice of row to SQL Server.
            string _Token = FunctionClassObj.ExecuteScalarString("select top 1 ISNULL(Access_Token,'')Access_Token from company_Setup");
            Response = "101";
            // The token is inserted into the JSON without escaping, so a quote or backslash in it
            // would break the envelope.
            return "{\"Status\":true , \"Message\":\"" + Response + "\", \"Token\":\"" + _Token + "\" }";
            
        }
        catch (Exception ex)
        {
            Response = "404";
            return "{\"Status\":true , \"Message\":\"" + Response + "\" ,\"Error\":\"" + ex.Message + "\"}";
        }

    }
}
