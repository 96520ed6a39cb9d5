/*
 * Newtonsoft.Json converter that stores a CaseInsensitiveString as a plain JSON string and reads
 * it back through CaseInsensitiveString.Create.
 */
using System;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	/// <summary>
	/// Serializes the CaseInsensitiveString.
	/// </summary>
	internal class CaseInsensitiveStringSerializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof (CaseInsensitiveString);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// JSON null gives null; a string goes through the factory, whose failures are rethrown
			// as JsonSerializationException with the original as inner exception; any other token
			// is rejected.
			if (reader.TokenType == JsonToken.Null)
				return null;

			if (reader.TokenType == JsonToken.String)
			{
				try
				{
					return CaseInsensitiveString.Create((string) reader.Value);
				}
				catch (Exception ex)
				{
					throw new JsonSerializationException("Failed to deserializer CaseInsensitiveString", ex);
				}
			}

			throw new JsonSerializationException("Invalid value");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(value == null ? null : ((CaseInsensitiveString) value).Value);
		}
	}
}
