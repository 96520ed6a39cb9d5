/*
 * Newtonsoft.Json converter that writes a DirectoryPath as its full path string and rebuilds it
 * with DirectoryPath.Create.
 */
using System;
using Connecter.IO;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class DirectoryPathSerializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof (DirectoryPath);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// JSON null gives null; a string is passed to the factory and its failures are wrapped
			// in JsonSerializationException; other tokens are rejected.
			if (reader.TokenType == JsonToken.Null)
				return null;

			if (reader.TokenType == JsonToken.String)
			{
				try
				{
					return DirectoryPath.Create((string) reader.Value);
				}
				catch (Exception ex)
				{
					throw new JsonSerializationException("Failed to deserializer directory path", ex);
				}
			}

			throw new JsonSerializationException("Invalid value");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((DirectoryPath) value).FullPath);
		}
	}
}
