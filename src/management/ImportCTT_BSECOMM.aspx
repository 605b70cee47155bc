<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImportCTT_BSECOMM.aspx.cs" Inherits="management_ImportCTT_BSECOMM" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Import BSE Commodity CTT</title><script type="text/javascript" src="../js/common.js"></script></head>
<body>
  <form id="form1" runat="server">
    <h3>Import BSE Commodity CTT</h3>
    <asp:HiddenField ID="hdfname" runat="server" />
    <p>File <asp:FileUpload ID="MarketStatsSelectFile" runat="server" />
      <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" /></p>
    <table><tr id="trYesNo" runat="server"><td>The file was imported before. Import it again?
      <asp:Button ID="btnYes" runat="server" Text="Yes" OnClick="btnYes_Click" /> <asp:Button ID="btnNo" runat="server" Text="No" OnClick="btnNo_Click" /></td></tr></table>
  </form>
</body>
</html>
