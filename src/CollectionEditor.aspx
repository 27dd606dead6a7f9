<%@ Page Language="C#" AutoEventWireup="false" EnableViewState="false" Inherits="Welririx.Content.Editor.CollectionEditor" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<head runat="server"><title>Collection Editor</title></head>
<body>
<form id="CollectionEditorForm" runat="server">
	<w:NavigationBar id="NavigationBar1" runat="server">
		<w:Button id="ActionButton" runat="server" ButtonText="New Item" />
		<w:Button id="btnMoveUp" runat="server" ButtonText="Up" />
		<w:Button id="btnMoveDown" runat="server" ButtonText="Down" />
	</w:NavigationBar>
	<w:GroupBox id="EditorPaneOuter" runat="server">
		<w:GroupBox id="EditorPane" runat="server" GroupBoxTitle="Items" />
		<w:Splitter id="Splitter1" runat="server" />
		<w:GroupBox id="PropertiesPane" runat="server" GroupBoxTitle="Properties" />
	</w:GroupBox>
</form>
</body>
</html>
