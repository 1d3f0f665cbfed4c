<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="UserPermission" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  User <asp:DropDownList ID="ddlusers" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlusers_SelectedIndexChanged" />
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
        <HeaderTemplate><asp:CheckBox ID="chkexporttoexcelall" runat="server" Text="Export" onclick="tms.checkAll(this, 'chkexporttoexcelall')" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkexporttoexcelall" runat="server" Checked='<%# Convert.ToBoolean(Eval("exportto_excel")) %>' /></ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
  <asp:Button ID="btnsave" runat="server" Text="Save" OnClick="btnsave_Click" />
  <div style="display:none">
    <asp:Label ID="lblAddRight" runat="server" />
    <asp:Label ID="lblEditRight" runat="server" />
    <asp:Label ID="lblDelRight" runat="server" />
  </div>
</asp:Content>
