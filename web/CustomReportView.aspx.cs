/*
 * Shows one saved custom report and lets the user export it. Page_Load runs the SQL condition held
 * in session, then uses the numeric Report_Id query value to look up the report's name, optional
 * RDLC layout and export flag. It then shows the data in one of three places: a ReportViewer when
 * the layout file exists, the template-column grid GridView1 for conversation data, or the plain
 * grid gvLogTable. With ReportType=Excel it skips all of that and streams the rows as an Excel
 * download. Before display, a grand-total row may be added to the table, and btnExport_Click
 * passes the bound table to ExportData to build the output file.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using System.Data;
using System.Text;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Data.SqlClient;
using System.Web.UI.HtmlControls;


/// <summary>
/// Implements IRequiresSessionState so Session is available, and uses FunctionClassObj, dtMain and
/// dtTemp, which come from the MyDataPage base class.
/// </summary>
public class CustomReportView : MyDataPage,System.Web.SessionState.IRequiresSessionState
{
    #region variable

    protected HtmlHead Head1;
    protected ScriptManager ScriptManager1;
    protected Label lblMessage;
    protected CheckBox IsTMS;
    protected Label Rdlc_Report;
    protected Microsoft.Reporting.WebForms.ReportViewer ReportViewer1;
    protected Label Label4;
    protected HyperLink lnkExportData;
    protected AjaxControlToolkit.ModalPopupExtender ModalPopupExtender1;
    protected GridView gvLogTable;
    protected GridView GridView1;
    protected UpdatePanel UpdatePanel1;
    protected Label Label1;
    protected Label Label2;
    protected DropDownList ddlExportTo;
    protected Label Label3;
    protected TextBox txtFileName;
    protected RequiredFieldValidator RequiredFieldValidator1;
    protected Button btnExport;
    protected Button btnCancel;
    protected HtmlGenericControl export;
    protected UpdateProgress UpdateProgress1;
    protected HtmlForm form1;

    /// <summary>
    /// A separate MyDataPage instance, not this page; ExportData uses it only to call
    /// DisplayMessage.
    /// </summary>
    MyDataPage mydatapageobj = new MyDataPage();

    // To Allow Excel Export
    public override void VerifyRenderingInServerForm(Control control)
    {
    }
    #endregion

    #region event handlers

    /// <summary>
    /// Runs on every request, postbacks included, and sets each grid's DataSource before any button
    /// or sorting event runs, which is why those handlers can cast DataSource back to a DataTable.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            
            // Without the stored condition there is no SQL to run, so the page shows a message and
            // stops.
            if (Session["Custom_Report_Condition"] == null)
            {
                lblMessage.Text = "Login Again";
                lblMessage.Visible = true;
                return;
            }

            int reportIdValue;
            // Anything that does not parse as an int, such as "abc" or a missing value, becomes
            // "0", so the lookups below only receive an integer's text.
            string reportId = int.TryParse(Request.QueryString["Report_Id"], out reportIdValue) ? reportIdValue.ToString() : "0";

            FunctionClassObj.ExecuteScalarString("SELECT Report_Query FROM Custom_Report_Master WHERE Report_ID ='" + reportId + "'");
            // The label holds the report SQL from here on; the TMS check below searches this text
            // for a table name.
            lblMessage.Text = Session["Custom_Report_Condition"].ToString();
            lblMessage.Text = lblMessage.Text.Replace("$$SESSION_USER_NAME$$", Convert.ToString(Session["User_Name"]));

            // Only Tables[0] is displayed, totalled or exported; all tables are handed to the RDLC
            // viewer.
            DataSet ds = FunctionClassObj.GetDataSet(lblMessage.Text);
            Label4.Text = FunctionClassObj.ExecuteScalarString("SELECT Report_Name FROM Custom_Report_Master WHERE Report_ID ='" + reportId + "'");
            Rdlc_Report.Text = FunctionClassObj.ExecuteScalarString("SELECT Rdlc_Report FROM Custom_Report_Master WHERE Report_ID ='" + reportId + "'");

            if (ds.Tables[0].Rows.Count > 0)
            {

                #region "For Excel Report To Export Directly From Report"

                // The direct Excel path returns before the grand-total step, so this file has no
                // total row.
                if (Request.QueryString["ReportType"] == "Excel")
                {
                    GridView GVExcelReport = new GridView();
                    GVExcelReport.DataSource = FunctionClassObj.addIdentityColumn(ds.Tables[0], "Sr.No.", 1, 1);
                    GVExcelReport.DataBind();
                    ExportData(GVExcelReport, "report.xls", "Excel");
                    return;
                }

                #endregion

                #region "For TmsGrid"

                // Conversation mode needs both a Conversation column and SQL that mentions
                // TMS_Conversation_Master.
                if (ds.Tables[0].Columns.Contains("Conversation") && lblMessage.Text.Contains("TMS_Conversation_Master"))
                {
                    IsTMS.Checked = true;

                    for (int i = 0; ds.Tables[0].Rows.Count > i; i++)
                    {
                        // Stored text is HTML-encoded; decoding it lets the Literals built by
                        // AddToItemTemplate output it as markup.
                        ds.Tables[0].Rows[i]["Conversation"] = Server.HtmlDecode(ds.Tables[0].Rows[i]["Conversation"].ToString());
                        if (ds.Tables[0].Columns.Contains("Email_RawContent"))
                        {
                            ds.Tables[0].Rows[i]["Email_RawContent"] = Server.HtmlDecode(ds.Tables[0].Rows[i]["Email_RawContent"].ToString());
                        }
                    }

                    // Adds one TemplateField per table column in column order;
                    // GridView1_RowDataBound pairs grid column i with table column i, so the two
                    // orders must match.
                    for (int j = 0; ds.Tables[0].Columns.Count > j; j++)
                    {
                        TemplateField tmpfield = new TemplateField();
                        tmpfield.HeaderText = ds.Tables[0].Columns[j].ColumnName;
                        tmpfield.ItemTemplate = new AddToItemTemplate(ds.Tables[0].Columns[j].ColumnName);
                        GridView1.Columns.Add(tmpfield);
                    }
                    ds.Tables[0].AcceptChanges();
                }

                #endregion

                // The grid's second column is shown only when the result has a Link column;
                // otherwise it is removed when the grid has exactly two columns.
                if (ds.Tables[0].Columns.Contains("Link"))
                {
                    gvLogTable.Columns[1].Visible = true;
                }
                else if (gvLogTable.Columns.Count == 2)
                {
                    gvLogTable.Columns.RemoveAt(1);
                }

                #region "For Grand Total"
                // For each visible field with an aggregate chosen, returns the aggregate and the
                // column name it has in the result. For example, DISPLAY_NAME null with Field_Name
                // "T.Amount" gives "Amount", and DISPLAY_NAME '' with "[T].[Amount]" and function
                // SUM gives "TAmount_SUM".
                dtMain = FunctionClassObj.GetData("SELECT GRAND_TOTAL,CASE WHEN DISPLAY_NAME IS NULL THEN SUBSTRING(Field_Name, CHARINDEX('.',Field_Name)+1,200)" +
                                                   " WHEN DISPLAY_NAME='' AND Function_Name<>'--Select--' THEN REPLACE(REPLACE(REPLACE(Field_Name,'.',''),'[',''),']','')+'_'+Function_Name ELSE DISPLAY_NAME END Column_Name" +
                                                   " FROM CUSTOM_REPORT_DETAILS WHERE REPORT_ID=" + reportId + " AND VISIBLE_FIELD=1 AND GRAND_TOTAL <> '--Select--'");
                if (dtMain.Rows.Count > 0)
                {
                    // One new row collects every total; it is built before being added, so Compute
                    // never counts the total row itself.
                    DataRow dr = ds.Tables[0].NewRow();
                    for (int i = 0; dtMain.Rows.Count > i; i++)
                    {
                        // Only Int32 and Decimal columns get a total. A name missing from the
                        // result throws, and the outer catch reports it.
                        string type = ds.Tables[0].Columns[dtMain.Rows[i][1].ToString()].DataType.ToString();
                        if (type == "System.Int32" || type == "System.Decimal")
                        {
                            // The label goes into the first column only when that column holds
                            // strings.
                            if (ds.Tables[0].Columns[0].DataType == typeof(string))
                                dr[0] = "Total :";
                            // For example, GRAND_TOTAL "SUM" on column "Amount" builds
                            // "SUM([Amount])", and the empty filter means all rows are aggregated.
                            dr[dtMain.Rows[i][1].ToString()] = ds.Tables[0].Compute(dtMain.Rows[i][0].ToString() + "([" + dtMain.Rows[i][1].ToString() + "])", "");
                        }
                    }

                    ds.Tables[0].Rows.Add(dr);
                    ds.Tables[0].AcceptChanges();
                }

                #endregion

                #region "for rdlc"

                // The RDLC path is taken only when a layout name is set and
                // ~/RDLCReports/<name>.rdlc exists on disk.
                if (Rdlc_Report.Text.Trim() != "" && System.IO.File.Exists(Server.MapPath("~/RDLCReports/" + Rdlc_Report.Text.Trim() + ".rdlc")) == true)
                {
                    lnkExportData.Visible = Label4.Visible = false;
                    // Set but not bound, so btnExport_Click and gvLogTable_Sorting still find the
                    // table in this mode.
                    gvLogTable.DataSource = ds.Tables[0];
                    // The viewer is configured only on the first request; on postbacks it keeps
                    // its own state.
                    if (IsPostBack == false)
                    {
                        ReportViewer1.LocalReport.DataSources.Clear();
                        // Data source names are the layout name plus the table index, for example
                        // "Sales0" and "Sales1", so the RDLC datasets must use those names.
                        for (int i = 0; i < ds.Tables.Count; i++)
                            ReportViewer1.LocalReport.DataSources.Add(new Microsoft.Reporting.WebForms.ReportDataSource(Rdlc_Report.Text.Trim() + i, ds.Tables[i]));
                       
                        ReportViewer1.ProcessingMode = Microsoft.Reporting.WebForms.ProcessingMode.Local;
                        ReportViewer1.Visible = true;
                        ReportViewer1.LocalReport.ReportPath = Server.MapPath("~/RDLCReports/" + Rdlc_Report.Text.Trim() + ".rdlc");
                        ReportViewer1.LocalReport.Refresh();

                        ReportViewer1.Height = 700;
                        ReportViewer1.Width = 1200;

                    }
                }
                    #endregion
                else if (IsTMS.Checked == true)
                {
                    ReportViewer1.Visible = false;
                    // Must be stored before DataBind, because GridView1_RowDataBound reads the
                    // table from ViewState while binding.
                    ViewState["TmsData"] = ds.Tables[0];
                    GridView1.DataSource = ds.Tables[0];
                    GridView1.DataBind();
                }
                else
                {
                    ReportViewer1.Visible = false;
                    gvLogTable.DataSource = ds.Tables[0];
                    gvLogTable.DataBind();


                }

                // The export link and panel are shown only when the report's Allow_Export flag
                // converts to true.
                export.Visible = lnkExportData.Visible = Convert.ToBoolean(FunctionClassObj.ExecuteScalarString("SELECT ISNULL(Allow_Export,0) FROM Custom_Report_Master WHERE Report_Id =" + reportId));
            }
            else
            {
                // An empty first table hides the grid and both export controls and shows a message
                // in the title label.
                gvLogTable.Visible = false;
                Label4.Text = "No record found";
                lnkExportData.Visible = false;
                export.Visible = false;
            }

        }
        catch (Exception exc)
        {
            // Any failure in loading is shown in the report title label in place of the name.
            Label4.Text = "Error:" + exc.Message;
        }
    }

    /// <summary>
    /// Exports the table that Page_Load bound during this postback, taken from GridView1 in
    /// conversation mode and from gvLogTable otherwise. The file name is the trimmed text with dots
    /// removed and spaces changed to underscores, plus the extension from the list value; "my
    /// report.v2" with ".csv" gives "my_reportv2.csv". The format is the item's text, which must
    /// match a case label in ExportData.
    /// </summary>
    protected void btnExport_Click(object sender, EventArgs e)
    {
        GridView ExportGrid = new GridView();
        if (IsTMS.Checked == true)
        {
            ExportGrid.DataSource = FunctionClassObj.addIdentityColumn((DataTable)GridView1.DataSource, "Sr.No.", 1, 1);     // bind your grid with the same table as u binded..
        }
        else
        {
            ExportGrid.DataSource = FunctionClassObj.addIdentityColumn((DataTable)gvLogTable.DataSource, "Sr.No.", 1, 1);     // bind your grid with the same table as u binded..
        }
        ExportGrid.DataBind();

        ExportData(ExportGrid, txtFileName.Text.Trim().Replace(".", "").Replace(" ", "_") + ddlExportTo.SelectedValue, ddlExportTo.SelectedItem.Text);
    }

    #endregion

    #region  extra functions/procedures


    /// <summary>
    /// Writes the export straight to the response. Excel, Word and PowerPoint send the grid's
    /// rendered HTML under an Office content type, Text and CSV are built from cell text, and PDF
    /// is saved to a server file and then redirected to.
    /// </summary>
    public void ExportData(GridView gridViewToExport, string fileName, string fileFormat)
    {

        try
        {

            StringWriter sw = new StringWriter();
            HtmlTextWriter htw = new HtmlTextWriter(sw);
            StringBuilder sb = new StringBuilder();


            // Clearing discards page output buffered so far, and the header makes the browser
            // download the content under fileName.
            Response.Clear();
            Response.AddHeader("content-disposition", "attachment;filename=" + fileName);
            Response.Charset = "";

            // Keeps view state out of the markup that RenderControl produces.
            this.Page.EnableViewState = false;


            switch (fileFormat)
            {
                case "Excel":
                    Response.ContentType = "application/vnd.xls";            // for excel
                    gridViewToExport.RenderControl(htw);
                    Response.Write(sw.ToString());
                    Response.Flush();
                    // SuppressContent and CompleteRequest stop the page from rendering its own
                    // markup after the export has been flushed.
                    Response.SuppressContent = true;
                    Context.ApplicationInstance.CompleteRequest();
                    break;

                case "Word":
                    Response.ContentType = "application/vnd.word";
                    gridViewToExport.RenderControl(htw);
                    Response.Write(sw.ToString());
                    Response.Flush();
                    Response.SuppressContent = true;
                    Context.ApplicationInstance.CompleteRequest();
                    break;

                case "Power Point":
                    Response.ContentType = "application/vnd.ms-powerpoint";
                    gridViewToExport.RenderControl(htw);
                    Response.Write(sw.ToString());
                    Response.Flush();
                    Response.SuppressContent = true;
                    Context.ApplicationInstance.CompleteRequest();
                    break;

                case "Text":
                    Response.ContentType = "application/vnd.text";

                    // Cells are separated by single spaces; "&nbsp;" is what GridView writes for
                    // an empty cell, so it becomes a space.
                    for (int i = 0; i <= gridViewToExport.HeaderRow.Cells.Count - 1; i++)
                    {
                        sb.Append(gridViewToExport.HeaderRow.Cells[i].Text + " ");
                    }
                    sb.Append(htw.NewLine);
                    for (int i = 0; i <= gridViewToExport.Rows.Count - 1; i++)
                    {
                        for (int j = 0; j <= gridViewToExport.Rows[i].Cells.Count - 1; j++)
                        {
                            sb.Append(gridViewToExport.Rows[i].Cells[j].Text.Replace("&nbsp;", " ") + " ");
                        }
                        sb.Append(htw.NewLine);
                    }



                    // Wrapping the builder only serves to get its text for Response.Write.
                    sw = new StringWriter(sb);
                    Response.Write(sw.ToString());
                    Response.Flush();
                    Response.SuppressContent = true;
                    Context.ApplicationInstance.CompleteRequest();

                    break;

                case "CSV":
                    Response.ContentType = "application/vnd.text";

                    //get column 

                    for (int i = 0; i <= gridViewToExport.HeaderRow.Cells.Count - 1; i++)
                    {
                        sb.Append(gridViewToExport.HeaderRow.Cells[i].Text);

                        // No comma follows the last header cell, and no value is quoted, so a
                        // comma inside a cell shifts the columns. Data cells are joined with ", ",
                        // so a header reads "A,B" and a row reads "1, 2".
                        if (i != (gridViewToExport.HeaderRow.Cells.Count - 1))
                        {
                            sb.Append(",");
                        }

                    }

                    sb.Append(htw.NewLine);
                    for (int i = 0; i <= gridViewToExport.Rows.Count - 1; i++)
                    {
                        for (int j = 0; j <= gridViewToExport.Rows[i].Cells.Count - 1; j++)
                        {
                            sb.Append(gridViewToExport.Rows[i].Cells[j].Text.Replace("&nbsp;", " "));

                            if (j != (gridViewToExport.Rows[i].Cells.Count - 1))
                            {
                                sb.Append(", ");
                            }
                        }
                        sb.Append(htw.NewLine);
                    }


                    sw = new StringWriter(sb);
                    Response.Write(sw.ToString());
                    Response.Flush();
                    Response.SuppressContent = true;
                    Context.ApplicationInstance.CompleteRequest();

                    break;

                case "PDF":


                    // Uses a custom page size of 1000 by 800 points.
                    Document document = new Document(new Rectangle(1000, 800));
                    // Server.MapPath("temp") resolves relative to the current request's folder,
                    // and FileMode.Create overwrites a file with the same name.
                    FileStream pdfFile = new FileStream(Server.MapPath("temp") + "\\" + fileName, FileMode.Create);
                    PdfWriter iTextPdfWriter = PdfWriter.GetInstance(document, pdfFile);
                    document.Open();

                    // The column count comes from the first data row, so an empty grid throws here
                    // and the catch reports it.
                    iTextSharp.text.Table iTextPDFTable = new iTextSharp.text.Table(gridViewToExport.Rows[0].Cells.Count, gridViewToExport.Rows.Count);
                    iTextPDFTable.Padding = 1;
                    iTextPDFTable.Spacing = 1;

                    for (int i = 0; i <= gridViewToExport.HeaderRow.Cells.Count - 1; i++)
                    {
                        Cell iTextPDFHeaderCell = new Cell(gridViewToExport.HeaderRow.Cells[i].Text);
                        // Header cells are marked as header cells and added before the data cells.
                        iTextPDFHeaderCell.Header = true;
                        iTextPDFTable.AddCell(iTextPDFHeaderCell);
                    }


                    for (int i = 0; i <= gridViewToExport.Rows.Count - 1; i++)
                    {
                        for (int j = 0; j <= gridViewToExport.Rows[i].Cells.Count - 1; j++)
                        {
                            Cell iTextPDFCell = new Cell(gridViewToExport.Rows[i].Cells[j].Text.Replace("&nbsp;", " "));
                            iTextPDFTable.AddCell(iTextPDFCell);
                        }
                    }

                    document.Add(iTextPDFTable);
                    document.Close();
                    pdfFile.Close();
                    // Redirects the browser to the saved PDF so that it is downloaded from the
                    // temp folder.
                    Response.Redirect("~/temp//" + fileName);
                    break;

                default:
                    // Reached when the selected item's text matches none of the case labels.
                    mydatapageobj.DisplayMessage("No suitable file format found!!");
                    break;
            }


        }
        catch (Exception ex)
        {
            mydatapageobj.DisplayMessage(ex.Message);
        }
    }

    #endregion
    /// <summary>
    /// Closes the export popup.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        ModalPopupExtender1.Hide();
    }
    /// <summary>
    /// Sorts the table Page_Load set on this postback by the clicked column's sort expression, then
    /// rebinds.
    /// </summary>
    protected void gvLogTable_Sorting(object sender, GridViewSortEventArgs e)
    {
        gvLogTable.DataSource = FunctionClassObj.SortDataTable((DataTable)gvLogTable.DataSource, e.SortExpression);
        gvLogTable.DataBind();
    }

    #region TmsGridViw

    /// <summary>
    /// Gives each cell one Literal whose ID is the column name, which is how GridView1_RowDataBound
    /// finds the control to fill.
    /// </summary>
    public class AddToItemTemplate : ITemplate
    {
        private string Columnname = "";
        public AddToItemTemplate(string ColumnName)
        {
            this.Columnname = ColumnName;
        }
        public void InstantiateIn(System.Web.UI.Control container)
        {
            Literal l = new Literal();
            l.ID = Columnname;
            container.Controls.Add(l);

        }
    }


    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // Reloaded for every row, header rows included, from the copy saved before binding.
        dtTemp = (DataTable)ViewState["TmsData"];

        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // Uses the data row's index into the saved table and the column index i for both the
            // Literal's ID and the value, relying on grid columns and table columns being in the
            // same order.
            for (int i = 0; GridView1.Columns.Count > i; i++)
            {
                ((Literal)e.Row.FindControl(dtTemp.Columns[i].ColumnName)).Text = dtTemp.Rows[e.Row.RowIndex][i].ToString();

            }
        }

    }
    #endregion

    protected void GridView1_RowCreated(object sender, GridViewRowEventArgs e)
    {

    }
    protected void gvLogTable_RowCreated(object sender, GridViewRowEventArgs e)
    {
    }
}
