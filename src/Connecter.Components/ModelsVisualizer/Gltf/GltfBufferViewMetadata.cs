/*
 * Describes a buffer view, a byte range inside one buffer, with an optional stride and intended
 * binding target. GltfFileReader adds ByteOffset to each read position and uses ByteStride to
 * choose between a packed read and a strided read.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    using System;

    internal class GltfBufferViewMetadata : GltfMetadataBase
    {
        /// <summary>
        /// The member values match the numeric target codes that glTF stores for buffer views.
        /// </summary>
        public enum TargetEnum
        {
            ARRAY_BUFFER = 34962,
            ELEMENT_ARRAY_BUFFER = 34963
        }

        /// <summary>
        /// Index into GltfMetadata.Buffers.
        /// </summary>
        public int Buffer { get; set; }
        public int ByteOffset { get; set; }
        public int ByteLength { get; set; }
        /// <summary>
        /// When set, it is the distance in bytes between the starts of consecutive elements; null
        /// means the elements are packed.
        /// </summary>
        public int? ByteStride { get; set; }
        public GltfBufferViewMetadata.TargetEnum? Target { get; set; }
        public string Name { get; set; }
    }
}
