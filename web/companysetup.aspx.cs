/*
 * Loads and saves one company settings row in the Company_Setup table. On the first request,
 * Page_Load checks the user's rights, fills the email server list and calls FetchData. FetchData
 * copies the row with the highest company_id into the controls and keeps its id in
 * ViewState["CompanyId"], or "0" when the table is empty. lnksave_Click uses that value: it checks
 * the optional logo and the required fields, then runs an INSERT for "0" or an UPDATE for that id,
 * and finally saves the logo or reloads the form. Failures are shown through Master.ErrorMessage
 * instead of being thrown.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using WebControls = System.Web.UI.WebControls;

public class Companysetup : MyDataPage
{
    protected WebControls.TextBox txtcompnayname;
    protected WebControls.TextBox txtcompanyemail;
    protected WebControls.TextBox txtphoneno;
    protected WebControls.TextBox txtwebsite;
    protected WebControls.TextBox txtaddress;
    protected WebControls.TextBox txtsmsapi;
    protected WebControls.CheckBox cbAPIActive;
    protected WebControls.DropDownList ddldefaultemailserver;
    protected WebControls.TextBox txtpaging;
    protected WebControls.TextBox txtassignmaillimit;
    protected WebControls.TextBox txtAssignGap;
    protected WebControls.TextBox AccessToken;
    protected WebControls.CheckBox chkisqueuewiseticketprefix;
    protected WebControls.CheckBox IsManualAssign;
    protected WebControls.TextBox txtprefix;
    protected WebControls.TextBox Server_key;
    protected WebControls.TextBox Sender_Id;
    protected WebControls.Image imgLogo;
    protected WebControls.FileUpload FileUpload1;
    protected WebControls.LinkButton lnksave;
    protected WebControls.TextBox txtDontGenerate;
    protected WebControls.TextBox txtDisableAutoReply;
    protected WebControls.Label lblAddRight;
    protected WebControls.Label lblDelRight;
    protected WebControls.Label lblEditRight;

    /// <summary>
    /// Hides Page.Master behind a cast to the site's MasterPage type, so ErrorMessage and
    /// SuccessMessage can be called on it; the cast throws if the page runs under a master of
    /// another type.
    /// </summary>
    public new MasterPage Master => (MasterPage)Page.Master;
    
    protected void Page_Load(object sender, EventArgs e)
    {
        // On postbacks the controls keep the posted values, and running FetchData again would
        // overwrite the user's edits before lnksave_Click reads them.
        if (!IsPostBack)
        {
            // Passes the page's file name with and without its extension and the session user id;
            // the three right labels go by ref, so the check can set them.
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight);
            // Account ids become the item values and addresses the text; FetchData later selects
            // the stored DefaultEmailServer among them.
            FunctionClassObj.BindDropDown(ref ddldefaultemailserver, "select EmailAccount_Id,Email_ID from EmailAccount_master order by Email_ID");
            FetchData();
        }
    }
    
    protected void lnksave_Click(object sender, EventArgs e)
    {
        try
        {
            string command = string.Empty;
            // The logo is checked first, so a bad upload stops the save before any field check or
            // database write; isValiduploadfile has already shown its own message when it returns
            // false.
            if (isValiduploadfile())
            {
                // The checks stop at the first empty field, so only one message shows at a time;
                // whitespace-only text passes, because IsNullOrEmpty does not trim.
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
                    return;
                }
                if (string.IsNullOrEmpty(txtassignmaillimit.Text))
                {
                    Master.ErrorMessage("Mail Assign Limit Required !");
                    return;
                }
                if (string.IsNullOrEmpty(txtAssignGap.Text))
                {
                    Master.ErrorMessage("Assign Time Gap Required !");
                    return;
                }

                string logoPath = "";
                // The prefix must contain "##" exactly once: "TK##" splits into "TK" and "",
                // length 2, and is accepted; "TK" gives 1 part and "A##B##C" gives 3, so both are
                // rejected.
                if (txtprefix.Text.Split(new string[] { "##" }, StringSplitOptions.None).Length != 2)
                {
                    Master.ErrorMessage("Ticket Prefix is incorrect ");
                    return;
                }

                // "0" means that FetchData found no row when the form was loaded.
                if (ViewState["CompanyId"].ToString() == "0")
                {
                    // Single quotes in text are doubled before the text goes into SQL string
                    // literals. Check boxes are written as bool text such as 'True'. AssignTimeGap
                    // goes in unquoted after Convert.ToInt32, so text that is not a number throws
                    // FormatException, which is caught below and shown as an error.
                    command = "Insert into Company_Setup (IsAPI_Active,IsManual_Assign,Company_Name,Company_Email,PhoneNo,Website,Address,DefaultEmailServer,Paging,SMS_Api,agent_Maillimit,Created_Date,Created_By,ticket_prefix,isqueuewiseprefix,AssignTimeGap,AutoReplyDisable,DontGenerateTicket,Access_Token) " +
                                "values('" + cbAPIActive.Checked + "','" + IsManualAssign.Checked + "','" + txtcompnayname.Text.Trim().Replace("'", "''") + "','" + txtcompanyemail.Text.Trim().Replace("'", "''") +
                                "','" + txtphoneno.Text.Trim().Replace("'", "''") + "','" + txtwebsite.Text.Trim().Replace("'", "''") + "','" + txtaddress.Text.Trim().Replace("'", "''") +
                                "','" + FunctionClassObj.StringToInt(ddldefaultemailserver.SelectedValue) + "','" + txtpaging.Text.Trim().Replace("'", "''") + "','" + txtsmsapi.Text.Trim().Replace("'", "''") +
                                "','" + FunctionClassObj.StringToInt(txtassignmaillimit.Text.Replace("'", "")) + "',getdate(),'" + Session["user_id"].ToString() + "','" + txtprefix.Text.Trim().Replace("'", "''") + "','" + chkisqueuewiseticketprefix.Checked + "'," + Convert.ToInt32(txtAssignGap.Text.Trim().Replace("'", "''")) + ",'" + txtDisableAutoReply.Text.Trim().Replace("'", "''") + "','" + txtDontGenerate.Text.Trim().Replace("'", "''") + "','" + AccessToken.Text.Trim().Replace("'", "''") + "')";

                    FunctionClassObj.ExecuteCommand(command);
                    Master.SuccessMessage("Record Inseted Sucessfully.");
                }
                else
                {
                    // Here most text fields have their quotes removed, not doubled, so O'Brien is
                    // stored as OBrien; the prefix, auto reply, token, key and sender fields still
                    // double them. Modified_By is the session user id converted with
                    // Convert.ToInt32.
                    command = "UPDATE Company_Setup Set IsAPI_Active='" + cbAPIActive.Checked + "',IsManual_Assign='" + IsManualAssign.Checked +
                                "',Company_Name = '" + txtcompnayname.Text.Trim().Replace("'", "") + "',Company_Email = '" + txtcompanyemail.Text.Trim().Replace("'", "") +
                                "',PhoneNo='" + txtphoneno.Text.Trim().Replace("'", "") + "',Website='" + txtwebsite.Text.Trim().Replace("'", "") + "',Address='" + txtaddress.Text.Trim().Replace("'", "") +
                                "',DefaultEmailServer='" + FunctionClassObj.StringToInt(ddldefaultemailserver.SelectedValue) + "',Paging='" + txtpaging.Text.Trim().Replace("'", "") + "',agent_Maillimit='" + txtassignmaillimit.Text.Replace("'", "") +
                                "',SMS_Api='" + txtsmsapi.Text.Trim().Replace("'", "") + "',Modified_Date=getdate(),isqueuewiseprefix='" + chkisqueuewiseticketprefix.Checked + "',ticket_prefix='" + txtprefix.Text.Trim().Replace("'", "''") +
                                "',Modified_By='" + Convert.ToInt32(Session["user_id"].ToString()) + "',AssignTimeGap=" + Convert.ToInt32(txtAssignGap.Text.Trim().Replace("'", "''")) + ", AutoReplyDisable='" + txtDisableAutoReply.Text.Trim().Replace("'", "''") + "',DontGenerateTicket='" + txtDontGenerate.Text.Trim().Replace("'", "''") + "',Access_Token='" + AccessToken.Text.Trim().Replace("'", "''") + "',Server_key='" + Server_key.Text.Trim().Replace("'", "''") + "',Sender_Id='" + Sender_Id.Text.Trim().Replace("'", "''") + "'" +
                                "  WHERE Company_Id = " + ViewState["CompanyId"] + "";

                    FunctionClassObj.ExecuteCommand(command);
                    Master.SuccessMessage("Record Updated Sucessfully.");
                }

                // The logo is written only after the database command has run without an
                // exception.
                if (FileUpload1.HasFile)
                {
                    // Each upload goes to one fixed file, so it replaces the logo from before.
                    logoPath = "~/Images/logo.png";
                    if (File.Exists(logoPath))
                    {
                        File.Delete(logoPath);
                    }
                    // Server.MapPath turns the virtual path into a physical file path for SaveAs.
                    FileUpload1.SaveAs(Server.MapPath(logoPath));
                }
                else
                {
                    // Reloading shows the stored values; after an insert it also puts the new
                    // row's id in ViewState, so the next save updates instead of inserting.
                    FetchData();
                }
            }
        }
        catch (Exception exp)
        {
            // Covers conversion, database and file errors alike; a command that has already run
            // stays in effect.
            Master.ErrorMessage(exp.Message);
        }
    }
    
    /// <summary>
    /// Returns true when no file was posted. Returns false, with a message, when the
    /// browser-reported content type is not image/png or either side is over 125 pixels: 125x125
    /// passes, 126x100 fails.
    /// </summary>
    public bool isValiduploadfile()
    {
        try
        {
            if (FileUpload1.HasFile)
            {
                if (FileUpload1.PostedFile.ContentType == "image/png")
                {
                    // Decoding the stream makes sure the upload is a real image; data that cannot
                    // be decoded throws and ends in the catch, which returns false.
                    Image image = Image.FromStream(FileUpload1.PostedFile.InputStream);
                    if ((image.Height > 125) || (image.Width > 125))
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
        catch (Exception exp)
        {
            Master.ErrorMessage(exp.Message);
            return false;
        }
    }
    
    protected void FetchData()
    {
        try
        {
            // When there are several rows, the one with the largest company_id is shown, and its
            // id is the one the UPDATE targets.
            DataTable data = FunctionClassObj.GetData("SELECT  Top 1 * FROM Company_Setup order by company_id desc");
            if (data.Rows.Count > 0)
            {
                ViewState["CompanyId"] = data.Rows[0]["Company_Id"].ToString();
                txtcompnayname.Text = data.Rows[0]["Company_Name"].ToString();
                txtcompanyemail.Text = data.Rows[0]["Company_Email"].ToString();
                // The list is bound again before selecting, so the stored value is looked up among
                // fresh items.
                FunctionClassObj.BindDropDown(ref ddldefaultemailserver, "select EmailAccount_Id,Email_ID from EmailAccount_master order by Email_ID");
                FunctionClassObj.SelectDropDown(ref ddldefaultemailserver, data.Rows[0]["DefaultEmailServer"].ToString());
                txtphoneno.Text = data.Rows[0]["PhoneNo"].ToString();
                txtwebsite.Text = data.Rows[0]["Website"].ToString();
                txtaddress.Text = data.Rows[0]["Address"].ToString();
                txtpaging.Text = data.Rows[0]["Paging"].ToString();
                txtassignmaillimit.Text = data.Rows[0]["agent_Maillimit"].ToString();
                txtprefix.Text = data.Rows[0]["ticket_prefix"].ToString();
                txtAssignGap.Text = data.Rows[0]["AssignTimeGap"].ToString();
                AccessToken.Text = data.Rows[0]["Access_Token"].ToString();
                // Bit columns are read as text and turned into bool by StringToBool.
                chkisqueuewiseticketprefix.Checked = FunctionClassObj.StringToBool(data.Rows[0]["isqueuewiseprefix"].ToString());
                IsManualAssign.Checked = FunctionClassObj.StringToBool(data.Rows[0]["IsManual_Assign"].ToString());
                // Convert.ToString turns a DBNull column into an empty string instead of throwing.
                txtDisableAutoReply.Text = Convert.ToString(data.Rows[0]["autoreplydisable"]);
                txtDontGenerate.Text = Convert.ToString(data.Rows[0]["DontGenerateTicket"]);
                txtsmsapi.Text = Convert.ToString(data.Rows[0]["SMS_Api"]);
                Server_key.Text = Convert.ToString(data.Rows[0]["Server_key"]);
                Sender_Id.Text = Convert.ToString(data.Rows[0]["Sender_Id"]);
                cbAPIActive.Checked = FunctionClassObj.StringToBool(Convert.ToString(data.Rows[0]["IsAPI_Active"]));
            }
            else
            {
                FunctionClassObj.BindDropDown(ref ddldefaultemailserver, "select EmailAccount_Id,Email_ID from EmailAccount_master order by Email_ID");
                // Puts the save into insert mode.
                ViewState["CompanyId"] = "0";
            }
        }
        catch (Exception exp)
        {
            // If the read fails before ViewState["CompanyId"] is set, calling ToString on it in
            // lnksave_Click throws, and that handler shows the exception's message.
            Master.ErrorMessage(exp.Message);
        }
    }
}
