/*
 * Reads and writes a PBR texture slot's GltfTextureSettings through its AdditionalParameters, so a
 * slot that was never set reports GltfTextureSettings.Default.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
	using Sybelio.OpenGL.PBR;

	internal static class IGlPbrTextureSlotExtensions
	{
		public static GltfTextureSettings TextureSettings(this IGLPbrTextureSlot slot)
		{
			return slot.AdditionalParameters.TextureSettings();
		}

		public static void SetTextureSettings(this IGLPbrTextureSlot slot, GltfTextureSettings settings)
		{
			slot.AdditionalParameters.SetTextureSettings(settings);
		}
	}
}
