/*
 * Builds integration messages for material queries. The path-only overload asks for
 * GetMaterialsMetadata, while the overload with a previews directory asks for GetMaterialsData and
 * also passes that directory's full path.
 */
using Connecter.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal static class MaterialsMessagesFactory
    {
        public static IntegrationMessage CreateGetMaterialsDataMessage(FilePath filePath)
        {
            return new IntegrationMessage("GetMaterialsMetadata", new GetMaterialsMetadataPayload(filePath.FullPath));
        }

        public static IntegrationMessage CreateGetMaterialsDataMessage(FilePath filePath, DirectoryPath previewsDirectory)
        {
            return new IntegrationMessage("GetMaterialsData", new GetMaterialsDataMessagePayload(filePath.FullPath, previewsDirectory.FullPath));
        }
    }
}
