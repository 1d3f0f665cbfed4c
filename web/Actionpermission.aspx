<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="Actionpermission" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  User <asp:DropDownList ID="ddlusers" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlusers_SelectedIndexChanged" />
  <asp:GridView ID="GvActionPermission" runat="server" AutoGenerateColumns="false">
    <Columns>
      <asp:TemplateField HeaderText="Sr. No."><ItemTemplate><%# Container.DataItemIndex + 1 %></ItemTemplate></asp:TemplateField>
      <asp:BoundField DataField="action_id" HeaderText="Id" />
      <asp:BoundField DataField="name" HeaderText="Action" />
      <asp:TemplateField>
        <HeaderTemplate><asp:CheckBox ID="chkactionviewall" runat="server" Text="Allowed" onclick="tms.checkAll(this, 'chkactionview')" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkactionview" runat="server" Checked='<%# Convert.ToBoolean(Eval("actionview")) %>' /></ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
  <asp:Button ID="btnsave" runat="server" Text="Save" OnClick="btnsave_Click" />
</asp:Content>
