<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="Templatemaster" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <asp:UpdatePanel ID="updatpannel1" runat="server">
    <ContentTemplate>
      <ajaxToolkit:TabContainer ID="TabContainer1" runat="server" AutoPostBack="true" OnActiveTabChanged="TabContainer1_ActiveTabChanged">
        <ajaxToolkit:TabPanel ID="TabPanelList" runat="server" HeaderText="List">
          <ContentTemplate>
            Template <asp:TextBox ID="txtsearchtemplatename" runat="server" />
            <asp:Button ID="btnsearchrecord" runat="server" Text="Search" OnClick="btnsearchrecord_Click" />
            <asp:LinkButton ID="lnkexporttoexcel" runat="server" Text="Export to Excel" OnClick="lnkexporttoexcel_Click" />
            Show <asp:DropDownList ID="ddlpagesize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlpagesize_SelectedIndexChanged" /> entries
            <asp:GridView ID="GvSearchRecord" runat="server" AutoGenerateColumns="false" AllowSorting="true"
              CurrentSortField="template_name" CurrentSortDirection="ASC"
              OnRowCommand="GvSearchRecord_RowCommand" OnSorting="GvSearchRecord_Sorting" OnRowCreated="GvSearchRecord_RowCreated">
              <Columns>
                <asp:BoundField DataField="template_id" HeaderText="Id" />
                <asp:BoundField DataField="template_name" HeaderText="Template" SortExpression="template_name" />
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
            Template Name <asp:TextBox ID="txttemplatename" runat="server" />
            Customer Email Subject <asp:TextBox ID="txtemailsubject" runat="server" />
            Customer Email Body <CKEditor:CKEditorControl ID="txtemailcontent" runat="server" />
            Customer SMS Body <asp:TextBox ID="txtsmstemplatebody" runat="server" TextMode="MultiLine" />
            User Email Subject <asp:TextBox ID="txtemailsubject_Agent" runat="server" />
            User Email Body <CKEditor:CKEditorControl ID="txtemailcontent_Agent" runat="server" />
            User SMS Body <asp:TextBox ID="txtsmstemplatebody_Agent" runat="server" TextMode="MultiLine" />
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
  <asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="updatpannel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Content>
