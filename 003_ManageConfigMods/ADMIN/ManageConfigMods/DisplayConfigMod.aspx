<%@ Page Language="C#" Inherits="ManageConfigMods.DisplayConfigMod" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title><%= PageTitle %></title></head>
<body>
<form runat="server">
  <h1><%= PageTitleInArea %></h1>
  <p><%= PageDescription %></p>
  <asp:Label ID="lblMessage" runat="server" ForeColor="Red" />
  <table>
    <tr><td>Name</td><td><SharePoint:InputFormTextBox ID="txtName" runat="server" ReadOnly="true" /></td></tr>
    <tr><td>Path</td><td><SharePoint:InputFormTextBox ID="txtPath" runat="server" ReadOnly="true" /></td></tr>
    <tr><td>Value</td><td><SharePoint:InputFormTextBox ID="txtValue" runat="server" ReadOnly="true" TextMode="MultiLine" /></td></tr>
    <tr><td>Owner</td><td><SharePoint:InputFormTextBox ID="txtOwner" runat="server" ReadOnly="true" /></td></tr>
    <tr><td>Sequence</td><td><SharePoint:InputFormTextBox ID="txtSequence" runat="server" ReadOnly="true" /></td></tr>
    <tr><td>Type</td><td><SharePoint:InputFormTextBox ID="txtType" runat="server" ReadOnly="true" /></td></tr>
  </table>
  <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_OnClick" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_OnClick" />
</form>
</body>
</html>
