/*
 * Lets the signed-in user change their password: the save handler checks the three text boxes,
 * then runs one SQL batch that updates the stored encrypted password only if the old one matches,
 * and redirects on success.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Changepassword : MyDataPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
    protected void lnksave_Click(object sender, EventArgs e)
    {

        // Every box is trimmed before it is checked and before it is used in SQL, so leading or
        // trailing spaces never count as part of a password.
        if (txtoldpassword.Text.Trim() == "")
        {
            Master.ErrorMessage("Old password is Required.");
            return;
        }
        if (txtnewpassword.Text.Trim() == "")
        {
            Master.ErrorMessage("New password is Required.");
            return;

        }
        if (txtconfirmnewpassword.Text.Trim() == "")
        {
            Master.ErrorMessage("Confirm password is Required.");
            return;
        }
        if (txtnewpassword.Text.Trim() != txtconfirmnewpassword.Text.Trim())
        {
            Master.ErrorMessage("password and confirm password should be same");
            return;
        }

            // A missing session value converts to 0, which matches no user, so the batch returns
            // 0.
            int UserID = Convert.ToInt32(Session["user_id"]);
            // The decrypted password is compared with a case-sensitive collation, so "Abc" does
            // not match "abc", and doubling single quotes keeps a typed quote inside the string
            // literal.
            string sql = " if exists(select 1 from user_master WHERE user_id = '" + UserID + "' AND CONVERT(varchar(100), DECRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER',password)) COLLATE SQL_Latin1_General_CP1_CS_AS ='" + txtoldpassword.Text.Trim().Replace("'", "''") + "' and active=1)"
                            + " begin "
                            + " UPDATE user_Master SET   password  = ENCRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER','" + txtnewpassword.Text.Trim().Replace("'", "''") + "')"
                            + "WHERE user_id = '" + UserID + "' AND CONVERT(varchar(100), DECRYPTBYPASSPHRASE('PASSPHRASE_PLACEHOLDER',password)) COLLATE SQL_Latin1_General_CP1_CS_AS ='" + txtoldpassword.Text.Trim().Replace("'", "''") + "' and active=1 "
                            + " select 1 end else select 0 ";
            
           // The batch returns 1 only when an active row with this user id and old password exists
           // and was updated; otherwise it returns 0.
           int ret = FunctionClassObj.ExecuteScalar(sql);
           if (ret == 1)
           {
               Master.SuccessMessage("Password changed succesfully!");
               Response.Redirect("~/Logoff.aspx");
           }
           else
           {
               Master.ErrorMessage("Please recheck old password or login with a valid user name");
           }
    }
}
