<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ClearingFee.aspx.cs" Inherits="ASP.management_ClearingFee" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Clearing Fees</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
  <form id="form1" runat="server">
    <h3>Clearing Fees</h3>
    <p><a href="#" id="lnkRefresh" onclick="grid.PerformCallback('refresh'); return false;">Refresh</a>
      Export <dxe:ASPxComboBox ID="cmbExport" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbExport_SelectedIndexChanged">
        <asp:ListItem Value="0" Text="Select" /><asp:ListItem Value="1" Text="PDF" /><asp:ListItem Value="2" Text="XLS" />
        <asp:ListItem Value="3" Text="RTF" /><asp:ListItem Value="4" Text="CSV" />
      </dxe:ASPxComboBox></p>
    <dxwgv:ASPxGridView ID="ServiceTaxGrid" runat="server" ClientInstanceName="grid" DataSourceID="ServiceTaxDataSource" KeyFieldName="ClearingFee_ID"
      OnCustomCallback="ServiceTaxGrid_CustomCallback" OnCustomJSProperties="ServiceTaxGrid_CustomJSProperties" OnCommandButtonInitialize="ServiceTaxGrid_CommandButtonInitialize">
      <Columns>
        <dxwgv:GridViewCommandColumn Caption=" " ShowEditButton="true" />
        <dxwgv:GridViewDataTextColumn FieldName="cmp_Name" Caption="Company" ReadOnly="true" />
        <dxwgv:GridViewDataTextColumn FieldName="ddd" Caption="Segment" ReadOnly="true" />
        <dxwgv:GridViewDataTextColumn FieldName="Product" Caption="Product" ReadOnly="true" />
        <dxwgv:GridViewDataTextColumn FieldName="Exchange" Caption="Exchange" ReadOnly="true" />
        <dxwgv:GridViewDataTextColumn FieldName="currency" Caption="Currency" ReadOnly="true" />
        <dxwgv:GridViewDataTextColumn FieldName="ClearingFee_Rate" Caption="Rate" />
        <dxwgv:GridViewDataTextColumn FieldName="ClearingFee_DateFrom" Caption="From" ReadOnly="true" />
        <dxwgv:GridViewDataTextColumn FieldName="ClearingFee_DateTo" Caption="To" ReadOnly="true" />
        <dxwgv:GridViewDataTextColumn FieldName="STApplicable" Caption="ST Applicable" ReadOnly="true" />
        <dxwgv:GridViewDataTextColumn FieldName="r" Caption="Charge Group" ReadOnly="true" />
      </Columns>
    </dxwgv:ASPxGridView>
    <asp:SqlDataSource ID="ServiceTaxDataSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
      UpdateCommand="update Config_ClearingFee set ClearingFee_Rate = @ClearingFee_Rate where ClearingFee_ID = @ClearingFee_ID">
      <SelectParameters></SelectParameters><UpdateParameters></UpdateParameters><InsertParameters></InsertParameters><DeleteParameters></DeleteParameters><FilterParameters></FilterParameters>
    </asp:SqlDataSource>
    <dxwgv:ASPxGridViewExporter ID="exporter" runat="server" GridViewID="ServiceTaxGrid" FileName="ClearingFee" />
  </form>
</body>
</html>
