/*
 * Page that runs an access check during Init, before Load, and sends users lacking the open right
 * elsewhere.
 */
using System;
using System.IO;

public partial class TMS_Log : MyDataPage
{
    protected void Page_Init(object sender, EventArgs e)
    {
        // The right is looked up by this page's file name alone, without its folder path.
        if (!FunctionClassObj.ActionRights("User_Right", Path.GetFileName(Request.Url.AbsolutePath), "form_Open"))
        {
            Response.Redirect("~/unauthorize.aspx");
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {

    }
}
