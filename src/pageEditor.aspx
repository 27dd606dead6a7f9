<%@ Page Language="C#" AutoEventWireup="false" EnableViewState="false" Inherits="Welririx.Content.Editor.PageEditor" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<head runat="server"><title>Page Editor</title></head>
<body>
<form id="PageEditorForm" runat="server">
	<w:NavigationBar id="PageEditorNavBar" runat="server">
		<w:Button id="ActionButton" runat="server" ButtonText="New">
			<w:MenuCommand id="newEditBox" runat="server" Text="Edit box" />
			<w:MenuCommand id="newLabel" runat="server" Text="Label" />
			<w:MenuCommand id="newHtmlArea" runat="server" Text="HTML area" />
			<w:MenuCommand id="newCheckBox" runat="server" Text="Check box" />
			<w:MenuCommand id="newDropDownBox" runat="server" Text="Drop-down box" />
			<w:MenuCommand id="newSearchRange" runat="server" Text="Search range" />
			<w:MenuCommand id="newAddress" runat="server" Text="Address" />
			<w:MenuCommand id="newGrid" runat="server" Text="Grid" />
			<w:MenuCommand id="newTabContainer" runat="server" Text="Tab container" />
		</w:Button>
		<w:Button id="button4" runat="server" ButtonText="Save and close" />
	</w:NavigationBar>
	<w:NavBarHolder id="NavBarProxy" runat="server" />
	<w:GroupBox id="EditorPaneOuter" runat="server">
		<w:GroupBox id="EditorPane" runat="server" GroupBoxTitle="Page" />
		<w:Splitter id="Splitter1" runat="server" />
		<w:GroupBox id="PropertiesPane" runat="server" GroupBoxTitle="Properties">
			<w:DropDownBox id="ddbControl" runat="server" />
			<w:DropDownBox id="ddbProperty" runat="server" />
			<w:EditBox id="EditBox1" runat="server" />
			<w:Button id="bUp" runat="server" ButtonText="Up" />
			<w:Button id="bDown" runat="server" ButtonText="Down" />
			<w:Button id="bLeft" runat="server" ButtonText="Left" />
			<w:Button id="bRight" runat="server" ButtonText="Right" />
		</w:GroupBox>
	</w:GroupBox>
	<w:NavigationBar id="NavigationBar1" runat="server">
		<w:Button id="button1" runat="server" ButtonText="Preview" />
		<w:Button id="button2" runat="server" ButtonText="Undo" />
		<w:Button id="button3" runat="server" ButtonText="Cancel" />
	</w:NavigationBar>
</form>
</body>
</html>
