/*
 * Reads a FileFormatsSetting from either of two JSON shapes and resolves its item type against the
 * injected IItemTypeSystem. A bare array of extensions is taken as the image item type's setting.
 * An object carries ItemTypeID and Extensions, which is the shape WriteJson produces.
 */
using System;
using System.Linq;
using Connecter.IO;
using Connecter.Model;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	internal class FileFormatSettingConverter : JsonConverter
	{
		private readonly IItemTypeSystem mItemTypeSystem;


		public FileFormatSettingConverter( IItemTypeSystem itemTypeSystem )
		{
			mItemTypeSystem = itemTypeSystem;
		}


		public override bool CanConvert( Type objectType )
		{
			return ( objectType == typeof( FileFormatsSetting ) );
		}


		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
		{
			FileFormatsSetting fileFormatSetting = null;

			if ( reader.TokenType == JsonToken.StartArray )
			{
				var extensions = serializer.Deserialize<FileExtension[]>( reader );
				fileFormatSetting = new FileFormatsSetting( mItemTypeSystem.ImageItemType, extensions );
			}
			else if ( reader.TokenType == JsonToken.StartObject )
			{
				var itemTypeID = ItemTypeID.Unknown;
				var extensions = Enumerable.Empty< FileExtension >();
				// Walks the object's tokens by hand until its EndObject. The nested Deserialize
				// call for Extensions consumes the whole array.
				while ( reader.TokenType != JsonToken.EndObject )
				{
					reader.Read();
					if ( reader.TokenType == JsonToken.PropertyName )
					{
						var name = (string)reader.Value;
						reader.Read();
						// Json.NET reads JSON integers as Int64, hence the Int64 unbox before the
						// enum cast.
						if ( name == nameof( ItemTypeID ) )
							itemTypeID = (ItemTypeID)( (Int64)reader.Value );
						else if ( name == nameof( FileFormatsSetting.Extensions ) )
							extensions = serializer.Deserialize< FileExtension[] >( reader );
					}
				}
			    // If no item type has the read ID, the result is null. A missing ItemTypeID
			    // searches for Unknown.
			    var itemType = mItemTypeSystem.ItemTypes.FirstOrDefault( t => t.TypeID == itemTypeID );
				if ( itemType != null )
                    fileFormatSetting = new FileFormatsSetting( itemType, extensions );
			}

			return fileFormatSetting;
		}


		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			var fileFormatSetting = (FileFormatsSetting)value;
			serializer.Serialize( writer, new
			{
				ItemTypeID = fileFormatSetting.ItemType.TypeID,
				fileFormatSetting.Extensions
			} );
		}
	}
}
