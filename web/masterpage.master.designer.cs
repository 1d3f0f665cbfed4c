public partial class MasterPage
{
    protected global::System.Web.UI.ScriptManager ScriptManager1;
    protected global::System.Web.UI.HtmlControls.HtmlImage userImage;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl loginusername;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl menu;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl msg;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl alert;
    protected global::System.Web.UI.UpdatePanel UpdatePanelalert;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder2;
    protected global::System.Web.UI.WebControls.HiddenField pageurl;
    protected global::System.Web.UI.UpdateProgress UpdateProgress1;
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
