<%@ Page Language="C#" Inherits="ManageConfigMods.ManageConfigMods" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title><%= PageTitle %></title></head>
<body>
<form runat="server">
  <h1><%= PageTitleInArea %></h1>
  <p><%= PageDescription %></p>
  <asp:Label ID="lblMessage" runat="server" ForeColor="Red" />
  <p>Web Application: <SharePoint:WebApplicationSelector ID="lstWebApps" runat="server" OnContextChange="lstWebApps_OnContextChange" /></p>
  <p><SharePoint:ToolBarButton ID="btnAddConfigMod" runat="server" Text="Add" /></p>
  <SharePoint:SPGridView ID="grdMods" runat="server" AutoGenerateColumns="false" />
</form>
</body>
</html>
