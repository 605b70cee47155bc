<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="cdslDPPrice.aspx.cs" Inherits="management_cdslDPPrice" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Import CDSL DP Price</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
  <form id="form1" runat="server">
    <h3>Import CDSL DP Price</h3>

    <p>File <asp:FileUpload ID="OFDSelectFile" runat="server" />
      <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" /></p>
    <p><asp:Label ID="importstatus" runat="server" /></p>
  </form>
</body>
</html>
