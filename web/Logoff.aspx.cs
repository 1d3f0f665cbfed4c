/*
 * Logs a user out. When the session holds a user id, it records a logout row with the client IP
 * and clears that user's login flag. It then ends forms authentication and the session, and the
 * finally block repeats this and redirects to the login page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.Linq;
using System.Security.Cryptography;

public partial class Logoff : MyDataPage, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    private FunciotnClass fobj = new FunciotnClass();
    new protected System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    new protected ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // Convert.ToString turns a missing session entry into an empty string, so the check below
        // skips the database work.
        string userid = Convert.ToString(Session["user_id"]);
        try
        {
            if (string.IsNullOrEmpty(userid) == false)
            {
                // Doubling single quotes keeps a value such as O'Neil inside the SQL literal as
                // O''Neil.
                string safeUserId = userid.Replace("'", "''");
                string safeIpAddress = (IP_Address() ?? string.Empty).Replace("'", "''");
                // One batch both logs the logout, with the user as ActionBy, and resets Is_login.
                fobj.ExecuteCommand("Insert into userlogin_log(user_id,Logout,Ip_address,ActionBy)values('" + safeUserId + "',GETDATE(),'" + safeIpAddress
                    + "','" + safeUserId + "');update user_master set Is_login=0 where user_id='" + safeUserId + "';");

                System.Web.Security.FormsAuthentication.SignOut();

                Session.Abandon();
                Session.RemoveAll();
            }
        }
        catch
        {
        }
        finally
        {
            // Runs when there is no user id or when the command throws, so sign-out and the
            // redirect happen on every path.
            System.Web.Security.FormsAuthentication.SignOut();
            Session.Abandon();
            Session.RemoveAll();
            Response.Redirect("~/Login.aspx");
        }
    }
}
