/*
 * Maps RendererInfo to its Name string in JSON and back through Renderers.TryGetRendererByName.
 */
using System;
using Connecter.Model;
using Newtonsoft.Json;

namespace Connecter.Serialization.JSON
{
	class RendererInfoConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return ( objectType == typeof( RendererInfo ) );
		}


		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
		{
			var rendererInfo = (RendererInfo)null;

			// Only a string token is looked up, and the lookup's result is returned as is. Other
			// tokens, including null, give null.
			if ( reader.TokenType == JsonToken.String )
				rendererInfo = Renderers.TryGetRendererByName( (string)reader.Value );

			return rendererInfo;
		}


		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			var rendererInfo = (RendererInfo)value;
			writer.WriteValue( rendererInfo.Name );
		}
	}
}
