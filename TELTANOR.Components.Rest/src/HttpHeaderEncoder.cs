using System;
using System.Text;

namespace TELTANOR.Components.Rest
{
	public static class HttpHeaderEncoder
	{
		/// <summary>
		/// Makes a value safe for a header: line breaks are dropped and characters outside printable ASCII are
		/// percent-encoded.
		/// </summary>
		public static string EncodeHeaderValue(string value)
		{
			if (value == null) {
				return null;
			}
			var result = new StringBuilder(value.Length);
			foreach (char c in value) {
				if (c == '\r' || c == '\n') {
					continue;
				}
				result.Append(c >= 0x20 && c < 0x7f ? c.ToString() : Uri.EscapeDataString(c.ToString()));
			}
			return result.ToString();
		}
	}
}
