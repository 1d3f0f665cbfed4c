/// <summary>
/// Changepassword class: controls declared in Changepassword.aspx.
/// </summary>
public partial class Changepassword {
    
    protected global::System.Web.UI.WebControls.TextBox txtoldpassword;
    
    protected global::System.Web.UI.WebControls.TextBox txtnewpassword;
    
    protected global::System.Web.UI.WebControls.TextBox txtconfirmnewpassword;
    
    public new global::MasterPage Master {
        get {
            return ((global::MasterPage)(base.Master));
        }
    }
}
