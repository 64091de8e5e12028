<%@ Page Language="C#" Inherits="PrintList.Worker" %>
<html>
<head><title><asp:Literal ID="LiteralPageTitle" runat="server" /></title></head>
<body>
<form runat="server">
  <asp:DropDownList ID="ViewList" runat="server" AutoPostBack="true" />
  <asp:Literal ID="LiteralMain" runat="server" />
</form>
</body>
</html>
