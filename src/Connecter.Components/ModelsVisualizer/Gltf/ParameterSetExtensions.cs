/*
 * Get/set pairs over a ParameterSet for per-texture settings and specular-glossiness factors, each
 * under a fixed string key. The getters fall back to GltfTextureSettings.Default, a diffuse factor
 * of (1, 1, 1, 1), a specular factor of (1, 1, 1) and a glossiness of 1.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
	using Sybelio.Graphics;
	using OpenTK;

	internal static class ParameterSetExtensions
	{
		/// <summary>
		/// Both the texture-slot extensions and direct callers read through this method, so a
		/// missing entry yields channel 0 with an identity transform.
		/// </summary>
		public static GltfTextureSettings TextureSettings(this ParameterSet parameterSet)
		{
			return parameterSet.TryGet<GltfTextureSettings>("TextureSettings", GltfTextureSettings.Default);
		}

		public static void SetTextureSettings(this ParameterSet parameterSet, GltfTextureSettings settings)
		{
			parameterSet.Add("TextureSettings", settings);
		}

		public static Vector4 DiffuseFactor(this ParameterSet parameterSet)
		{
			return parameterSet.TryGet<Vector4>("DiffuseFactor", new Vector4(1.0f));
		}

		public static void SetDiffuseFactor(this ParameterSet parameterSet, Vector4 value)
		{
			parameterSet.Add("DiffuseFactor", value);
		}

		public static Vector3 SpecularFactor(this ParameterSet parameterSet)
		{
			// new Vector3(1.0f) fills all three components with 1.
			return parameterSet.TryGet<Vector3>("SpecularFactor", new Vector3(1.0f));
		}

		public static void SetSpecularFactor(this ParameterSet parameterSet, Vector3 value)
		{
			parameterSet.Add("SpecularFactor", value);
		}

		public static float GlossinessFactor(this ParameterSet parameterSet)
		{
			return parameterSet.TryGet<float>("GlossinessFactor", 1.0f);
		}

		public static void SetGlossinessFactor(this ParameterSet parameterSet, float value)
		{
			parameterSet.Add("GlossinessFactor", value);
		}
	}
}
