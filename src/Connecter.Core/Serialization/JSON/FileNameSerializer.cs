using System;
using Connecter.IO;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class FileNameSerializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof (FileName);
		}

		/// <summary>
		/// Only null and string tokens are accepted, and strings are rebuilt through
		/// FileName.Create.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			if (reader.TokenType == JsonToken.String)
			{
				try
				{
					return FileName.Create((string) reader.Value);
				}
				catch (Exception ex)
				{
					throw new JsonSerializationException("Failed to deserialize file name", ex);
				}
			}

			throw new JsonSerializationException("Invalid value");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((FileName) value).Value);
		}
	}
}
