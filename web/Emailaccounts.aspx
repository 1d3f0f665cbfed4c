<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="Emailaccounts" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <asp:UpdatePanel ID="updatpannel1" runat="server">
    <ContentTemplate>
      <ajaxToolkit:TabContainer ID="TabContainer1" runat="server" AutoPostBack="true" OnActiveTabChanged="TabContainer1_ActiveTabChanged">
        <ajaxToolkit:TabPanel ID="TabPanelList" runat="server" HeaderText="List">
          <ContentTemplate>
            User Name <asp:TextBox ID="txtsearchusername" runat="server" />
            Display Name <asp:TextBox ID="txtsearchdisplayname" runat="server" />
            Email Id <asp:TextBox ID="txtsearchemailid" runat="server" />
            <asp:Button ID="btnsearchrecord" runat="server" Text="Search" OnClick="btnsearchrecord_Click" />
            <asp:LinkButton ID="lnkexporttoexcel" runat="server" Text="Export to Excel" OnClick="lnkexporttoexcel_Click" />
            Show <asp:DropDownList ID="ddlpagesize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlpagesize_SelectedIndexChanged" /> entries
            <asp:GridView ID="GvSearchRecord" runat="server" AutoGenerateColumns="false" AllowSorting="true"
              CurrentSortField="email_id" CurrentSortDirection="ASC"
              OnRowCommand="GvSearchRecord_RowCommand" OnSorting="GvSearchRecord_Sorting" OnRowCreated="GvSearchRecord_RowCreated">
              <Columns>
                <asp:BoundField DataField="EmailAccount_id" HeaderText="Id" />
                <asp:BoundField DataField="email_id" HeaderText="Email Id" SortExpression="email_id" />
                <asp:BoundField DataField="display_name" HeaderText="Display Name" SortExpression="display_name" />
                <asp:BoundField DataField="user_name" HeaderText="User Name" SortExpression="user_name" />
                <asp:BoundField DataField="IncomingMailServer" HeaderText="Incoming Server" SortExpression="IncomingMailServer" />
                <asp:BoundField DataField="Incoming_Port" HeaderText="Incoming Port" SortExpression="Incoming_Port" />
                <asp:BoundField DataField="OutgoingMailServer" HeaderText="Outgoing Server" SortExpression="OutgoingMailServer" />
                <asp:BoundField DataField="Outgoing_Port" HeaderText="Outgoing Port" SortExpression="Outgoing_Port" />
                <asp:BoundField DataField="ServerType" HeaderText="Server Type" SortExpression="ServerType" />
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
            <%-- Mono's list controls never raise TextChanged; .NET raises it with SelectedIndexChanged, so the handler hangs there --%>
            Server Type <asp:DropDownList ID="ddlServerType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlServerType_TextChanged">
              <asp:ListItem Text="" Value="0" />
              <asp:ListItem Text="POP3" Value="POP3" />
              <asp:ListItem Text="IMAP" Value="IMAP" />
              <asp:ListItem Text="Exchange" Value="Exchange" />
            </asp:DropDownList>
            Exchange Version <asp:DropDownList ID="ddlExchangeService" runat="server">
              <asp:ListItem Text="" Value="-1" />
              <asp:ListItem Text="Exchange 2007 SP1" Value="0" />
              <asp:ListItem Text="Exchange 2010" Value="1" />
              <asp:ListItem Text="Exchange 2010 SP1" Value="2" />
              <asp:ListItem Text="Exchange 2010 SP2" Value="3" />
              <asp:ListItem Text="Exchange 2013" Value="4" />
              <asp:ListItem Text="Exchange 2013 SP1" Value="5" />
            </asp:DropDownList>
            Email Id <asp:TextBox ID="txtEmailId" runat="server" />
            Display Name <asp:TextBox ID="txtdisplayname" runat="server" />
            Incoming User Name <asp:TextBox ID="txtUsername" runat="server" />
            Incoming Password <asp:TextBox ID="txtpassword" runat="server" TextMode="Password" />
            Incoming Mail Server <asp:TextBox ID="txtincomingmailserver" runat="server" />
            Incoming Port <asp:TextBox ID="txtincomingport" runat="server" />
            <asp:CheckBox ID="incomingserverenablessl" runat="server" Text="Incoming SSL" />
            Outgoing User Name <asp:TextBox ID="txtOutUsername" runat="server" />
            Outgoing Password <asp:TextBox ID="txtOutPassword" runat="server" TextMode="Password" />
            Outgoing Mail Server <asp:TextBox ID="txtoutgoingmailserver" runat="server" />
            Outgoing Port <asp:TextBox ID="txtoutgoingport" runat="server" />
            <asp:CheckBox ID="outgoingserverenablessl" runat="server" Text="Outgoing SSL" />
            Security Protocol <asp:DropDownList ID="ddlsecurituprotocol" runat="server">
              <asp:ListItem Text="" Value="" />
              <asp:ListItem Text="SSL" Value="SSL3" />
              <asp:ListItem Text="TLS" Value="TSL" />
            </asp:DropDownList>
            <asp:CheckBox ID="chkStopIncmng" runat="server" Text="Stop Incoming" />
            <asp:CheckBox ID="chkStopoutgng" runat="server" Text="Stop Outgoing" />
            <asp:CheckBox ID="chkisactive" runat="server" Text="Active" />
            <asp:Button ID="btnsave" runat="server" Text="Save" OnClick="btnsave_Click" />
            <asp:Button ID="btnupate" runat="server" Text="Update" OnClick="btnupate_Click" />
            <asp:LinkButton ID="lnktestaccount" runat="server" Text="Test Account" OnClick="lnktestaccount_Click" />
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
</asp:Content>
