/*
 * Fixed vertex attribute locations 0 to 4 for position, normal, colors and two texture coordinate
 * sets, bundled into one slot configuration.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
	using Sybelio.OpenGL;

	internal static class GltfPbrShaderAttributeLocations
	{
		private const int Position = 0;
		private const int Normal = 1;
		private const int Colors = 2;
		private const int TexCoords0 = 3;
		private const int TexCoords1 = 4;

		public static readonly VertexBufferSlotsConfiguration SlotsConfiguration = new VertexBufferSlotsConfiguration(Position, Normal, Colors, TexCoords0, TexCoords1);
	}
}
