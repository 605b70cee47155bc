<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="Login" %>
<%-- Sign-in stand-in: the program's own sign-in is not part of these pages. --%>
<!DOCTYPE html>
<html>
<head runat="server"><title>Sign in (stand-in)</title></head>
<body>
  <form id="form1" runat="server">
    <h3>Sign in (stand-in, no password)</h3>
    <asp:Label ID="lblMessage" runat="server" ForeColor="Red" />
    <p>User <asp:DropDownList ID="ddlUser" runat="server" DataTextField="user_name" DataValueField="user_id" />
      Segment <asp:DropDownList ID="ddlSegment" runat="server" DataTextField="seg_name" DataValueField="seg_id" AppendDataBoundItems="true"><asp:ListItem Value="" Text="Last used" /></asp:DropDownList>
      <asp:Button ID="btnSignIn" runat="server" Text="Sign in" OnClick="btnSignIn_Click" /></p>
    <asp:PlaceHolder ID="phPages" runat="server" Visible="false">
      <p>Signed in as <asp:Label ID="lblUser" runat="server" />.</p>
      <ul>
        <li><a href="management/ClearingFee.aspx">Clearing fees</a></li>
        <li><a href="management/cdslIssur.aspx">CDSL issuers</a></li>
        <li><a href="management/cdslDPPrice.aspx">Import CDSL DP price</a></li>
        <li><a href="management/AuthorizeExcessMarginRefund.aspx">Authorize excess margin refund</a></li>
        <li><a href="management/CfSettingsMain.aspx?cfid=1&amp;clientid=CL0001&amp;clientname=Amit%20Kumar%20Sharma&amp;ClientType=Client&amp;Addurl=Edit" onclick="return editwin.open(this.href)">CF settings of Amit Kumar Sharma</a>,
          <a href="management/CfSettingsMain.aspx?cfid=0&amp;clientid=CL0002&amp;clientname=Bina%20Roy&amp;ClientType=Client&amp;Addurl=ADD" onclick="return editwin.open(this.href)">new CF setting for Bina Roy</a></li>
        <li><a href="management/DPSlipsQBRExortToExcelFrame.aspx?dp=12034500&amp;slipno=S1001&amp;segment=3&amp;ExportTo=E&amp;sliptype=Offline">DP slip S1001 to Excel</a>,
          <a href="management/DPSlipsQBRExortToExcelFrame.aspx?dp=12034500&amp;slipno=S1001&amp;segment=3&amp;ExportTo=P&amp;sliptype=Offline">to PDF</a></li>
        <li><a href="management/Export_Trades.aspx">Export trades</a></li>
        <li><a href="management/GeneratePayout.aspx">Generate payout</a></li>
        <li><a href="management/ImportCTT_BSECOMM.aspx">Import BSE commodity CTT</a></li>
        <li><a href="management/frmImportNsdlTransactions.aspx">Import NSDL transactions</a></li>
      </ul>
      <%-- CF settings open in a frame window kept as editwin, as their callers in the larger program open them. --%>
      <iframe id="editFrame" style="display:none; width:100%; height:500px"></iframe>
      <script type="text/javascript">
        var editwin = {
          open: function (url) { var f = document.getElementById('editFrame'); f.src = url; f.style.display = ''; return false; },
          close: function () { var f = document.getElementById('editFrame'); f.src = 'about:blank'; f.style.display = 'none'; }
        };
      </script>
    </asp:PlaceHolder>
  </form>
</body>
</html>
