/*
 * Turns a JSON object into the matching AssetMetadata subclass by reading its integer "Type" field
 * first and then deserializing the whole object as the chosen class. None comes from
 * NoneAssetMetadata.Create and Zip is handled directly. Every other kind is looked up in a static,
 * read-only type map that the static constructor builds once. Writing goes straight back through
 * the serializer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Connecter.Model.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Connecter.Serialization.JSON
{
	class AssetMetadataConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return ( objectType == typeof( AssetMetadata ) );
		}


		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
		{
			AssetMetadata assetMetadata = null;

			if ( reader.TokenType == JsonToken.StartObject )
			{
				// JObject.Load consumes and buffers the whole object, so "Type" can be read before
				// a class is chosen.
				var jo = JObject.Load( reader );

				if ( jo != null )
				{
					var type = (AssetMetadataType)(Int32)jo[ "Type" ];
					if ( type == AssetMetadataType.None )
						assetMetadata = NoneAssetMetadata.Create();
					else if ( type == AssetMetadataType.Zip )
						assetMetadata = jo.ToObject<ZipAssetMetadata>( serializer );
					else
					{
						Type actualType;
						// A Type value missing from the map, such as an unknown number, leaves the
						// result null rather than throwing.
						if ( mAssetTypeToTYpeDictionary.TryGetValue( type, out actualType ) )
							assetMetadata = jo.ToObject( actualType, serializer ) as AssetMetadata;
					}
				}
			}

			return assetMetadata;
		}


		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			serializer.Serialize( writer, value );
		}


		static readonly ImmutableDictionary<AssetMetadataType, Type> mAssetTypeToTYpeDictionary;

		static AssetMetadataConverter()
		{
			var assetTypeToTypeBuilder = ImmutableDictionary.CreateBuilder<AssetMetadataType, Type>();
			assetTypeToTypeBuilder.AddRange( new[]
			{
				new KeyValuePair<AssetMetadataType, Type>( AssetMetadataType.Image, typeof( ImageAssetMetadata ) ),
				new KeyValuePair<AssetMetadataType, Type>( AssetMetadataType.Video, typeof( VideoAssetMetadata ) ),
				new KeyValuePair<AssetMetadataType, Type>( AssetMetadataType.Audio, typeof( AudioAssetMetadata ) ),
				new KeyValuePair<AssetMetadataType, Type>( AssetMetadataType.Max, typeof( MaxAssetMetadata ) ),
				new KeyValuePair<AssetMetadataType, Type>( AssetMetadataType.Mat, typeof( MatAssetMetadata ) ),
				new KeyValuePair<AssetMetadataType, Type>( AssetMetadataType.Rvt, typeof( RvtAssetMetadata ) ),
				new KeyValuePair<AssetMetadataType, Type>( AssetMetadataType.Rfa, typeof( RfaAssetMetadata ) ),
				new KeyValuePair<AssetMetadataType, Type>( AssetMetadataType.Sbsar, typeof( SbsarAssetMetadata ) ),
				new KeyValuePair<AssetMetadataType, Type>( AssetMetadataType.C4d, typeof( C4dAssetMetadata ) ),
			} );
			// The builder throws on a duplicate key, so each AssetMetadataType may appear only
			// once in the list above.
			mAssetTypeToTYpeDictionary = assetTypeToTypeBuilder.ToImmutableDictionary();
		}
	}
}
