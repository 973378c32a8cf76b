namespace MapControl
{
	/// <summary>
	/// This Class represents Google's GSize class.Describes the size of an object.
	/// </summary>
	public class GSize
	{
		private int _iWidth;
		private int _iHeight;
		/// <summary>
		/// Width
		/// </summary>
		public int Width
		{
			get{return _iWidth;}
			set{_iWidth=value;}
		}
		/// <summary>
		/// Height
		/// </summary>
		public int Height
		{
			get{return _iHeight;}
			set{_iHeight=value;}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Width"> Width </param>
		/// <param name="Height">Height</param>
		public GSize(int Width, int Height)
		{
			_iWidth=Width;
			_iHeight=Height;
		}
	}
}
