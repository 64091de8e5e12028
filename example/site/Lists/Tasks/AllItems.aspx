<%@ Page Language="C#" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="ToolbarManager" Namespace="ToolbarManager" Assembly="ToolbarManager" %>
<html>
<head><title>Tasks - All Tasks</title></head>
<body>
<form runat="server">
  <div class="ms-menutoolbar">
    <SharePoint:NewMenu ID="NewMenu" runat="server" Text="New">
      <SharePoint:MenuItemTemplate ID="New0" runat="server" Text="New Item" />
      <SharePoint:MenuItemTemplate ID="NewFolder" runat="server" Text="New Folder" />
    </SharePoint:NewMenu>
    <SharePoint:UploadMenu ID="UploadMenu" runat="server" Text="Upload">
      <SharePoint:MenuItemTemplate ID="Upload" runat="server" Text="Upload Document" />
      <SharePoint:MenuItemTemplate ID="MultipleUpload" runat="server" Text="Upload Multiple Documents" />
    </SharePoint:UploadMenu>
    <SharePoint:ActionsMenu ID="ActionsMenu" runat="server" Text="Actions">
      <SharePoint:MenuItemTemplate ID="EditInGridButton" runat="server" Text="Edit in Datasheet" />
      <SharePoint:MenuItemTemplate ID="OpenInExplorer" runat="server" Text="Open with Windows Explorer" />
      <SharePoint:MenuItemTemplate ID="OfflineButton" runat="server" Text="Connect to Outlook" />
      <SharePoint:MenuItemTemplate ID="ExportToSpreadsheet" runat="server" Text="Export to Spreadsheet" />
      <SharePoint:MenuItemTemplate ID="ExportToDatabase" runat="server" Text="Open with Access" />
      <SharePoint:MenuItemTemplate ID="ViewRSS" runat="server" Text="View RSS Feed" />
      <SharePoint:MenuItemTemplate ID="SubscribeButton" runat="server" Text="Alert Me" />
    </SharePoint:ActionsMenu>
    <SharePoint:SettingsMenu ID="SettingsMenu" runat="server" Text="Settings">
      <SharePoint:MenuItemTemplate ID="AddColumn" runat="server" Text="Create Column" />
      <SharePoint:MenuItemTemplate ID="AddView" runat="server" Text="Create View" />
      <SharePoint:MenuItemTemplate ID="ListSettings" runat="server" Text="List Settings" />
      <SharePoint:MenuItemTemplate ID="AddQuestion" runat="server" Text="Add Questions" />
    </SharePoint:SettingsMenu>
  </div>
  <WebPartPages:WebPartZone ID="Main" runat="server">
    <ToolbarManager:Processor ID="ToolbarManager" runat="server"
      ShowActionsMenu="false" ShowNewFolder="false" ShowSettingsAddView="false" />
  </WebPartPages:WebPartZone>
</form>
</body>
</html>
