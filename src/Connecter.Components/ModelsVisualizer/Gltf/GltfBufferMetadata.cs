/*
 * Describes one glTF buffer: its URI, its size in bytes and an optional name. A null Uri marks the
 * binary chunk of a GLB file, as GltfFileReader handles it.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    using System;

    internal class GltfBufferMetadata : GltfMetadataBase
    {
        public string Uri { get; set; }
        public int ByteLength { get; set; }
        public string Name { get; set; }
    }
}
