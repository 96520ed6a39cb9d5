/*
 * Implements ISerializer with Newtonsoft.Json. Objects become JSON text using the stored
 * formatting and settings. The byte methods convert that text with the configured Encoding, which
 * defaults to UTF-8. Every constructor funnels into the three-argument one, and a null settings
 * object is passed straight to JsonConvert.
 */
#region Directives

using System.Text;
using Newtonsoft.Json;

#endregion

namespace Connecter {
    /// <summary>
    /// JSON serializer facilitates the serialization of a object into a JSON representation and vice versa.
    /// </summary>
    public class JSONSerializer : ISerializer {
        /// <summary>
        /// Shared default instance: UTF-8, no settings, no indentation. Its fields cannot change
        /// after construction.
        /// </summary>
        public static readonly JSONSerializer Instance = new JSONSerializer();

        public Encoding Encoding { get; private set; }

        private readonly Formatting mFormatting;
        private readonly JsonSerializerSettings mSettings;

        public JSONSerializer():
            this(Encoding.UTF8, null, Formatting.None) {
        }

        public JSONSerializer(JsonSerializerSettings settings):
            this(Encoding.UTF8, settings, Formatting.None) {
        }

        public JSONSerializer(Encoding encoding, JsonSerializerSettings settings):
            this(encoding, settings, Formatting.None) {
        }

        public JSONSerializer(Encoding encoding, JsonSerializerSettings settings, Formatting formatting) {
            mSettings = settings;
            mFormatting = formatting;
            Encoding = encoding;
        }

        public byte[] SerializeToBytes(object obj) {
            // GetBytes writes no byte-order mark, and the bytes must be read back with the same
            // Encoding.
            return Encoding.GetBytes(SerializeToString(obj));
        }

        public string SerializeToString(object obj) {
            return JsonConvert.SerializeObject(obj, mFormatting, mSettings);
        }

        public object DeserializeFromBytes(byte[] bytes) {
            return DeserializeFromString(Encoding.GetString(bytes));
        }

        public object DeserializeFromString(string data) {
            // Without a target type, Json.NET returns its own token objects, such as a JObject for
            // a JSON object, not the type that was serialized.
            return JsonConvert.DeserializeObject(data, mSettings);
        }

        public T DeserializeFromBytes <T>(byte[] bytes) {
            return DeserializeFromString <T>(Encoding.GetString(bytes));
        }

        public T DeserializeFromString <T>(string data) {
            return JsonConvert.DeserializeObject <T>(data, mSettings);
        }
    }
}
