/*
 * Mirrors the native character-format layout field by field, so the order and sizes of the fields
 * here must not change.
 */
using System;
using System.Runtime.InteropServices;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// CHARFORMAT2W for EM_SETCHARFORMAT.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct CHARFORMAT2_STRUCT
	{
		#region Member Variables

		/// <summary>
		/// This must hold Marshal.SizeOf of this struct before the message is sent, and dwMask
		/// picks which of the following fields the control reads.
		/// </summary>
		public uint cbSize;
		public uint dwMask;
		public uint dwEffects;
		public int yHeight;
		public int yOffset;
		public int crTextColor;
		public byte bCharSet;
		public byte bPitchAndFamily;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szFaceName;
		public ushort wWeight;
		public short sSpacing;
		public int crBackColor;
		public int lcid;
		public int dwReserved;
		public short sStyle;
		public short wKerning;
		public byte bUnderlineType;
		public byte bAnimation;
		public byte bRevAuthor;
		public byte bReserved1;

		#endregion
	}
}
