/*
 * Newtonsoft.Json converter that writes a FileExtension as its text without the leading dot, and
 * reads either that string form or an object carrying a Value property.
 */
using System;
using Connecter.IO;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class FileExtensionSerializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof (FileExtension);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			FileExtension ext = null;
			switch (reader.TokenType)
			{
				case JsonToken.String:
				{
					try
					{
						string s = (string) reader.Value;
						// The string form has no dot, so one is added: "txt" becomes
						// Create(".txt"), while null or empty gives FileExtension.Empty.
						ext = StringUtil.IsNullOrEmpty(s) ? FileExtension.Empty : FileExtension.Create(string.Format(".{0}", (string)reader.Value));
					}
					catch (Exception ex)
					{
						throw new JsonSerializationException("Failed to deserializer file extension", ex);
					}
				}
				break;
				case JsonToken.StartObject:
				{
					while (reader.TokenType != JsonToken.EndObject)
					{
						reader.Read();
						if (reader.TokenType == JsonToken.PropertyName)
						{
							var propName = (string)reader.Value;

							reader.Read();
							// In the object form the Value text goes to Create as stored, with no
							// dot added, and other properties are skipped; tokens other than
							// string or object give null.
							if (propName == "Value")
							{
								ext = FileExtension.Create((string)reader.Value);
							}
						}
					}
				}
				break;
			}
			return ext;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((FileExtension) value).ValueWithoutDot);
		}
	}
}
