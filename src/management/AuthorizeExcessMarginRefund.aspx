<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AuthorizeExcessMarginRefund.aspx.cs" Inherits="management_AuthorizeExcessMarginRefund" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Authorize Release Of Funds &amp; Securities</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h3>Authorize Release Of Funds &amp; Securities</h3>
    <p>Date <dxe:ASPxDateEdit ID="QuaterlyDate" runat="server" />
      Group By <asp:DropDownList ID="ddlGroup" runat="server" onchange="GroupChanged(this)"><asp:ListItem Value="0" Text="Branch" /><asp:ListItem Value="1" Text="Group" /></asp:DropDownList></p>
    <div class="by0">Branch <asp:RadioButton ID="rdbranchAll" runat="server" GroupName="branch" Text="All" Checked="true" /><asp:RadioButton ID="rdbranchSelected" runat="server" GroupName="branch" Text="Selected" />
      <div class="picker" data-kind="Branch" data-hidden="HiddenField_Branch" data-query="tbl_master_branch$top 10 ltrim(rtrim(branch_description))+' ['+ltrim(rtrim(branch_code))+']' as BranchName,branch_id as BranchID$(branch_description Like 'RequestLetter%' or branch_code Like 'RequestLetter%') and branch_id in(<%= Session["userbranchHierarchy"] %>)$$"></div></div>
    <div class="by1">Group Type <asp:DropDownList ID="ddlgrouptype" runat="server" />
      <asp:RadioButton ID="rdddlgrouptypeAll" runat="server" GroupName="group" Text="All" Checked="true" /><asp:RadioButton ID="rdddlgrouptypeSelected" runat="server" GroupName="group" Text="Selected" />
      <div class="picker" data-kind="Group" data-hidden="HiddenField_Group" data-query="tbl_master_groupMaster$top 10 ltrim(rtrim(gpm_Description))+' ['+ltrim(rtrim(gpm_code))+']' as GroupName,gpm_id as GroupID$(gpm_Description Like 'RequestLetter%' or gpm_code Like 'RequestLetter%')$$"></div></div>
    <div>Clients <asp:RadioButton ID="rdbClientALL" runat="server" GroupName="client" Text="All" Checked="true" /><asp:RadioButton ID="rdbClientSelected" runat="server" GroupName="client" Text="Selected" />
      <div class="picker" data-kind="Clients" data-hidden="HiddenField_Client" data-query="tbl_master_contact$top 10 isnull(rtrim(cnt_firstName),'')+' '+isnull(rtrim(cnt_lastName),'')+' ['+cnt_UCC+']' as ClientName,cnt_internalId as ClientID$(cnt_firstName Like 'RequestLetter%' or cnt_UCC Like 'RequestLetter%')$$"></div></div>
    <asp:HiddenField ID="HiddenField_Branch" runat="server" /><asp:HiddenField ID="HiddenField_Group" runat="server" /><asp:HiddenField ID="HiddenField_Client" runat="server" />
    <asp:Button ID="btnhide" runat="server" Text="Group Types" OnClick="btnhide_Click" style="display:none" />
    <p><asp:Button ID="btnshow" runat="server" Text="Show" OnClick="btnshow_Click" /></p>
    <div id="divResult" style="display:<%= grdAuthorized.Rows.Count > 0 ? "" : "none" %>">
      <div id="divdisplay" runat="server"></div>
      <asp:Button ID="btnAuthorize1" runat="server" Text="Authorize" OnClick="btnAuthorize1_Click" />
      Export <asp:DropDownList ID="cmbExport" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbExport_SelectedIndexChanged"><asp:ListItem Value="0" Text="Select" /><asp:ListItem Value="E" Text="Excel" /></asp:DropDownList>
      <asp:GridView ID="grdAuthorized" runat="server" AutoGenerateColumns="false" OnRowCreated="grdAuthorized_RowCreated" OnRowDataBound="grdAuthorized_RowDataBound">
        <Columns>
          <asp:TemplateField HeaderText="Select"><ItemTemplate><asp:CheckBox ID="chkSelected" runat="server" /></ItemTemplate></asp:TemplateField>
          <asp:TemplateField HeaderText="Release Id"><ItemTemplate><asp:Label ID="lblReleaseId" runat="server" Text='<%# Eval("ReleaseId") %>' /></ItemTemplate></asp:TemplateField>
          <asp:TemplateField HeaderText="Client Id"><ItemTemplate><asp:Label ID="lblclientid" runat="server" Text='<%# Eval("ClientId") %>' /></ItemTemplate></asp:TemplateField>
          <asp:BoundField DataField="ClientName" HeaderText="Client Name" />
          <asp:BoundField DataField="Branch" HeaderText="Branch" />
          <asp:BoundField DataField="Amount" HeaderText="Amount" />
          <asp:TemplateField HeaderText="Status"><ItemTemplate><asp:Label ID="lblAuthorize" runat="server" Text='<%# Eval("Status") %>' /></ItemTemplate></asp:TemplateField>
        </Columns>
      </asp:GridView>
      <asp:Button ID="btnAuthorize2" runat="server" Text="Authorize" OnClick="btnAuthorize2_Click" />
    </div>
  </form>
</body>
</html>
