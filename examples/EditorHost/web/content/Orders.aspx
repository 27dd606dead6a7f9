<%@ Page Language="C#" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<body>
<form runat="server">
	<w:TextTemplate id="lblTitle" runat="server" Text="Orders" />
	<w:EditBox id="txtReference" runat="server" Bind="Order.Reference" />
	<w:EditBox id="txtCustomer" runat="server" Bind="Order.Customer.Name" />
</form>
</body>
</html>
