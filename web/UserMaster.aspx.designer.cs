using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class UserMaster
{
    protected TextBox txtsearchusername;
    protected TextBox txtsearchemail;
    protected TextBox txtsearchphone;
    protected Button btnsearchrecord;
    protected LinkButton lnkexporttoexcel;
    protected DropDownList ddlpagesize;
    protected GridView GvSearchRecord;
    protected HtmlGenericControl spanstartpage;
    protected HtmlGenericControl spanendpage;
    protected HtmlGenericControl spantotalentries;
    protected Repeater rptPager;
    protected Label lblcpage;
    protected HtmlGenericControl divsearchrecords;
    protected AjaxControlToolkit.TabPanel TabPanelList;
    protected LinkButton lbtnNew;
    protected LinkButton lbtnCancel;
    protected LinkButton lbtnDelete;
    protected LinkButton lbtnFBack;
    protected LinkButton lbtnBack;
    protected LinkButton lbtnFor;
    protected LinkButton lbtnFFor;
    protected TextBox txtname;
    protected TextBox txtemail;
    protected TextBox txtphoneno;
    protected TextBox txtusername;
    protected TextBox txtpassword;
    protected DropDownList ddlmanager;
    protected DropDownList ddlusertype;
    protected DropDownList ddlisactive;
    protected CheckBox cbAutoAssign;
    protected CheckBox cbAssignUpperLevel;
    protected DropDownList DDLShift;
    protected DropDownList ddlQueue;
    protected DropDownList ddlAction;
    protected AjaxControlToolkit.HTMLEditor.Editor txtsignature;
    protected Image User_Profile_Pic;
    protected HtmlInputButton btnsave;
    protected HtmlInputButton btnupate;
    protected AjaxControlToolkit.TabPanel TabPanelAdd;
    protected AjaxControlToolkit.TabContainer TabContainer1;
    protected TextBox txtUerId;
    protected TextBox txtLastId;
    protected TextBox txtNextId;
    protected TextBox txtPrevId;
    protected Label lblmode;
    protected Label lblAddRight;
    protected Label lblDelRight;
    protected Label lblEditRight;
    protected Label lblExportToExcel;
    protected UpdatePanel updatpannel1;
    protected UpdateProgress UpdateProgress1;

    public new MasterPage Master
    {
        get
        {
            return (MasterPage)base.Master;
        }
    }
}
