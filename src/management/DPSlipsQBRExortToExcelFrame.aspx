<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DPSlipsQBRExortToExcelFrame.aspx.cs" Inherits="management_DPSlipsQBRExortToExcelFrame" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>DP Instruction Slips</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
