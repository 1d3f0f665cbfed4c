/*
 * Code-behind for a page that lists, searches, pages, sorts, adds, edits, deletes and exports rows
 * of the template_master table. Each row holds a name, customer and user email subjects and
 * bodies, and customer and user SMS bodies. On first load the page fills its rights labels, loads
 * the page-size choices and shows page 1, and SearchRecords then drives the grid, the pager and
 * the entry counts. The hidden txtUerId box carries the selected template id between postbacks,
 * with "-1" meaning none. lblmode holds "New" or "Edit", which decides whether the save or the
 * update button is visible.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Web.Security;
using System.Text;
using System.IO;
public partial class Templatemaster : MyDataPage
{
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }
    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)Context.ApplicationInstance;
        }
    }
    /// <summary>
    /// Typed as MasterPage so the page can call its ErrorMessage, SuccessMessage and
    /// registerpostback members.
    /// </summary>
    new public MasterPage Master
    {
        get
        {
            return ((MasterPage)base.Master);
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // The four rights labels are passed by ref. The rest of the page reads their text, and
            // the text "False" blocks the matching action.
            IsAuthenticatedUser(System.IO.Path.GetFileName(System.Web.HttpContext.Current.Request.Url.AbsolutePath), System.IO.Path.GetFileNameWithoutExtension(System.Web.HttpContext.Current.Request.Url.AbsolutePath), Convert.ToString(Session["user_id"]), ref lblAddRight, ref lblEditRight, ref lblDelRight, ref lblExportToExcel);
            // The first Company_Setup row's Paging value is split on commas, so "10,25,50" gives
            // three choices. Every choice must parse as an integer, because SearchRecords parses
            // SelectedValue, which is the first item until the user picks another.
            ddlpagesize.DataSource = FunctionClassObj.ExecuteScalarString("select Top 1 Paging from Company_Setup").Split(',');
            ddlpagesize.DataBind();
            SearchRecords(1);
        }
        // This runs on every request, postbacks included, not only on the first load.
        Master.registerpostback(lnkexporttoexcel);
    }
    #region"Template Id"
    /// <summary>
    /// Gives the id as text that is always an integer. For example, " 12 " gives "12", while "" or
    /// "abc" gives "-1", which matches no row in the WHERE clauses it is spliced into.
    /// </summary>
    private string TemplateIdValue()
    {
        int templateId;
        return int.TryParse(txtUerId.Text.Trim(), out templateId) ? templateId.ToString() : "-1";
    }
    #endregion
    #region"Save Check"
    /// <summary>
    /// Checks run in this order and stop at the first failure, with one error message each. The add
    /// right is only enforced here when lblmode is "New".
    /// </summary>
    private bool SaveCheck()
    {
        // The add right is checked in New mode; the save and update buttons check their own right
        // first.
        if (lblAddRight.Text == "False" && lblmode.Text == "New")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return false;
        }
        if (txttemplatename.Text.Trim() == "")
        {
            Master.ErrorMessage("Template Name is Required.");
            return false;
        }
        if (txtemailsubject.Text.Trim() == "")
        {
            Master.ErrorMessage("Customer Email Subject is Requierd.");
            return false;
        }
        if (txtemailsubject_Agent.Text.Trim() == "")
        {
            Master.ErrorMessage("User Email Subject is Requierd.");
            return false;
        }
        // IfExits receives both buttons, a plain name match, and a second match that leaves out
        // the current template id, so a row being edited is not matched against its own name.
        // Quotes are doubled before the name goes into the literals.
        if (FunctionClassObj.IfExits(btnupate,btnsave,"template_master", "template_name ='" + txttemplatename.Text.Trim().Replace("'", "''") + "' ", "template_name ='" + txttemplatename.Text.Trim().Replace("'", "''") + "' and template_id!=" + TemplateIdValue() + " "))
        {
            Master.ErrorMessage("Record Already Exists.");
            return false;
        }
        return true;
    }
    #endregion
    #region"Clear Data"
    /// <summary>
    /// Resets the id to "-1" and shows the save button in place of update. lblmode is left
    /// unchanged, so callers set it themselves.
    /// </summary>
    public override void ClearData()
    {
        txtUerId.Text = "-1";
        txttemplatename.Text = txtemailsubject.Text = txtemailsubject_Agent.Text = txtsmstemplatebody.Text = txtsmstemplatebody_Agent.Text = "";
        txtemailcontent.Text=txtemailcontent_Agent.Text=string.Empty;
        btnupate.Attributes.CssStyle.Add("display", "none");
        btnsave.Attributes.CssStyle.Add("display", "block");
    }
    #endregion
    #region"Display Data"
    public override void DisplayData()
    {
        // Loads a single row by id. If no row matches, the form fields and the buttons are left as
        // they were.
        dtTemp = FunctionClassObj.GetData("select template_id,template_name,email_subject,email_subject_user,template_body,template_body_user,sms_template_body,sms_template_body_user from template_master where template_id=" + TemplateIdValue());
        if (dtTemp.Rows.Count > 0)
        {
            txttemplatename.Text = Convert.ToString(dtTemp.Rows[0]["template_name"]);
            txtemailsubject.Text = Convert.ToString(dtTemp.Rows[0]["email_subject"]);
            txtemailsubject_Agent.Text = Convert.ToString(dtTemp.Rows[0]["email_subject_user"]);
            // Bodies are stored HTML-encoded by the save and update handlers, so they are decoded
            // here before going back into the editors.
            txtemailcontent.Text = Server.HtmlDecode(dtTemp.Rows[0]["template_body"].ToString());
            txtemailcontent_Agent.Text = Server.HtmlDecode(dtTemp.Rows[0]["template_body_user"].ToString());
            txtsmstemplatebody.Text = Server.HtmlDecode(dtTemp.Rows[0]["sms_template_body"].ToString());
            txtsmstemplatebody_Agent.Text = Server.HtmlDecode(dtTemp.Rows[0]["sms_template_body_user"].ToString());
            ButtonShowHide();
        }
    }
    #endregion
    #region"Search Records"
    /// <summary>
    /// Builds a filtered, paged query and binds the grid. It also sets the pager and the "showing X
    /// to Y of Z" spans from a separate count query.
    /// </summary>
    private void SearchRecords(int pageindex)
    {
        StringBuilder strBuilder = new StringBuilder();
        StringBuilder strcriteria = new StringBuilder();

        strBuilder.Append("select template_id,template_name from template_master tm where 1=1");
        if (txtsearchtemplatename.Text.Trim() != "")
        {
            strcriteria.Append(" and tm.template_name like'%" + txtsearchtemplatename.Text.Trim().Replace("'", "''") + "%'");
        }
        // The filter text is kept in ViewState so the export can reuse the last search's filter
        // across postbacks.
        ViewState["WhereCondition"] = strcriteria;
        strBuilder.Append(strcriteria.ToString());

        int intstartpage;
        // For example, page 3 with size 10 gives intstartpage 21, OFFSET 20 and FETCH NEXT 10.
        // OFFSET/FETCH needs the ORDER BY that comes just before it.
        intstartpage = ((pageindex - 1) * System.Int32.Parse(ddlpagesize.SelectedValue)) + 1; strBuilder.Append(" order by template_name offset " + (intstartpage - 1) + " rows fetch next " + ddlpagesize.SelectedValue + " rows only");


        dtTemp = FunctionClassObj.GetData(strBuilder.ToString());
        // Only the current page's rows are cached, so sorting later reorders just this page.
        ViewState["sortingdata"] = dtTemp;
        if (dtTemp.Rows.Count > 0)
        {
            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();

            // The count uses the same criteria without paging, so the pager covers all matching
            // rows.
            int totalrowcount = FunctionClassObj.ExecuteScalar("select count(1) from template_master tm where 1=1 " + strcriteria.ToString());

            PopulatePager(totalrowcount, pageindex, System.Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            int endpage;
            // This is the last row number on the page, capped at the total. With page 3, size 10
            // and 25 rows it gives min(30, 25) = 25.
            endpage = (((pageindex - 1) * System.Int32.Parse(ddlpagesize.SelectedValue)) + 1) + System.Int32.Parse(ddlpagesize.SelectedValue) - 1 > totalrowcount ? totalrowcount : (((pageindex - 1) * System.Int32.Parse(ddlpagesize.SelectedValue)) + 1) + System.Int32.Parse(ddlpagesize.SelectedValue) - 1;
            spanstartpage.InnerText = intstartpage.ToString();
            spanendpage.InnerText = endpage.ToString();
            spantotalentries.InnerText = totalrowcount.ToString();
        }
        else
        {
            // With no rows, the pager gets a zero total, all three counters show 0, and the empty
            // table is still bound so that old rows clear.
            PopulatePager(0, 0, System.Convert.ToInt32(ddlpagesize.SelectedValue), rptPager);
            spanstartpage.InnerText = spanendpage.InnerText = spantotalentries.InnerText = "0";

            GvSearchRecord.DataSource = dtTemp;
            GvSearchRecord.DataBind();
        }


    }
    #endregion
    #region "ButtonShowHide"
    private void ButtonShowHide()
    {
        // The comparison ignores case. Any mode other than "edit" shows the save button.
        if (lblmode.Text.ToLower() == "edit")
        {
            btnupate.Attributes.CssStyle.Add("display", "block");
            btnsave.Attributes.CssStyle.Add("display", "none");
        }
        else
        {
            btnupate.Attributes.CssStyle.Add("display", "none");
            btnsave.Attributes.CssStyle.Add("display", "block");
        }

    }
    #endregion
    #region Pager_Changed
    protected void Page_Changed(object sender, EventArgs e)
    {
        // The sender is assumed to be a pager LinkButton whose CommandArgument is a page number.
        int pageIndex = int.Parse((sender as LinkButton).CommandArgument);
        // lblcpage is set before SearchRecords runs PopulatePager, so rptPager_ItemDataBound sees
        // the new page when it marks the active link. The tab handler also reads it to restore
        // this page.
        lblcpage.Text = pageIndex.ToString();
        SearchRecords(pageIndex);
    }
    #endregion
    #region Pager_ItemDataBound
    protected void rptPager_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Each link's text is compared with lblcpage, and the matching item's p1 element gets the
        // "active" class.
        string pageIndex = (e.Item.FindControl("lnkPage") as LinkButton).Text;
        if (pageIndex == lblcpage.Text)
        {
            (e.Item.FindControl("p1") as HtmlGenericControl).Attributes.Add("class", "active");
        }
    }
    #endregion
    #region "btnsave_Click"
    protected void btnsave_Click(object sender, EventArgs e)
    {
        // The add right is checked here whatever lblmode holds. SaveCheck only repeats this check
        // in "New" mode.
        if (lblAddRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Add Record.");
            return;
        }
        if (!SaveCheck())
        {
            return;
        }

        // created_by is taken straight from Session["user_id"]. The bodies are HTML-encoded, which
        // DisplayData and the export's dbo.HtmlDecode reverse. On success the form is cleared back
        // to a new record.
        if (FunctionClassObj.ExecuteCommand("INSERT INTO template_master(template_name,email_subject,email_subject_user,template_body,template_body_user,sms_template_body,sms_template_body_user,created_date,created_by)Values('" + txttemplatename.Text.Trim().Replace("'", "''") + "','" + txtemailsubject.Text.Trim().Replace("'", "''") + "','" + txtemailsubject_Agent.Text.Trim().Replace("'", "''") + "','" + Server.HtmlEncode(txtemailcontent.Text) + "','" + Server.HtmlEncode(txtemailcontent_Agent.Text) + "','" + Server.HtmlEncode(txtsmstemplatebody.Text) + "','" + Server.HtmlEncode(txtsmstemplatebody_Agent.Text) + "',GETDATE()," + Session["user_id"] + ")")>0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            ClearData();
        }
    }
    #endregion
    #region"btnupate_Click"
    protected void btnupate_Click(object sender, EventArgs e)
    {
        if (lblEditRight.Text == "False")
        {
            Master.ErrorMessage("you don't have permission to Edit Record.");
            return;
        }
        if (!SaveCheck())
        {
            return;
        }
        // The row is chosen by TemplateIdValue. When the id is "-1", no row is updated and no
        // message is shown.
        if (FunctionClassObj.ExecuteCommand("UPDATE template_master set template_name='" + txttemplatename.Text.Trim().Replace("'", "''") 
            + "', email_subject='" + txtemailsubject.Text.Trim().Replace("'","''") 
            + "', email_subject_user='" + txtemailsubject_Agent.Text.Trim().Replace("'", "''") 
            + "', template_body='" + Server.HtmlEncode(txtemailcontent.Text) 
            + "', template_body_user='" + Server.HtmlEncode(txtemailcontent_Agent.Text) 
            + "', sms_template_body='" + Server.HtmlEncode(txtsmstemplatebody.Text) 
            + "', sms_template_body_user='" + Server.HtmlEncode(txtsmstemplatebody_Agent.Text) 
            + "', modified_date=getdate(),modified_by=" 
            + Session["user_id"] + " where template_id=" + TemplateIdValue()) > 0)
        {
            Master.SuccessMessage("Record Saved Successfully.");
            ClearData();
        }
    }
    #endregion
    #region"btnexporttoexcel_Click"
    protected void lnkexporttoexcel_Click(object sender, EventArgs e)
    {
        if (lblExportToExcel.Text == "False")
        {
            Master.ErrorMessage("Access Denied.");
            return;
        }
        GridView GvExportToExcel = new GridView();
        // This applies the last search's filter from ViewState to all pages at once, without
        // sorting or paging.
        GvExportToExcel.DataSource = FunctionClassObj.GetData("select template_name,dbo.HtmlDecode(tm.template_body) as [Email Body Customer],dbo.HtmlDecode(tm.template_body_user) as [Email Body User],dbo.HtmlDecode(tm.sms_template_body) as [Sms Body Customer],dbo.HtmlDecode(tm.sms_template_body_user) as [Sms Body User] from template_master tm where 1=1  "+Convert.ToString(ViewState["WhereCondition"]));
        GvExportToExcel.DataBind();
        ExportData(GvExportToExcel, "Template_master.xls", "Excel");
    }
    #endregion
    #region"GvSearchRecord_RowCommand"
    protected void GvSearchRecord_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "editrecord")
        {
            // Column 0 of the grid row must hold the template id. It is copied into txtUerId
            // before the rights check.
            int RowIndex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[RowIndex].Cells[0].Text;
            if (lblEditRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Edit Record.");
                return;
            }
            DisplayData();
            // Tab index 1 is the entry form. lblmode is not set here, so it keeps the value from
            // the last tab change, which is "Edit" after returning to the list.
            TabContainer1.ActiveTabIndex = 1;
        }
        if (e.CommandName == "deleterecord")
        {
            int RowIndex = ((GridViewRow)((LinkButton)e.CommandSource).NamingContainer).RowIndex;
            txtUerId.Text = GvSearchRecord.Rows[RowIndex].Cells[0].Text;
            if (lblDelRight.Text == "False")
            {
                Master.ErrorMessage("you don't have permission to Delete Record.");
                return;
            }

            // After the delete the list goes back to page 1, and the success message is shown
            // without checking how many rows were affected.
            FunctionClassObj.ExecuteCommand("delete from template_master where template_id=" + TemplateIdValue());
            SearchRecords(1);
            Master.SuccessMessage("Record Deleted successfully.");
        }
    }
    #endregion
    #region"TabContainer1_ActiveTabChanged"
    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {
        // Opening the form tab starts a new record. Returning to the list reloads the page in
        // lblcpage, which must hold a number, and switches to Edit mode.
        if (TabContainer1.ActiveTabIndex == 1)
        {
            ClearData();
            lblmode.Text = "New";


        }
        else
        {
            SearchRecords(Convert.ToInt32(lblcpage.Text));
            lblmode.Text = "Edit";

        }
        ButtonShowHide();
    }
    #endregion
    #region"btnsearchrecord_Click"
    protected void btnsearchrecord_Click(object sender, EventArgs e)
    {
        SearchRecords(1);
    }
    #endregion
    #region"GvSearchRecord_RowCreated"
    protected void GvSearchRecord_RowCreated(object sender, GridViewRowEventArgs e)
    {
        // This only acts on the header row, and only when both sort attributes are present on the
        // grid.
        if (GvSearchRecord.Attributes["CurrentSortField"] != null && GvSearchRecord.Attributes["CurrentSortDirection"] != null && e.Row.RowType == DataControlRowType.Header)
        {

            foreach (TableCell tableCell in e.Row.Cells)
            {
                if (tableCell.HasControls())
                {
                    LinkButton lb = null;
                    if (tableCell.Controls[0] is LinkButton)
                    {
                        lb = (LinkButton)tableCell.Controls[0];
                    }
                    if (lb != null)
                    {
                        // The arrow goes after the LinkButton whose CommandArgument equals the
                        // current sort field. Any direction other than "ASC" shows the descending
                        // image.
                        if (GvSearchRecord.Attributes["CurrentSortField"] == lb.CommandArgument)
                        {
                            Image image = new Image();
                            if (GvSearchRecord.Attributes["CurrentSortDirection"] == "ASC")
                            {
                                image.ImageUrl = "~/Images/asc.png";
                            }
                            else
                            {
                                image.ImageUrl = "~/Images/desc.png";
                            }
                            tableCell.Controls.Add(new LiteralControl("&nbsp;"));
                            tableCell.Controls.Add(image);
                        }
                    }
                }
            }
        }
    }
    #endregion
    #region"GvSearchRecord_Sorting"
    protected void GvSearchRecord_Sorting(object sender, GridViewSortEventArgs e)
    {
        SortDirection sortDirection = SortDirection.Ascending;
        string sortedColumnIndex = string.Empty;
        // SortGridview fills in sortDirection by ref, and that value is then mapped to "ASC" or
        // "DESC".
        SortGridview(sender as GridView, e, ref sortDirection, ref sortedColumnIndex);
        string sortDir = sortDirection == SortDirection.Ascending ? "ASC" : "DESC";
        // This sorts the page cached by SearchRecords without querying again. e.SortExpression
        // must name one of its columns, template_id or template_name.
        DataView m_DataView = new DataView((System.Data.DataTable)ViewState["sortingdata"]);
        m_DataView.Sort = e.SortExpression + " " + sortDir;
        GvSearchRecord.DataSource = m_DataView;
        GvSearchRecord.DataBind();
    }
    #endregion
    #region"ddlpagesize_SelectedIndexChanged"
    protected void ddlpagesize_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The view returns to page 1 because the old page number may not exist with the new size.
        lblcpage.Text = "1";
        SearchRecords(1);

    }
    #endregion
}
