<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Export_Trades.aspx.cs" Inherits="management_Export_Trades" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Export Trades</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h3>Export Trades</h3>
    <p>From <dxe:ASPxDateEdit ID="DtFrom" runat="server" /> To <dxe:ASPxDateEdit ID="DtTo" runat="server" />
      Group By <asp:DropDownList ID="ddlGroup" runat="server" onchange="GroupChanged(this)"><asp:ListItem Value="0" Text="Branch" /><asp:ListItem Value="1" Text="Group" /><asp:ListItem Value="2" Text="Client" /></asp:DropDownList></p>
    <div class="by0 by2"><asp:RadioButton ID="rdbranchclientAll" runat="server" GroupName="bc" Text="All" Checked="true" /><asp:RadioButton ID="rdbranchclientSelected" runat="server" GroupName="bc" Text="Selected" /><asp:RadioButton ID="rdbranchclientExcepted" runat="server" GroupName="bc" Text="Excepted" /></div>
    <div class="by0 picker" data-kind="Branch" data-ajax="CallAjax-Branch" data-hidden="HiddenField_Branch"></div>
    <div class="by2 picker" data-kind="Client" data-ajax="CallAjax-Client" data-hidden="HiddenField_Client"></div>
    <div class="by1">Group Type <asp:DropDownList ID="ddlgrouptype" runat="server" />
      <asp:RadioButton ID="rdddlgrouptypeAll" runat="server" GroupName="gt" Text="All" Checked="true" /><asp:RadioButton ID="rdddlgrouptypeSelected" runat="server" GroupName="gt" Text="Selected" /><asp:RadioButton ID="rdddlgrouptypeExcepted" runat="server" GroupName="gt" Text="Excepted" />
      <div class="picker" data-kind="Group" data-ajax="CallAjax-Group" data-hidden="HiddenField_Group"></div></div>
    <asp:HiddenField ID="HiddenField_Branch" runat="server" /><asp:HiddenField ID="HiddenField_Group" runat="server" /><asp:HiddenField ID="HiddenField_Client" runat="server" />
    <asp:Button ID="btnhide" runat="server" Text="Group Types" OnClick="btnhide_Click" style="display:none" />
    <p><asp:CheckBox ID="ChkForSeparateFiles" runat="server" Text="Separate file for each client" /> <asp:Button ID="btnExport" runat="server" Text="Export" OnClick="btnExport_Click" /></p>
  </form>
</body>
</html>
