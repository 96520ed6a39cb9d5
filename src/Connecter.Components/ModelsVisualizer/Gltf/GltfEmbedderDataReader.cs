/*
 * Handles glTF buffer URIs that carry their data inline as "data:" URIs, matched without regard to
 * case. Read splits the URI at its last comma and decodes the text after it from base64. ReadAsync
 * runs the same work on the thread pool.
 */
using System;
using System.Threading.Tasks;
using Connecter;


namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal static class GltfEmbedderDataReader
    {
        public static bool IsDataEmbedded(string uri)
        {
            return uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase);
        }

        public static byte[] Read(string uri)
        {
            // The text before the last comma holds the scheme and media type. Only the text after
            // it is decoded.
            int mimeSeparator = uri.LastIndexOf(',');
            string mimeType = uri.Substring(0, mimeSeparator);
            string encodedBufferData = uri.Substring(mimeSeparator + 1);
            return DecodeTextData(mimeType, encodedBufferData);
        }

        public static Task<byte[]> ReadAsync(string uri)
        {
            return Task.Run(() => Read(uri));
        }

        private static byte[] DecodeTextData(string mimeType, string encodedBufferData)
        {
            return encodedBufferData.DecodeBase64EncodedToBytes();
        }
    }
}
