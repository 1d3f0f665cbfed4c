<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="Rule" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <asp:UpdatePanel ID="updatpannel1" runat="server">
    <ContentTemplate>
      <ajaxToolkit:TabContainer ID="TabContainer1" runat="server" AutoPostBack="true" OnActiveTabChanged="TabContainer1_ActiveTabChanged">
        <ajaxToolkit:TabPanel ID="TabPanelList" runat="server" HeaderText="List">
          <ContentTemplate>
            Rule Name <asp:TextBox ID="txtsearchrulename" runat="server" />
            <asp:Button ID="btnsearchrecord" runat="server" Text="Search" OnClick="btnsearchrecord_Click" />
            <asp:LinkButton ID="lnkexporttoexcel" runat="server" Text="Export to Excel" OnClick="lnkexporttoexcel_Click" />
            Show <asp:DropDownList ID="ddlpagesize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlpagesize_SelectedIndexChanged" /> entries
            <asp:GridView ID="GvSearchRecord" runat="server" AutoGenerateColumns="false" AllowSorting="true"
              CurrentSortField="order_no" CurrentSortDirection="ASC"
              OnRowCommand="GvSearchRecord_RowCommand" OnSorting="GvSearchRecord_Sorting" OnRowCreated="GvSearchRecord_RowCreated">
              <Columns>
                <asp:BoundField DataField="rule_id" HeaderText="Id" />
                <asp:BoundField DataField="rule_name" HeaderText="Rule Name" SortExpression="rule_name" />
                <asp:BoundField DataField="order_no" HeaderText="Order No" SortExpression="order_no" />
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
        <ajaxToolkit:TabPanel ID="TabPanel1" runat="server" HeaderText="Add">
          <ContentTemplate>
            Rule Name <asp:TextBox ID="txtrulename" runat="server" />
            <asp:RadioButton ID="rdbmatchanyofthebelow" runat="server" GroupName="match" Text="Match any of the below" />
            <asp:RadioButton ID="rdbmatchallofthebelow" runat="server" GroupName="match" Text="Match all of the below" Checked="true" />
            Order No <asp:TextBox ID="txtorderno" runat="server" />
            <h4>Conditions</h4>
            <asp:GridView ID="Gvconditions" runat="server" AutoGenerateColumns="false" OnRowCommand="Gvconditions_RowCommand">
              <Columns>
                <asp:TemplateField HeaderText="Evaluate On">
                  <ItemTemplate>
                    <asp:DropDownList ID="evaluate_on" runat="server" SelectedValue='<%#Eval("evaluate_on") %>'>
                      <asp:ListItem Text="" Value="" />
                      <asp:ListItem Text="From Email" Value="From Email" />
                      <asp:ListItem Text="To Email" Value="To Email" />
                      <asp:ListItem Text="CC Email" Value="CC Email" />
                      <asp:ListItem Text="Subject" Value="Subject" />
                      <asp:ListItem Text="Priority" Value="Priority" />
                    </asp:DropDownList>
                  </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Operator">
                  <ItemTemplate>
                    <asp:DropDownList ID="operator" runat="server" SelectedValue='<%#Eval("operator") %>'>
                      <asp:ListItem Text="" Value="" />
                      <asp:ListItem Text="IS" Value="IS" />
                      <asp:ListItem Text="IS NOT" Value="IS NOT" />
                      <asp:ListItem Text="CONTAINS" Value="CONTAINS" />
                      <asp:ListItem Text="DOES NOT CONTAIN" Value="DOES NOT CONTAIN" />
                    </asp:DropDownList>
                  </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Value">
                  <ItemTemplate>
                    <asp:TextBox ID="evaluate_value" runat="server" Text='<%#Eval("evaluate_value") %>' />
                  </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                  <ItemTemplate>
                    <asp:LinkButton ID="lnkremove" runat="server" Text="Remove" CommandName="removerow" />
                  </ItemTemplate>
                </asp:TemplateField>
              </Columns>
            </asp:GridView>
            <asp:LinkButton ID="lnkaddnewrowconditions" runat="server" Text="Add Condition" OnClick="lnkaddnewrowconditions_Click" />
            <h4>Actions</h4>
            <asp:GridView ID="GvActions" runat="server" AutoGenerateColumns="false" OnRowCommand="GvActions_RowCommand" OnRowDataBound="GvActions_RowDataBound">
              <Columns>
                <asp:TemplateField HeaderText="Action">
                  <ItemTemplate>
                    <asp:DropDownList ID="action_name" runat="server" AutoPostBack="true" OnSelectedIndexChanged="action_name_SelectedIndexChanged" SelectedValue='<%#Eval("action_name") %>'>
                      <asp:ListItem Text="" Value="" />
                      <asp:ListItem Text="Set Priority as" Value="Set Priority as" />
                      <asp:ListItem Text="Set Sub Category as" Value="Set Sub Category as" />
                      <asp:ListItem Text="Set Status as" Value="Set Status as" />
                      <asp:ListItem Text="Assigned To Agent" Value="Assigned To Agent" />
                      <asp:ListItem Text="Move To Junk" Value="Move To Junk" />
                      <asp:ListItem Text="Delete Ticket" Value="Delete Ticket" />
                    </asp:DropDownList>
                  </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Value">
                  <ItemTemplate>
                    <asp:DropDownList ID="action_value" runat="server" />
                  </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                  <ItemTemplate>
                    <asp:LinkButton ID="lnkremove" runat="server" Text="Remove" CommandName="removerow" />
                  </ItemTemplate>
                </asp:TemplateField>
              </Columns>
            </asp:GridView>
            <asp:LinkButton ID="lnkactionsaddnewrow" runat="server" Text="Add Action" OnClick="lnkactionsaddnewrow_Click" />
            <br />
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
  <asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="updatpannel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Content>
