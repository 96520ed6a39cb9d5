using System;

using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class VersionInfoSerializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof (VersionInfo);
		}

		/// <summary>
		/// Only null and string tokens are accepted, and strings are rebuilt through
		/// VersionInfo.FromString.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			if (reader.TokenType == JsonToken.String)
			{
				try
				{
					return VersionInfo.FromString((string) reader.Value);
				}
				catch (Exception ex)
				{
					throw new JsonSerializationException("Failed to deserialize version", ex);
				}
			}

			throw new JsonSerializationException("Invalid value");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((VersionInfo) value).ToString());
		}
	}
}
