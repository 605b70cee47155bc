<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CfSettingsMain.aspx.cs" Inherits="management_CfSettingsMain" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>CF Settings</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
  <form id="form1" runat="server">
    <h3>CF Settings: <asp:Label ID="lblName" runat="server" /> <asp:Label ID="lblCompSegmentName" runat="server" /></h3>
    <p>Date From <dxe:ASPxDateEdit ID="Dateedit" runat="server" />
      Mode <dxe:ASPxComboBox ID="ddlMode" runat="server"><asp:ListItem Value="1" Text="Turnover" /><asp:ListItem Value="2" Text="Quantity" /></dxe:ASPxComboBox>
      Position <dxe:ASPxComboBox ID="ddlpositiontype" runat="server"><asp:ListItem Value="1" Text="Both" /><asp:ListItem Value="2" Text="Delivery" /><asp:ListItem Value="3" Text="Square-off" /></dxe:ASPxComboBox>
      Decimals <asp:TextBox ID="txtcommdecimal" runat="server" Width="40" />
      Round <dxe:ASPxComboBox ID="ddlcomroundpattern" runat="server"><asp:ListItem Value="1" Text="Nearest" /><asp:ListItem Value="2" Text="Up" /><asp:ListItem Value="3" Text="Down" /></dxe:ASPxComboBox>
      Charge On <dxe:ASPxComboBox ID="ddlChangeOn" runat="server"><asp:ListItem Value="1" Text="Trade Price" /><asp:ListItem Value="2" Text="Closing Price" /></dxe:ASPxComboBox>
      Generate MTM <dxe:ASPxComboBox ID="ddlmtmGenerate" runat="server"><asp:ListItem Value="1" Text="Yes" /><asp:ListItem Value="2" Text="No" /></dxe:ASPxComboBox>
      <asp:CheckBox ID="ChkPostCharges" runat="server" Text="Post Charges" /></p>
    <asp:HiddenField ID="hddnaddurl" runat="server" /><asp:HiddenField ID="hddnclientid" runat="server" /><asp:HiddenField ID="hddncfid" runat="server" /><asp:HiddenField ID="hddnclientname" runat="server" />
    <p><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
      <a href="#" id="lnkDetails" onclick="grid.PerformCallback('show'); return false;">Show Details</a></p>
    <dxwgv:ASPxGridView ID="CFDetailGrid" runat="server" ClientInstanceName="grid" DataSourceID="CFDetailDataSource" KeyFieldName="ScripDetail_ID" OnCustomCallback="CFDetailGrid_CustomCallback" OnRowDeleting="CFDetailGrid_RowDeleting">
      <Columns>
        <dxwgv:GridViewCommandColumn Caption=" " ShowDeleteButton="true" />
        <dxwgv:GridViewDataTextColumn FieldName="AssetName" Caption="Asset" />
        <dxwgv:GridViewDataTextColumn FieldName="ScripDetail_SlabCode" Caption="Slab" />
        <dxwgv:GridViewDataTextColumn FieldName="ScripDetail_Rate" Caption="Rate" />
      </Columns>
    </dxwgv:ASPxGridView>
    <asp:SqlDataSource ID="CFDetailDataSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
      SelectCommand="select ScripDetail_ID,case when ScripDetail_AssetID=0 then 'All' else (select isnull(rtrim(products_name),'')+' '+'['+isnull(rtrim(products_shortname),'')+']' From master_products where products_id=ScripDetail_AssetID) end as AssetName,CASE WHEN ScripDetail_SlabCode='0' THEN NULL ELSE ScripDetail_SlabCode END as ScripDetail_SlabCode,ScripDetail_Rate from Config_ScripDetail,Config_ScripMain where ScripDetail_MainID=@cfid and ScripDetail_MainID=ScripMain_ID">
      <SelectParameters><asp:QueryStringParameter Name="cfid" QueryStringField="cfid" /></SelectParameters><UpdateParameters></UpdateParameters><InsertParameters></InsertParameters><DeleteParameters></DeleteParameters><FilterParameters></FilterParameters>
    </asp:SqlDataSource>
  </form>
</body>
</html>
