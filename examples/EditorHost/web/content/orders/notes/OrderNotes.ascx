<%@ Control Language="C#" %>
<w:EditBox id="txtNote" runat="server" Bind="Order.Reference" />
