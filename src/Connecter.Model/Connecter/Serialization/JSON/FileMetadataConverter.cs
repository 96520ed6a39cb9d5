/*
 * Reads a FileMetadata from an object whose Type is a type name and whose Attributes is an array
 * of MetadataAttribute. It writes the value back in that same shape, using the type's Name.
 */
using System;
using System.Linq;
using Connecter.Model;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	class FileMetadataConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return ( objectType == typeof( FileMetadata ) );
		}


		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
		{
			FileMetadata fileMetadata = null;

			if ( reader.TokenType == JsonToken.StartObject )
			{
				var type = (string)null;
				var attributes = Enumerable.Empty< MetadataAttribute >();
				while ( reader.TokenType != JsonToken.EndObject )
				{
					reader.Read();
					if ( reader.TokenType == JsonToken.PropertyName )
					{
						var name = (string)reader.Value;
						reader.Read();
						// Type is taken via ToString, so a number or boolean value is also
						// accepted as a name.
						if ( name == nameof( FileMetadata.Type ) )
							type = reader.Value.ToString();
						else if ( name == nameof( FileMetadata.Attributes ) )
							attributes = serializer.Deserialize<MetadataAttribute[]>( reader );
					}
				}
				// When Type is absent or fails IsNotNullOrEmpty, the whole result is null, even if
				// attributes were read.
				if ( type.IsNotNullOrEmpty() )
					fileMetadata = new FileMetadata( new FileMetadataType( type ), attributes );
			}

			return fileMetadata;
		}


		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			var fileMetadata = (FileMetadata)value;
			serializer.Serialize( writer, new
			{
				Type = fileMetadata.Type.Name,
				fileMetadata.Attributes
			} );
		}
	}
}
