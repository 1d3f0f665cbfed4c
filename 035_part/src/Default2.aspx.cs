using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


public partial class Default2 : System.Web.UI.Page
{
    /// <summary>
    /// Runs on every request and panel refresh; nothing here adds drop-down items.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
