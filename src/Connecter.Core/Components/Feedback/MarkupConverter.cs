/*
 * Reads JSON objects declared as VisualMarkup: it takes their integer Type property and
 * deserializes into the concrete markup class listed for it. Eight markup types are mapped, and
 * writing defers to the serializer.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Connecter.Components.Feedback
{
    public class MarkupConverter : JsonConverter
    {
        private readonly Dictionary<MarkupType, Type> mTypeDictionary = new Dictionary<MarkupType, Type>();

        public MarkupConverter()
        {
            mTypeDictionary.Add(MarkupType.Ellipse, typeof(EllipseMarkup));
            mTypeDictionary.Add(MarkupType.Rectangle, typeof(RectangleMarkup));
            mTypeDictionary.Add(MarkupType.Line, typeof(LineMarkup));
            mTypeDictionary.Add(MarkupType.FreeForm, typeof(FreeFormMarkup));
            mTypeDictionary.Add(MarkupType.Arrow, typeof(ArrowMarkup));
            mTypeDictionary.Add(MarkupType.RoundMarker, typeof(RoundMarkerMarkup));
            mTypeDictionary.Add(MarkupType.SquareMarker, typeof(SquareMarkerMarkup));
            mTypeDictionary.Add(MarkupType.Polyline, typeof(PolylineMarkup));
        }

        public override bool CanConvert(Type objectType)
        {
            // Only the base type matches. Deserializing into a concrete class through the same
            // serializer therefore does not reenter this converter.
            return objectType == typeof(VisualMarkup);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            VisualMarkup result = null;
            // A non-object token, or a Type with no entry in the table, returns null.
            if (reader.TokenType == JsonToken.StartObject)
            {
                var jobj = JObject.Load(reader);
                if (jobj != null)
                {
                    var type = (MarkupType)(int)jobj["Type"];
                    Type markupType = null;
                    if (mTypeDictionary.TryGetValue(type, out markupType))
                    {
                        // The caller's serializer carries its settings and converters into the
                        // markup's own properties, such as point lists.
                        result = jobj.ToObject(markupType, serializer) as VisualMarkup;
                    }
                }
            }
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
