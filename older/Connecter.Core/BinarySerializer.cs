/*
 * Implements ISerializer with BinaryFormatter. An object is written into an in-memory stream and
 * returned as a byte array. The string methods wrap those same bytes in Base64, so the string and
 * byte forms carry identical content.
 */
#region Directives

using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

#endregion

namespace Connecter {
    public class BinarySerializer: ISerializer {
        public Encoding Encoding { get; private set; }

        public BinarySerializer():
            this(Encoding.UTF8) {
        }

        public BinarySerializer(Encoding encoding) {
            Encoding = encoding;
        }

        public byte[] SerializeToBytes(object obj) {
            var binaryFormatter = new BinaryFormatter();

            using (var memoryStream = new MemoryStream()) {
                binaryFormatter.Serialize(memoryStream, obj);

                // ToArray copies only the bytes that were written, not the stream's spare buffer,
                // and runs before the stream is disposed.
                return memoryStream.ToArray();
            }
        }

        public string SerializeToString(object obj) {
            return Convert.ToBase64String(SerializeToBytes(obj));
        }

        public object DeserializeFromBytes(byte[] data) {
            object obj = null;
            var binaryFormatter = new BinaryFormatter();

            using (var memoryStream = new MemoryStream(data)) {
                obj = binaryFormatter.Deserialize(memoryStream);
            }

            return obj;
        }

        public object DeserializeFromString(string data) {
            // Expects Base64 text such as SerializeToString produces; Convert.FromBase64String
            // throws FormatException on anything else.
            return DeserializeFromBytes(Convert.FromBase64String(data));
        }

        public T DeserializeFromBytes <T>(byte[] data) {
            // The cast throws InvalidCastException when the stored graph's root is not a T.
            return (T) DeserializeFromBytes(data);
        }

        public T DeserializeFromString <T>(string data) {
            return DeserializeFromBytes <T>(Convert.FromBase64String(data));
        }
    }
}
