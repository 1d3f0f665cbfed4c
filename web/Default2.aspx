<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="Default2" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <asp:UpdatePanel ID="UpdatePanel1" runat="server">
    <ContentTemplate>
      Report <asp:DropDownList ID="Custom_Report" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Custom_Report_SelectedIndexChanged" />
      <asp:RequiredFieldValidator ID="RequiredValidator1" runat="server" ControlToValidate="Custom_Report" InitialValue="0" ErrorMessage="Select a report" Text="*" ValidationGroup="s" />
      <ajaxToolkit:ValidatorCalloutExtender ID="RequiredValidator1_ValidatorCalloutExtender" runat="server" TargetControlID="RequiredValidator1" />
      <asp:PlaceHolder ID="PlaceHolder_DashBoard" runat="server" />
      <asp:RadioButtonList ID="ReportTo" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
        <asp:ListItem Selected="True">Screen</asp:ListItem>
        <asp:ListItem>Excel</asp:ListItem>
      </asp:RadioButtonList>
      <asp:Button ID="btnSearch" runat="server" Text="Show" ValidationGroup="s" OnClick="btnSearch_Click" />
    </ContentTemplate>
  </asp:UpdatePanel>
  <asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="UpdatePanel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Content>
