/*
 * Converts between a byte array and the base-32 digits of the 64-bit integer held in its first
 * eight bytes, read in machine byte order, using the digits 0-9 then A-V. The sign is dropped,
 * zero gives an empty string, and decoding always returns eight bytes.
 */
using System;
using System.Text;

namespace TELTANOR.Components.Text
{
	public static class Base32Converter
	{
		private const string BaseNums = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

		public static string ToBase32String (byte[] bytes)
		{
			long value = BitConverter.ToInt64 (bytes, 0);

			StringBuilder stringBuilder = new StringBuilder ();
			value = Math.Abs (value);
			for (; value > 0; value = value / 32)
			{
				// For 100 this yields 4, then 3 for the value 3, giving "34".
				var remainder = value - 32 * (value / 32);
				stringBuilder.Insert (0, BaseNums.Substring ((int) remainder, 1));
			}

			return stringBuilder.ToString ();
		}

		public static byte[] FromBase32String (string text)
		{
			long total = 0;
			for (int i = 0; i != text.Length; i++)
			{
				var base32Value = BaseNums.IndexOf (text.Substring (text.Length - i - 1, 1)) * Math.Pow (32, i);
				total =	(long) base32Value + total;
			}

			var longBytes = BitConverter.GetBytes (total);

			return longBytes;
		}
	}
}
