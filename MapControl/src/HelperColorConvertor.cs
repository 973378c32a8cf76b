namespace MapControl
{
	/// <summary>
	/// Converts .net COlor to Common Hex Value
	/// </summary>
	class HelperColorConvertor
	{
		public HelperColorConvertor()
		{
		}
		/// <summary>
		/// Converts .Net's color to common Hex value
		/// </summary>
		/// <param name="curColor">System.Drawing.Color</param>
		/// <returns>Hex value of the color</returns>
		public static string ConvertColor(System.Drawing.Color curColor)
		{
			byte R,G,B;
			R=curColor.R;
			G=curColor.G;
			B=curColor.B;

			// Each channel is padded to two hex digits, so red 10, green 0, blue 255 gives
			// "#0A00FF"; alpha is dropped.
			return string.Format("#{0}{1}{2}",R.ToString("X").PadLeft(2,'0'),
				G.ToString("X").PadLeft(2,'0'),
				B.ToString("X").PadLeft(2,'0')
				);
		}
	}
}
