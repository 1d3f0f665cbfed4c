<%@ Page Language="C#" AutoEventWireup="true" Inherits="CustomReportView" %>
<%@ Register Assembly="Microsoft.ReportViewer.WebForms" Namespace="Microsoft.Reporting.WebForms" TagPrefix="rsweb" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
  <title>Report</title>
</head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <asp:Label ID="lblMessage" runat="server" Visible="false" />
    <div style="display:none">
      <asp:CheckBox ID="IsTMS" runat="server" />
      <asp:Label ID="Rdlc_Report" runat="server" />
    </div>
    <h3><asp:Label ID="Label4" runat="server" /></h3>
    <asp:HyperLink ID="lnkExportData" runat="server" NavigateUrl="#" Text="Export" />
    <ajaxToolkit:ModalPopupExtender ID="ModalPopupExtender1" runat="server" TargetControlID="lnkExportData" PopupControlID="export" />
    <div id="export" runat="server">
      <asp:Label ID="Label1" runat="server" Text="Export" />
      <asp:Label ID="Label2" runat="server" Text="Export To" />
      <asp:DropDownList ID="ddlExportTo" runat="server">
        <asp:ListItem Value=".xls">Excel</asp:ListItem>
        <asp:ListItem Value=".doc">Word</asp:ListItem>
        <asp:ListItem Value=".ppt">Power Point</asp:ListItem>
        <asp:ListItem Value=".txt">Text</asp:ListItem>
        <asp:ListItem Value=".csv">CSV</asp:ListItem>
        <asp:ListItem Value=".pdf">PDF</asp:ListItem>
      </asp:DropDownList>
      <asp:Label ID="Label3" runat="server" Text="File Name" />
      <asp:TextBox ID="txtFileName" runat="server" />
      <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtFileName" ErrorMessage="Enter the file name" Text="*" ValidationGroup="export" />
      <asp:Button ID="btnExport" runat="server" Text="Export" ValidationGroup="export" OnClick="btnExport_Click" />
      <asp:Button ID="btnCancel" runat="server" Text="Cancel" CausesValidation="false" OnClick="btnCancel_Click" />
    </div>
    <rsweb:ReportViewer ID="ReportViewer1" runat="server" Visible="false" />
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
      <ContentTemplate>
        <asp:GridView ID="gvLogTable" runat="server" AutoGenerateColumns="true" AllowSorting="true" OnSorting="gvLogTable_Sorting" OnRowCreated="gvLogTable_RowCreated">
          <Columns>
            <asp:TemplateField Visible="false" />
            <asp:HyperLinkField DataNavigateUrlFields="Link" Text="Open" Target="_blank" Visible="false" />
          </Columns>
        </asp:GridView>
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" OnRowDataBound="GridView1_RowDataBound" OnRowCreated="GridView1_RowCreated" />
      </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="UpdatePanel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
  </form>
</body>
</html>
