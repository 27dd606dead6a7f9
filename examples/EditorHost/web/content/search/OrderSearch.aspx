<%@ Page Language="C#" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<body>
<form runat="server">
	<w:EditBox id="txtSearchReference" runat="server" Bind="Order.Reference" />
</form>
</body>
</html>
