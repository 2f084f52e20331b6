using System.Drawing;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Image helpers.
	/// </summary>
	internal static class GdiHelpers
	{
		/// <summary>
		/// Converts an icon to a 32-bit bitmap that keeps the icon's transparency.
		/// </summary>
		public static Bitmap IconToAlphaBitmap(Icon icon)
		{
			return icon.ToBitmap();
		}
	}
}
