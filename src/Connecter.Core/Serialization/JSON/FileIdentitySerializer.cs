/*
 * Converts FileIdentity values to and from JSON objects by reflecting over their public
 * properties. WriteJson emits each settable, non-indexed property by name, and ReadJson fills a
 * blank identity from whichever names it recognises.
 */
using System;
using sybelio.IO;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class FileIdentitySerializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			// Only the exact FileIdentity type matches; derived types are not claimed by this
			// converter.
			return objectType == typeof (FileIdentity);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			if (reader.TokenType == JsonToken.StartObject)
			{
				// Starts from a blank identity and sets properties by name through reflection.
				// Unknown names are skipped.
				FileIdentity identity = new FileIdentity(0,DateTime.MinValue,string.Empty);
				while (reader.TokenType != JsonToken.EndObject)
				{
					reader.Read();
					if (reader.TokenType == JsonToken.PropertyName)
					{
						var propName = (string)reader.Value;

						reader.Read();
						var prop = identity.GetType().GetProperty(propName);
						if (prop != null)
						{
							// The value is read as the property's own type.
							prop.SetValue(identity, serializer.Deserialize(reader, prop.PropertyType));
						}
					}
				}
				return identity;
			}
			
			// Any token other than null or the start of an object, such as a bare string or
			// number, is rejected.
			throw new JsonSerializationException("Invalid value");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			foreach (var prop in value.GetType().GetProperties())
			{
				// Read-only, write-only and indexer properties are skipped, since ReadJson could
				// not set them back by name.
				if (!prop.CanRead || !prop.CanWrite || prop.GetIndexParameters().Length != 0)
					continue;
				writer.WritePropertyName(prop.Name);
				serializer.Serialize(writer, prop.GetValue(value));
			}
			writer.WriteEndObject();
		}
	}
}
