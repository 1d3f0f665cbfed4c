/*
 * Code-behind for a page that edits one user's per-form rights. On first load the page checks the
 * caller with IsAuthenticatedUser, fills the user list and shows the selected user's rights grid.
 * Changing the user redraws the grid through DisplayData. Saving first checks every grid row, then
 * deletes the user's Rights_Master rows and inserts one row per grid row in a single INSERT ...
 * SELECT statement.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Web.Profile;
using System.IO;

public partial class UserPermission : MyDataPage
{
    /// <summary>
    /// Typed views of the profile, application instance and master page; Master is what makes
    /// ErrorMessage and SuccessMessage reachable below.
    /// </summary>
    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }
    public new MasterPage Master
    {
        get { return (MasterPage)base.Master; }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // Passes the request's file name both with and without its extension, the session user
            // id and the three right labels by reference.
            IsAuthenticatedUser(Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight);
            // The admin account is left out of the list, which is sorted on user_name (column 2).
            FunctionClassObj.BindDropDown(ref ddlusers, "select user_id,user_name from user_master where user_name!='admin' order by 2");
            // Index 1 is chosen because btnsave_Click saves only when SelectedIndex is above 0.
            ddlusers.SelectedIndex = 1;
            DisplayData();
        }
    }
    protected void ddlusers_SelectedIndexChanged(object sender, EventArgs e)
    {
        DisplayData();
    }
    
    public override void DisplayData()
    {
        try
        {
            string sql;
            // The first SELECT gives every form that has no Rights_Master row for this user, with
            // all rights 'False'. The second SELECT gives the user's stored rights, with isnull
            // turning missing flags into 0. UNION merges the two lists, and the result is sorted
            // by menu name.
            sql = "SELECT Form_Id,Menu_Name Form_Desc,'False' Form_Open,'False' Form_Update,'False' Form_Insert,'False' Form_Delete,'False' exportto_excel FROM Menu_master WHERE  Form_Id NOT IN (SELECT Form_Id FROM Rights_master WHERE User_id=" +
                   FunctionClassObj.StringToInt(ddlusers.SelectedValue) + ") and form_url!='#' UNION " +
                   " SELECT m.Form_Id,m.Menu_Name Form_Desc,isnull(r.Form_Open,0)Form_Open,isnull(r.Form_Update,0)Form_Update,isnull(r.Form_Insert,0)Form_Insert, isnull(r.Form_Delete,0)Form_Delete,isnull(r.exportto_excel,0)exportto_excel" +
                   " FROM Rights_master r JOIN Menu_master m ON r.Form_Id = m.Form_Id WHERE  r.User_id =" + FunctionClassObj.StringToInt(ddlusers.SelectedValue) +
                   " and m.isactive=1 ORDER BY Form_Desc";

            dtTemp = FunctionClassObj.GetData(sql);
            // With no rows, the grid is not rebound and keeps what it showed before.
            if (dtTemp.Rows.Count > 0)
            {
                GvUserPermission.DataSource = dtTemp;
                GvUserPermission.DataBind();
                // Each header "all" box is ticked only when the user's count of 'True' rows for
                // that right equals this total. For example, with 12 forms and 12 open rights,
                // chkopenall is ticked.
                int totalForm = FunctionClassObj.ExecuteScalar("SELECT Count(Form_Id)  totalForm FROM Menu_master where form_url!='#'");
                int RightsOpen = FunctionClassObj.ExecuteScalar("SELECT Count(Form_Open) openRights FROM Rights_master WHERE Form_Open = 'True' and User_id = " + FunctionClassObj.StringToInt(ddlusers.SelectedValue));
                if (totalForm == RightsOpen)
                {
                    ((CheckBox)GvUserPermission.HeaderRow.FindControl("chkopenall")).Checked = true;
                }
                int insertRights;
                insertRights=FunctionClassObj.ExecuteScalar("SELECT Count(Form_Insert) insertRights FROM Rights_master WHERE Form_Insert = 'True' AND User_id = "+FunctionClassObj.StringToInt(ddlusers.SelectedValue));
                if (totalForm == insertRights)
                {
                    ((CheckBox)GvUserPermission.HeaderRow.FindControl("chkinsertall")).Checked = true;
                }
                int updateRights;
                updateRights = FunctionClassObj.ExecuteScalar("SELECT Count(Form_Update) updateRights FROM Rights_master WHERE Form_Update = 'True' AND User_id = " + FunctionClassObj.StringToInt(ddlusers.SelectedValue));
                if (totalForm == updateRights)
                {
                    ((CheckBox)GvUserPermission.HeaderRow.FindControl("chkupdateall")).Checked = true;
                }
                int deleteRights;
                deleteRights = FunctionClassObj.ExecuteScalar("SELECT Count(Form_Delete) deleteRights FROM Rights_master WHERE Form_Delete = 'True' AND User_id = " + FunctionClassObj.StringToInt(ddlusers.SelectedValue));
                if (totalForm == deleteRights)
                {
                    ((CheckBox)GvUserPermission.HeaderRow.FindControl("chkdeleteall")).Checked = true;
                }
                int exporttoExcelRights;
                exporttoExcelRights = FunctionClassObj.ExecuteScalar("SELECT Count(exportto_excel) exporttoExcelRights FROM Rights_master WHERE exportto_excel = 'True' AND User_id = " + FunctionClassObj.StringToInt(ddlusers.SelectedValue));
                if (totalForm == exporttoExcelRights)
                {
                    ((CheckBox)GvUserPermission.HeaderRow.FindControl("chkexporttoexcelall")).Checked = true;
                }
            }
        }
        catch (Exception ex)
        {
            Master.ErrorMessage(ex.Message);
        }
    }
    protected void btnsave_Click(object sender, EventArgs e)
    {
      // Every row is checked before anything is written, so one failing row stops the save before
      // the DELETE runs. Export rights are not part of this check.
      foreach (GridViewRow gridrow in GvUserPermission.Rows)
        {
            if (((CheckBox)gridrow.FindControl("chkupdate")).Checked == true || ((CheckBox)gridrow.FindControl("chkinsert")).Checked == true || ((CheckBox)gridrow.FindControl("chkdelete")).Checked == true)
            {
                if (((CheckBox)gridrow.FindControl("chkopen")).Checked == false)
                {
                    Master.ErrorMessage("Open rights are must for Insert/Update/Delete rights for <b>" + gridrow.Cells[1].Text + "</b>");
                    return;
                }
            }
        }
        if (ddlusers.SelectedIndex > 0)
        {
            // All existing rows for the user are removed first, so the insert below replaces the
            // whole set.
            FunctionClassObj.ExecuteCommand("DELETE FROM  Rights_Master where User_id=" + FunctionClassObj.StringToInt(ddlusers.SelectedValue));
            string val = "";
            foreach (GridViewRow row in GvUserPermission.Rows)
            {
                if (val == "")
                {
                    // Builds one SELECT per row. A Checked bool turns into 'True' or 'False' when
                    // joined to the string. The values go in this order: form id, user id, open,
                    // insert (cell 4), update (cell 3), delete, export. They are inserted by
                    // position, so they must match the column order of Rights_Master.
                    val = " SELECT " + row.Cells[0].Text + "," + (FunctionClassObj.StringToInt(ddlusers.SelectedValue)) + ",'" + ((CheckBox)(row.Cells[2].FindControl("chkopen"))).Checked + "','" + ((CheckBox)row.Cells[4].FindControl("chkinsert")).Checked + "','" + ((CheckBox)row.Cells[3].FindControl("chkupdate")).Checked + "','" + ((CheckBox)row.Cells[5].FindControl("chkdelete")).Checked + "','" + ((CheckBox)row.Cells[6].FindControl("chkexporttoexcelall")).Checked + "'";

                }
                else
                {
                    // Three rows give "SELECT ... UNION ALL SELECT ... UNION ALL SELECT ...", and
                    // one INSERT then adds all three rows.
                    val = val +" UNION ALL SELECT " + row.Cells[0].Text + "," + (FunctionClassObj.StringToInt(ddlusers.SelectedValue)) + ",'" + ((CheckBox)(row.Cells[2].FindControl("chkopen"))).Checked + "','" + ((CheckBox)row.Cells[4].FindControl("chkinsert")).Checked + "','" + ((CheckBox)row.Cells[3].FindControl("chkupdate")).Checked + "','" + ((CheckBox)row.Cells[5].FindControl("chkdelete")).Checked + "','" + ((CheckBox)row.Cells[6].FindControl("chkexporttoexcelall")).Checked + "'";
                }
            }
            // With an empty grid, no insert runs and the user is left with no rights rows.
            if (val != "")
                FunctionClassObj.ExecuteCommand("INSERT INTO Rights_Master" + val);
            Master.SuccessMessage("Record Saved Successfully.");
        }
    }
}
