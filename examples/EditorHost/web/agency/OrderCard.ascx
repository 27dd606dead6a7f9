<%@ Control Language="C#" %>
<w:EditBox id="txtOrderId" runat="server" Bind="Order.Id" />
