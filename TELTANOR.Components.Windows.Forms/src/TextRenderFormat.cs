using System;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Text format flags of <see cref="TextRenderer.DrawText"/> (the DrawText DT_ values).
	/// </summary>
	[Flags]
	public enum TextRenderFormat : uint
	{
		Left = 0x0,
		Center = 0x1,
		Right = 0x2,
		VerticalCenter = 0x4,
		Bottom = 0x8,
		WordBreak = 0x10,
		SingleLine = 0x20,
		ExpandTabs = 0x40,
		NoClip = 0x100,
		NoPrefix = 0x800,
		EndEllipsis = 0x8000
	}
}
