<%@ Page Language="C#" Inherits="ManageConfigMods.AddConfigMod" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title><%= PageTitle %></title></head>
<body>
<form runat="server">
  <h1><%= PageTitleInArea %></h1>
  <p><%= PageDescription %></p>
  <asp:Label ID="lblMessage" runat="server" ForeColor="Red" />
  <table>
    <tr><td>Name</td><td><SharePoint:InputFormTextBox ID="txtName" runat="server" /></td></tr>
    <tr><td>Path</td><td><SharePoint:InputFormTextBox ID="txtPath" runat="server" /></td></tr>
    <tr><td>Value</td><td><SharePoint:InputFormTextBox ID="txtValue" runat="server" TextMode="MultiLine" /></td></tr>
    <tr><td>Owner</td><td><SharePoint:InputFormTextBox ID="txtOwner" runat="server" /></td></tr>
    <tr><td>Type</td><td><asp:DropDownList ID="lstTypes" runat="server">
      <asp:ListItem Value="" Text="Select a type..." />
      <asp:ListItem>Node</asp:ListItem>
      <asp:ListItem>Section</asp:ListItem>
      <asp:ListItem>Attribute</asp:ListItem>
    </asp:DropDownList></td></tr>
    <tr><td>Sequence</td><td><SharePoint:InputFormTextBox ID="txtSequence" runat="server" /></td></tr>
  </table>
  <asp:Button ID="btnOK" runat="server" Text="OK" OnClick="btnOK_OnClick" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_OnClick" />
</form>
</body>
</html>
