using System;

using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class WebFilePathSerializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof (WebFilePath);
		}

		/// <summary>
		/// Only null and string tokens are accepted, and strings are rebuilt through
		/// WebFilePath.Create.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			if (reader.TokenType == JsonToken.String)
			{
				try
				{
					return WebFilePath.Create((string) reader.Value);
				}
				catch (Exception ex)
				{
					throw new JsonSerializationException("Failed to deserialize web file path", ex);
				}
			}

			throw new JsonSerializationException("Invalid value");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((WebFilePath) value).FullPath);
		}
	}
}
