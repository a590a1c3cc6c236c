<%@ Page Language="C#" Inherits="umbraco.EditMemberGroupMapping" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="Host" %>
<html>
<body>
<form runat="server">
<umb:UmbracoPanel ID="MainPanel" runat="server">
<umb:Pane ID="Pane1" runat="server">
<p>Name <asp:TextBox ID="NameTextBox" runat="server" /></p>
<p>Claim type <asp:TextBox ID="ClaimTypeTextBox" runat="server" /></p>
<p>Claim value <asp:TextBox ID="ClaimValueTextBox" runat="server" /></p>
<asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveMapping" />
</umb:Pane>
</umb:UmbracoPanel>
</form>
</body>
</html>
