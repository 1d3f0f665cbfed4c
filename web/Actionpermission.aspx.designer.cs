/// <summary>
/// Actionpermission class: controls declared in Actionpermission.aspx.
/// </summary>
public partial class Actionpermission {
    
    protected global::System.Web.UI.WebControls.DropDownList ddlusers;
    
    protected global::System.Web.UI.WebControls.GridView GvActionPermission;
    
    public new global::MasterPage Master {
        get {
            return ((global::MasterPage)(base.Master));
        }
    }
}
