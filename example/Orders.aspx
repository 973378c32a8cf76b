<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Shop" %>
<script runat="server">
  void Page_Load(object sender, EventArgs e)
  {
    ShopContext.CreateTables();
    if (!string.IsNullOrEmpty(Request.QueryString["customer"])) {
      Order order = new Order { Customer = Request.QueryString["customer"] };
      foreach (string item in (Request.QueryString["items"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        order.Lines.Add(new Line { Item = item });
      Message.Text = "Saved order " + order.SaveRecursively().Id;
    }
    if (!string.IsNullOrEmpty(Request.QueryString["delete"])) {
      Order order = Order.Load(int.Parse(Request.QueryString["delete"]));
      Message.Text = order == null ? "No such order" : "Deleted order " + order.DeleteRecursively().Id;
    }
    OrderList.DataSource = Order.Table.OrderBy(order => order.Id).ToList();
    OrderList.DataBind();
  }
</script>
<html><body><form runat="server">
<h1>Orders</h1>
<p><asp:Literal ID="Message" runat="server" /></p>
<asp:Repeater ID="OrderList" runat="server"><HeaderTemplate><ul></HeaderTemplate>
  <ItemTemplate><li>Order <%# Eval("Id") %>, <%# Server.HtmlEncode((string) Eval("Customer")) %>:
    <%# Server.HtmlEncode(string.Join(", ", ((Order) Container.DataItem).Lines.Select(line => line.Item))) %></li></ItemTemplate>
  <FooterTemplate></ul></FooterTemplate></asp:Repeater>
</form></body></html>
