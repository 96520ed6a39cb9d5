/*
 * Reads an active session either from a stream or from a file through IFileSystem. Both methods
 * decode the bytes as JSON into ActiveSessionDataDTO and then convert it with the shared payload
 * deserializer, so they differ only in where the bytes come from.
 */
using Connecter.Integration;
using sybelio.IO;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Connecter.Components.Integration
{
    static class ActiveSessionDataSerializer
    {
        public static ActiveSessionData DeserializerFromStream(Stream stream)
        {
            return JSONSerializer.Instance.DeserializeFromBytes<ActiveSessionDataDTO>(stream.GetData()).ToActiveSessionData(ActiveSessionDataDeserializer.Instance.DeserializePayload);
        }

        public static ActiveSessionData DeserializerFromFile(IFileSystem fileSystem, string fileFullPath)
        {
            return JSONSerializer.Instance.DeserializeFromBytes<ActiveSessionDataDTO>(fileSystem.ReadFileBytes(fileFullPath)).ToActiveSessionData(ActiveSessionDataDeserializer.Instance.DeserializePayload);
        }

    }
}
