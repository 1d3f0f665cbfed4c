<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="Update" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>Update Database</h3>
  <asp:Panel ID="pnlUpdate" runat="server">
    <p>Last updated on <asp:Label ID="lblUpdatedOn" runat="server" /> by <asp:Label ID="lblUpdatedBy" runat="server" /></p>
    <asp:Button ID="btnOk" runat="server" Text="Update" OnClick="btnOk_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
  </asp:Panel>
  <asp:Panel ID="pnlConfirm" runat="server" Visible="false">
    <p>Admin password <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
    <asp:Button ID="btnConfirmOk" runat="server" Text="OK" OnClick="btnConfirmOk_Click" />
    <asp:Button ID="btnConfirmCancel" runat="server" Text="Cancel" OnClick="btnConfirmCancel_Click" />
  </asp:Panel>
</asp:Content>
