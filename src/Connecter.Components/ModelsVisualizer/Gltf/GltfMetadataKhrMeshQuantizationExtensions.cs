/*
 * Mesh quantization checks. HasKhrMeshQuantizationExtension accepts any GltfMetadataBase, so it
 * works on a primitive, a mesh or the root, while the other two consult only the root's required
 * and used lists.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    static class GltfMetadataKhrMeshQuantizationExtensions
    {
        public static bool HasKhrMeshQuantizationExtension(this GltfMetadataBase gltfMetadataBase)
        {
            return gltfMetadataBase.HasExtension("KHR_mesh_quantization");
        }

        public static bool RequiresKhrMeshQuantizationExtension(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.RequiresExtension("KHR_mesh_quantization");
        }

        public static bool IsKhrMeshQuantizationExtensionUsed(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.IsExtensionUsed("KHR_mesh_quantization");
        }
    }
}
