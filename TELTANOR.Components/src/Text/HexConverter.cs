/*
 * Converts bytes to and from hexadecimal text, writing two lowercase digits per byte, high nibble
 * first, with an optional "0x" prefix. Parsing accepts either case and expects bare digit pairs
 * without the prefix.
 */
using System;

namespace TELTANOR.Components.Text
{
	public static class HexConverter
	{
		public static string ToHexString (byte[] bytes, bool includeHexPrefix = true)
		{
			var hexStringLength = bytes.Length * 2;
			var hexChars = new char [hexStringLength];
			var position = 0;
			for (var i = 0; i < hexStringLength; i += 2)
			{
				var byteValue = bytes [position++];

				// For 171 this gives 10 and 11, written "ab".
				hexChars [i] = GetHexValue (byteValue / 16);
				hexChars [i + 1] = GetHexValue (byteValue % 16);
			}

			var hexString = new string (hexChars);
			return includeHexPrefix ? $"0x{hexString}" : hexString;
		}

		private static char GetHexValue (int byteValue)
		{
			if (byteValue < 10)
			{
				return (char) (byteValue + '0');
			}
			else
			{
				return (char) (byteValue - 10 + 'a');
			}
		}

		public static byte[] FromHexString (string hexString)
		{
			if (hexString.Length % 2 == 1)
			{
				throw new ArgumentException ("The hex string must have an even number of characters.", nameof (hexString));
			}

			var bytes = new byte [hexString.Length >> 1];
			for (var i = 0; i < hexString.Length >> 1; ++i)
			{
				// Each pair combines as high*16 + low, so "ab" or "AB" gives 171.
				bytes [i] = (byte) ((GetHexValue (hexString [i << 1]) << 4) + GetHexValue (hexString [(i << 1) + 1]));
			}

			return bytes;
		}

		public static int GetHexValue (char hexCharacter)
		{
			var charValue = (int) hexCharacter;
			// Subtracts '0' for digits, 'A'-10 below 'a', and 'a'-10 otherwise, so 'F' and 'f'
			// both give 15.
			return charValue - (charValue < '0' + 10 ? '0' : charValue < 'a' ? 'A' - 10 : 'a' - 10);
		}
	}
}
