/*
 * Renders and saves the single company settings record in the Company_Setup table. On the first
 * request, Page_Load checks the user's rights, fills the email-server list and calls FetchData.
 * FetchData loads the newest row into the controls and stores its id in ViewState["CompanyId"], or
 * stores "0" when the table is empty. On save, the logo is validated first, then the required
 * fields are checked. The code inserts a row or updates the row whose id is in ViewState, then
 * saves any uploaded logo or reloads the form.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

/// <summary>
/// The three labels are handed by reference to IsAuthenticatedUser, which can write the user's add,
/// edit and delete rights into them.
/// </summary>
public class Companysetup_Old : MyDataPage, System.Web.SessionState.IRequiresSessionState
{
    protected TextBox txtcompnayname;
    protected TextBox txtcompanyemail;
    protected TextBox txtphoneno;
    protected TextBox txtwebsite;
    protected TextBox txtaddress;
    protected TextBox txtsmsapi;
    protected DropDownList ddldefaultemailserver;
    protected TextBox txtpaging;
    protected TextBox txtassignmaillimit;
    protected TextBox txtAssignGap;
    protected CheckBox chkisqueuewiseticketprefix;
    protected TextBox txtprefix;
    protected TextBox AccessToken;
    protected System.Web.UI.WebControls.Image imgLogo;
    protected FileUpload FileUpload1;
    protected TextBox txtDontGenerate;
    protected TextBox txtDisableAutoReply;
    protected LinkButton lnksave;
    protected Label lblAddRight;
    protected Label lblDelRight;
    protected Label lblEditRight;

    /// <summary>
    /// Casts the request's profile to the generated DefaultProfile type, so a profile of another
    /// type throws InvalidCastException.
    /// </summary>
    protected DefaultProfile Profile
    {
        get
        {
            return (DefaultProfile)this.Context.Profile;
        }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)this.Context.ApplicationInstance;
        }
    }
    public new MasterPage Master
    {
        get
        {
            return (MasterPage)base.Master;
        }
    }

    /// <summary>
    /// Runs only on the first GET, so postbacks keep whatever the user typed in the controls.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {           
            // Passes the page's file name with and without its extension, plus the session user
            // id, so the rights check can identify this page.
            IsAuthenticatedUser(System.IO.Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), System.IO.Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight);
            // This binding is repeated inside FetchData, which rebinds the list before selecting
            // the stored server.
            FunctionClassObj.BindDropDown(ref ddldefaultemailserver, "select EmailAccount_Id,Email_ID from EmailAccount_master order by Email_ID");
            FetchData();
        }
        
    }
    /// <summary>
    /// Every exception raised in this handler, including conversion failures, reaches the catch and
    /// is shown through Master.ErrorMessage instead of failing the page.
    /// </summary>
    protected void lnksave_Click(object sender, EventArgs e)
    {
        try
        {

            string strquery = string.Empty;
            // The logo is checked before any field, so an oversized or non-PNG upload stops the
            // save before anything is written to the database.
            if (isValiduploadfile())
            {
                if (string.IsNullOrEmpty(txtcompnayname.Text))
                {
                    Master.ErrorMessage("Company Name Required !");
                    return;
                }
                if (string.IsNullOrEmpty(txtcompanyemail.Text))
                {
                    Master.ErrorMessage("Company Email Required !");
                    return;
                }
                if (string.IsNullOrEmpty(txtpaging.Text))
                {
                    Master.ErrorMessage("Page Size Required !");
                    return ;
                }
                if (string.IsNullOrEmpty(txtassignmaillimit.Text))
                {
                    Master.ErrorMessage("Mail Assign Limit Required !");
                    return ;
                }
                if (string.IsNullOrEmpty(txtAssignGap.Text))
                {
                    Master.ErrorMessage("Assign Time Gap Required !");
                    return ;
                }

                // FetchData sets this value. "0" means no row existed when the page loaded, so an
                // insert follows; any other value is the Company_Id to update. If FetchData failed
                // before setting it, ToString throws and the catch reports the error.
                if (ViewState["CompanyId"].ToString() == "0")
                {
                    // Each text value is wrapped in single quotes with embedded quotes doubled, so
                    // O'Brien is written as O''Brien. The checkbox bool is concatenated as True or
                    // False. AssignTimeGap is written unquoted after Convert.ToInt32, so an entry
                    // such as "abc" throws FormatException before the command runs.
                    strquery = "Insert into Company_Setup (Company_Name,Company_Email,PhoneNo,Website,Address,DefaultEmailServer,Paging,SMS_Api,agent_Maillimit,Created_Date,Created_By,ticket_prefix,isqueuewiseprefix,AssignTimeGap,AutoReplyDisable,DontGenerateTicket,Access_Token) values('" + txtcompnayname.Text.Trim().Replace("'", "''") + "','" + txtcompanyemail.Text.Trim().Replace("'", "''") + "','" + txtphoneno.Text.Trim().Replace("'", "''") + "','" + txtwebsite.Text.Trim().Replace("'", "''") + "','" + txtaddress.Text.Trim().Replace("'", "''") + "','" + FunctionClassObj.StringToInt(ddldefaultemailserver.SelectedValue) + "','" + txtpaging.Text.Trim().Replace("'", "''") + "','" + txtsmsapi.Text.Trim().Replace("'", "''") + "','" + FunctionClassObj.StringToInt(txtassignmaillimit.Text.Replace("'", "")) + "',getdate(),'" + Session["id"].ToString() + "','" + txtprefix.Text.Trim().Replace("'", "''") + "','" + chkisqueuewiseticketprefix.Checked + "'," + Convert.ToInt32(txtAssignGap.Text.Trim().Replace("'", "''")) + ",'" + txtDisableAutoReply.Text.Trim().Replace("'", "''") + "','" + txtDontGenerate.Text.Trim().Replace("'", "''") + "','" + AccessToken.Text.Trim().Replace("'", "''") + "')";
                    FunctionClassObj.ExecuteCommand(strquery);
                    Master.SuccessMessage("Record Inseted Sucessfully.");
                }
                else
                {
                    // Updates only the row identified by ViewState["CompanyId"], setting
                    // Modified_Date to the server's getdate() and Modified_By from the session's
                    // user_id.
                    strquery = "UPDATE Company_Setup Set Company_Name = '" + txtcompnayname.Text.Trim().Replace("'", "") + "',Company_Email = '" + txtcompanyemail.Text.Trim().Replace("'", "") + "',PhoneNo='" + txtphoneno.Text.Trim().Replace("'", "") + "',Website='" + txtwebsite.Text.Trim().Replace("'", "") + "',Address='" + txtaddress.Text.Trim().Replace("'", "") + "',DefaultEmailServer='" + FunctionClassObj.StringToInt(ddldefaultemailserver.SelectedValue) + "',Paging='" + txtpaging.Text.Trim().Replace("'", "") + "',agent_Maillimit='" + txtassignmaillimit.Text.Replace("'", "") + "',SMS_Api='" + txtsmsapi.Text.Trim().Replace("'", "") + "',Modified_Date=getdate(),isqueuewiseprefix='" + chkisqueuewiseticketprefix.Checked + "',ticket_prefix='" + txtprefix.Text.Trim().Replace("'", "''") + "',Modified_By='" + Convert.ToInt32(Session["user_id"].ToString()) + "',AssignTimeGap=" + Convert.ToInt32(txtAssignGap.Text.Trim().Replace("'", "''")) + ", AutoReplyDisable='" + txtDisableAutoReply.Text.Trim().Replace("'", "''") + "',DontGenerateTicket='" + txtDontGenerate.Text.Trim().Replace("'", "''") + "',Access_Token='" + AccessToken.Text.Trim().Replace("'", "''") + "'  WHERE Company_Id = " + ViewState["CompanyId"];
                    FunctionClassObj.ExecuteCommand(strquery);
                    Master.SuccessMessage("Record Updated Sucessfully.");
                }
                string ImagePath;
                // The logo is written only after the database write succeeds. When no file was
                // posted, FetchData reloads the controls from the stored row instead.
                if (FileUpload1.HasFile)
                {
                    ImagePath = "~\\Images\\logo.png";

                    if (System.IO.File.Exists(ImagePath))
                    {
                        System.IO.File.Delete(ImagePath);
                    }
                    // SaveAs maps the virtual path to the site's Images folder and writes the file
                    // as logo.png, whatever name it was uploaded with.
                    FileUpload1.SaveAs(Server.MapPath(ImagePath));

                }
                else
                {
                    FetchData();
                }
            }
        }
        catch (Exception ex)
        {
            Master.ErrorMessage(ex.Message);
        }
    }
    /// <summary>
    /// Returns true when no file is posted, because the logo is optional. An upload passes only if
    /// its declared content type is image/png and neither side exceeds 125 pixels. For example,
    /// 125x125 is accepted and 130x100 is rejected.
    /// </summary>
    public bool isValiduploadfile()
    {
        try
        {
            if (FileUpload1.HasFile)
            {
                if (FileUpload1.PostedFile.ContentType == "image/png")
                {                    
                    // FromStream throws on bytes that are not a readable image. The catch below
                    // turns that into an error message and a false result.
                    System.Drawing.Image img = System.Drawing.Image.FromStream(FileUpload1.PostedFile.InputStream);
                    if (img.Height > 125 || img.Width > 125 )
                    {
                        Master.ErrorMessage("Maximum size height and width of the uploaded logo must be : x = 125,y = 125 ");
                        return false;
                    }
                    
                }
                else
                {
                    Master.ErrorMessage("Only png files are allowed for Company Logo.");
                    return false;
                }
            }
            return true;
        }
        catch(Exception ex)
        {
            Master.ErrorMessage(ex.Message);
            return false;
        }
        
    }

    /// <summary>
    /// Loads the row with the highest company_id. Binding always happens, so the email-server list
    /// is filled in both branches.
    /// </summary>
    protected void FetchData()
    {
        try
        {
            string strquery = "SELECT  Top 1 * FROM Company_Setup order by company_id desc";
            DataTable dt = FunctionClassObj.GetData(strquery);
            if (dt.Rows.Count > 0)
            {
                ViewState["CompanyId"] = dt.Rows[0]["Company_Id"].ToString();
                txtcompnayname.Text = dt.Rows[0]["Company_Name"].ToString();
                txtcompanyemail.Text = dt.Rows[0]["Company_Email"].ToString();
                // The list is rebound right before SelectDropDown, so the stored
                // DefaultEmailServer id is looked up in a freshly loaded list.
                FunctionClassObj.BindDropDown(ref ddldefaultemailserver, "select EmailAccount_Id,Email_ID from EmailAccount_master order by Email_ID");
                FunctionClassObj.SelectDropDown(ref ddldefaultemailserver, dt.Rows[0]["DefaultEmailServer"].ToString());
                txtphoneno.Text = dt.Rows[0]["PhoneNo"].ToString();
                txtwebsite.Text = dt.Rows[0]["Website"].ToString();
                txtaddress.Text = dt.Rows[0]["Address"].ToString();
                txtpaging.Text = dt.Rows[0]["Paging"].ToString();
                txtassignmaillimit.Text = dt.Rows[0]["agent_Maillimit"].ToString();
                txtprefix.Text = dt.Rows[0]["ticket_prefix"].ToString();
                txtAssignGap.Text = dt.Rows[0]["AssignTimeGap"].ToString();
                AccessToken.Text = dt.Rows[0]["Access_Token"].ToString();
                chkisqueuewiseticketprefix.Checked = FunctionClassObj.StringToBool(dt.Rows[0]["isqueuewiseprefix"].ToString());
                // Convert.ToString turns a database NULL into an empty string, leaving the box
                // blank.
                txtDisableAutoReply.Text = Convert.ToString(dt.Rows[0]["autoreplydisable"]);
                txtDontGenerate.Text = Convert.ToString(dt.Rows[0]["DontGenerateTicket"]);
            }
            else
            {
                FunctionClassObj.BindDropDown(ref ddldefaultemailserver, "select EmailAccount_Id,Email_ID from EmailAccount_master order by Email_ID");
                // Marks the form as new, so the next save takes the insert branch.
                ViewState["CompanyId"] = "0";
            }

        }
        catch (Exception ex)
        {
            // Load errors are shown to the user, and ViewState["CompanyId"] may stay unset.
            Master.ErrorMessage(ex.Message);
        }
    }
}
