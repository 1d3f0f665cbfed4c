public partial class Templatemaster
{
    protected global::System.Web.UI.WebControls.TextBox txtsearchtemplatename;
    protected global::System.Web.UI.WebControls.Button btnsearchrecord;
    protected global::System.Web.UI.WebControls.LinkButton lnkexporttoexcel;
    protected global::System.Web.UI.WebControls.DropDownList ddlpagesize;
    protected global::System.Web.UI.WebControls.GridView GvSearchRecord;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanstartpage;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanendpage;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl spantotalentries;
    protected global::System.Web.UI.WebControls.Repeater rptPager;
    protected global::System.Web.UI.WebControls.Label lblcpage;
    protected global::AjaxControlToolkit.TabPanel TabPanelList;
    protected global::System.Web.UI.WebControls.TextBox txttemplatename;
    protected global::System.Web.UI.WebControls.TextBox txtemailsubject;
    protected global::CKEditor.NET.CKEditorControl txtemailcontent;
    protected global::System.Web.UI.WebControls.TextBox txtsmstemplatebody;
    protected global::System.Web.UI.WebControls.TextBox txtemailsubject_Agent;
    protected global::CKEditor.NET.CKEditorControl txtemailcontent_Agent;
    protected global::System.Web.UI.WebControls.TextBox txtsmstemplatebody_Agent;
    protected global::System.Web.UI.WebControls.Button btnsave;
    protected global::System.Web.UI.WebControls.Button btnupate;
    protected global::AjaxControlToolkit.TabPanel TabPanelAdd;
    protected global::AjaxControlToolkit.TabContainer TabContainer1;
    protected global::System.Web.UI.UpdatePanel updatpannel1;
    protected global::System.Web.UI.UpdateProgress UpdateProgress1;
    protected global::System.Web.UI.WebControls.TextBox txtUerId;
    protected global::System.Web.UI.WebControls.Label lblmode;
    protected global::System.Web.UI.WebControls.Label lblAddRight;
    protected global::System.Web.UI.WebControls.Label lblDelRight;
    protected global::System.Web.UI.WebControls.Label lblEditRight;
    protected global::System.Web.UI.WebControls.Label lblExportToExcel;
}
