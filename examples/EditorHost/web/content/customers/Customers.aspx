<%@ Page Language="C#" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<body>
<form runat="server">
	<w:EditBox id="txtName" runat="server" Bind="Customer.Name" />
</form>
</body>
</html>
