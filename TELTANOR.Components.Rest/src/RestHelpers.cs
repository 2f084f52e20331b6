/*
 * Turns the public instance properties of an object into a query string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace TELTANOR.Components.Rest
{
	public static class RestHelpers
	{
		/// <summary>
		/// Builds "name=value&amp;..." from the public properties of an (anonymous) object; null values are left out.
		/// </summary>
		public static string ToQueryString(object arguments, bool urlEncode)
		{
			if (arguments == null) {
				return string.Empty;
			}
			var pairs = new List<string>();
			foreach (PropertyInfo property in arguments.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)) {
				object value = property.GetValue(arguments, null);
				if (value == null) {
					continue;
				}
				// The invariant culture keeps numbers and dates independent of the machine's
				// locale, so 1.5 stays "1.5" even where the decimal separator is a comma.
				string text = Convert.ToString(value, CultureInfo.InvariantCulture);
				pairs.Add(urlEncode
					? Uri.EscapeDataString(property.Name) + "=" + Uri.EscapeDataString(text)
					: property.Name + "=" + text);
			}
			// For example, new { id = 7, name = "a b", tag = (string)null } with urlEncode gives
			// "id=7&name=a%20b", and an object without properties gives an empty string.
			return string.Join("&", pairs);
		}
	}
}
