<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="Changepassword" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <p>Old password <asp:TextBox ID="txtoldpassword" runat="server" TextMode="Password" /></p>
  <p>New password <asp:TextBox ID="txtnewpassword" runat="server" TextMode="Password" /></p>
  <p>Confirm new password <asp:TextBox ID="txtconfirmnewpassword" runat="server" TextMode="Password" /></p>
  <asp:LinkButton ID="lnksave" runat="server" Text="Change password" OnClick="lnksave_Click" />
</asp:Content>
