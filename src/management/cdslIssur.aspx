<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="cdslIssur.aspx.cs" Inherits="management_cdslIssur" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>CDSL Issuers</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
  <form id="form1" runat="server">
    <h3>CDSL Issuers</h3>
    <p><a href="#" id="lnkFilter" onclick="gridProduct.PerformCallback('s'); return false;">Show Filter</a>
      <a href="#" id="lnkAll" onclick="gridProduct.PerformCallback('All'); return false;">All Records</a></p>
    <dxwgv:ASPxGridView ID="gridProduct" runat="server" ClientInstanceName="gridProduct" DataSourceID="IssuerDataSource" KeyFieldName="Issuer_ID" OnCustomCallback="gridEquity_CustomCallback">
      <Columns>
        <dxwgv:GridViewDataTextColumn FieldName="Issuer_Code" Caption="Code" />
        <dxwgv:GridViewDataTextColumn FieldName="Issuer_Name" Caption="Issuer" />
        <dxwgv:GridViewDataTextColumn FieldName="Issuer_City" Caption="City" />
      </Columns>
    </dxwgv:ASPxGridView>
    <asp:SqlDataSource ID="IssuerDataSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
      SelectCommand="select Issuer_ID, Issuer_Code, Issuer_Name, Issuer_City from Master_CDSLIssuer order by Issuer_Name" />
  </form>
</body>
</html>
