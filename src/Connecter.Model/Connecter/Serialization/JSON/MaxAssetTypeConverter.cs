/*
 * Maps MaxAssetType to and from a plain JSON string holding its Name.
 */
using System;
using Connecter.Model;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	class MaxAssetTypeConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return ( objectType == typeof( MaxAssetType ) );
		}

		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
		{
			// A JSON null gives null. Any other non-string token is rejected with a
			// JsonSerializationException.
			if ( reader.TokenType == JsonToken.Null )
				return null;

			if ( reader.TokenType != JsonToken.String )
				throw new JsonSerializationException( "Invalid value" );

			// Any exception from the MaxAssetType constructor is wrapped in a
			// JsonSerializationException, with the original as the inner exception.
			try
			{
				var name = (string)reader.Value;
				return new MaxAssetType( name );
			}
			catch ( Exception exception )
			{
				throw new JsonSerializationException( "Failed to deserializer max asset type", exception );
			}
		}

		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			var maxAssetType = (MaxAssetType)value;
			writer.WriteValue( maxAssetType.Name );
		}
	}
}
