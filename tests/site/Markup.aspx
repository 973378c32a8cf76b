<%@ Page Language="C#" %>
<%@ Register TagPrefix="gm" Namespace="MapControl" Assembly="MapControl" %>
<script runat="server">void Page_Load(object sender, EventArgs e) { Tests.AspNet.Hook(Map1); }</script>
<html><body><form runat="server">
<gm:GMapControl ID="Map1" runat="server" GoogleMapKey="KEY" MapType="HYBRID" ScrollControlType="LARGE"
  MarkerLatitudeField="Lat" MarkerLongitudeField="Lng" MarkerText="Name" />
<gm:GMapControl ID="Map2" runat="server" GoogleMapKey="OTHER" />
</form></body></html>
