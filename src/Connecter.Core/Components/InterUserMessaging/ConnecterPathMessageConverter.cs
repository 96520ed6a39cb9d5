/*
 * Deserializes JSON for values declared as IConnecterPathMessage into the concrete class named by
 * the object's integer "Type" field. The constructor fills a map from message type to class.
 * ReadJson then loads the object, looks up its class and lets the serializer fill it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Connecter.Components.InterUserMessaging
{
    public class ConnecterPathMessageConverter : JsonConverter
    {
        /// <summary>
        /// Only types registered here can be read; any other Type value makes ReadJson return null.
        /// </summary>
        private readonly Dictionary<ConnecterPathMessageType, Type> mTypeDictionary = new Dictionary<ConnecterPathMessageType, Type>();

        public ConnecterPathMessageConverter()
        {
            mTypeDictionary.Add(ConnecterPathMessageType.IsolateViewMessage, typeof(IsolateViewMessage));
            mTypeDictionary.Add(ConnecterPathMessageType.SelectRepository, typeof(SelectRepositoryMessage));
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches only the interface itself, so concrete message classes get default handling.
            return typeof(IConnecterPathMessage) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            IConnecterPathMessage message = null;
            // Any token other than an object start yields null.
            if (reader.TokenType == JsonToken.StartObject)
            {
                var jObject = JObject.Load(reader);
                if (jObject != null)
                {
                    var messageType = (ConnecterPathMessageType)(int)jObject["Type"];
                    Type type = null;
                    message = mTypeDictionary.TryGetValue(messageType, out type) ? jObject.ToObject(type, serializer) as IConnecterPathMessage : null;
                }
            }

            return message;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
