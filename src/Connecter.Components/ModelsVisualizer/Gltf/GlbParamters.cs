/*
 * Fixed values GlbReader uses to size and check the GLB file header and each chunk header.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GlbParamters
    {
        public const int GltfSupportedVersion = 2;
        public const int HeaderSizeInBytes = 12;
        public const int ChunkInfoSizeInBytes = 8;
        public const int MagigNumber = 0x46546C67;
    }
}
