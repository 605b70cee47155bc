<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="frmImportNsdlTransactions.aspx.cs" Inherits="management_frmImportNsdlTransactions" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Import NSDL Transactions</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
  <form id="form1" runat="server">
    <h3>Import NSDL Transactions</h3>
    <p>Version <asp:DropDownList ID="ddlVersion" runat="server"><asp:ListItem Value="1" Text="Version 1 (5 fields)" /><asp:ListItem Value="2" Text="Version 2 (with settlement number)" /></asp:DropDownList></p>
    <p>File <asp:FileUpload ID="FileUpload1" runat="server" />
      <asp:Button ID="btnImport" runat="server" Text="Import" OnClick="btnImport_Click" /></p>
    <p><asp:Label ID="lblImportStatus" runat="server" /></p>
  </form>
</body>
</html>
