/*
 * Lets Json.NET read booleans sent in looser forms and writes them back as plain true or false.
 * ReadJson maps each token kind to a bool, and any other kind of token, null included, reads as
 * false instead of throwing.
 */
using System;
using Newtonsoft.Json;

namespace TELTANOR.Components.Json
{
	/// <summary>
	/// Reads a boolean written as true/false, 0/1 or the strings "true", "1" and "yes".
	/// </summary>
	public class BooleanConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(bool);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			switch (reader.TokenType) {
				case JsonToken.Boolean:
					return (bool)reader.Value;
				case JsonToken.Integer:
					// Any nonzero integer is true: 1 and -5 read as true, and 0 reads as false.
					return Convert.ToInt64(reader.Value) != 0;
				case JsonToken.String:
					var text = ((string)reader.Value).Trim();
					return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("yes", StringComparison.OrdinalIgnoreCase);
				default:
					return false;
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue((bool)value);
		}
	}
}
