/*
 * Groups a material's clearcoat factors with three optional GL textures, each paired with its
 * texture settings. Instances are attached to metallic-roughness materials through
 * SetClearCoatSettings.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
	using System;
	using Sybelio.OpenGL;
	using OpenTK;

	internal class GltfMaterialClearCoatSettings : IDisposable
	{
		public float ClearcoatFactor { get; set; }

		public float ClearcoatRoughnessFactor { get; set; }

		public GlTexture2D ClearcoatTexture { get; set; }

		public GltfTextureSettings ClearcoatTextureSettings { get; set; }

		public GlTexture2D ClearcoatRoughnessTexture { get; set; }

		public GltfTextureSettings ClearcoatRoughnessTextureSettings { get; set; }

		public GlTexture2D ClearcoatNormalTexture { get; set; }

		public GltfTextureSettings ClearcoatNormalTextureSettings { get; set; }

		/// <summary>
		/// Disposes each texture that is set and skips any left null. The settings objects hold no
		/// resources, so they are not touched.
		/// </summary>
		public void Dispose()
		{
			if (ClearcoatTexture != null)
			{
				ClearcoatTexture.Dispose();
			}

			if (ClearcoatRoughnessTexture != null)
			{
				ClearcoatRoughnessTexture.Dispose();
			}

			if (ClearcoatNormalTexture != null)
			{
				ClearcoatNormalTexture.Dispose();
			}

			GC.SuppressFinalize(this);
		}
	}
}
