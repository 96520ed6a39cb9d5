/*
 * Writes UAssetsPackageMetadata to a file as indented JSON. It serializes the metadata to bytes
 * first and then writes them through the file system, with both steps asynchronous and neither
 * capturing the caller's context.
 */
using Connecter.IO;
using sybelio.IO;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.UnrealEngine
{
    internal class UAssetPackageMetadataService
    {
        private readonly IFileSystem mFileSystem;

        public UAssetPackageMetadataService(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        public async Task WriteMetadataToFileAsync(FilePath filePath, UAssetsPackageMetadata metadata)
        {
            byte[] data = await JSONSerializer.Instance.SerializeToBytesAsync(metadata, Formatting.Indented)
                .ConfigureAwait(false);
            await mFileSystem.WriteDataToFileAsync(filePath, data)
                .ConfigureAwait(false);
        }
    }
}
