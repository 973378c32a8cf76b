<%@ Page Language="C#" %>
<%@ Register TagPrefix="gm" Namespace="MapControl" Assembly="MapControl" %>
<script runat="server">void Page_Load(object sender, EventArgs e) { Tests.AspNet.Hook(Map1); }</script>
<html><body><form runat="server"><gm:GMapControl ID="Map1" runat="server" GoogleMapKey="KEY" /></form></body></html>
