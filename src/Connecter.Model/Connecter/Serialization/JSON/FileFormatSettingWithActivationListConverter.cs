/*
 * Reads and writes FileFormatsSettingWithActivationList as a JSON array of per-item-type settings.
 * After reading, it adds an active entry for every item type in the injected IItemTypeSystem that
 * the array did not mention, except Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	public class FileFormatSettingWithActivationListConverter : JsonConverter
	{
		private readonly IItemTypeSystem mItemTypeSystem;

		public FileFormatSettingWithActivationListConverter( IItemTypeSystem itemTypeSystem )
		{
			mItemTypeSystem = itemTypeSystem;
		}

		public override bool CanConvert( Type objectType )
		{
			return objectType == typeof( FileFormatsSettingWithActivationList );
		}

		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
		{
			FileFormatsSettingWithActivationList fileFormatSettings = null;

			if ( reader.TokenType == JsonToken.StartArray )
			{
				// Each element is deserialized as FileFormatsSettingWithActivation, which the
				// serializer hands to that type's converter when one is registered.
				var listOfSettixngsWithActionvation = serializer.Deserialize< List< FileFormatsSettingWithActivation > >( reader );

				for( var i = 0; i < mItemTypeSystem.ItemTypes.Count; i++ )
				{
					var itemType = mItemTypeSystem.ItemTypes[ i ];
					if ( itemType.TypeID != ItemTypeID.Unknown && ( !listOfSettixngsWithActionvation.Any( s => s.ItemType == itemType ) ) )
					{
						// The new entry goes at index i, the item type's own position in
						// ItemTypes, and is marked active.
						listOfSettixngsWithActionvation.Insert( i, new FileFormatsSettingWithActivation( itemType, true ) );
					}
				}

				fileFormatSettings = new FileFormatsSettingWithActivationList( listOfSettixngsWithActionvation );
			}

			return fileFormatSettings;
		}


		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			var fileFormatSettings = (FileFormatsSettingWithActivationList)value;
			// Only the Settings sequence is written, which gives the bare array that ReadJson
			// expects.
			serializer.Serialize( writer, fileFormatSettings.Settings );
		}
	}
}
