/*
 * Immutable holder for the three 32-bit integers at the start of a GLB file, in the order
 * GlbReader reads them: magic number, version, total length.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GlbHeader
    {
        public int MagicNumber { get; private set; }

        public int GltfVersion { get; private set; }

        public int TotalLengthInBytes { get; private set; }

        public GlbHeader(int magicNumber, int gltfVersion, int totalLengthInBytes)
        {
            this.MagicNumber = magicNumber;
            this.GltfVersion = gltfVersion;
            this.TotalLengthInBytes = totalLengthInBytes;
        }
    }
}
