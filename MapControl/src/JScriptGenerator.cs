using System;
using System.Text;

namespace MapControl
{
	/// <summary>
	/// This Class Generates all the JavaScript that is required for the Google Map.
	/// </summary>
	class JScriptGenerator
	{
		public JScriptGenerator()
		{
		}
		/// <summary>
		/// Generates a java script function call with parameters
		/// </summary>
		/// <param name="sArrayVariable">Java Script array variable</param>
		/// <param name="sControlClientID">Client ID of the Control</param>
		/// <returns>Java Script Function String</returns>
		public string GenerateOverLayPointFuncCall(string sArrayVariable,string sControlClientID)
		{
			StringBuilder sFuncCall=new StringBuilder();

			// The control's client ID is appended to every generated function name, so several map
			// controls on one page each get their own OverlayLocation function instead of
			// overwriting one another.
			sFuncCall.AppendFormat(" function OverlayLocation{0}(clong,cLat,popup,sFormattedHtml)\n",sControlClientID);
			sFuncCall.Append("{\n");
            //Set Anchor point
			sFuncCall.Append("var point = new GPoint(clong,cLat);");
			sFuncCall.Append("var marker = new GMarker(point);\n");
			// The click listener is only attached when popup is exactly 1; the control passes 0
			// for plain markers, so those never open an info window.
			sFuncCall.Append("if ( popup==1 ) { \n");
			sFuncCall.Append("GEvent.addListener(marker, 'click', function() {marker.openInfoWindowHtml(sFormattedHtml);});");
			sFuncCall.Append("\n } \n");
			// Markers are only collected into the array here; nothing is drawn until the page
			// calls addOverlays on the whole array after all overlay calls have run.
			sFuncCall.AppendFormat("{0}.push(marker);\n",sArrayVariable);
			sFuncCall.Append(" }");

			return sFuncCall.ToString();
		}
		/// <summary>
		/// Generates a java script function call with parameters([Custom Point]for custom markers)
		/// </summary>
		/// <param name="sArrayVariable">Java Script array variable</param>
		/// <param name="sControlClientID">Client ID of the Control</param>
		/// <returns>Java Script Function String</returns>
		public string GenerateCustomOverLayPointFuncCall(string sArrayVariable,string sControlClientID)
		{
			StringBuilder sFuncCall=new StringBuilder();

			// The parameter order of this signature must match the AppendFormat call in
			// GMapControl.OverlayMarker argument for argument, because values are passed
			// positionally with no names.
			sFuncCall.AppendFormat(" function OverlayCustomMarkerLocation{0}(clong,cLat,iconimgUrl,iconshadowimgURL,iconwidth,iconheight,iconshwidth,iconshheight,iconAnchorX,iconAnchorY,infoWinX,infoWinY,popup,sFormattedHtml)\n",sControlClientID);
			sFuncCall.Append("{\n");
			sFuncCall.Append("var point = new GPoint(clong,cLat);\n");
			//Custom Icon for Markers.
			sFuncCall.Append("var icon = new GIcon();\n");
			sFuncCall.Append("icon.image =iconimgUrl ;\n");
			sFuncCall.Append("icon.shadow =iconshadowimgURL  ;\n");
			sFuncCall.Append("icon.iconSize = new GSize(iconwidth, iconheight);\n");
			sFuncCall.Append("icon.shadowSize = new GSize(iconshwidth, iconshheight);\n");
			// The anchor values travel through GPoint fields, so X arrives as Longitude and Y as
			// Latitude from the server side.
			sFuncCall.Append("icon.iconAnchor = new GPoint(iconAnchorX, iconAnchorY);\n");
			sFuncCall.Append("icon.infoWindowAnchor = new GPoint(infoWinX, infoWinY);\n");
			sFuncCall.Append("var marker = new GMarker(point,icon);\n");
			//End of Icon
			sFuncCall.Append("if ( popup==1 ) { \n");
			sFuncCall.Append("GEvent.addListener(marker, 'click', function() {");
			sFuncCall.Append("marker.openInfoWindowHtml(sFormattedHtml);});");
			sFuncCall.Append(" } \n");
			sFuncCall.AppendFormat("{0}.push(marker);\n",sArrayVariable);
			sFuncCall.Append(" }");
			
			return sFuncCall.ToString();
		}
		/// <summary>
		/// Generates a java script function call for overlaying lines.
		/// </summary>
		/// <param name="sArrayVariable">Java Script Array Variable</param>
		/// <param name="sControlClientID">Client ID of the Control</param>
		/// <returns>Java Script Function String</returns>
		public string GenerateOverlayLineFuncCall(string sArrayVariable,string sControlClientID)
		{
			StringBuilder sFuncCall=new StringBuilder();

			sFuncCall.AppendFormat(" function OverlayLine{0}(PointArray,weight,Color,opacity)\n",sControlClientID);
			sFuncCall.Append("{\n");
			// GPolyline takes colour before weight, while the generated OverlayLine function takes
			// weight before colour; the reordering happens here.
			sFuncCall.Append("var polyline = new GPolyline(PointArray,Color,weight,opacity);");
			sFuncCall.AppendFormat("{0}.push(polyline);\n",sArrayVariable);
			sFuncCall.Append(" }");

			return sFuncCall.ToString();
		}
		/// <summary>
		/// Generates a JavaScript function that would over ride the Google's default
		/// function for overlaying points.
		/// This is required in order to maipulate Z-Index dynamically
		/// </summary>
		/// <returns>Java Script Function String</returns>
		public string GenerateNewOverLayFunction()
		{
			StringBuilder sNewOverlay=new StringBuilder();

			// Replacing addOverlays on the prototype affects every map on the page, and because
			// the script is registered per control it is assigned once per control with the same
			// body.
			sNewOverlay.Append("GMap.prototype.addOverlays=function(a)\n");
			sNewOverlay.Append("{  var b=this;\n ");
			sNewOverlay.Append(" for (i=0;i<a.length;i++)\n");
			sNewOverlay.Append("{\n");
			// Each overlay is pushed, initialized and redrawn inside its own try, so one overlay
			// that throws is skipped and the rest are still added.
			sNewOverlay.Append("try{this.overlays.push(a[i]); \n");
			sNewOverlay.Append("a[i].initialize(this);\n");
			sNewOverlay.Append(" a[i].redraw(true);\n").Append(" }catch(er){}\n");
			// reOrderOverlays runs once after the loop rather than per overlay, so the stacking
			// order is rebuilt a single time for the whole batch.
			sNewOverlay.Append("} this.reOrderOverlays();}; ");
			return sNewOverlay.ToString();
		}
		/// <summary>
		/// Generates a javascript function to zoom into a location
		/// </summary>
		/// <param name="sGMapVariable">GMap variable</param>
		/// <param name="sClientID">Client ID of the Control</param>
		/// <returns></returns>
		public string GenerateZoomInFunction(string sGMapVariable,string sClientID)
		{
			StringBuilder oStrBuilder=new StringBuilder();
			oStrBuilder.AppendFormat("function ZoomIn{0}(clong,cLat,ZoomLevel)",sClientID);
			oStrBuilder.Append("\n{");
			// The zoom level is passed through unchanged; any range check is left to the map
			// script.
			oStrBuilder.AppendFormat("{0}.centerAndZoom(new GPoint(clong,cLat),ZoomLevel)",sGMapVariable);
			oStrBuilder.Append("\n; }");

			return oStrBuilder.ToString();
		}
		/// <summary>
		/// Generates java script to change the map type.this function will be called once the
		/// GMap object is onstantiated
		/// </summary>
		/// <param name="mapType">GMapType to be set</param>
		/// <param name="sGMapVariable">GMap Variable Name</param>
		/// <returns>Java Script Statement for Setting Map Type</returns>
		public string GenerateMapType(GMapType mapType,string sGMapVariable)
		{
			string sJSMapType=string.Empty;

			switch (mapType)
			{
				case GMapType.MAP:
					sJSMapType="G_MAP_TYPE";
					break;
				case GMapType.HYBRID:
					sJSMapType="G_HYBRID_TYPE";
					break;
				case GMapType.SATELLITE:
					sJSMapType="G_SATELLITE_TYPE";
					break;
				// Any value outside the three known members falls back to the plain map type
				// rather than failing.
				default:
					sJSMapType="G_MAP_TYPE";
					break;
			}
			
			return string.Format("{0}.setMapType({1});\n",sGMapVariable,sJSMapType);
		}
		/// <summary>
		/// Generates java script to instantiate a GMap Object.
		/// </summary>
		/// <param name="sGMapVariable">GMap Variable Name</param>
		/// <param name="sClientID">Div Client ID</param>
		/// <param name="bEnableDrag">Enable Drag</param>
		/// <param name="bEnableInfoWindow">Enable Infor Window</param>
		/// <param name="bEnableMapTypeControl">Show Map Type Control</param>
		/// <returns>Java Script Statement to instantiate a GMap object</returns>
		public string GenerateGMapVariableInitialization(string sGMapVariable,string sClientID,bool bEnableDrag,bool bEnableInfoWindow,bool bEnableMapTypeControl)
		{
			StringBuilder oStrBuilder=new StringBuilder();
			// Format slot 1 is the variable and slot 0 the element ID, so the argument order here
			// is reversed on purpose relative to the text.
			oStrBuilder.AppendFormat("{1} =new GMap(document.getElementById('{0}'));\n",sClientID,sGMapVariable);
			if (!bEnableDrag)
			{
				oStrBuilder.AppendFormat("{0}.disableDragging() ;\n",sGMapVariable);
			}
			if (!bEnableInfoWindow)
			{
				oStrBuilder.AppendFormat("{0}.disableInfoWindow() ;\n",sGMapVariable);
			}
			if (bEnableMapTypeControl)
			{
				oStrBuilder.AppendFormat("{0}.addControl(new GMapTypeControl()) ;\n",sGMapVariable);
			}
			return oStrBuilder.ToString();
		}
		/// <summary>
		/// Generates the java script for Scroll Control type
		/// </summary>
		/// <param name="scrollType">Scroll Control type</param>
		/// <param name="sGmapVariable">GMap Variable</param>
		/// <returns>Java Script Statement for Setting Scroll Control</returns>
		public string GenerateScrollControl(GMapScrollControl scrollType,string sGmapVariable)
		{
			string sReturnValue=string.Empty;

			switch (scrollType)
			{
					//Large
				case GMapScrollControl.LARGE:
					sReturnValue=string.Format(" {0}.addControl(new GLargeMapControl());\n",sGmapVariable);
					break;
					//Smal
				case GMapScrollControl.SMALL:
					sReturnValue=string.Format(" {0}.addControl(new GSmallMapControl());\n",sGmapVariable);
					break;
					//Zoom only
				case GMapScrollControl.SMALLZOOMONLY:
					sReturnValue=string.Format(" {0}.addControl(new GSmallZoomControl());\n",sGmapVariable);
					break;
					//None
				case GMapScrollControl.NONE:
				// NONE and unknown values both produce an empty string, so no scroll or zoom
				// control is added.
				default:
					sReturnValue=string.Empty;
					break;
			}
			return sReturnValue;
		}



	}
}
