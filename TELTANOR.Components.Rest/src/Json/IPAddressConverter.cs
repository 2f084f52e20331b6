/*
 * Serializes IP addresses as their text, such as 192.168.0.1. CanConvert also accepts types
 * derived from IPAddress.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace TELTANOR.Components.Json
{
	/// <summary>
	/// Writes an IPAddress as its text and reads it back.
	/// </summary>
	public class IPAddressConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(IPAddress).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var text = reader.Value as string;
			// Null, empty and non-string tokens read as null, and malformed text makes
			// IPAddress.Parse throw a FormatException.
			return string.IsNullOrEmpty(text) ? null : IPAddress.Parse(text);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(value?.ToString());
		}
	}
}
