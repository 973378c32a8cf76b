namespace MapControl
{
	/// <summary>
	/// This Class represents Google's GPoint class
	/// </summary>
	public class GPoint
	{
		private double _dLongitude;
		private double _dLatitude;
		/// <summary>
		/// Longitude
		/// </summary>
		public double Longitude
		{
			get{return _dLongitude;}
			set{_dLongitude=value;}
		}
		/// <summary>
		/// Latitude
		/// </summary>
		public double Latitude
		{
			get{return _dLatitude;}
			set{_dLatitude=value;}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Latitude"> Latitude </param>
		/// <param name="Longitude">Longitude</param>
		public GPoint(double Latitude,double Longitude)
		{
			this._dLatitude=Latitude;
			this._dLongitude=Longitude;
		}
	}
}
