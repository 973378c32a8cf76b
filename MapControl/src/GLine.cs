using System;

namespace MapControl
{
	/// <summary>
	/// This Class represents Google's GLine class.
	/// </summary>
	public class GLine
	{
		private GPoints _LinePoints;
		private System.Drawing.Color _LineColor;
		private int _iWeight;
		private float _fOpacity;

		/// <summary>
		/// Line Color
		/// </summary>
		public System.Drawing.Color LineColor
		{
			get{return _LineColor;}
			set{_LineColor=value;}
		}
		/// <summary>
		/// Points that make up the Line
		/// </summary>
		public GPoints LinePoints
		{
			get{return _LinePoints;}
			set{_LinePoints=value;}
		}
		/// <summary>
		/// Opacity
		/// </summary>
		public float Opacity
		{
			get{return _fOpacity;}
			// The setter goes through SetOpacity, so out-of-range values throw here just as they
			// do in the constructor.
			set{SetOpacity(value);}
		}
		/// <summary>
		/// Weight of the Line.
		/// </summary>
		public int Weight
		{
			get{return _iWeight;}
			set{_iWeight=value;}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="LinePoints">Points that make up the Line</param>
		public GLine(GPoints LinePoints)
		{
			this._LinePoints=LinePoints;
			_LineColor=System.Drawing.Color.Black;
			_iWeight=1;
			_fOpacity=1f;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="LinePoints">Points that make up the Line</param>
		/// <param name="LineColor">Line Color</param>
		/// <param name="Weight">Weight of the Line</param>
		/// <param name="Opacity">Opacity of the Line</param>
		public GLine(GPoints LinePoints,System.Drawing.Color LineColor,int Weight,float Opacity)
		{
			this._LinePoints=LinePoints;
			_LineColor=LineColor;
			_iWeight=Weight;
			this.SetOpacity(Opacity);
		}
		/// <summary>
		/// Sets Opacity
		/// </summary>
		/// <param name="Opacity">Opacity that ranges from 0-1</param>
		private void SetOpacity(float Opacity)
		{
			// Both 0 and 1 are accepted; NaN fails both comparisons and is stored.
			if (Opacity<0 || Opacity>1)
			{
				throw(new Exception("Invalid Value for Opacity.Has to be between and and 1"));
			}
			_fOpacity=Opacity;
		}
	}
}
