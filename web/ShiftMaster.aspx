<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="ShiftMaster" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <asp:UpdatePanel ID="updatpannel1" runat="server">
    <ContentTemplate>
      <ajaxToolkit:TabContainer ID="TabContainer1" runat="server" AutoPostBack="true" OnActiveTabChanged="TabContainer1_ActiveTabChanged">
        <ajaxToolkit:TabPanel ID="TabPanelList" runat="server" HeaderText="List">
          <ContentTemplate>
            Shift <asp:TextBox ID="txtsearchshift" runat="server" />
            <asp:Button ID="btnsearchrecord" runat="server" Text="Search" OnClick="btnsearchrecord_Click" />
            <asp:LinkButton ID="lnkexporttoexcel" runat="server" Text="Export to Excel" OnClick="lnkexporttoexcel_Click" />
            Show <asp:DropDownList ID="ddlpagesize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlpagesize_SelectedIndexChanged" /> entries
            <asp:GridView ID="GvSearchRecord" runat="server" AutoGenerateColumns="false" AllowSorting="true"
              CurrentSortField="Id" CurrentSortDirection="ASC"
              OnRowCommand="GvSearchRecord_RowCommand" OnSorting="GvSearchRecord_Sorting" OnRowCreated="GvSearchRecord_RowCreated" OnRowDataBound="GvSearchRecord_RowDataBound">
              <Columns>
                <asp:BoundField DataField="Id" HeaderText="Id" />
                <asp:BoundField DataField="ShiftName" HeaderText="Shift" SortExpression="ShiftName" />
                <asp:BoundField DataField="TimeFrom" HeaderText="From" SortExpression="TimeFrom" />
                <asp:BoundField DataField="TimeTo" HeaderText="To" SortExpression="TimeTo" />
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
            Shift Name <asp:TextBox ID="txtshift" runat="server" />
            Time From <asp:TextBox ID="txtFromTime" runat="server" />
            Time To <asp:TextBox ID="txtToTime" runat="server" />
            <asp:CheckBox ID="cbActive" runat="server" Text="Active" />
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
</asp:Content>
