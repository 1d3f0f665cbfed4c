using System;
public class JunkTicket : MyDataPage, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }
    
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    
    public new MasterPage Master
    {
        get
        {
            return ((MasterPage)(base.Master));
        }
    }

    protected void Page_Init(object sender, EventArgs e)
    {
        // The access check runs in Page_Init, so a user without the form_Open right is redirected
        // before Page_Load or any control event handler runs.
        if (FunctionClassObj.ActionRights("User_Right", System.IO.Path.GetFileName(Request.Url.AbsolutePath), "form_Open") == false)
        {
            Response.Redirect("~/unauthorize.aspx");
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {

    }

}
