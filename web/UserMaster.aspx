<%@ Page Language="C#" MasterPageFile="~/masterpage.master" AutoEventWireup="true" Inherits="UserMaster" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit.HTMLEditor" TagPrefix="HTMLEditor" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder2" runat="server">
  <asp:UpdatePanel ID="updatpannel1" runat="server">
    <ContentTemplate>
      <ajaxToolkit:TabContainer ID="TabContainer1" runat="server" AutoPostBack="true" OnActiveTabChanged="TabContainer1_ActiveTabChanged">
        <ajaxToolkit:TabPanel ID="TabPanelList" runat="server" HeaderText="List">
          <ContentTemplate>
            User Name <asp:TextBox ID="txtsearchusername" runat="server" />
            E-mail <asp:TextBox ID="txtsearchemail" runat="server" />
            Phone <asp:TextBox ID="txtsearchphone" runat="server" />
            <asp:Button ID="btnsearchrecord" runat="server" Text="Search" OnClick="btnsearchrecord_Click" />
            <asp:LinkButton ID="lnkexporttoexcel" runat="server" Text="Export to Excel" OnClick="lnkexporttoexcel_Click" />
            Show <asp:DropDownList ID="ddlpagesize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlpagesize_SelectedIndexChanged" /> entries
            <div id="divsearchrecords" runat="server">
              <asp:GridView ID="GvSearchRecord" runat="server" AutoGenerateColumns="false" AllowSorting="true"
                CurrentSortField="user_name" CurrentSortDirection="ASC"
                OnRowCommand="GvSearchRecord_RowCommand" OnSorting="GvSearchRecord_Sorting" OnRowCreated="GvSearchRecord_RowCreated">
                <Columns>
                  <asp:BoundField DataField="user_id" HeaderText="Id" />
                  <asp:BoundField DataField="name" HeaderText="Name" SortExpression="name" />
                  <asp:BoundField DataField="user_name" HeaderText="User Name" SortExpression="user_name" />
                  <asp:BoundField DataField="email" HeaderText="E-mail" SortExpression="email" />
                  <asp:BoundField DataField="user_type" HeaderText="User Type" SortExpression="user_type" />
                  <asp:BoundField DataField="phoneno" HeaderText="Phone" SortExpression="phoneno" />
                  <asp:BoundField DataField="active" HeaderText="Active" SortExpression="active" />
                  <asp:TemplateField>
                    <ItemTemplate>
                      <asp:LinkButton ID="lnkedit" runat="server" Text="Edit" CommandName="editrecord" />
                      <asp:LinkButton ID="lnkdelete" runat="server" Text="Delete" CommandName="deleterecord" />
                    </ItemTemplate>
                  </asp:TemplateField>
                </Columns>
              </asp:GridView>
            </div>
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
        <ajaxToolkit:TabPanel ID="TabPanelAdd" runat="server" HeaderText="Add">
          <ContentTemplate>
            <p>
              <asp:LinkButton ID="lbtnNew" runat="server" Text="New" OnClick="lbtnNew_Click" />
              <asp:LinkButton ID="lbtnCancel" runat="server" Text="Cancel" OnClick="lbtnCancel_Click" />
              <asp:LinkButton ID="lbtnDelete" runat="server" Text="Delete" OnClick="lbtnDelete_Click" />
              <asp:LinkButton ID="lbtnFBack" runat="server" Text="First" OnClick="lbtnFBack_Click" />
              <asp:LinkButton ID="lbtnBack" runat="server" Text="Previous" OnClick="lbtnBack_Click" />
              <asp:LinkButton ID="lbtnFor" runat="server" Text="Next" OnClick="lbtnFor_Click" />
              <asp:LinkButton ID="lbtnFFor" runat="server" Text="Last" OnClick="lbtnFFor_Click" />
            </p>
            <asp:Image ID="User_Profile_Pic" runat="server" ImageUrl="~/UserProfile/default-user.png" AlternateText="Profile picture" />
            <p>Name <asp:TextBox ID="txtname" runat="server" /></p>
            <p>E-mail <asp:TextBox ID="txtemail" runat="server" /></p>
            <p>Phone <asp:TextBox ID="txtphoneno" runat="server" /></p>
            <p>User Name <asp:TextBox ID="txtusername" runat="server" /></p>
            <p>Password <asp:TextBox ID="txtpassword" runat="server" TextMode="Password" /></p>
            <p>Manager <asp:DropDownList ID="ddlmanager" runat="server" /></p>
            <p>User Type <asp:DropDownList ID="ddlusertype" runat="server" /></p>
            <p>Active <asp:DropDownList ID="ddlisactive" runat="server">
              <asp:ListItem Text="Active" Value="1" />
              <asp:ListItem Text="Inactive" Value="0" />
            </asp:DropDownList></p>
            <p><asp:CheckBox ID="cbAutoAssign" runat="server" Text="Auto Assign" />
              <asp:CheckBox ID="cbAssignUpperLevel" runat="server" Text="Assign Upper Level" /></p>
            <p>Shift <asp:DropDownList ID="DDLShift" runat="server" /></p>
            <p>Queue <asp:DropDownList ID="ddlQueue" runat="server" />
              Action <asp:DropDownList ID="ddlAction" runat="server" /></p>
            <p>Signature <HTMLEditor:Editor ID="txtsignature" runat="server" /></p>
            <input type="submit" id="btnsave" runat="server" value="Save" onserverclick="btnsave_Click" />
            <input type="submit" id="btnupate" runat="server" value="Update" onserverclick="btnupate_Click" />
          </ContentTemplate>
        </ajaxToolkit:TabPanel>
      </ajaxToolkit:TabContainer>
      <div style="display:none">
        <asp:Label ID="lblcpage" runat="server" Text="1" />
        <asp:TextBox ID="txtUerId" runat="server" Text="-1" />
        <asp:TextBox ID="txtLastId" runat="server" />
        <asp:TextBox ID="txtNextId" runat="server" />
        <asp:TextBox ID="txtPrevId" runat="server" />
        <asp:Label ID="lblmode" runat="server" Text="Edit" />
        <asp:Label ID="lblAddRight" runat="server" />
        <asp:Label ID="lblEditRight" runat="server" />
        <asp:Label ID="lblDelRight" runat="server" />
        <asp:Label ID="lblExportToExcel" runat="server" />
      </div>
    </ContentTemplate>
  </asp:UpdatePanel>
  <asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="updatpannel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Content>
