/*
 * Reads a FileFormatsSettingWithActivation from either a bare array of extensions or an object
 * with ItemTypeID, Extensions and IsActive. The item type is resolved through the injected
 * IItemTypeSystem. A bare array becomes an active setting for the image item type. WriteJson
 * always emits the object shape with those three names.
 */
using System;
using System.Linq;
using Connecter.IO;
using Connecter.Model;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	class FileFormatsSettingWithActivationConverter : JsonConverter
	{
		private readonly IItemTypeSystem mItemTypeSystem;


		public FileFormatsSettingWithActivationConverter( IItemTypeSystem itemTypeSystem )
		{
			mItemTypeSystem = itemTypeSystem;
		}


		public override bool CanConvert( Type objectType )
		{
			return ( objectType == typeof( FileFormatsSettingWithActivation ) );
		}


		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
		{
			FileFormatsSettingWithActivation fileFormatSettings = null;

			if ( reader.TokenType == JsonToken.StartArray )
			{
				var extensions = serializer.Deserialize< FileExtension[] >( reader );
				fileFormatSettings = new FileFormatsSettingWithActivation( mItemTypeSystem.ImageItemType, true, extensions );
			}
			else if ( reader.TokenType == JsonToken.StartObject )
			{
				var itemTypeID = ItemTypeID.Unknown;
				var extensions = Enumerable.Empty< FileExtension >();
				// IsActive defaults to true, so an object without it reads as active, as the array
				// shape does.
				var isActive = true;
				// The token loop stops on the object's EndObject. Extensions is read by a nested
				// Deserialize that consumes the whole array.
				while ( reader.TokenType != JsonToken.EndObject )
				{
					reader.Read();
					if ( reader.TokenType == JsonToken.PropertyName )
					{
						var name = (string)reader.Value;
						reader.Read();
						// The Extensions key uses FileFormatsSetting's property name, so it
						// matches the plain setting's JSON.
						if ( name == nameof( ItemTypeID ) )
							itemTypeID = (ItemTypeID)( (Int64)reader.Value );
						else if ( name == nameof( FileFormatsSetting.Extensions ) )
							extensions = serializer.Deserialize< FileExtension[] >( reader );
						else if ( name == nameof( FileFormatsSettingWithActivation.IsActive ) )
							isActive = (bool)reader.Value;
					}
				}
				// If no item type has the read ID, the result is null.
				var itemType = mItemTypeSystem.ItemTypes.FirstOrDefault( t => t.TypeID == itemTypeID );
				if ( itemType != null )
					fileFormatSettings = new FileFormatsSettingWithActivation( itemType, isActive, extensions );
			}

			return fileFormatSettings;
		}


		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			var fileFormatSettings = (FileFormatsSettingWithActivation)value;
			serializer.Serialize( writer, new
			{
				fileFormatSettings.IsActive,
				ItemTypeID = fileFormatSettings.ItemType.TypeID,
				fileFormatSettings.Extensions
			} );
		}
	}
}
