using System;
using sybelio.IO;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class FileIdentitySerializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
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
							// JSON integers arrive as long and are narrowed to int, so only
							// integer values are accepted.
							prop.SetValue(identity,(int)(long)reader.Value);
						}
					}
				}
				return identity;
			}
			
			throw new JsonSerializationException("Invalid value");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value);
		}
	}
}
