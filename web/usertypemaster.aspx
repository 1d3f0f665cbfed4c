<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="UserTypeMaster" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <asp:UpdatePanel ID="updatpannel1" runat="server">
    <ContentTemplate>
      <ajaxToolkit:TabContainer ID="TabContainer1" runat="server" AutoPostBack="true" OnActiveTabChanged="TabContainer1_ActiveTabChanged">
        <ajaxToolkit:TabPanel ID="TabPanelList" runat="server" HeaderText="List">
          <ContentTemplate>
            User Type <asp:TextBox ID="txtUserTypeSearch" runat="server" />
            <asp:Button ID="btnsearchrecord" runat="server" Text="Search" OnClick="btnsearchrecord_Click" />
            <asp:LinkButton ID="lnkexporttoexcel" runat="server" Text="Export to Excel" />
            Show <asp:DropDownList ID="ddlpagesize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlpagesize_SelectedIndexChanged" /> entries
            <asp:GridView ID="GvSearchRecord" runat="server" AutoGenerateColumns="false" AllowSorting="true"
              CurrentSortField="UserType" CurrentSortDirection="ASC"
              OnRowCommand="GvSearchRecord_RowCommand" OnSorting="GvSearchRecord_Sorting" OnRowCreated="GvSearchRecord_RowCreated">
              <Columns>
                <asp:BoundField DataField="id" HeaderText="Id" />
                <asp:BoundField DataField="UserType" HeaderText="User Type" SortExpression="UserType" />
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
        <ajaxToolkit:TabPanel ID="TabPanel1" runat="server" HeaderText="Rights">
          <ContentTemplate>
            <asp:GridView ID="GvUserPermission" runat="server" AutoGenerateColumns="false">
              <Columns>
                <asp:BoundField DataField="Form_Id" HeaderText="Id" />
                <asp:BoundField DataField="Form_Desc" HeaderText="Form" />
                <asp:TemplateField>
                  <HeaderTemplate><asp:CheckBox ID="chkopenall" runat="server" Text="Open" onclick="tms.checkAll(this, 'chkopen')" /></HeaderTemplate>
                  <ItemTemplate><asp:CheckBox ID="chkopen" runat="server" Checked='<%# Convert.ToBoolean(Eval("Form_Open")) %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                  <HeaderTemplate><asp:CheckBox ID="chkupdateall" runat="server" Text="Update" onclick="tms.checkAll(this, 'chkupdate')" /></HeaderTemplate>
                  <ItemTemplate><asp:CheckBox ID="chkupdate" runat="server" Checked='<%# Convert.ToBoolean(Eval("Form_Update")) %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                  <HeaderTemplate><asp:CheckBox ID="chkinsertall" runat="server" Text="Insert" onclick="tms.checkAll(this, 'chkinsert')" /></HeaderTemplate>
                  <ItemTemplate><asp:CheckBox ID="chkinsert" runat="server" Checked='<%# Convert.ToBoolean(Eval("Form_Insert")) %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                  <HeaderTemplate><asp:CheckBox ID="chkdeleteall" runat="server" Text="Delete" onclick="tms.checkAll(this, 'chkdelete')" /></HeaderTemplate>
                  <ItemTemplate><asp:CheckBox ID="chkdelete" runat="server" Checked='<%# Convert.ToBoolean(Eval("Form_Delete")) %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                  <HeaderTemplate><asp:CheckBox ID="chkexporttoexcelall" runat="server" Text="Export" onclick="tms.checkAll(this, 'chkexporttoexcel')" /></HeaderTemplate>
                  <ItemTemplate><asp:CheckBox ID="chkexporttoexcel" runat="server" Checked='<%# Convert.ToBoolean(Eval("exportto_excel")) %>' /></ItemTemplate>
                </asp:TemplateField>
              </Columns>
            </asp:GridView>
            <asp:Button ID="btnRightsUpdate" runat="server" Text="Update Rights" OnClick="btnRightsUpdate_Click" />
          </ContentTemplate>
        </ajaxToolkit:TabPanel>
        <ajaxToolkit:TabPanel ID="TabPanelAdd" runat="server" HeaderText="Add">
          <ContentTemplate>
            User Type <asp:TextBox ID="txtUserType" runat="server" />
            <asp:Button ID="btnsave" runat="server" Text="Save" OnClick="btnsave_Click" />
            <asp:Button ID="btnupate" runat="server" Text="Update" OnClick="btnupate_Click" />
          </ContentTemplate>
        </ajaxToolkit:TabPanel>
      </ajaxToolkit:TabContainer>
      <div style="display:none">
        <asp:Label ID="lblcpage" runat="server" Text="1" />
        <asp:TextBox ID="txtTypeID" runat="server" Text="-1" />
        <asp:Label ID="lblmode" runat="server" Text="Edit" />
        <asp:Label ID="lblAddRight" runat="server" />
        <asp:Label ID="lblEditRight" runat="server" />
        <asp:Label ID="lblDelRight" runat="server" />
        <asp:Label ID="lblExportToExcel" runat="server" />
      </div>
    </ContentTemplate>
  </asp:UpdatePanel>
  <asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="updatpannel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Content>
