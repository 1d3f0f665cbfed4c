<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="TmsLogReport" Title="Ticket Report" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <asp:HiddenField ID="_mastertable" runat="server" />
  <asp:HiddenField ID="_logtable" runat="server" />
  <asp:HiddenField ID="_attachmenttable" runat="server" />
  <h3>Ticket <asp:Label ID="lblTicketId" runat="server" /></h3>
  <table border="1">
    <tr><th>Mode</th><td><asp:Label ID="lblConversationMode" runat="server" /></td><th>From</th><td><asp:Label ID="lblTicketDetailsFrom" runat="server" /></td></tr>
    <tr><th>Customer</th><td><asp:Label ID="lblCustomername" runat="server" /></td><th>Phone</th><td><asp:Label ID="lblphoneNo" runat="server" /></td></tr>
    <tr><th>Unique id</th><td><asp:Label ID="lblUniqueid" runat="server" /></td><th>Queue</th><td><asp:Label ID="lblQueue" runat="server" /></td></tr>
    <tr><th>Category</th><td><asp:Label ID="lblCategory" runat="server" /></td><th>Sub category</th><td><asp:Label ID="lblSubcategory" runat="server" /></td></tr>
    <tr><th>Priority</th><td><asp:Label ID="lblPriority" runat="server" /></td><th>Status</th><td><asp:Label ID="lblStatus" runat="server" /></td></tr>
    <tr><th>Assigned to</th><td><asp:Label ID="lblassignedto" runat="server" /></td><th>Assigned by</th><td><asp:Label ID="lblAssignedBy" runat="server" /></td></tr>
    <tr><th>Assigned on</th><td><asp:Label ID="lblAssignedOn" runat="server" /></td><th>Last updated by</th><td><asp:Label ID="lblLastUpdatedBy" runat="server" /></td></tr>
    <tr><th>Updated on</th><td><asp:Label ID="lblUpdatedOn" runat="server" /></td><td></td><td></td></tr>
  </table>
  <h4>Conversations</h4>
  <asp:Repeater ID="RptConversationDetails" runat="server" OnItemDataBound="RptConversationDetails_ItemDataBound">
    <ItemTemplate>
      <div class="conversation">
        <p><%# Eval("conversation_date") %> <b><%# HttpUtility.HtmlEncode(Eval("subject")) %></b></p>
        <p>
          <asp:Label ID="lblFrom" runat="server" Text="From" /> <asp:Label ID="lblFrom1" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("from")) %>' />
          <asp:Label ID="lblTo" runat="server" Text="To" /> <asp:Label ID="lblTo1" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("To")) %>' />
          <asp:Label ID="lblCc" runat="server" Text="Cc" /> <asp:Label ID="lblCc1" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("Cc")) %>' />
          <asp:Label ID="lblBcc" runat="server" Text="Bcc" /> <asp:Label ID="lblBcc1" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("bcc")) %>' />
        </p>
      </div>
    </ItemTemplate>
  </asp:Repeater>
</asp:Content>
