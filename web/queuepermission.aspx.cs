/*
 * Lets a page user set which queues one non-admin user may view. On first load the page checks the
 * caller's rights, fills the user list and shows the selected user's queues, and changing the user
 * shows that user's queues instead. DisplayQueue reads queue_master and queuerights_master into
 * the grid. btnsave_Click writes the grid's checkboxes back by replacing all of that user's
 * queuerights_master rows.
 */
namespace ASP {
    using System;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Web.Caching;
    using System.Web.DynamicData;
    using System.Web.Profile;
    using System.Web.Security;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    
    
    public class Queuepermission : MyDataPage, System.Web.SessionState.IRequiresSessionState {
        
        protected System.Web.UI.WebControls.DropDownList ddlusers;
        
        protected System.Web.UI.WebControls.GridView GvQueuePermission;
        
        protected System.Web.UI.WebControls.Button btnsave;
        
        protected System.Web.UI.UpdatePanel updatpannel1;
        
        protected System.Web.UI.WebControls.TextBox txtUerId;
        
        protected System.Web.UI.WebControls.Label lblmode;
        
        protected System.Web.UI.WebControls.Label lblAddRight;
        
        protected System.Web.UI.WebControls.Label lblDelRight;
        
        protected System.Web.UI.WebControls.Label lblEditRight;
        
        protected System.Web.UI.WebControls.Label lblExportToExcel;
        
        protected System.Web.UI.UpdateProgress UpdateProgress2;
        
        protected System.Web.Profile.DefaultProfile Profile {
            get {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        protected ASP.global_asax ApplicationInstance {
            get {
                return ((ASP.global_asax)(this.Context.ApplicationInstance));
            }
        }

        /// <summary>
        /// Hides the base Master property with the typed master page so btnsave_Click can call
        /// SuccessMessage on it.
        /// </summary>
        public new global::MasterPage Master
        {
            get { return (global::MasterPage)((System.Web.UI.Page)this).Master; }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                // Passes the page file name, that name without its extension and the session user
                // id; the four right labels go by ref so the call can set them.
                IsAuthenticatedUser(System.IO.Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath),
                    System.IO.Path.GetFileNameWithoutExtension(HttpContext.Current.Request.Url.AbsolutePath),
                    Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight,
                    ref lblExportToExcel);

                // Lists only users whose type is not 'admin', ordered by the second column,
                // user_name.
                FunctionClassObj.BindDropDown(ref ddlusers,
                    "select user_id,user_name from user_master where user_type in (select id from UserType_Master where UserType!='admin') order by 2");

                // Selects the second entry so a user's queues show on first load; btnsave_Click
                // treats index 0 as no user chosen.
                ddlusers.SelectedIndex = 1;

                DisplayQueue();
            }
        }

        protected void ddlusers_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            DisplayQueue();
        }

        private void DisplayQueue()
        {
            // The first SELECT gives each queue the user has no rights row for, with queueview
            // 'False'. The second gives each queue that has a row, with a null queue_view read as
            // 0. UNION then sorts the merged rows by name.
            string Sqlstr =
                " SELECT queue_id,name ,'False' queueview FROM queue_master WHERE queue_id NOT IN " +
                                        "(SELECT queue_id FROM queuerights_master WHERE user_id=" +
                                        FunctionClassObj.StringToInt(ddlusers.SelectedValue) + ") " +
                                        "UNION SELECT queuemaster.queue_id,queuemaster.name," +
                                        "ISNULL(queuerights.queue_view,0) queueview " +
                                        "FROM queuerights_master queuerights  JOIN queue_master queuemaster  " +
                                        "ON queuerights.queue_id = queuemaster.queue_id " +
                                        "WHERE  queuerights.User_id =" +
                                        FunctionClassObj.StringToInt(ddlusers.SelectedValue) + " ORDER BY name";
            dtTemp = FunctionClassObj.GetData(Sqlstr);
            // With no rows the grid is not rebound and keeps what it showed before.
            if (dtTemp.Rows.Count > 0)
            {
                GvQueuePermission.DataSource = dtTemp;
                GvQueuePermission.DataBind();
                int RowCount =
                    FunctionClassObj.ExecuteScalar(
                        "SELECT COUNT(1) from queue_master");
                int TrueRowCount =
                    FunctionClassObj.ExecuteScalar(
                        "SELECT COUNT(1) from queuerights_master where queue_view='True' and user_id=" +
                        FunctionClassObj.StringToInt(ddlusers.SelectedValue));
                // Ticks the header select-all box when the user has a 'True' row for every queue;
                // for example, 6 queues and 6 true rows tick it, while 6 and 5 leave it as bound.
                if (RowCount == TrueRowCount)
                {
                    ((CheckBox)
                        GvQueuePermission.HeaderRow.FindControl(
                            "chkqueueviewall"))
                        .Checked = true;
                }
            }
        }

        protected void btnsave_Click(object sender, System.EventArgs e)
        {
            // Nothing is saved while the first list entry is selected.
            if (ddlusers.SelectedIndex > 0)
            {
                // Deleting all of the user's rows first means the insert below leaves one row per
                // grid row and none from earlier saves.
                FunctionClassObj.ExecuteCommand("DELETE FROM  queuerights_master where User_id=" +
                                                FunctionClassObj.StringToInt(ddlusers.SelectedValue));
                string RightStrIns = "";
                foreach (GridViewRow GRW in GvQueuePermission.Rows)
                {
                    if (RightStrIns == "")
                    {
                        // Each row becomes a SELECT of the queue id from the second cell, the user
                        // id and the checkbox state as 'True' or 'False'. For example, queue 3
                        // checked and queue 7 unchecked for user 12 give " SELECT 3,12,'True'
                        // UNION ALL SELECT 7,12,'False'".
                        RightStrIns =
                            " SELECT " + FunctionClassObj.StringToInt(GRW.Cells[1].Text) + "," +
                            FunctionClassObj.StringToInt(ddlusers.SelectedValue) + ",'" +
                            ((CheckBox)
                                GRW.Cells[3].FindControl("chkqueueview")).Checked +
                            "'";
                    }
                    else
                    {
                        // UNION ALL keeps identical rows, so every grid row is inserted.
                        RightStrIns = RightStrIns +
                                      " UNION ALL SELECT " + FunctionClassObj.StringToInt(GRW.Cells[1].Text) + "," +
                                      FunctionClassObj.StringToInt(ddlusers.SelectedValue) + ",'" +
                                      ((CheckBox)
                                          GRW.Cells[2].FindControl("chkqueueview")).Checked +
                                      "'";
                    }
                }

                // An empty grid inserts nothing, which leaves the user with no rights rows, yet
                // the success message below is still shown.
                if (RightStrIns != "")
                {
                    FunctionClassObj.ExecuteCommand("INSERT INTO queuerights_master" + RightStrIns);
                }
                //---------------Success Message----------
                Master.SuccessMessage("Record Saved Successfully.");
            }
        }

    }
}
