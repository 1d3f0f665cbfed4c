/// <summary>
/// CustomReportDesigner class: controls declared in customreportdesigner.aspx.
/// </summary>
public partial class CustomReportDesigner {
    
    protected global::System.Web.UI.WebControls.Label lblCurrentPosition;
    
    protected global::System.Web.UI.WebControls.Label lblAddRight;
    
    protected global::System.Web.UI.WebControls.Label lblEditRight;
    
    protected global::System.Web.UI.WebControls.Label lblDelRight;
    
    protected global::System.Web.UI.WebControls.Label lblMode;
    
    protected global::System.Web.UI.WebControls.Label lblReportId;
    
    protected global::System.Web.UI.WebControls.Label lblRowId;
    
    protected global::System.Web.UI.WebControls.DropDownList CustomReportList;
    
    protected global::AjaxControlToolkit.TabContainer TabContainer1;
    
    protected global::System.Web.UI.WebControls.LinkButton printExcel;
    
    protected global::System.Web.UI.WebControls.LinkButton printWord;
    
    protected global::System.Web.UI.WebControls.Button btnUpload;
    
    protected global::System.Web.UI.WebControls.LinkButton imgBtnAdd;
    
    protected global::System.Web.UI.WebControls.LinkButton imgBtnSave;
    
    protected global::System.Web.UI.WebControls.LinkButton imgBtnCancel;
    
    protected global::System.Web.UI.WebControls.LinkButton imgBtnDelete;
    
    protected global::System.Web.UI.WebControls.TextBox txtReportName;
    
    protected global::System.Web.UI.WebControls.TextBox txtRDLCReport;
    
    protected global::System.Web.UI.WebControls.TextBox Report_Query;
    
    protected global::System.Web.UI.WebControls.CheckBox Custom_Query;
    
    protected global::System.Web.UI.WebControls.CheckBox Allow_Export;
    
    protected global::System.Web.UI.WebControls.GridView gvReporttables;
    
    protected global::System.Web.UI.WebControls.GridView gvDetails;
    
    protected global::System.Web.UI.WebControls.GridView gvSearchFields;
    
    protected global::System.Web.UI.WebControls.CheckBox chkSelectAll;
    
    protected global::System.Web.UI.WebControls.DataList dlUsers;
    
    protected global::System.Web.UI.WebControls.Panel SearchForm;
    
    protected global::System.Web.UI.WebControls.DropDownList ddSearch;
    
    protected global::System.Web.UI.WebControls.DropDownList Search_Opr1;
    
    protected global::System.Web.UI.WebControls.TextBox txtSearch;
    
    protected global::System.Web.UI.WebControls.RadioButtonList RadioButtonList1;
    
    protected global::System.Web.UI.WebControls.DropDownList ddSearch1;
    
    protected global::System.Web.UI.WebControls.DropDownList Search_Opr2;
    
    protected global::System.Web.UI.WebControls.TextBox txtSearch1;
    
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
    
    protected global::System.Web.UI.WebControls.DataGrid dgvSearchGrid;
    
    protected global::System.Web.UI.WebControls.TextBox txtExecuteQuery;
    
    protected global::System.Web.UI.WebControls.Label lblmsg;
    
    protected global::System.Web.UI.WebControls.GridView GRDExecuteQuery;
    
    protected global::System.Web.UI.WebControls.GridView GRDExecuteQuery1;
    
    protected global::System.Web.UI.WebControls.GridView GRDExecuteQuery2;
    
    protected global::System.Web.UI.WebControls.GridView GRDExecuteQuery3;
    
    protected global::System.Web.UI.WebControls.GridView GRDExecuteQuery4;
    
    protected global::System.Web.UI.WebControls.DropDownList ddlRDLCReport;
    
    protected global::System.Web.UI.WebControls.FileUpload FURDLCFile;
    
    public new global::MasterPage Master {
        get {
            return ((global::MasterPage)(base.Master));
        }
    }
}
