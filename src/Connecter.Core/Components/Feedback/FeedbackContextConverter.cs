/*
 * Reads JSON objects declared as IFeedbackContext: it takes their integer Type property and
 * deserializes into the matching concrete class from a fixed table. Writing hands the value
 * straight back to the serializer. After reading a scene-state context whose SceneNavigationState
 * came back empty, it fills that from the object's SceneState property.
 */
using System;
using System.Collections.Generic;
using Connecter.Components.ModelsVisualizer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Connecter.Components.Feedback
{
    public class FeedbackContextConverter : JsonConverter
    {
        private readonly Dictionary<FeedbackContextType, Type> mTypeDictionary = new Dictionary<FeedbackContextType, Type>();

        public FeedbackContextConverter()
        {
            mTypeDictionary.Add(FeedbackContextType.Entity, typeof(EntityFeedbackContext));
            mTypeDictionary.Add(FeedbackContextType.ExternalImage, typeof(ExternalImageFeedbackContext));
            mTypeDictionary.Add(FeedbackContextType.SceneState, typeof(SceneStateFeedbackContext));
            mTypeDictionary.Add(FeedbackContextType.VideoFrame, typeof(VideoFrameFeedbackContext));
        }

        public override bool CanConvert(Type objectType)
        {
            // Only an exact match counts. The concrete classes that ReadJson deserializes into
            // therefore do not bring this converter back in.
            return objectType == typeof(IFeedbackContext);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            IFeedbackContext result = null;
            // Any token other than an object start, such as a JSON null, yields null. So does a
            // Type value with no entry in the table.
            if (reader.TokenType == JsonToken.StartObject)
            {
                var jobj = JObject.Load(reader);
                if (jobj != null)
                {
                    var type = (FeedbackContextType) (int) jobj["Type"];
                    Type feedbackContextType = null;
                    if (mTypeDictionary.TryGetValue(type, out feedbackContextType))
                    {
                        // Passing the caller's serializer keeps its settings and other converters
                        // for nested values.
                        result = jobj.ToObject(feedbackContextType, serializer) as IFeedbackContext;
                        FixupRenamedProperties(result, jobj);
                    }
                }
            }
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        private void FixupRenamedProperties(IFeedbackContext result, JObject jobj)
        {
            if (result.Type == FeedbackContextType.SceneState)
            {
                var sceneStateFeedbackContext = (SceneStateFeedbackContext) result;
                if (sceneStateFeedbackContext.SceneNavigationState == null)
                {
                    // Reached when the JSON has no value under the SceneNavigationState name. The
                    // state is then read from the object's SceneState property.
                    sceneStateFeedbackContext.SceneNavigationState = (jobj["SceneState"] as JObject).ToObject<SceneNavigationState>();
                }
            }
        }
    }
}
