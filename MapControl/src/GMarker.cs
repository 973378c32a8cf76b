namespace MapControl
{
	/// <summary>
	/// This Class represents Google's GMarker class.
	/// </summary>
	public class GMarker
	{
		private GPoint _Point;
		private GIcon _Icon;

		/// <summary>
		/// A Point on the Map
		/// </summary>
		public GPoint Point
		{
			get{return _Point;}
			set{_Point=value;}
		}
		/// <summary>
		/// Custom Icon for the Point. Defualt will be Google's Balloon
		/// </summary>
		public GIcon Icon
		{
			get{return _Icon;}
			set{_Icon=value;}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="point"></param>
		public GMarker(GPoint point)
		{
			_Point=point;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="point"></param>
		/// <param name="icon"></param>
		public GMarker(GPoint point,GIcon icon)
		{
			_Point=point;
			_Icon=icon;
		}
	}
}
