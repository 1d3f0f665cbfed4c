/*
 * Web page that deletes ticket action log rows up to a chosen date, keeping at least the last
 * seven days. On first load it checks the session user's rights for the page. The button handler
 * validates the inputs, compares the date with a cutoff seven days before today, runs one delete
 * statement and reports the row count through the master page.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.IO;

public class DeleteLogs : MyDataPage, System.Web.SessionState.IRequiresSessionState
{
    protected DropDownList ddlSelectLog;
    protected TextBox txtfromdate;
    protected Button btnSearch;
    protected TextBox txtUerId;
    protected Label lblmode;
    protected Label lblAddRight;
    protected Label lblDelRight;
    protected Label lblEditRight;
    protected Label lblExportToExcel;

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    protected global::ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    public new MasterPage Master
    {
        get
        {
            return ((MasterPage)(base.Master));
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // Runs only on first load, passing the page file name, that name without extension and
            // the session user id, with the right labels by reference.
            IsAuthenticatedUser(Path.GetFileName(System.Web.HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(System.Web.HttpContext.Current.Request.Url.AbsolutePath),
                                          Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);
        }
    }
    protected void btnSearch_Click(object sender, EventArgs e)
    {
        try
        {
            // A selected value of "0" counts as no choice and stops the handler before any date
            // work.
            if (ddlSelectLog.SelectedValue == "0")
            {
                Master.ErrorMessage("Kindly Select Log Type.");
                return;
            }
            if (string.IsNullOrEmpty(txtfromdate.Text))
            {
                Master.ErrorMessage("Kindly Select From Date.");
                txtfromdate.Focus();
                return;
            }

            // Builds today's date by formatting and splitting it; if no slash appears, the parts
            // are split on hyphens instead.
            string DATE = DateTime.Now.ToString("dd/MM/yyyy");
            string[] DateArray1 = DATE.Split('/');
            if (DateArray1.Length == 1)
            {
                DateArray1 = DATE.Split('-');
            }
            DateTime myDate1 = new DateTime(Convert.ToInt32(DateArray1[2]), Convert.ToInt32(DateArray1[1]), Convert.ToInt32(DateArray1[0]));
            myDate1 = myDate1.AddDays(-7);

            // The entered text is read as day/month/year; malformed text throws and is reported by
            // the catch below.
            string[] DateArray = txtfromdate.Text.Split('/');
            DateTime myDate = new DateTime(Convert.ToInt32(DateArray[2]), Convert.ToInt32(DateArray[1]), Convert.ToInt32(DateArray[0]));

            // Rejects dates after the cutoff: with today 15/03, the cutoff is 08/03, so 10/03 is
            // refused and 08/03 is accepted.
            if (myDate > myDate1)
            {
                Master.ErrorMessage("Date should be greater than 7 Days from Today");
                return;
            }

            // Style 103 parses the string as dd/mm/yyyy; the trailing select returns the number of
            // deleted rows as the scalar result.
            string STRSQL = "delete a from Ticket_action_log a with(index(IDX_Log_Date)) where convert(date,Log_Date) <= convert(date,'" + myDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "',103); select @@rowcount";
            string rowcount = FunctionClassObj.ExecuteScalarString(STRSQL);
            Master.SuccessMessage(rowcount + " Rows affected");

        }
        catch (Exception ex)
        {
            Master.ErrorMessage(ex.Message);
        }
    }
}
