<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="Companysetup" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  Company Name <asp:TextBox ID="txtcompnayname" runat="server" />
  Company Email <asp:TextBox ID="txtcompanyemail" runat="server" />
  Phone No <asp:TextBox ID="txtphoneno" runat="server" />
  Website <asp:TextBox ID="txtwebsite" runat="server" />
  Address <asp:TextBox ID="txtaddress" runat="server" TextMode="MultiLine" />
  SMS API <asp:TextBox ID="txtsmsapi" runat="server" />
  <asp:CheckBox ID="cbAPIActive" runat="server" Text="API Active" />
  Default Email Server <asp:DropDownList ID="ddldefaultemailserver" runat="server" />
  Page Sizes <asp:TextBox ID="txtpaging" runat="server" />
  Agent Mail Limit <asp:TextBox ID="txtassignmaillimit" runat="server" />
  Assign Time Gap <asp:TextBox ID="txtAssignGap" runat="server" />
  Access Token <asp:TextBox ID="AccessToken" runat="server" />
  <asp:CheckBox ID="chkisqueuewiseticketprefix" runat="server" Text="Queue Wise Ticket Prefix" />
  <asp:CheckBox ID="IsManualAssign" runat="server" Text="Manual Assign" />
  Ticket Prefix <asp:TextBox ID="txtprefix" runat="server" />
  Server Key <asp:TextBox ID="Server_key" runat="server" />
  Sender Id <asp:TextBox ID="Sender_Id" runat="server" />
  Don't Generate Ticket <asp:TextBox ID="txtDontGenerate" runat="server" />
  Disable Auto Reply <asp:TextBox ID="txtDisableAutoReply" runat="server" />
  Logo <asp:Image ID="imgLogo" runat="server" ImageUrl="~/Images/logo.png" />
  <asp:FileUpload ID="FileUpload1" runat="server" />
  <asp:LinkButton ID="lnksave" runat="server" Text="Save" OnClick="lnksave_Click" />
  <div style="display:none">
    <asp:Label ID="lblAddRight" runat="server" />
    <asp:Label ID="lblEditRight" runat="server" />
    <asp:Label ID="lblDelRight" runat="server" />
  </div>
</asp:Content>
