/*
 * Lets an operator choose a non-admin user and edit which actions that user may view, shown as a
 * checkbox grid of every action. The first load binds the user list, preselects an entry and fills
 * the grid, and changing the selection refills it. Saving deletes the user's stored rights and
 * reinserts one row per grid row in a single INSERT statement.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

public partial class Actionpermission : MyDataPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            FunctionClassObj.BindDropDown(ref ddlusers, "select user_id,user_name from user_master where user_type in (select id from UserType_Master where UserType!='admin') order by 2");
            // Index 0 counts as no user in btnsave_Click, so the first load starts on index 1.
            ddlusers.SelectedIndex = 1;
            DispalyActions();
        }
    }
    protected void ddlusers_SelectedIndexChanged(object sender, EventArgs e)
    {
        DispalyActions();
    }

    private void DispalyActions()
    {
        // The first half lists actions with no rights row for the user as 'False', the second
        // joins stored rights, turning a null flag into 0, so each action appears with a view
        // value.
        string sql =
           " SELECT action_id,name ,'False' actionview FROM Action_master WHERE action_id NOT IN (SELECT action_id FROM actionrights_master WHERE user_id=" + FunctionClassObj.StringToInt(ddlusers.SelectedValue) + ") " +
          "UNION SELECT actionrights.action_id,actionmaster.name,isnull(actionrights.action_view,0) actionview FROM actionrights_master actionrights  JOIN Action_master actionmaster  ON actionrights.action_id = actionmaster.action_id WHERE  actionrights.User_id =" + FunctionClassObj.StringToInt(ddlusers.SelectedValue) + " ORDER BY name";

        dtTemp = FunctionClassObj.GetData(sql);
        if (dtTemp.Rows.Count > 0)
        {
            GvActionPermission.DataSource = dtTemp;
            GvActionPermission.DataBind();

            int rec_tot = FunctionClassObj.ExecuteScalar("SELECT COUNT(1) from Action_master");

            int rec_get = FunctionClassObj.ExecuteScalar("SELECT COUNT(1) from actionrights_master where action_view='True' and user_id=" + FunctionClassObj.StringToInt(ddlusers.SelectedValue));

            // The header select-all box is ticked only when every action has a True row, e.g. 5
            // actions and 5 True rows; with 4 it stays as rendered.
            if (rec_tot == rec_get)
            {
                ((CheckBox)GvActionPermission.HeaderRow.FindControl("chkactionviewall")).Checked = true;
            }
        }
    }
    protected void btnsave_Click(object sender, EventArgs e)
    {

        if (ddlusers.SelectedIndex > 0)
        {
            // Clearing first lets the insert below rebuild the user's whole set.
            FunctionClassObj.ExecuteCommand("DELETE FROM  actionrights_master where User_id=" + FunctionClassObj.StringToInt(ddlusers.SelectedValue));
            string sql = "";

            foreach (GridViewRow gr in GvActionPermission.Rows)
            {
                // The first row opens the chain and later rows append UNION ALL, e.g. actions 3
                // and 7 for user 12 give SELECT 3,12,'True' UNION ALL SELECT 7,12,'False'.
                if (sql == "")
                    sql = " SELECT " + FunctionClassObj.StringToInt(gr.Cells[1].Text) + "," + FunctionClassObj.StringToInt(ddlusers.SelectedValue) + ",'" + ((CheckBox)gr.Cells[3].FindControl("chkactionview")).Checked + "'";
                else
                    sql = sql + " UNION ALL SELECT " + FunctionClassObj.StringToInt(gr.Cells[1].Text) + "," + FunctionClassObj.StringToInt(ddlusers.SelectedValue) + ",'" + ((CheckBox)gr.Cells[2].FindControl("chkactionview")).Checked + "'";
            }

            // An empty grid builds no SELECT, so no insert runs.
            if (!String.IsNullOrEmpty(sql))
                FunctionClassObj.ExecuteCommand("INSERT INTO actionrights_master" + sql);

            Master.SuccessMessage("Record Saved Successfully.");
        }
    }
}
