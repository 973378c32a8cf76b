/*
 * Renders Map.aspx and Markup.aspx through AspNet.Get and checks the HTML and JavaScript that
 * GMapControl writes. Each test passes a delegate, and the page's Page_Load calls it with its Map1
 * control, so options, markers, lines, zoom and data binding are set on the live control before it
 * renders. A null delegate leaves the page as declared. The checks cover option calls, marker and
 * line overlays with JavaScript escaping, zoom, number formatting that ignores culture, binding to
 * tables, data sets and objects, two maps on one page, and the design-time view.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using MapControl;
using Xunit;

namespace Tests
{
  public class MapTests
  {
    static int Count(string text, string part)
    {
      // Counts occurrences of the literal text. Escape stops characters such as ( or . from acting
      // as regex syntax.
      return Regex.Matches(text, Regex.Escape(part)).Count;
    }

    static void Options(GMapControl map)
    {
      map.MapType = GMapType.SATELLITE;
      map.ScrollControlType = GMapScrollControl.SMALL;
      map.EnableDragging = false;
      map.EnableInfoWindow = false;
      map.ShowMapTypeControl = true;
    }

    [Fact]
    public void M1_RenderMap()
    {
      string html = AspNet.Get("Map.aspx", Options);
      Assert.Contains("<div id=\"Map1\"", html);
      Assert.Contains("<script src='http://maps.google.com/maps?file=api&v=1&key=KEY'", html);
      // Pins the order and form of the calls: GMap is created first, then dragging and the info
      // window are disabled and the type control is added. Each call ends with a space before the
      // semicolon and a newline.
      Assert.Contains("mapMap1 =new GMap(document.getElementById('Map1'));\nmapMap1.disableDragging() ;\n"
        + "mapMap1.disableInfoWindow() ;\nmapMap1.addControl(new GMapTypeControl()) ;", html);
      Assert.Contains("mapMap1.setMapType(G_SATELLITE_TYPE);", html);
      Assert.Contains("mapMap1.addControl(new GSmallMapControl());", html);
      Assert.Contains("mapMap1.addOverlays(arrayPointsMap1);", html);
      // With no markers, the marker helper function is not written at all.
      Assert.DoesNotContain("function OverlayLocationMap1", html);
    }

    /// <summary>
    /// The Apply delegate carries this object as its target into the AspNet host, which
    /// ApplicationHost.CreateApplicationHost places in another application domain, so the object
    /// must be serializable. Delegates to static methods need no such attribute.
    /// </summary>
    [Serializable]
    class Choices
    {
      public GMapType MapType;
      public GMapScrollControl Scroll;

      public void Apply(GMapControl map)
      {
        map.MapType = MapType;
        map.ScrollControlType = Scroll;
      }
    }

    [Theory]
    [InlineData(GMapType.MAP, GMapScrollControl.LARGE, "G_MAP_TYPE", "GLargeMapControl")]
    [InlineData(GMapType.HYBRID, GMapScrollControl.SMALLZOOMONLY, "G_HYBRID_TYPE", "GSmallZoomControl")]
    [InlineData(GMapType.SATELLITE, GMapScrollControl.NONE, "G_SATELLITE_TYPE", null)]
    public void MapTypeAndScrollControlChoices(GMapType type, GMapScrollControl control, string jsType, string jsControl)
    {
      string html = AspNet.Get("Map.aspx", new Choices { MapType = type, Scroll = control }.Apply);
      Assert.Contains("mapMap1.setMapType(" + jsType + ");", html);
      // With NONE, the text Control() must not appear anywhere, so no addControl call of any kind
      // is written.
      if (jsControl == null)
        Assert.DoesNotContain("Control()", html);
      else
        Assert.Contains("mapMap1.addControl(new " + jsControl + "());", html);
    }

    static GIcon Icon()
    {
      // The image URL holds an ampersand and quotes so M2 can check their escaping. M2 expects the
      // sizes as 12,20,22,20 but each point reversed: GPoint(18, 6) as 6,18 and GPoint(2, 5) as
      // 5,2.
      return new GIcon("img.png?a=1&b='2'", "shadow.png", new GSize(12, 20), new GSize(22, 20), new GPoint(18, 6), new GPoint(2, 5));
    }

    static void Markers(GMapControl map)
    {
      map.EnableDragging = false;
      map.OverlayMarker(new GMarker(new GPoint(59.5, 18.25)));
      map.OverlayMarker(new GMarker(new GPoint(1, 2)), "<b>It's \"x\"</b>\\\n");
      map.OverlayMarker(new GMarker(new GPoint(3, 4), Icon()));
      map.OverlayMarker(new GMarker(new GPoint(5, 6), Icon()), "<i>Hi</i>");
    }

    [Fact]
    public void M2_Markers()
    {
      string html = AspNet.Get("Map.aspx", Markers);
      // A GPoint's two arguments are written reversed: GPoint(59.5, 18.25) becomes 18.25,59.5.
      // Then 0 marks no info window, followed by an empty HTML string.
      Assert.Contains("OverlayLocationMap1(18.25,59.5,0,'');", html);
      Assert.Contains(@"OverlayLocationMap1(2,1,1,'\u003cb\u003eIt\u0027s \u0022x\u0022\u003c/b\u003e\u005c\u000a');", html);
      string icon = @"'img.png?a=1\u0026b=\u00272\u0027','shadow.png',12,20,22,20,6,18,5,2";
      Assert.Contains("OverlayCustomMarkerLocationMap1(4,3," + icon + ",0,'');", html);
      Assert.Contains("OverlayCustomMarkerLocationMap1(6,5," + icon + @",1,'\u003ci\u003eHi\u003c/i\u003e');", html);
      Assert.Contains(" function OverlayLocationMap1(clong,cLat,popup,sFormattedHtml)", html);
      Assert.Contains(" function OverlayCustomMarkerLocationMap1(clong,cLat,iconimgUrl,", html);
      // A marker with an info window turns dragging back on.
      Assert.DoesNotContain("disableDragging", html);
    }

    static void PlainMarker(GMapControl map)
    {
      map.EnableDragging = false;
      map.OverlayMarker(new GMarker(new GPoint(1, 2)));
    }

    [Fact]
    public void PlainMarkersLeaveDraggingOff()
    {
      // With only plain markers, EnableDragging = false must survive into the output.
      Assert.Contains("mapMap1.disableDragging() ;", AspNet.Get("Map.aspx", PlainMarker));
    }

    static void Lines(GMapControl map)
    {
      GPoints points = new GPoints();
      points.Add(new GPoint(1.5, 2));
      points.Add(new GPoint(3, 4));
      points.Add(new GPoint(5, 6));
      // Color.FromArgb(10, 0, 255) is written as '#0A00FF', and the output order is points, weight
      // 3, colour, then opacity 0.5.
      map.OverlayLine(new GLine(points, Color.FromArgb(10, 0, 255), 3, 0.5f));
      // A line with no points is left out, which is why only one OverlayLineMap1([ call is
      // expected.
      map.OverlayLine(new GLine(new GPoints()));
    }

    [Fact]
    public void M3_OverlayLine()
    {
      string html = AspNet.Get("Map.aspx", Lines);
      Assert.Contains("OverlayLineMap1([new GPoint(2,1.5),new GPoint(4,3),new GPoint(6,5)],3,'#0A00FF',0.5);", html);
      Assert.Equal(1, Count(html, "OverlayLineMap1(["));
      Assert.Contains("function OverlayLineMap1(PointArray,weight,Color,opacity)", html);
    }

    [Fact]
    public void LineOpacityMustLieBetweenZeroAndOne()
    {
      // Opacity outside 0 to 1 throws exactly Exception, as Throws<Exception> requires, both in
      // the constructor and in the setter. A failed set keeps the previous value of 1.
      Assert.Throws<Exception>(() => new GLine(new GPoints(), Color.Red, 1, 1.1f));
      Assert.Throws<Exception>(() => new GLine(new GPoints(), Color.Red, 1, -0.1f));
      GLine line = new GLine(new GPoints(), Color.Red, 1, 0);
      line.Opacity = 1;
      Assert.Throws<Exception>(() => line.Opacity = 2);
      Assert.Equal(1f, line.Opacity);
    }

    static void Lineless(GMapControl map)
    {
      map.OverlayLine(new GLine(new GPoints()));
    }

    static void Zoom(GMapControl map)
    {
      // Only the last CenterAndZoom is rendered; the zoom 3 call must not appear.
      map.CenterAndZoom(new GPoint(1, 2), 3);
      map.CenterAndZoom(new GPoint(59.3, 18.1), 7);
    }

    [Fact]
    public void M4_CenterAndZoom()
    {
      string html = AspNet.Get("Map.aspx", Zoom);
      Assert.Contains("ZoomInMap1(18.1,59.3,7);", html);
      Assert.DoesNotContain("ZoomInMap1(2,1,3);", html);
      Assert.Contains("function ZoomInMap1(clong,cLat,ZoomLevel)\n{mapMap1.centerAndZoom(new GPoint(clong,cLat),ZoomLevel)", html);

      // With only an empty line, neither the zoom function nor any OverlayLine text is written, so
      // these helpers appear only when used.
      html = AspNet.Get("Map.aspx", Lineless);
      Assert.DoesNotContain("ZoomIn", html);
      Assert.DoesNotContain("OverlayLine", html);
    }

    static void UnderDecimalComma(GMapControl map)
    {
      CultureInfo culture = CultureInfo.CurrentCulture;
      // sv-SE formats numbers with a decimal comma, which would turn 59.5 into 59,5 and split the
      // JavaScript argument lists. The old culture is put back before returning to Page_Load.
      System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("sv-SE");
      Markers(map);
      Lines(map);
      Zoom(map);
      System.Threading.Thread.CurrentThread.CurrentCulture = culture;
    }

    [Fact]
    public void NumbersAreWrittenForJavaScriptUnderAnyCulture()
    {
      string html = AspNet.Get("Map.aspx", UnderDecimalComma);
      Assert.Contains("OverlayLocationMap1(18.25,59.5,0,'');", html);
      Assert.Contains("OverlayLineMap1([new GPoint(2,1.5),new GPoint(4,3),new GPoint(6,5)],3,'#0A00FF',0.5);", html);
      Assert.Contains("ZoomInMap1(18.1,59.3,7);", html);
    }

    static DataTable Places()
    {
      DataTable table = new DataTable();
      table.Columns.Add("Lat", typeof(double));
      table.Columns.Add("Lng", typeof(double));
      table.Columns.Add("Name", typeof(string));
      table.Rows.Add(59.33, 18.06, "Stockholm");
      // An empty Name is expected to give a plain marker, flag 0.
      table.Rows.Add(57.7, 11.97, "");
      return table;
    }

    static void BindTable(GMapControl map)
    {
      map.DataSource = Places();
      map.DataBind();
    }

    static void BindDecimalsAndNullText(GMapControl map)
    {
      DataTable table = new DataTable();
      table.Columns.Add("Lat", typeof(decimal));
      table.Columns.Add("Lng", typeof(float));
      table.Columns.Add("Name", typeof(string));
      // A decimal latitude and a float longitude; the null Name is stored as DBNull.
      table.Rows.Add(59.33m, 18.5f, null);
      map.DataSource = table;
      map.DataBind();
    }

    [Fact]
    public void M5_DataBoundMarkers()
    {
      string html = AspNet.Get("Markup.aspx", BindTable);
      // BindTable sets no field names, so on Markup.aspx they are expected to come from the page.
      // On Map.aspx, BindDataSet sets them in code.
      Assert.Contains("OverlayLocationMap1(18.06,59.33,1,'Stockholm');", html);
      Assert.Contains("OverlayLocationMap1(11.97,57.7,0,'');", html);
      // Coordinates of any numeric type; a null text gives a plain marker.
      Assert.Contains("OverlayLocationMap1(18.5,59.33,0,'');", AspNet.Get("Markup.aspx", BindDecimalsAndNullText));
    }

    public class Place
    {
      public double Y { get; set; }
      public double X { get; set; }
      public string Text { get; set; }
    }

    static void BindDataSet(GMapControl map)
    {
      DataSet set = new DataSet();
      set.Tables.Add(Places());
      // An empty second table shows that only the first table is bound.
      set.Tables.Add(new DataTable());
      map.MarkerLatitudeField = "Lat";
      map.MarkerLongitudeField = "Lng";
      map.DataSource = set;
      map.DataBind();
    }

    static void BindObjects(GMapControl map)
    {
      map.MarkerLatitudeField = "Y";
      map.MarkerLongitudeField = "X";
      map.MarkerText = "Text";
      // Y is the latitude and X the longitude, so Y = 1, X = 2 is written as 2,1. A blank text and
      // a null text both give flag 0; only A gives 1.
      map.DataSource = new[] { new Place { Y = 1, X = 2, Text = " " }, new Place { Y = 3, X = 4, Text = "A" }, new Place { Y = 5, X = 6 } };
      map.DataBind();
    }

    static void BindUnknownField(GMapControl map)
    {
      // Nope is not a column of Places, so the control writes its resolve error instead of any
      // marker.
      map.MarkerLatitudeField = "Nope";
      map.MarkerLongitudeField = "Lng";
      BindTable(map);
    }

    [Fact]
    public void DataSourcesFieldsInCodeAndBlankText()
    {
      // A DataSet binds its first table; without MarkerText every marker is plain.
      string html = AspNet.Get("Map.aspx", BindDataSet);
      Assert.Contains("OverlayLocationMap1(18.06,59.33,0,'');", html);
      Assert.Contains("OverlayLocationMap1(11.97,57.7,0,'');", html);

      // Objects, with blank text giving a plain marker.
      html = AspNet.Get("Map.aspx", BindObjects);
      Assert.Contains("OverlayLocationMap1(2,1,0,'');", html);
      Assert.Contains("OverlayLocationMap1(4,3,1,'A');", html);
      Assert.Contains("OverlayLocationMap1(6,5,0,'');", html);

      html = AspNet.Get("Map.aspx", BindUnknownField);
      Assert.Contains("Could not Resolve Data source Fields", html);
      Assert.DoesNotContain("OverlayLocationMap1", html);

      // A DataSource that is neither a table, a set nor an enumerable, here an int, is rejected at
      // once with ArgumentException.
      Assert.Throws<ArgumentException>(() => new GMapControl().DataSource = 5);
    }

    [Fact]
    public void TwoControlsOnOnePage()
    {
      string html = AspNet.Get("Markup.aspx", null);
      // Two controls render, but the Maps script tag is written once per page while each control
      // writes its own script block.
      Assert.Equal(1, Count(html, "maps.google.com"));
      Assert.Contains("key=KEY'", html);
      Assert.Contains("mapMap1.setMapType(G_HYBRID_TYPE);", html);
      Assert.Contains("mapMap1.addControl(new GLargeMapControl());", html);
      Assert.Contains("mapMap2 =new GMap(document.getElementById('Map2'));", html);
      Assert.Contains("mapMap2.setMapType(G_MAP_TYPE);", html);
      Assert.Equal(2, Count(html, "<script language='javascript'>"));
    }

    class DesignSite : System.ComponentModel.ISite
    {
      public System.ComponentModel.IComponent Component { get { return null; } }
      public System.ComponentModel.IContainer Container { get { return null; } }
      /// <summary>
      /// Reports DesignMode true; the other members return null or only store the name.
      /// </summary>
      public bool DesignMode { get { return true; } }
      public string Name { get; set; }
      public object GetService(Type serviceType) { return null; }
    }

    static void Design(GMapControl map)
    {
      map.Site = new DesignSite();
    }

    [Fact]
    public void M6_DesignTimeView()
    {
      // At design time the control renders its ID in an h2 after its div; without a site no h2
      // appears.
      Assert.Matches(@"</div><h2>\s*Map1\s*</h2>", AspNet.Get("Map.aspx", Design));
      Assert.DoesNotContain("<h2>", AspNet.Get("Map.aspx", null));
      // ToolboxBitmapAttribute looks up icon.bmp as a resource in GMapControl's assembly, and the
      // image must be 16 by 16.
      Bitmap icon = (Bitmap) new ToolboxBitmapAttribute(typeof(GMapControl), "icon.bmp").GetImage(typeof(GMapControl));
      Assert.Equal(new Size(16, 16), icon.Size);
    }
  }
}
