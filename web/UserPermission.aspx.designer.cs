/// <summary>
/// UserPermission class: controls declared in UserPermission.aspx.
/// </summary>
public partial class UserPermission {
    
    protected global::System.Web.UI.WebControls.Label lblAddRight;
    
    protected global::System.Web.UI.WebControls.Label lblEditRight;
    
    protected global::System.Web.UI.WebControls.Label lblDelRight;
    
    protected global::System.Web.UI.WebControls.DropDownList ddlusers;
    
    protected global::System.Web.UI.WebControls.GridView GvUserPermission;
}
