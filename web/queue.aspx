<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="Queue" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <asp:UpdatePanel ID="updatpannel1" runat="server">
    <ContentTemplate>
      <ajaxToolkit:TabContainer ID="TabContainer1" runat="server" AutoPostBack="true" OnActiveTabChanged="TabContainer1_ActiveTabChanged">
        <ajaxToolkit:TabPanel ID="TabPanelList" runat="server" HeaderText="List">
          <ContentTemplate>
            Queue <asp:TextBox ID="txtsearchqueuename" runat="server" />
            <asp:Button ID="btnsearchrecord" runat="server" Text="Search" OnClick="btnsearchrecord_Click" />
            <asp:LinkButton ID="lnkexporttoexcel" runat="server" Text="Export to Excel" OnClick="lnkexporttoexcel_Click" />
            Show <asp:DropDownList ID="ddlpagesize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlpagesize_SelectedIndexChanged" /> entries
            <asp:GridView ID="GvSearchRecord" runat="server" AutoGenerateColumns="false" AllowSorting="true"
              CurrentSortField="name" CurrentSortDirection="ASC"
              OnRowCommand="GvSearchRecord_RowCommand" OnSorting="GvSearchRecord_Sorting" OnRowCreated="GvSearchRecord_RowCreated">
              <Columns>
                <asp:BoundField DataField="queue_id" HeaderText="Id" />
                <asp:BoundField DataField="name" HeaderText="Queue" SortExpression="name" />
                <asp:BoundField DataField="email_id" HeaderText="Email Accounts" SortExpression="email_id" />
                <asp:BoundField DataField="isactive" HeaderText="Active" SortExpression="isactive" />
                <asp:TemplateField>
                  <ItemTemplate>
                    <asp:LinkButton ID="lnkedit" runat="server" Text="Edit" CommandName="editrecord" />
                    <asp:LinkButton ID="lnkdelete" runat="server" Text="Delete" CommandName="deleterecord" />
                  </ItemTemplate>
                </asp:TemplateField>
              </Columns>
            </asp:GridView>
            Showing <span id="spanstartpage" runat="server"></span> to <span id="spanendpage" runat="server"></span> of <span id="spantotalentries" runat="server"></span> entries
            <ul>
              <asp:Repeater ID="rptPager" runat="server" OnItemDataBound="rptPager_ItemDataBound">
                <ItemTemplate>
                  <li id="p1" runat="server"><asp:LinkButton ID="lnkPage" runat="server" Text='<%#Eval("Text") %>' CommandArgument='<%#Eval("Value") %>' Enabled='<%#Eval("Enabled") %>' OnClick="Page_Changed" /></li>
                </ItemTemplate>
              </asp:Repeater>
            </ul>
          </ContentTemplate>
        </ajaxToolkit:TabPanel>
        <ajaxToolkit:TabPanel ID="TabPanelAdd" runat="server" HeaderText="Add">
          <ContentTemplate>
            Queue Name <asp:TextBox ID="txtqueuename" runat="server" />
            Ticket Prefix <asp:TextBox ID="txtprefix" runat="server" />
            Default Priority <asp:DropDownList ID="ddlDefPriority" runat="server" />
            Incoming Close Status <asp:DropDownList ID="ddlIncoming_Close_Status" runat="server" />
            <asp:CheckBox ID="chkisplaintext" runat="server" Text="Plain Text" />
            <asp:CheckBox ID="chkactive" runat="server" Text="Active" />
            <asp:CheckBox ID="cbAutoAssign" runat="server" Text="Auto Assign" />
            <asp:CheckBox ID="cbAutoReply" runat="server" Text="Stop Auto Reply" />
            <asp:CheckBox ID="IsHappyCode" runat="server" Text="Happy Code" />
            <asp:CheckBox ID="cbEscalation" runat="server" Text="Escalation" />
            <asp:CheckBox ID="CBAssignShiftWise" runat="server" Text="Assign Shift Wise" />
            <asp:CheckBox ID="CBAssignOnView" runat="server" Text="Assign On View" />
            Assign Before Shift (min) <asp:TextBox ID="txtBeforeAssignShiftMin" runat="server" />
            Don't Read Mail Before (dd/MM/yyyy) <asp:TextBox ID="txtDontGenerateBefore" runat="server" />
            Categories <asp:ListBox ID="ddlCategory" runat="server" SelectionMode="Multiple" />
            Statuses <asp:ListBox ID="ddlStatus" runat="server" SelectionMode="Multiple" />
            SMS API <asp:TextBox ID="txtSmsApi" runat="server" />
            Closing Mail <asp:TextBox ID="txtClosingMail" runat="server" />
            Don't Generate Ticket <asp:TextBox ID="txtDontGenerate" runat="server" />
            Disable Auto Reply <asp:TextBox ID="txtDisableAutoReply" runat="server" />
            Don't Generate Ticket Domains <asp:TextBox ID="txtDontGenerateDomains" runat="server" />
            Disable Auto Reply Domains <asp:TextBox ID="txtDisableAutoReplyDomains" runat="server" />
            <asp:GridView ID="GvEmailAccountsMap" runat="server" AutoGenerateColumns="false" OnRowCommand="GvEmailAccountsMap_RowCommand" OnRowDataBound="GvEmailAccountsMap_RowDataBound">
              <Columns>
                <asp:TemplateField HeaderText="Default Email Account"><ItemTemplate> <asp:DropDownList ID="default_account_id" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Send Email Account"><ItemTemplate> <asp:DropDownList ID="send_account_id" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField><ItemTemplate> <asp:LinkButton ID="lnkremoverow" runat="server" Text="Remove" CommandName="removerow" /></ItemTemplate></asp:TemplateField>
              </Columns>
            </asp:GridView>
            <asp:LinkButton ID="lnkactionsaddnewrow" runat="server" Text="Add Row" OnClick="lnkactionsaddnewrow_Click" />
            <table id="TemplateGrid" runat="server">
              <tr><th>Action</th><th>Template</th><th>Customer Email</th><th>Customer SMS</th><th>User Email</th><th>User SMS</th></tr>
              <tr><td><asp:Label ID="lblAction_0" runat="server" Text="Open" /></td><td><asp:DropDownList ID="ddlTemplate_0" runat="server" /></td><td><asp:CheckBox ID="cbCustomerEmail_0" runat="server" /></td><td><asp:CheckBox ID="cbCustomerSms_0" runat="server" /></td><td><asp:CheckBox ID="cbUserEmail_0" runat="server" /></td><td><asp:CheckBox ID="cbUserSms_0" runat="server" /></td></tr>
              <tr><td><asp:Label ID="lblAction_1" runat="server" Text="Pending" /></td><td><asp:DropDownList ID="ddlTemplate_1" runat="server" /></td><td><asp:CheckBox ID="cbCustomerEmail_1" runat="server" /></td><td><asp:CheckBox ID="cbCustomerSms_1" runat="server" /></td><td><asp:CheckBox ID="cbUserEmail_1" runat="server" /></td><td><asp:CheckBox ID="cbUserSms_1" runat="server" /></td></tr>
              <tr><td><asp:Label ID="lblAction_2" runat="server" Text="Closed" /></td><td><asp:DropDownList ID="ddlTemplate_2" runat="server" /></td><td><asp:CheckBox ID="cbCustomerEmail_2" runat="server" /></td><td><asp:CheckBox ID="cbCustomerSms_2" runat="server" /></td><td><asp:CheckBox ID="cbUserEmail_2" runat="server" /></td><td><asp:CheckBox ID="cbUserSms_2" runat="server" /></td></tr>
              <tr><td><asp:Label ID="lblAction_3" runat="server" Text="Reopen" /></td><td><asp:DropDownList ID="ddlTemplate_3" runat="server" /></td><td><asp:CheckBox ID="cbCustomerEmail_3" runat="server" /></td><td><asp:CheckBox ID="cbCustomerSms_3" runat="server" /></td><td><asp:CheckBox ID="cbUserEmail_3" runat="server" /></td><td><asp:CheckBox ID="cbUserSms_3" runat="server" /></td></tr>
              <tr><td><asp:Label ID="lblAction_4" runat="server" Text="Manual Assign" /></td><td><asp:DropDownList ID="ddlTemplate_4" runat="server" /></td><td><asp:CheckBox ID="cbCustomerEmail_4" runat="server" /></td><td><asp:CheckBox ID="cbCustomerSms_4" runat="server" /></td><td><asp:CheckBox ID="cbUserEmail_4" runat="server" /></td><td><asp:CheckBox ID="cbUserSms_4" runat="server" /></td></tr>
              <tr><td><asp:Label ID="lblAction_5" runat="server" Text="Auto Assign" /></td><td><asp:DropDownList ID="ddlTemplate_5" runat="server" /></td><td><asp:CheckBox ID="cbCustomerEmail_5" runat="server" /></td><td><asp:CheckBox ID="cbCustomerSms_5" runat="server" /></td><td><asp:CheckBox ID="cbUserEmail_5" runat="server" /></td><td><asp:CheckBox ID="cbUserSms_5" runat="server" /></td></tr>
            </table>
            <asp:GridView ID="GvEmailAccounts" runat="server" AutoGenerateColumns="false" OnRowCommand="GvEmailAccounts_RowCommand" OnRowDataBound="GvEmailAccounts_RowDataBound">
              <Columns>
                <asp:TemplateField HeaderText="Email Account"><ItemTemplate> <asp:DropDownList ID="account_id" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField><ItemTemplate> <asp:LinkButton ID="lnkremoverow" runat="server" Text="Remove" CommandName="removerow" /></ItemTemplate></asp:TemplateField>
              </Columns>
            </asp:GridView>
            <asp:LinkButton ID="lnkaddnewrow" runat="server" Text="Add Row" OnClick="lnkaddnewrow_Click" />
            <asp:Button ID="btnsave" runat="server" Text="Save" OnClick="btnsave_Click" />
            <asp:Button ID="btnupate" runat="server" Text="Update" OnClick="btnupate_Click" />
          </ContentTemplate>
        </ajaxToolkit:TabPanel>
      </ajaxToolkit:TabContainer>
      <div style="display:none">
        <asp:Label ID="lblcpage" runat="server" Text="1" />
        <asp:TextBox ID="txtUerId" runat="server" Text="-1" />
        <asp:Label ID="lblmode" runat="server" Text="Edit" />
        <asp:Label ID="lblAddRight" runat="server" />
        <asp:Label ID="lblEditRight" runat="server" />
        <asp:Label ID="lblDelRight" runat="server" />
        <asp:Label ID="lblExportToExcel" runat="server" />
      </div>
    </ContentTemplate>
  </asp:UpdatePanel>
  <asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="updatpannel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Content>
