<%@ Control Language="C#" %>
<w:EditBox id="txtPlaced" runat="server" Bind="Order.Placed" />
