<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GeneratePayout.aspx.cs" Inherits="management_GeneratePayout" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Generate Payout</title><script type="text/javascript" src="../js/common.js"></script>
  <script type="text/javascript">
    // The sub-account's balance on the payout date, from the page method GetContactName.
    function Balance(subAccount) {
      var d = byId('dtFor').value.split('-'), x = new XMLHttpRequest();
      x.open('POST', 'GeneratePayout.aspx/GetContactName', true);
      x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
      x.onload = function () { alert('Balance: ' + JSON.parse(x.responseText).d); };
      x.send(JSON.stringify({ custid: d[2] + '-' + d[1] + '-' + d[0] + '~' + subAccount + '~<%= Session["usersegid"] %>~<%= Session["LastCompany"] %>' }));
      return false;
    }
  </script></head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h3>Generate Payout</h3>
    <p>For <dxe:ASPxDateEdit ID="dtFor" runat="server" /> Bank <asp:DropDownList ID="ddlBankName" runat="server" />
      Payment <asp:DropDownList ID="ddlPMode" runat="server"><asp:ListItem Value="C" Text="Cheque" /><asp:ListItem Value="E" Text="NEFT" /></asp:DropDownList></p>
    <div>Main Account <div class="picker" data-kind="MainAc" data-query="Master_MainAccount$top 10 MainAccount_Name+' ['+MainAccount_AccountCode+']' as Name,MainAccount_AccountCode+'~'+isnull(MainAccount_SubLedgerType,'None') as Id$(MainAccount_Name Like 'RequestLetter%' or MainAccount_AccountCode Like 'RequestLetter%')$$"></div></div>
    <p>Group By <asp:DropDownList ID="ddlGroup" runat="server" onchange="GroupChanged(this)"><asp:ListItem Value="0" Text="Branch" /><asp:ListItem Value="1" Text="Group" /></asp:DropDownList></p>
    <div class="by0"><asp:RadioButton ID="rdbranchAll" runat="server" GroupName="branch" Text="All" Checked="true" /><asp:RadioButton ID="rdbranchSelected" runat="server" GroupName="branch" Text="Selected" />
      <div class="picker" data-kind="Branch" data-hidden="HdnBranch" data-query="tbl_master_branch$top 10 ltrim(rtrim(branch_description))+' ['+ltrim(rtrim(branch_code))+']' as BranchName,branch_id as BranchID$(branch_description Like 'RequestLetter%' or branch_code Like 'RequestLetter%') and branch_id in(<%= Session["userbranchHierarchy"] %>)$$"></div></div>
    <div class="by1">Group Type <asp:DropDownList ID="ddlgrouptype" runat="server" />
      <asp:RadioButton ID="rdddlgrouptypeAll" runat="server" GroupName="group" Text="All" Checked="true" /><asp:RadioButton ID="rdddlgrouptypeSelected" runat="server" GroupName="group" Text="Selected" />
      <div class="picker" data-kind="Group" data-hidden="HdnGroup" data-query="tbl_master_groupMaster$top 10 ltrim(rtrim(gpm_Description))+' ['+ltrim(rtrim(gpm_code))+']' as GroupName,gpm_id as GroupID$(gpm_Description Like 'RequestLetter%' or gpm_code Like 'RequestLetter%')$$"></div></div>
    <div>Sub Accounts <asp:RadioButton ID="rdSubAcAll" runat="server" GroupName="subac" Text="All" Checked="true" /><asp:RadioButton ID="rdSubAcSelected" runat="server" GroupName="subac" Text="Selected" />
      <div class="picker" data-kind="SubAc" data-hidden-Clients="HdnClient" data-hidden-SubAccount="HdnSubAc" data-query="tbl_master_contact$top 10 isnull(rtrim(cnt_firstName),'')+' '+isnull(rtrim(cnt_lastName),'')+' ['+cnt_UCC+']' as ClientName,cnt_internalId as ClientID$(cnt_firstName Like 'RequestLetter%' or cnt_UCC Like 'RequestLetter%')$$"></div></div>
    <asp:HiddenField ID="HdnBranch" runat="server" /><asp:HiddenField ID="HdnGroup" runat="server" /><asp:HiddenField ID="HdnClient" runat="server" /><asp:HiddenField ID="HdnSubAc" runat="server" />
    <asp:HiddenField ID="HdnMainAc" runat="server" /><asp:HiddenField ID="HdnMainAcCode" runat="server" /><asp:HiddenField ID="HdnSubLedgerType" runat="server" />
    <asp:Button ID="btnhide" runat="server" Text="Group Types" OnClick="btnhide_Click" style="display:none" />
    <p>Payable above <asp:TextBox ID="txtAmntGreaterThan" runat="server" Text="0" /> <asp:Button ID="btn_show" runat="server" Text="Show" OnClick="btn_show_Click" /></p>
    <div id="divResult" style="display:<%= grdBilling.Rows.Count > 0 ? "" : "none" %>">
      <p><span id="spanDate"></span> Export <asp:DropDownList ID="ddlExport" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlExport_SelectedIndexChanged"><asp:ListItem Value="" Text="Select" /><asp:ListItem Value="E" Text="Excel" /><asp:ListItem Value="P" Text="PDF" /></asp:DropDownList></p>
      <asp:GridView ID="grdBilling" runat="server" AutoGenerateColumns="false" ShowFooter="true" OnRowCreated="grdBilling_RowCreated" OnRowDataBound="grdBilling_RowDataBound">
        <Columns>
          <asp:BoundField DataField="MainAc" HeaderText="Main Account" />
          <asp:TemplateField HeaderText="Sub Account"><ItemTemplate><asp:Label ID="lblCusid" runat="server" Text='<%# Eval("SubAc") %>' /></ItemTemplate></asp:TemplateField>
          <asp:TemplateField HeaderText="Name"><ItemTemplate><a href="#" onclick="return Balance('<%# Eval("SubAc") %>')"><%# Eval("Name") %></a></ItemTemplate></asp:TemplateField>
          <asp:BoundField DataField="UCC" HeaderText="UCC" />
          <asp:BoundField DataField="Payable" HeaderText="Payable" />
          <asp:TemplateField HeaderText="Paying"><ItemTemplate><asp:TextBox ID="txtPaying" runat="server" Text='<%# Eval("Paying") %>' /><asp:Label ID="lblPaying" runat="server" Text='<%# Eval("Paying") %>' Visible="false" /></ItemTemplate></asp:TemplateField>
          <asp:TemplateField HeaderText="Cheque No"><ItemTemplate><asp:TextBox ID="txtChqNo" runat="server" /></ItemTemplate></asp:TemplateField>
          <asp:TemplateField><HeaderTemplate><asp:CheckBox ID="cbSelectAll" runat="server" /></HeaderTemplate><ItemTemplate><asp:CheckBox ID="ChkDelivery" runat="server" /></ItemTemplate></asp:TemplateField>
        </Columns>
      </asp:GridView>
      <p>Narration <asp:TextBox ID="txtMainNarration" runat="server" /> Line Narration <asp:TextBox ID="txtLineNarration" runat="server" />
        <asp:Button ID="btnGenerate" runat="server" Text="Generate" OnClick="btnGenerate_Click" /> <asp:Button ID="Button1" runat="server" Text="Cancel" OnClick="Button1_Click" /></p>
    </div>
  </form>
</body>
</html>
