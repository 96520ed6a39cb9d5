/*
 * Picks the IDynamicSubsetSource implementation from the object's integer "Type" field and
 * deserializes the same object as that class. Writing goes straight through the serializer.
 */
using System;
using System.IO;
using Connecter.Model.BusinessObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Connecter.Serialization.JSON
{
	class DynamicSubsetSourceConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return ( objectType == typeof( IDynamicSubsetSource ) );
		}


		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
		{
			IDynamicSubsetSource dynmicSubsetSource = null;

			if ( reader.TokenType == JsonToken.StartObject )
			{
				// Deserialize without a target type yields a JObject for an object token, which
				// lets "Type" be read before the class is chosen.
				var jo = serializer.Deserialize( reader ) as JObject;
				if ( jo != null )
				{
					var type = (DynamicSubsetType)(Int32)jo[ "Type" ];
					// Each listed case returns at once. A Type value that is not listed falls out
					// of the switch, and the method returns null.
					switch ( type )
					{
						case DynamicSubsetType.Tags:
							return jo.ToObject<TagsDynamicSubsetSource>( serializer );
						case DynamicSubsetType.Directory:
							return jo.ToObject<DirectoryDynamicSubsetSource>( serializer );
						case DynamicSubsetType.SearchInAllFolders:
							return jo.ToObject<SearchInAllFoldersDynamicSubsetSource>( serializer );
						case DynamicSubsetType.SearchInSelectedFolder:
							return jo.ToObject<SearchInSelectedFolderDynamicSubsetSource>( serializer );
						case DynamicSubsetType.SearchInAllTags:
							return jo.ToObject<SearchInAllTagsDynamicSubsetSource>( serializer );
						case DynamicSubsetType.SearchInSelectedTags:
							return jo.ToObject<SearchInSelectedTagsDynamicSubsetSource>( serializer );
					}
				}
			}

			// This is also the result for any token other than StartObject.
			return dynmicSubsetSource;
		}


		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			serializer.Serialize( writer, value );
		}
	}
}
