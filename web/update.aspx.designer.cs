/// <summary>
/// Update class: controls declared in update.aspx.
/// </summary>
public partial class Update {
    
    protected global::System.Web.UI.WebControls.Label lblUpdatedOn;
    
    protected global::System.Web.UI.WebControls.Label lblUpdatedBy;
    
    protected global::System.Web.UI.WebControls.Panel pnlUpdate;
    
    protected global::System.Web.UI.WebControls.Panel pnlConfirm;
    
    protected global::System.Web.UI.WebControls.TextBox txtPassword;
}
