/*
 * Checks a glTF file's used extensions against two unsupported compression extensions and returns
 * the matching error message, or null when neither is used. Draco is tested first, so a file using
 * both gets the Draco message.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    static class GltfValidator
    {
        public static string ValidateGltfExtensionsUsed(GltfMetadata gltfMetadata)
        {
            if (gltfMetadata.IsKhrDracoMeshCompressionExtensionUsed())
            {
                return ErrorMessages.InteractiveViewer.UnsupportedKhrDracoCompressionExtension;
            }

            if(gltfMetadata.IsKhrMeshQuantizationExtensionUsed())
            {
                return ErrorMessages.InteractiveViewer.UnsupportedKhrMeshQuantizationExtension;
            }

            return null;
        }
    }
}
