<%@ Control Language="C#" %>
<w:EditBox id="txtInvoiceTotal" runat="server" Bind="Order.Id" />
