<%@ Page Language="C#" Inherits="Quavavel.SharePoint.ApplicationPages.QuavavelCreateSitePage" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title>Create Site Collection</title></head>
<body>
<form runat="server">
  <h1>Create Site Collection</h1>
  <p>Web Application: <SharePoint:WebApplicationSelector ID="Selector" runat="server" DefaultSelectionId="<%# DefaultSelectionId() %>" /></p>
  <p>Title: <SharePoint:InputFormTextBox ID="TxtTitle" runat="server" /></p>
  <p>URL: /sites/<SharePoint:InputFormTextBox ID="TxtUrl" runat="server" /></p>
  <SharePoint:AdministrationDataSourceControl ID="ContentDatabasesDS" runat="server" SelectorId="Selector" />
  <p>Content Database: <asp:DropDownList ID="DdlContentDatabases" runat="server" DataSourceID="ContentDatabasesDS"
      DataTextField="Text" DataValueField="Value" AutoPostBack="true"
      OnSelectedIndexChanged="DdlContentDatabases_SelectedIndexChanged" OnDataBinding="DdlContentDabases_DataBinding" /></p>
  <p>Current number of sites: <asp:Label ID="lblCurrentNumberOfSites" runat="server" /></p>
  <p>Maximum number of sites: <asp:Label ID="lblMaxSiteCount" runat="server" /></p>
  <p>Site level warning: <asp:Label ID="lblSiteLevelWarning" runat="server" /></p>
  <asp:Button ID="BtnCreateSiteInDB" runat="server" Text="Create" OnClick="BtnCreateSiteInDB_Click" />
</form>
</body>
</html>
