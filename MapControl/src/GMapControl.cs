using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;

namespace MapControl
{
	/// <summary>
	/// Enum for Contrl type
	/// </summary>
	public enum GMapScrollControl
	{
		//Small Control
		SMALL=0,
		//Large Control
		LARGE=1,
		//Zoom Only control
		SMALLZOOMONLY=2,
		//No Control
		NONE=3
	}
	/// <summary>
	/// Enum for Map Type
	/// </summary>
	public enum GMapType
	{
		//Satellite View
		SATELLITE=0,
		//Default Map view
		MAP=1,
		//Satellite/Map View
		HYBRID=2
	}
	/// <summary>
	/// Google Map Control Class
	/// </summary>
	[ToolboxData("<{0}:GMapControl runat=server></{0}:GMapControl>"),
	ToolboxBitmap(typeof(MapControl.GMapControl),"icon.bmp")]
	public class GMapControl:WebControl
	{
		#region "Private Variables"

		//This variable should contain your Google Map Key
		private string _sGoogleKey=string.Empty;
		private System.Text.StringBuilder _sInitFunction;
		private System.Text.StringBuilder _sPointOverlay;
		private System.Text.StringBuilder _sLineOverlay;
		private string _sZoomAndCenter=string.Empty;

		private JScriptGenerator myScriptGenerator;
		private GMapType _MapType;
		private GMapScrollControl _MapScrollType;
		
		/// <summary>
		///  This variable determines if the Google Map should be
		///  draggable
		/// </summary>
		private bool _bEnabledrag;
		/// <summary>
		/// Enables Information Window
		/// </summary>
		private bool _bEnableInfoWindow;
		/// <summary>
		/// Enables Map Type Control
		/// </summary>
		private bool _bEnableMapTypeControl;

		/// <summary>
		/// Forces dragging on once a marker with an information window is overlaid
		/// </summary>
		private bool _bOverrideEnabledrag;

		/// <summary>
		/// Java Script Function name
		/// </summary>
		private string _sFuncNameKey="Init";
		private string _sFunctionName="InitMap";
		private string _sGMapVariable="map";
		private string _sArrayVariable="arrayPoints";

		//Required for DataBinding
		private string _sViewStateLatitude="latitudefield";
		private string _sViewStateLongitude="longitudefield";
		private string _sViewStateText="textfield";
		private object _dataSource;
		#endregion
		#region "Public Properties"
		/// <summary>
		/// This Property sets/gets your Google Map Key
		/// </summary>
		public string GoogleMapKey
		{
			get{return _sGoogleKey;}
			set{_sGoogleKey=value;}
		}
		/// <summary>
		/// Sets/Gets MapType
		/// </summary>
		public GMapType MapType
		{
			get{return _MapType;}
			set{_MapType=value;}
		}
		/// <summary>
		/// Sets/Gets Type of Scroll COntrol
		/// </summary>
		public GMapScrollControl ScrollControlType
		{
			get{return _MapScrollType;}
			set{_MapScrollType=value;}
		}
		/// <summary>
		/// Sets/Gets if the Map should be Draggable
		/// </summary>
		public bool EnableDragging
		{
			get{return _bEnabledrag;}
			set{_bEnabledrag=value;}
		}
		/// <summary>
		/// Gets/Sets if the Information Window 
		/// should be available.
		/// </summary>
		public bool EnableInfoWindow
		{
			get{return _bEnableInfoWindow;}
			set{_bEnableInfoWindow=value;}
		}
		/// <summary>
		/// Gets/Sets Map Type Control
		/// </summary>
		public bool ShowMapTypeControl
		{
			get{return _bEnableMapTypeControl;}
			set{_bEnableMapTypeControl=value;}
		}
		/// <summary>
		/// Datasource to be binded.
		/// </summary>
		public object DataSource
		{
			// Only null, IListSource or IEnumerable values are accepted; anything else throws
			// ArgumentException at assignment rather than during binding.
			get { return _dataSource; }
			set 
			{ 
				if ((value == null) || 
					(value is System.ComponentModel.IListSource) ||
					(value is System.Collections.IEnumerable)) 
				{
					_dataSource = value;
				}
				else
				{
					throw new System.ArgumentException();
				}
			}
		}
		/// <summary>
		/// The Source of the marker's text
		/// </summary>
		public string MarkerText
		{
			get{
				if (ViewState[_sViewStateText]!=null)
				{
					return (string)ViewState[_sViewStateText];
				}
				else
				{
					return string.Empty;
				}
			}
			set{ViewState[_sViewStateText]=value;}
		}
		/// <summary>
		/// The Longitude Source
		/// </summary>
		public string MarkerLongitudeField
		{
			get{
				if (ViewState[_sViewStateLongitude]!=null)
				{
					return (string)ViewState[_sViewStateLongitude];
				}
				else
				{
					return string.Empty;
				}
			}
			set{ViewState[_sViewStateLongitude]=value;}
		}
		/// <summary>
		/// The Latitude Source
		/// </summary>
		public string MarkerLatitudeField
		{
			get{
				if (ViewState[_sViewStateLatitude]!=null)
				{
					return (string)ViewState[_sViewStateLatitude];
				}
				else
				{
					return string.Empty;
				}
			}
			set{ViewState[_sViewStateLatitude]=value;}
		}
		#endregion
		#region "Constructor/Event Subscribers"
		/// <summary>
		/// Constructor
		/// </summary>
		public GMapControl():base(HtmlTextWriterTag.Div)
		{
			_sInitFunction=new StringBuilder();
			_sPointOverlay=new StringBuilder();
			_sLineOverlay=new StringBuilder();

			myScriptGenerator=new JScriptGenerator();

			_MapType=GMapType.MAP;
			_MapScrollType=GMapScrollControl.NONE;
			_bEnabledrag=true;
			_bEnableInfoWindow=true;
		}
		
		/// <summary>
		/// Method that gets executed during the control initialization
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			//To Resolve DataBinding Issues; values set before now (markup) move to the new keys
			string sLatitude=MarkerLatitudeField,sLongitude=MarkerLongitudeField,sText=MarkerText;
			this._sViewStateLatitude+=this.ClientID;
			this._sViewStateLongitude+=this.ClientID;
			this._sViewStateText+=this.ClientID;
			MarkerLatitudeField=sLatitude;MarkerLongitudeField=sLongitude;MarkerText=sText;
		}
		/// <summary>
		/// Method that gets executed before the rendering
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			//Uniqueness of the scripts
			_sFuncNameKey+=this.ClientID;
			_sFunctionName+=this.ClientID;
			_sGMapVariable+=this.ClientID;
			_sArrayVariable+=this.ClientID;
			
			RegisterAllScripts();
		}
		/// <summary>
		/// Renders the control
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
            //Looks like a hack
			if(Site!=null && Site.DesignMode)
			{
				writer.RenderBeginTag("h2");
				writer.Write(this.ID);
				writer.RenderEndTag();
			}
		}
		#endregion
		/// <summary>
		/// This method has the responsibility of registering 
		/// all the scripts with the Current Page
		/// </summary>
		private void RegisterAllScripts()
		{
			RegisterMapKey();
			// The startup script is registered once per key, so a repeated registration for the
			// same control is ignored.
			if (!this.Page.IsStartupScriptRegistered(_sFuncNameKey))
			{
				this.Page.RegisterStartupScript(_sFuncNameKey,InitializeMap());
			}
		}

		/// <summary>
		/// Registers the Google Key
		/// </summary>
		private void RegisterMapKey()
		{
			// The loader is registered under one fixed key for the whole page, so only the first
			// control's GoogleMapKey is ever used.
			string sMapKey=string.Format("<script src='http://maps.google.com/maps?file=api&v=1&key={0}' type='text/javascript'></script>",_sGoogleKey);
			if (!this.Page.IsClientScriptBlockRegistered("GMapKey"))
			{
				this.Page.RegisterClientScriptBlock("GMapKey",sMapKey);
			}
		}

		/// <summary>
		/// Center and Zoom to a particualar location
		/// </summary>
		/// <param name="curPoint">GPoint that represents latitude and longitude</param>
		/// <param name="ZoomLevel">ZoomLevel(1-17)</param>
		public void CenterAndZoom(GPoint curPoint,int ZoomLevel)
		{
			// This keeps only the latest call, so only the last centre and zoom requested takes
			// effect.
			this._sZoomAndCenter=string.Format(CultureInfo.InvariantCulture,"ZoomIn{3}({0},{1},{2});",curPoint.Longitude,curPoint.Latitude,ZoomLevel,this.ClientID);
		}
		/// <summary>
		/// OverLays a line onto the map
		/// </summary>
		/// <param name="curLine">GLine Class</param>
		public void OverlayLine(GLine curLine)
		{
			StringBuilder sPointArray=new StringBuilder();
			if (curLine.LinePoints.Count>0)
			{
				sPointArray.Append("[");
				foreach(GPoint cPoint in curLine.LinePoints)
				{
					sPointArray.AppendFormat(CultureInfo.InvariantCulture,"new GPoint({0},{1}),",cPoint.Longitude,cPoint.Latitude);
				}
				// This removes the trailing comma, turning "new GPoint(1,2),new GPoint(3,4)," into
				// a valid array literal. A line with no points produces no call at all.
				sPointArray.Replace(",",string.Empty,sPointArray.ToString().LastIndexOf(","),1);
				sPointArray.Append("]");
				
				//Generate the Java Script Function Call
				this._sLineOverlay.AppendFormat(CultureInfo.InvariantCulture,"OverlayLine{0}({1},{2},'{3}',{4});\n",this.ClientID,sPointArray.ToString()
					,curLine.Weight,HelperColorConvertor.ConvertColor(curLine.LineColor),curLine.Opacity);
				
				
			}
		}
		/// <summary>
		/// OverLays a marker on the map with default config.
		/// </summary>
		/// <param name="curMarker">GMarker Class</param>
		public void OverlayMarker(GMarker curMarker)
		{			
			if (curMarker.Icon!=null)
			{
				this._sPointOverlay.AppendFormat(CultureInfo.InvariantCulture,"OverlayCustomMarkerLocation{0}({1},{2},'{3}','{4}',{5},{6},{7},{8},{9},{10},{11},{12},0,'{13}');\n",this.ClientID,
					curMarker.Point.Longitude,curMarker.Point.Latitude,
					EncodeJsString(curMarker.Icon.ImageURL),EncodeJsString(curMarker.Icon.ShadowImageURL),curMarker.Icon.IconSize.Width,
					curMarker.Icon.IconSize.Height,curMarker.Icon.ShadowSize.Width,curMarker.Icon.ShadowSize.Height,
					curMarker.Icon.IconAnchor.Longitude,curMarker.Icon.IconAnchor.Latitude,curMarker.Icon.InfoWindowAnchor.Longitude,
					curMarker.Icon.InfoWindowAnchor.Latitude,string.Empty);
			}
			else
			{
				this._sPointOverlay.AppendFormat(CultureInfo.InvariantCulture,"OverlayLocation{3}({0},{1},0,'{2}');\n",
					curMarker.Point.Longitude,curMarker.Point.Latitude,
					string.Empty,this.ClientID);
			}
		}
		/// <summary>
		/// OverLays a marker on the map with an HTML For Information Window
		/// </summary>
		/// <param name="curMarker">GMarker Class</param>
		/// <param name="sFormattedHtml">HTML to be displayed on the Info Window</param>
		public void OverlayMarker(GMarker curMarker,string sFormattedHtml)
		{
			//Escape the javascript breaking characters
			sFormattedHtml=EncodeJsString(sFormattedHtml);
			this._bOverrideEnabledrag=true;
			if (curMarker.Icon!=null)
			{
				this._sPointOverlay.AppendFormat(CultureInfo.InvariantCulture,"OverlayCustomMarkerLocation{0}({1},{2},'{3}','{4}',{5},{6},{7},{8},{9},{10},{11},{12},1,'{13}');\n",this.ClientID,
					curMarker.Point.Longitude,curMarker.Point.Latitude,
					EncodeJsString(curMarker.Icon.ImageURL),EncodeJsString(curMarker.Icon.ShadowImageURL),curMarker.Icon.IconSize.Width,
					curMarker.Icon.IconSize.Height,curMarker.Icon.ShadowSize.Width,curMarker.Icon.ShadowSize.Height,
					curMarker.Icon.IconAnchor.Longitude,curMarker.Icon.IconAnchor.Latitude,curMarker.Icon.InfoWindowAnchor.Longitude,
					curMarker.Icon.InfoWindowAnchor.Latitude,sFormattedHtml);
			}
			else
			{
				this._sPointOverlay.AppendFormat(CultureInfo.InvariantCulture,"OverlayLocation{3}({0},{1},1,'{2}');\n",
					curMarker.Point.Longitude,curMarker.Point.Latitude,
					sFormattedHtml,this.ClientID);
			}

		}
		/// <summary>
		/// Escapes a value for use inside a single-quoted java script string literal
		/// </summary>
		/// <param name="sValue">Value to be escaped</param>
		/// <returns>Escaped value</returns>
		private static string EncodeJsString(string sValue)
		{
			if (sValue==null)
			{
				return string.Empty;
			}
			StringBuilder sb=new StringBuilder(sValue.Length);
			foreach(char c in sValue)
			{
				if (c=='\\' || c=='\'' || c=='"' || c=='<' || c=='>' || c=='&' || c<' ' || c=='\u2028' || c=='\u2029')
				{
					sb.AppendFormat("\\u{0:x4}",(int)c);
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
		/// <summary>
		/// Initializes the Map 
		/// </summary>
		/// <returns>Java Script String to be appended to the Page via 
		/// RegisterStartUpScript </returns>
		private string InitializeMap()
		{
			//This weird </form> is to start a new form sumbish because the
			//GoogleScript includes the page.ClientID as the unique form id.
			_sInitFunction.Append("</form>");
			_sInitFunction.Append("<script language='javascript'>\n");
			_sInitFunction.Append("if(GBrowserIsCompatible()){\n");
			_sInitFunction.AppendFormat("var {0};",this._sGMapVariable);
			_sInitFunction.AppendFormat("var {0}= new Array();",this._sArrayVariable);
			_sInitFunction.AppendFormat("{0}\n",myScriptGenerator.GenerateNewOverLayFunction());

			//If you Override any custom overlay using infowindow or something like that
			//then force the drag to be true.Else the map fails to update continuously
			if (_bOverrideEnabledrag)
			{
				_bEnabledrag=true;
			}

			_sInitFunction.AppendFormat("{0}\n",myScriptGenerator.GenerateGMapVariableInitialization(_sGMapVariable,this.ClientID,
				_bEnabledrag,_bEnableInfoWindow,_bEnableMapTypeControl));

			_sInitFunction.AppendFormat("{0}\n",myScriptGenerator.GenerateMapType(this._MapType,this._sGMapVariable));
			_sInitFunction.AppendFormat("{0}\n",myScriptGenerator.GenerateScrollControl(this._MapScrollType,this._sGMapVariable));

			// Order matters here: the overlay calls must run before addOverlays below so the array
			// is full. They can call functions defined later only because JavaScript function
			// declarations are hoisted.
			_sInitFunction.AppendFormat("{0}\n",this._sPointOverlay.ToString());

			_sInitFunction.AppendFormat("{0}\n",this._sLineOverlay.ToString());
			_sInitFunction.AppendFormat("{0}\n",this._sZoomAndCenter);
			_sInitFunction.AppendFormat("{0}.addOverlays({1});\n",this._sGMapVariable,this._sArrayVariable);
			_sInitFunction.Append("}\n");
			// The helper functions are emitted only when something calls them, so an empty map
			// carries no unused functions.
			if (_sZoomAndCenter.Trim().Length>0)
			{
				_sInitFunction.AppendFormat("{0}\n",myScriptGenerator.GenerateZoomInFunction(_sGMapVariable,this.ClientID));
			}
			if (_sPointOverlay.Length>0)
			{
				//DEFAULT GICON Function
				this._sInitFunction.AppendFormat("{0}\n",myScriptGenerator.GenerateOverLayPointFuncCall(_sArrayVariable,this.ClientID));
				//CUSTOM GICON Function
				this._sInitFunction.AppendFormat("{0}\n",myScriptGenerator.GenerateCustomOverLayPointFuncCall(_sArrayVariable,this.ClientID));
			}
			if (_sLineOverlay.Length>0)
			{
				this._sInitFunction.AppendFormat("{0}\n",myScriptGenerator.GenerateOverlayLineFuncCall(_sArrayVariable,this.ClientID));
			}
			
			_sInitFunction.Append("</script>\n");
			//<form> tags required because Google Script generates a Form with the ID as this.ClientID
			_sInitFunction.Append("<form>");
			

			return _sInitFunction.ToString();
		}

		/// <summary>
		/// Override OnDataBinding
		/// </summary>
		/// <param name="e"></param>
		protected override void OnDataBinding(EventArgs e)
		{
			base.OnDataBinding (e);
			System.Collections.IEnumerable resolvedDataSource=HelperDataResolver.GetResolvedDataSource(_dataSource);

			if (resolvedDataSource != null)
			{
				foreach(object item in resolvedDataSource) 
				{
					//Get Values
					try
					{
						string sText=string.Empty;
						double dLatitude = (double)Convert.ChangeType(DataBinder.GetPropertyValue( item,MarkerLatitudeField),typeof(double));
						double dLongitude = (double)Convert.ChangeType(DataBinder.GetPropertyValue(item,MarkerLongitudeField),typeof(double));
						// GPoint takes latitude first, unlike the generated script, which takes
						// longitude first.
						GPoint curPoint=new GPoint(dLatitude,dLongitude);
						GMarker curMarker=new GMarker(curPoint);
						//Set Text
						try
						{
							// A null or DBNull text gives an empty string, so a plain marker.
							sText=Convert.ToString(DataBinder.GetPropertyValue(item,MarkerText));
						}catch(Exception e1)
						{
							
							// A missing text field is treated as no text and gives a plain marker;
							// any other error propagates.
							if (e1 is System.ArgumentNullException)
							{
								//NOP
							}
							else
							{
								throw(e1);
							}
						}
						if (sText.Trim()!=string.Empty)
						{
							//Marker with HTML Window
							this.OverlayMarker(curMarker,sText);
						}
						else
						{
							//Add the Overlay Marker
							this.OverlayMarker(curMarker);
						}
						
					}
					catch
					{
						throw(new Exception("Could not Resolve Data source Fields"));
					}
				}
			}
		}
	}
}
