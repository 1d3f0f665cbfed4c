<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="CustomReportDesigner" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <script>function PrintOpen() { window.print(); }</script>
  <p>
    <asp:LinkButton ID="imgBtnFirst" runat="server" Text="First" OnClick="imgBtnFirst_Click" />
    <asp:LinkButton ID="imgBtnPrevious" runat="server" Text="Previous" OnClick="imgBtnPrevious_Click" />
    <asp:LinkButton ID="imgBtnNext" runat="server" Text="Next" OnClick="imgBtnNext_Click" />
    <asp:LinkButton ID="imgBtnLast" runat="server" Text="Last" OnClick="imgBtnLast_Click" />
    | <asp:LinkButton ID="imgBtnAdd" runat="server" Text="Add" OnClick="imgBtnAdd_Click" />
    <asp:LinkButton ID="imgBtnSave" runat="server" Text="Save" ValidationGroup="save" OnClick="imgBtnSave_Click" />
    <asp:LinkButton ID="imgBtnCancel" runat="server" Text="Cancel" OnClick="imgBtnCancel_Click" />
    <asp:LinkButton ID="imgBtnDelete" runat="server" Text="Delete" OnClick="imgBtnDelete_Click" />
    <asp:LinkButton ID="btnCopy" runat="server" Text="Copy" OnClick="btnCopy_Click" />
    <asp:LinkButton ID="ImageSearch" runat="server" Text="Search" OnClick="ImageSearch_Click" />
    | Report <asp:DropDownList ID="CustomReportList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ProcessReportList_SelectedIndexChanged" />
  </p>
  <p>
    Report Name <asp:TextBox ID="txtReportName" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtReportName" ErrorMessage="Enter the report name." ValidationGroup="save" />
    <asp:CheckBox ID="Custom_Query" runat="server" Text="Custom Query" AutoPostBack="true" OnCheckedChanged="Custom_Query_CheckedChanged" />
  </p>
  <%-- at the top level, so that Mono writes the query without indenting it --%>
<asp:TextBox ID="Report_Query" runat="server" TextMode="MultiLine" Rows="8" Columns="100" Enabled="false" />
  <div style="display:none">
    <asp:Label ID="lblCurrentPosition" runat="server" Text="1" />
    <asp:Label ID="lblAddRight" runat="server" />
    <asp:Label ID="lblEditRight" runat="server" />
    <asp:Label ID="lblDelRight" runat="server" />
    <asp:Label ID="lblMode" runat="server" Text="Edit" />
    <asp:Label ID="lblReportId" runat="server" />
    <asp:Label ID="lblRowId" runat="server" Text="0" />
  </div>
  <ajaxToolkit:TabContainer ID="TabContainer1" runat="server" AutoPostBack="true" OnActiveTabChanged="TabContainer1_ActiveTabChanged">
    <ajaxToolkit:TabPanel ID="TabPanelTables" runat="server" HeaderText="Tables">
      <ContentTemplate>
        <asp:GridView ID="gvReporttables" runat="server" AutoGenerateColumns="false"
          OnRowEditing="gvReporttables_RowEditing" OnRowDeleting="gvReporttables_RowDeleting" OnRowDataBound="gvReporttables_RowDataBound">
          <Columns>
            <asp:TemplateField HeaderText="Left Table"><ItemTemplate>
              <asp:DropDownList ID="Left_Table_Name" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Left_Table_Name_SelectedIndexChanged" />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Left Column"><ItemTemplate>
              <asp:DropDownList ID="Left_Column_Name" runat="server" />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Join"><ItemTemplate>
              <asp:DropDownList ID="Join_Name" runat="server">
                <asp:ListItem>--Select--</asp:ListItem>
                <asp:ListItem>Default</asp:ListItem>
                <asp:ListItem>INNER</asp:ListItem>
                <asp:ListItem>LEFT</asp:ListItem>
                <asp:ListItem>RIGHT</asp:ListItem>
                <asp:ListItem>FULL</asp:ListItem>
              </asp:DropDownList>
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Right Table"><ItemTemplate>
              <asp:DropDownList ID="Right_Table_Name" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Right_Table_Name_SelectedIndexChanged" />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Right Column"><ItemTemplate>
              <asp:DropDownList ID="Right_Column_Name" runat="server" />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Order"><ItemTemplate>
              <asp:TextBox ID="Order_No" runat="server" Text='<%# Eval("Order_No") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate>
              <asp:LinkButton ID="lnkBtnUP" runat="server" Text="UP" CommandArgument='<%# Eval("Order_No") %>' OnClick="lnkBtnUP_Click" />
              <asp:LinkButton ID="lnkBtnDOWN" runat="server" Text="DOWN" CommandArgument='<%# Eval("Order_No") %>' OnClick="lnkBtnUP_Click" />
            </ItemTemplate></asp:TemplateField>
            <asp:CommandField ShowEditButton="true" EditText="Insert" ShowDeleteButton="true" />
          </Columns>
        </asp:GridView>
        <asp:LinkButton ID="LinkButtonAddReportTable" runat="server" Text="Add Table" OnClick="LinkButtonAddReportTable_Click" />
      </ContentTemplate>
    </ajaxToolkit:TabPanel>
    <ajaxToolkit:TabPanel ID="TabPanelFields" runat="server" HeaderText="Fields">
      <ContentTemplate>
        <asp:GridView ID="gvDetails" runat="server" AutoGenerateColumns="false"
          OnRowEditing="gvDetails_RowEditing" OnRowDeleting="gvDetails_RowDeleting" OnRowDataBound="gvDetails_RowDataBound">
          <Columns>
            <asp:TemplateField HeaderText="Field"><ItemTemplate>
              <asp:DropDownList ID="Field_Name" runat="server" />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Function"><ItemTemplate>
              <asp:DropDownList ID="Function_Name" runat="server">
                <asp:ListItem>--Select--</asp:ListItem>
                <asp:ListItem>SUM</asp:ListItem>
                <asp:ListItem>COUNT</asp:ListItem>
                <asp:ListItem>AVG</asp:ListItem>
                <asp:ListItem>MIN</asp:ListItem>
                <asp:ListItem>MAX</asp:ListItem>
              </asp:DropDownList>
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Type"><ItemTemplate>
              <asp:TextBox ID="Field_Type" runat="server" Text='<%# Eval("Field_Type") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Formula"><ItemTemplate>
              <asp:TextBox ID="Field_Formula" runat="server" Text='<%# Eval("Field_Formula") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Display Name"><ItemTemplate>
              <asp:TextBox ID="Display_Name" runat="server" Text='<%# Eval("Display_Name") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Criteria"><ItemTemplate>
              <asp:TextBox ID="Criteria" runat="server" Text='<%# Eval("Criteria") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Order By"><ItemTemplate>
              <asp:CheckBox ID="Order_By" runat="server" Checked='<%# Eval("Order_By").ToString() == "True" %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Group By"><ItemTemplate>
              <asp:CheckBox ID="Group_By" runat="server" Checked='<%# Eval("Group_By").ToString() == "True" %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Visible"><ItemTemplate>
              <asp:CheckBox ID="Visible_Field" runat="server" Checked='<%# Eval("Visible_Field").ToString() == "True" %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Grand Total"><ItemTemplate>
              <asp:DropDownList ID="Grand_Total" runat="server">
                <asp:ListItem>--Select--</asp:ListItem>
                <asp:ListItem>Sum</asp:ListItem>
                <asp:ListItem>Count</asp:ListItem>
                <asp:ListItem>Avg</asp:ListItem>
                <asp:ListItem>Min</asp:ListItem>
                <asp:ListItem>Max</asp:ListItem>
              </asp:DropDownList>
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Order"><ItemTemplate>
              <asp:TextBox ID="Order_No" runat="server" Text='<%# Eval("Order_No") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate>
              <asp:LinkButton ID="lnkUpMaster" runat="server" Text="UP" CommandArgument='<%# Eval("Order_No") %>' OnClick="lnkUpDownMaster_Click" />
              <asp:LinkButton ID="lnkDownMaster" runat="server" Text="DOWN" CommandArgument='<%# Eval("Order_No") %>' OnClick="lnkUpDownMaster_Click" />
            </ItemTemplate></asp:TemplateField>
            <asp:CommandField ShowEditButton="true" EditText="Insert" ShowDeleteButton="true" />
          </Columns>
        </asp:GridView>
        <asp:LinkButton ID="LinkButtonAddLink" runat="server" Text="Add Field" OnClick="LinkButtonAddLink_Click" />
      </ContentTemplate>
    </ajaxToolkit:TabPanel>
    <ajaxToolkit:TabPanel ID="TabPanelSearch" runat="server" HeaderText="Search Fields">
      <ContentTemplate>
        <asp:GridView ID="gvSearchFields" runat="server" AutoGenerateColumns="false"
          OnRowEditing="gvSearchFields_RowEditing" OnRowDeleting="gvSearchFields_RowDeleting" OnRowDataBound="gvSearchFields_RowDataBound">
          <Columns>
            <asp:TemplateField HeaderText="On Click"><ItemTemplate>
              <asp:TextBox ID="Click_Value" runat="server" Text='<%# Eval("Click_Value") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="By On Click"><ItemTemplate>
              <asp:CheckBox ID="By_On_Click" runat="server" Checked='<%# Eval("By_On_Click").ToString() == "True" %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Field"><ItemTemplate>
              <asp:DropDownList ID="Search_Field" runat="server" />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Display"><ItemTemplate>
              <asp:TextBox ID="Display_Field" runat="server" Text='<%# Eval("Display_Field") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Default Value"><ItemTemplate>
              <asp:TextBox ID="Default_Value" runat="server" Text='<%# Eval("Default_Value") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Allow Null"><ItemTemplate>
              <asp:CheckBox ID="Allow_Null" runat="server" Checked='<%# Eval("Allow_Null").ToString() == "True" %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="By Other DB"><ItemTemplate>
              <asp:CheckBox ID="By_Other_Db" runat="server" Checked='<%# Eval("By_Other_Db").ToString() == "True" %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Control"><ItemTemplate>
              <asp:DropDownList ID="Control_Type" runat="server">
                <asp:ListItem>Text Box</asp:ListItem>
                <asp:ListItem>Drop Down</asp:ListItem>
                <asp:ListItem>List Box</asp:ListItem>
                <asp:ListItem>Date Time Picker</asp:ListItem>
              </asp:DropDownList>
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Values"><ItemTemplate>
              <asp:TextBox ID="Combo_Value" runat="server" Text='<%# Eval("Combo_Value") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Operator"><ItemTemplate>
              <asp:DropDownList ID="Default_Operator" runat="server">
                <asp:ListItem>--Select--</asp:ListItem>
                <asp:ListItem>LIKE</asp:ListItem>
                <asp:ListItem>=</asp:ListItem>
                <asp:ListItem Value="<=" Text="<=" />
                <asp:ListItem Value=">=" Text=">=" />
                <asp:ListItem>!=</asp:ListItem>
              </asp:DropDownList>
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Order"><ItemTemplate>
              <asp:TextBox ID="Order_No" runat="server" Text='<%# Eval("Order_No") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Parameter"><ItemTemplate>
              <asp:TextBox ID="Parameter" runat="server" Text='<%# Eval("Parameter") %>' />
            </ItemTemplate></asp:TemplateField>
            <asp:TemplateField><ItemTemplate>
              <asp:LinkButton ID="lnkUpSearch" runat="server" Text="UP" CommandArgument='<%# Eval("Order_No") %>' OnClick="lnkUpDownSearch_Click" />
              <asp:LinkButton ID="lnkDownSearch" runat="server" Text="DOWN" CommandArgument='<%# Eval("Order_No") %>' OnClick="lnkUpDownSearch_Click" />
            </ItemTemplate></asp:TemplateField>
            <asp:CommandField ShowEditButton="true" EditText="Insert" ShowDeleteButton="true" />
          </Columns>
        </asp:GridView>
        <asp:LinkButton ID="LinkButton1" runat="server" Text="Add Search Field" OnClick="LinkButton1_Click" />
      </ContentTemplate>
    </ajaxToolkit:TabPanel>
    <ajaxToolkit:TabPanel ID="TabPanelUsers" runat="server" HeaderText="Users">
      <ContentTemplate>
        <asp:CheckBox ID="chkSelectAll" runat="server" Text="Select All" AutoPostBack="true" OnCheckedChanged="chkSelectAll_CheckedChanged" />
        <asp:DataList ID="dlUsers" runat="server">
          <ItemTemplate>
            <asp:CheckBox ID="UserName" runat="server" Text='<%# Eval("User_Name") %>' ToolTip='<%# Eval("User_Id") %>' Checked='<%# Convert.ToBoolean(Eval("IsChecked")) %>' />
          </ItemTemplate>
        </asp:DataList>
      </ContentTemplate>
    </ajaxToolkit:TabPanel>
    <ajaxToolkit:TabPanel ID="TabPanelOptions" runat="server" HeaderText="Options">
      <ContentTemplate>
        RDLC Report <asp:TextBox ID="txtRDLCReport" runat="server" />
        <asp:CheckBox ID="Allow_Export" runat="server" Text="Allow Export" />
      </ContentTemplate>
    </ajaxToolkit:TabPanel>
    <ajaxToolkit:TabPanel ID="TabPanelList" runat="server" HeaderText="List">
      <ContentTemplate>
        <asp:Panel ID="SearchForm" runat="server" Visible="false">
          <asp:DropDownList ID="ddSearch" runat="server">
            <asp:ListItem>--Select--</asp:ListItem>
            <asp:ListItem Value="sReport_Name">Report Name</asp:ListItem>
            <asp:ListItem Value="nReport_Id">Report Id</asp:ListItem>
          </asp:DropDownList>
          <asp:DropDownList ID="Search_Opr1" runat="server">
            <asp:ListItem>Start With</asp:ListItem>
            <asp:ListItem>End With</asp:ListItem>
            <asp:ListItem>Like</asp:ListItem>
            <asp:ListItem>=</asp:ListItem>
            <asp:ListItem Value="<" Text="<" />
            <asp:ListItem Value=">" Text=">" />
            <asp:ListItem Value="<>" Text="<>" />
          </asp:DropDownList>
          <asp:TextBox ID="txtSearch" runat="server" />
          <asp:RadioButtonList ID="RadioButtonList1" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
            <asp:ListItem Selected="True">AND</asp:ListItem>
            <asp:ListItem>OR</asp:ListItem>
          </asp:RadioButtonList>
          <asp:DropDownList ID="ddSearch1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSearch1_SelectedIndexChanged">
            <asp:ListItem>--Select--</asp:ListItem>
            <asp:ListItem Value="sReport_Name">Report Name</asp:ListItem>
            <asp:ListItem Value="nReport_Id">Report Id</asp:ListItem>
          </asp:DropDownList>
          <asp:DropDownList ID="Search_Opr2" runat="server">
            <asp:ListItem>Start With</asp:ListItem>
            <asp:ListItem>End With</asp:ListItem>
            <asp:ListItem>Like</asp:ListItem>
            <asp:ListItem>=</asp:ListItem>
            <asp:ListItem Value="<" Text="<" />
            <asp:ListItem Value=">" Text=">" />
            <asp:ListItem Value="<>" Text="<>" />
          </asp:DropDownList>
          <asp:TextBox ID="txtSearch1" runat="server" />
          <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtSearch1" ErrorMessage="Enter the second search value" Enabled="false" />
          <asp:Button ID="BtnSearch" runat="server" Text="Search" OnClick="BtnSearch_Click" />
        </asp:Panel>
        <asp:LinkButton ID="printButton" runat="server" Text="Print" OnClick="printButton_Click" />
        <asp:LinkButton ID="printExcel" runat="server" Text="Excel" OnClick="printExcel_Click" />
        <asp:LinkButton ID="printWord" runat="server" Text="Word" OnClick="printWord_Click" />
        <asp:DataGrid ID="dgvSearchGrid" runat="server" AutoGenerateColumns="true" OnItemCommand="dgvSearchGrid_ItemCommand">
          <Columns>
            <asp:ButtonColumn CommandName="Edit" Text="Edit" />
          </Columns>
        </asp:DataGrid>
      </ContentTemplate>
    </ajaxToolkit:TabPanel>
    <ajaxToolkit:TabPanel ID="TabPanelConsole" runat="server" HeaderText="Execute Query">
      <ContentTemplate>
        <asp:TextBox ID="txtExecuteQuery" runat="server" TextMode="MultiLine" Rows="6" Columns="100" /><br />
        <asp:Button ID="btnExecuteQuery" runat="server" Text="Execute" OnClick="btnExecuteQuery_Click" />
        <asp:Label ID="lblmsg" runat="server" />
        <asp:GridView ID="GRDExecuteQuery" runat="server" />
        <asp:GridView ID="GRDExecuteQuery1" runat="server" />
        <asp:GridView ID="GRDExecuteQuery2" runat="server" />
        <asp:GridView ID="GRDExecuteQuery3" runat="server" />
        <asp:GridView ID="GRDExecuteQuery4" runat="server" />
      </ContentTemplate>
    </ajaxToolkit:TabPanel>
    <ajaxToolkit:TabPanel ID="TabPanelRdlc" runat="server" HeaderText="RDLC">
      <ContentTemplate>
        Report <asp:DropDownList ID="ddlRDLCReport" runat="server" />
        <asp:FileUpload ID="FURDLCFile" runat="server" />
        <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" />
      </ContentTemplate>
    </ajaxToolkit:TabPanel>
  </ajaxToolkit:TabContainer>
</asp:Content>
