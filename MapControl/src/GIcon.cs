namespace MapControl
{
	/// <summary>
	/// This Class represents Google's GIcons class
	/// </summary>
	public class GIcon
	{
		private string _sImageURL;
		private string _sShadowURL;
		private GSize _IconSize;
		private GSize _ShadowSize;
		private GPoint _IconAnchor;
		private GPoint _InfoWindowAnchor;

		/// <summary>
		/// Image URL of the Image to be used
		/// </summary>
		public string ImageURL
		{
			get{return _sImageURL;}
			set{_sImageURL=value;}
		}
		/// <summary>
		/// Image shadow to be used
		/// </summary>
		public string ShadowImageURL
		{
			get{return _sShadowURL;}
			set{_sShadowURL=value;}
		}
		/// <summary>
		/// Size of the icon
		/// </summary>
		public GSize IconSize
		{
			get{return _IconSize;}
			set{_IconSize=value;}
		}
		/// <summary>
		/// The point of the image to be considered for anchoring a pin
		/// </summary>
		public GPoint IconAnchor
		{
			// X is kept in Longitude and Y in Latitude, since anchors reuse GPoint.
			get{return _IconAnchor;}
			set{_IconAnchor=value;}
		}
		/// <summary>
		/// The pin location to be considered for displaying infowindow/popuponclick
		/// </summary>
		public GPoint InfoWindowAnchor
		{
			get{return _InfoWindowAnchor;}
			set{_InfoWindowAnchor=value;}
		}
		/// <summary>
		/// Size of the shadow
		/// </summary>
		public GSize ShadowSize
		{
			get{return _ShadowSize;}
			set{_ShadowSize=value;}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ImageURL">Image URL to be used</param>
		/// <param name="ShadowImageURL">Image Shadow URL</param>
		/// <param name="IconSize">Size of the icon image</param>
		/// <param name="ShadowSize">Shadow size</param>
		/// <param name="IconAnchor">Icon Anchor Point</param>
		/// <param name="InfoWindowAnchor">Window anchor Point</param>
		public GIcon(string ImageURL, string ShadowImageURL, GSize IconSize, GSize ShadowSize,
			GPoint IconAnchor, GPoint InfoWindowAnchor)
		{
			_sImageURL=ImageURL;
			_sShadowURL=ShadowImageURL;
			_IconSize=IconSize;
			_ShadowSize=ShadowSize;
			_IconAnchor=IconAnchor;
			_InfoWindowAnchor=InfoWindowAnchor;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public GIcon()
		{
			
		}
	}
}
