/*
 * Base class that adds an Extensions map, keyed by extension name, to the glTF metadata types
 * deriving from it.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    using System.Collections.Generic;

    internal class GltfMetadataBase
    {
        public Dictionary<string, object> Extensions { get; set; }
    }
}
