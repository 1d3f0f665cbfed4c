/*
 * Master layout for signed-in pages. On each load it sends visitors with no user_id in session to
 * the login page and hides the alert box. On first load it fills the hidden page name, the page
 * title, the user name and the profile picture from the URL and session. Content pages call
 * SuccessMessage or ErrorMessage to show a styled alert, and registerpostback to make a control
 * inside an update panel post the whole page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.OleDb;
using System.Data;
using System.IO;

public partial class MasterPage : System.Web.UI.MasterPage
{
    MyDataPage mydatapage = new MyDataPage();
    FunciotnClass funobj = new FunciotnClass();
    DataTable dt = new DataTable();
    DataTable dtmainmenu = new DataTable();
    DataTable dtsubmenu = new DataTable();
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            FunciotnClass funobj = new FunciotnClass();
            this.Page.Header.Title = "Title";
            if (Session["user_id"] == null)
            {
                funobj.GenerateTextLog("user id is :- " + Convert.ToString(Session["user_id"]), "Application");
                Response.Redirect("~/Login.aspx");
            }
            // The alert is hidden on every request, so a message shows only when a message method
            // runs after this load, such as in a postback event handler.
            alert.Style.Add("display", "none");
          
            if (!IsPostBack)
            {
                
                // For /admin/Users.aspx this gives "Users.aspx" here and the title "Users" below.
                pageurl.Value = Path.GetFileName(Request.Url.AbsolutePath);
                this.Page.Title = Path.GetFileNameWithoutExtension(Request.Url.AbsolutePath);

                loginusername.InnerText =Convert.ToString(Session["user_name"]);

               if (!String.IsNullOrEmpty( Convert.ToString( HttpContext.Current.Session["userImage"])))
                {
                   userImage.Src = "~/UserProfile/" + Convert.ToString(HttpContext.Current.Session["userImage"]);
                }
             }
        }
        catch (Exception)
        {
        }
        
    }
    
 
    
    public void SuccessMessage(string message)
    {
        alert.Style.Add("display", "block");
        alert.Attributes.Add("class", "alert alert-success alert-dismissable");
        msg.InnerHtml = "<strong><span class='glyphicon glyphicon-ok' style='margin-right:10px'></strong>" + message;
    }
    
    public void ErrorMessage(string error)
    {
        
        alert.Style.Add("display", "block");
        alert.Attributes.Add("class", "alert alert-danger alert-dismissable");
        msg.InnerHtml = "<strong><span class='glyphicon glyphicon-ban-circle' style='margin-right:10px'></strong> " + error;
    }

    public void registerpostback(Control control)
    {
        // A control registered here triggers a full postback instead of an asynchronous one.
        ScriptManager1.RegisterPostBackControl(control);
    }
}
