/*
 * Immutable pair of chunk type and byte length, decoded by GlbReader from an 8-byte GLB chunk
 * header.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GlbChunkInfo
    {
        public GlbChunkType Type { get; private set; }

        public int SizeInBytes { get; private set; }

        public GlbChunkInfo(GlbChunkType type, int sizeInBytes)
        {
            this.Type = type;
            this.SizeInBytes = sizeInBytes;
        }
    }
}
