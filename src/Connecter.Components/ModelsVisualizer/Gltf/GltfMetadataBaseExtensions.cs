using Newtonsoft.Json.Linq;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal static class GltfMetadataBaseExtensions
    {
        /// <summary>
        /// Reads the entry of the "extensions" object under the given name as T (the JSON reader
        /// leaves it as a JSON object); null (default) when the entry is absent.
        /// </summary>
        public static T GetExtension<T>(this GltfMetadataBase gltfMetadataBase, string extensionName)
        {
            if (!gltfMetadataBase.HasExtension(extensionName))
            {
                return default(T);
            }

            object value = gltfMetadataBase.Extensions[extensionName];
            JToken token = value as JToken ?? JToken.FromObject(value);
            return token.ToObject<T>();
        }
    }
}
