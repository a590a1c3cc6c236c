<%@ Page Language="C#" Inherits="umbraco.ViewBusinessIdentityProviderMappings" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="Host" %>
<html>
<body>
<form runat="server">
<umb:UmbracoPanel ID="MainPanel" runat="server">
<umb:Pane ID="Pane2" runat="server">
<asp:Repeater ID="MemberGroupsMappingsRepeater" runat="server" OnItemDataBound="BindMemberGroupMappings">
<ItemTemplate>
<h2><asp:Literal ID="MemberGroupTitle" runat="server" /></h2>
<table>
<asp:Repeater ID="MappingsRepeater" runat="server" OnItemDataBound="BindMapping">
<ItemTemplate>
<tr><td><asp:Literal ID="ClaimType" runat="server" /></td><td><asp:Literal ID="ClaimValue" runat="server" /></td><td><asp:Button ID="EditButton" runat="server" /><asp:Button ID="DeleteButton" runat="server" OnCommand="DeleteMapping" /></td></tr>
</ItemTemplate>
</asp:Repeater>
</table>
</ItemTemplate>
</asp:Repeater>
</umb:Pane>
</umb:UmbracoPanel>
</form>
</body>
</html>
