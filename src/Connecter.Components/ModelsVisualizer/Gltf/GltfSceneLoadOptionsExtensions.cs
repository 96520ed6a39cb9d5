/*
 * Reads the SkipMaterial flag from a flags value with HasFlag, so other set flags do not change
 * the answer. ShouldLoadMaterial is its negation.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
	internal static class GltfSceneLoadOptionsExtensions
	{
		public static bool ShouldSkipMaterial(this GltfSceneLoadOptions options)
		{
			return options.HasFlag(GltfSceneLoadOptions.SkipMaterial);
		}

		public static bool ShouldLoadMaterial(this GltfSceneLoadOptions options)
		{
			return !options.ShouldSkipMaterial();
		}
	}
}
