<%@ Page Language="C#" Inherits="umbraco.ViewMemberGroupMappings" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="Host" %>
<html>
<body>
<form runat="server">
<umb:UmbracoPanel ID="MainPanel" runat="server">
<umb:Pane ID="Pane1" runat="server">
<table>
<asp:Repeater ID="MappingsRepeater" runat="server" OnItemDataBound="BindMapping">
<ItemTemplate>
<tr><td><asp:Literal ID="ClaimType" runat="server" /></td><td><asp:Literal ID="ClaimValue" runat="server" /></td><td><asp:Button ID="EditButton" runat="server" /><asp:Button ID="DeleteButton" runat="server" OnCommand="DeleteMapping" /></td></tr>
</ItemTemplate>
</asp:Repeater>
</table>
</umb:Pane>
</umb:UmbracoPanel>
</form>
</body>
</html>
