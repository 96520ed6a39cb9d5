/*
 * Draco mesh compression checks built on the generic extension helpers: presence on a single
 * object, presence in the root's required and used lists, and a scan over every primitive.
 */
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    static class GltfMetadataKhrDracoMeshCompressionExtensions
    {
        /// <summary>
        /// Walks the primitives lazily and stops at the first one that carries the Draco entry. A
        /// model with no meshes returns false.
        /// </summary>
        public static bool HasPrimitivesWithKhrDracoMeshCompressionExtenion(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.EnumeratePrimitives().Any(p => p.HasKhrDracoMeshCompressionExtension());
        }

        public static bool HasKhrDracoMeshCompressionExtension(this GltfMetadataBase gltfMetadataBase)
        {
            return gltfMetadataBase.HasExtension("KHR_draco_mesh_compression");
        }

        public static bool RequiresKhrDracoMeshCompressionExtension(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.RequiresExtension("KHR_draco_mesh_compression");
        }

        public static bool IsKhrDracoMeshCompressionExtensionUsed(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.IsExtensionUsed("KHR_draco_mesh_compression");
        }
    }
}
