<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="ASP.Queuepermission" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <asp:UpdatePanel ID="updatpannel1" runat="server">
    <ContentTemplate>
      User <asp:DropDownList ID="ddlusers" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlusers_SelectedIndexChanged" />
      <asp:GridView ID="GvQueuePermission" runat="server" AutoGenerateColumns="false">
        <Columns>
          <asp:TemplateField HeaderText="Sr. No."><ItemTemplate><%# Container.DataItemIndex + 1 %></ItemTemplate></asp:TemplateField>
          <asp:BoundField DataField="queue_id" HeaderText="Id" />
          <asp:BoundField DataField="name" HeaderText="Queue" />
          <asp:TemplateField>
            <HeaderTemplate><asp:CheckBox ID="chkqueueviewall" runat="server" Text="Allowed" onclick="tms.checkAll(this, 'chkqueueview')" /></HeaderTemplate>
            <ItemTemplate><asp:CheckBox ID="chkqueueview" runat="server" Checked='<%# Convert.ToBoolean(Eval("queueview")) %>' /></ItemTemplate>
          </asp:TemplateField>
        </Columns>
      </asp:GridView>
      <asp:Button ID="btnsave" runat="server" Text="Save" OnClick="btnsave_Click" />
      <div style="display:none">
        <asp:TextBox ID="txtUerId" runat="server" />
        <asp:Label ID="lblmode" runat="server" />
        <asp:Label ID="lblAddRight" runat="server" />
        <asp:Label ID="lblEditRight" runat="server" />
        <asp:Label ID="lblDelRight" runat="server" />
        <asp:Label ID="lblExportToExcel" runat="server" />
      </div>
    </ContentTemplate>
  </asp:UpdatePanel>
  <asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="updatpannel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Content>
