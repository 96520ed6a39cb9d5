using System;
using Connecter.Cryptography;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class Sha256Serializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof (SHA256Hash);
		}

		/// <summary>
		/// Only null and string tokens are accepted, and strings are rebuilt through
		/// SHA256Hash.FromString.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			if (reader.TokenType == JsonToken.String)
			{
				try
				{
					return SHA256Hash.FromString((string) reader.Value);
				}
				catch (Exception ex)
				{
					throw new JsonSerializationException("Failed to deserialize SHA-256 hash", ex);
				}
			}

			throw new JsonSerializationException("Invalid value");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((SHA256Hash) value).Value);
		}
	}
}
