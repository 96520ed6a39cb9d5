/*
 * Builds the "GenerateStudioPreviews" integration message. The asset path, the studio file path
 * and the previews directory path are turned into strings, and the two ignore-warnings flags are
 * copied from the settings into a Settings object, all inside one
 * GenerateStudioPreviewsMessagePayload.
 */
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.IO;

namespace Connecter.Components.Integration
{
    internal class GenerateStudioPreviewsMessage
    {
        public static IntegrationMessage Create(FilePath assetFilePath, FilePath studioFilePath, DirectoryPath previewsDirectoryPath, IPreviewWithStudioGenerationSettings settings)
        {
            return new IntegrationMessage("GenerateStudioPreviews",
                new GenerateStudioPreviewsMessagePayload(assetFilePath.ToString(),
                                                  studioFilePath.ToString(),
                                                  previewsDirectoryPath.ToString(),
                                                  new Settings(settings.IgnoreMissingExternalFilesWarnings,
                                                               settings.IgnoreMissingPluginsWarnings)));
        }
    }
}
