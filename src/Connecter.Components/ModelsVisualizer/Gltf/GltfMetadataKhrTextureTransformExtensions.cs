/*
 * Texture transform checks and typed reading, keyed on a texture reference rather than a material,
 * so each texture slot of a material has to be checked on its own. The root's lists answer whether
 * the model requires or uses the extension.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    static class GltfMetadataKhrTextureTransformExtensions
    {
        public static bool HasKhrTextureTransformExtension(this GltfTextureInfo materialMetadata)
        {
            return materialMetadata.HasExtension("KHR_texture_transform");
        }

        public static bool RequiresKhrTextureTransformExtension(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.RequiresExtension("KHR_texture_transform");
        }

        public static bool IsKhrTextureTransformUsed(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.IsExtensionUsed("KHR_texture_transform");
        }

        public static GltfKhrTextureTransformExtension GetKhrTextureTransformExtension(this GltfTextureInfo textureInfo)
        {
            return textureInfo.GetExtension<GltfKhrTextureTransformExtension>("KHR_texture_transform");
        }
    }
}
