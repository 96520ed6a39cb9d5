/*
 * Reads a FeedbackContextSource from JSON by its integer Type property. Entity maps to the
 * FeedbackContextSource.Entity value, and ExternalAsset is deserialized into
 * ExternalAssetFeedbackContextSource. Writing defers to the serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Connecter.Components.Feedback
{
    public class FeedbackContextSourceConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(FeedbackContextSource) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            FeedbackContextSource result = null;
            if (reader.TokenType == JsonToken.StartObject)
            {
                var jobj = JObject.Load(reader);
                if (jobj != null)
                {
                    var type = (FeedbackContextSourceType)(int)jobj["Type"];
                    // Type values without a case, like non-object tokens, leave the result null.
                    switch (type)
                    {
                        case FeedbackContextSourceType.Entity:
                            // No other properties of the JSON object are read for this case.
                            result = FeedbackContextSource.Entity;
                            break;

                        case FeedbackContextSourceType.ExternalAsset:
                            // The concrete type does not match CanConvert's exact check, so this
                            // call does not reenter the converter.
                            result = jobj.ToObject(typeof (ExternalAssetFeedbackContextSource), serializer) as FeedbackContextSource;
                            break;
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
