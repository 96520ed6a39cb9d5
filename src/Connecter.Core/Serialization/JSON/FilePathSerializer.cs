using System;
using Connecter.IO;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class FilePathSerializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof (FilePath);
		}

		/// <summary>
		/// Only null and string tokens are accepted, and strings are rebuilt through
		/// FilePath.Create.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			if (reader.TokenType == JsonToken.String)
			{
				try
				{
					return FilePath.Create((string) reader.Value);
				}
				catch (Exception ex)
				{
					throw new JsonSerializationException("Failed to deserialize file path", ex);
				}
			}

			throw new JsonSerializationException("Invalid value");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((FilePath) value).FullPath);
		}
	}
}
