/*
 * Describes a glTF image, whose bytes come from either an external or data URI or, when Uri is
 * null, the buffer view at index BufferView.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    using System;

    internal class GltfImageMetadata : GltfMetadataBase
    {
        public string Uri { get; set; }
        public int? BufferView { get; set; }
        public string Name { get; set; }
    }
}
