/*
 * Combinable DrawText alignment and reading bits; Left is zero, so it holds when no horizontal bit
 * is set.
 */
using System;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// DrawText format flags.
	/// </summary>
	[Flags]
	internal enum DrawTextFormatFlags : uint
	{
		Left = 0x0,
		Centered = 0x1,
		Right = 0x2,
		VerticalCentered = 0x4,
		Bottom = 0x8,
		ExternalLeading = 0x200,
		RTLReading = 0x20000
	}
}
