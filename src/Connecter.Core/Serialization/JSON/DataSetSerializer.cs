/*
 * Newtonsoft.Json converter for DataSet that reads either an array of DataSetEntry objects or a
 * flat object of name/value pairs. It always writes the flat object form, so array input comes
 * back as an object after a round trip.
 */
using System;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class DataSetSerializer : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof (DataSet);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			DataSet ds = null;
			// Any other token, including null, leaves ds null.
			switch (reader.TokenType)
			{
				case JsonToken.StartArray:
					var entries = serializer.Deserialize<DataSetEntry[]>(reader);
					ds = new DataSet(entries);
					break;
				case JsonToken.StartObject:
					ds = new DataSet();
					while (reader.TokenType != JsonToken.EndObject)
					{
						reader.Read();
						if (reader.TokenType == JsonToken.PropertyName)
						{
							string key = (string) reader.Value;

							reader.Read();
							// Values are taken with as string, so numbers, booleans and nulls are
							// stored as null.
							ds.SetString(key, reader.Value as string);
						}
					}
					break;
			}
			return ds;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
			{
				serializer.Serialize(writer, null);
				return;
			}
			var ds = (DataSet) value;
			writer.WriteStartObject();
			foreach (var entry in ds.Entries)
			{
				writer.WritePropertyName(entry.Name);
				writer.WriteValue(entry.Value);
			}
			writer.WriteEndObject();
		}
	}
}
