/*
 * Holds the asset block of a glTF file: the name of the tool that produced it, and its version
 * string.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    using System;

    internal class GltfAssetMetadata
    {
        public string Generator { get; set; }
        public string Version { get; set; }
    }
}
