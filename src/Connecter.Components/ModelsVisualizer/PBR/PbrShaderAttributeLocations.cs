/*
 * Vertex attribute locations used by the PBR shader, plus a slot configuration that passes the
 * position, normal and texture-coordinate locations from this class.
 */
using OpenTK;


namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal static class PbrShaderAttributeLocations
    {
        public const int Position = 0;
        public const int Normal = 1;
        public const int TexCoords = 2;
        public const int Tangents = 3;
        public const int Bitangents = 4;

        public static readonly VertexBufferSlotsConfiguration SlotsConfiguration =
            new VertexBufferSlotsConfiguration(Position, Normal, -1, TexCoords, -1);
    }
}
