/*
 * Reads an ImageInfo property by property from a JSON object and writes the same six properties
 * back as one object. Any object token yields an instance, so properties absent from the JSON keep
 * whatever ImageInfo's constructor gives them.
 */
using System;
using Connecter.Model;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	class ImageInfoConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return ( objectType == typeof( ImageInfo ) );
		}


		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
		{
			ImageInfo imageInfo = null;

			if ( reader.TokenType == JsonToken.StartObject )
			{
				imageInfo = new ImageInfo();
				// The loop stops on the object's EndObject. Keywords is read by a nested
				// Deserialize that consumes its array.
				while ( reader.TokenType != JsonToken.EndObject )
				{
					reader.Read();
					if ( reader.TokenType == JsonToken.PropertyName )
					{
						var name = (string)reader.Value;
						reader.Read();
						// Json.NET reports integers as Int64 and decimals as Double. Each value is
						// therefore unboxed to that type before it is narrowed to int or float.
						if ( name == nameof( ImageInfo.Width ) )
							imageInfo.Width = (int)(Int64)reader.Value;
						else if ( name == nameof( ImageInfo.Height ) )
							imageInfo.Height = (int)(Int64)reader.Value;
						else if ( name == nameof( ImageInfo.HorizontalResolution ) )
							imageInfo.HorizontalResolution = (float)(Double)reader.Value;
						else if ( name == nameof( ImageInfo.VerticalResolution ) )
							imageInfo.VerticalResolution = (float)(Double)reader.Value;
						else if ( name == nameof( ImageInfo.BitsPerPixel ) )
							imageInfo.BitsPerPixel = (int)(Int64)reader.Value;
						else if ( name == nameof( ImageInfo.Keywords ) )
							imageInfo.Keywords = serializer.Deserialize<string[]>( reader );
					}
				}
			}

			// The result is null for any token other than StartObject.
			return imageInfo;
		}


		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			var imageInfo = (ImageInfo)value;
			serializer.Serialize( writer, new
			{
				imageInfo.Width,
				imageInfo.Height,
				imageInfo.HorizontalResolution,
				imageInfo.VerticalResolution,
				imageInfo.BitsPerPixel,
				imageInfo.Keywords
			} );
		}
	}
}
