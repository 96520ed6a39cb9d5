/*
 * Immutable pairing of a glTF alpha mode with its cutoff, stored on materials under
 * "AlphaModeSettings" and read by HasBlendAlphaMode.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
	internal class GltfMateriaAlphaModeSettings
	{
		public GltfMateriaAlphaModeSettings(GltfMaterialAlphaMode alphaMode, float alphaCutoff)
		{
			AlphaMode = alphaMode;
			AlphaCutoff = alphaCutoff;
		}

		public GltfMaterialAlphaMode AlphaMode { get; private set; }

		public float AlphaCutoff { get; private set; }
	}
}
