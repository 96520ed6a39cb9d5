/*
 * Serializer contract: objects to bytes or string and back, either untyped or as a requested type
 * T, with an Encoding property.
 */
using sybelio;
using System.Text;

namespace Connecter
{
    public interface ISerializer
    {
        Encoding Encoding { get; }
        byte[] SerializeToBytes(object obj);
        string SerializeToString(object obj);
        object DeserializeFromBytes(byte[] data);
        object DeserializeFromString(string data);
        T DeserializeFromBytes<T>(byte[] data);
        T DeserializeFromString<T>(string data);
    }
}
