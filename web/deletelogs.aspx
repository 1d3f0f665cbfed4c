<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="DeleteLogs" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <h3>Delete Logs</h3>
  <p>
    Log <asp:DropDownList ID="ddlSelectLog" runat="server">
      <asp:ListItem Value="0" Text="Select" />
      <asp:ListItem Value="1" Text="Ticket Action Log" />
    </asp:DropDownList>
    Delete up to (dd/MM/yyyy) <asp:TextBox ID="txtfromdate" runat="server" />
    <asp:Button ID="btnSearch" runat="server" Text="Delete" OnClick="btnSearch_Click" />
  </p>
  <div style="display:none">
    <asp:TextBox ID="txtUerId" runat="server" />
    <asp:Label ID="lblmode" runat="server" />
    <asp:Label ID="lblAddRight" runat="server" />
    <asp:Label ID="lblEditRight" runat="server" />
    <asp:Label ID="lblDelRight" runat="server" />
    <asp:Label ID="lblExportToExcel" runat="server" />
  </div>
</asp:Content>
