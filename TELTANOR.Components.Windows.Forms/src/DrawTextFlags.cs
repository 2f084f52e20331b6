/*
 * Names DrawText format bits as unsigned constants that combine with bitwise OR; for example,
 * CENTER | WORDBREAK gives 0x11.
 */
namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// DrawText format flags.
	/// </summary>
	internal static class DrawTextFlags
	{
		public const uint LEFT = 0x0;
		public const uint CENTER = 0x1;
		public const uint RIGHT = 0x2;
		public const uint WORDBREAK = 0x10;
		public const uint NOCLIP = 0x100;
		public const uint CALCRECT = 0x400;
		public const uint HIDEPREFIX = 0x100000;
	}
}
