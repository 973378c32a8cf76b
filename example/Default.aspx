<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="MapControl" %>
<%@ Register TagPrefix="gm" Namespace="MapControl" Assembly="MapControl" %>
<script runat="server">
  void Page_Load(object sender, EventArgs e)
  {
    Map1.OverlayMarker(new GMarker(new GPoint(59.3293, 18.0686)), "<b>Stockholm</b>");
    Map1.OverlayMarker(new GMarker(new GPoint(59.8586, 17.6389),
      new GIcon("marker.png", "shadow.png", new GSize(12, 20), new GSize(22, 20), new GPoint(20, 6), new GPoint(1, 5))));
    GPoints route = new GPoints();
    route.Add(new GPoint(59.3293, 18.0686));
    route.Add(new GPoint(59.8586, 17.6389));
    route.Add(new GPoint(60.6749, 17.1413));
    Map1.OverlayLine(new GLine(route, System.Drawing.Color.Blue, 4, 0.7f));
    Map1.CenterAndZoom(new GPoint(59.6, 17.8), 8);

    DataTable towns = new DataTable();
    towns.Columns.Add("Lat", typeof(double));
    towns.Columns.Add("Lng", typeof(double));
    towns.Columns.Add("Name", typeof(string));
    towns.Rows.Add(57.7089, 11.9746, "Gothenburg");
    towns.Rows.Add(55.6050, 13.0038, "");
    Map1.DataSource = towns;
    Map1.DataBind();
  }
</script>
<html><body><form runat="server">
<h1>Map</h1>
<gm:GMapControl ID="Map1" runat="server" GoogleMapKey="YOUR-KEY" MapType="HYBRID" ScrollControlType="LARGE"
  ShowMapTypeControl="true" MarkerLatitudeField="Lat" MarkerLongitudeField="Lng" MarkerText="Name"
  Width="600px" Height="400px" />
</form></body></html>
