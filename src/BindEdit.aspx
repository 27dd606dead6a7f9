<%@ Page Language="C#" AutoEventWireup="false" EnableViewState="false" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<head runat="server"><title>Bind Editor</title></head>
<body>
<form id="BindEditForm" runat="server">
	<w:TextTemplate id="txtLink" runat="server"><a href="javascript:GetCurrentView().callEvent('OnLinkToPageClick')">Link a component to this page</a></w:TextTemplate>
	<w:GroupBox id="gbSelect" runat="server" GroupBoxTitle="Select for">
		<asp:CheckBox id="chkFilter" runat="server" Text="Filter properties" />
		<asp:CheckBox id="chkOutput" runat="server" Text="Output columns" />
	</w:GroupBox>
	<w:Tree id="BindInfo" runat="server" />
</form>
</body>
</html>
