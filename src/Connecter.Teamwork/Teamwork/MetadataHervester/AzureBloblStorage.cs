/*
 * Stores and fetches preview images in Azure Blob storage through AzureBlobStoreApi, using
 * StorageSchema to turn a file name into the blob's path. Reads download the bytes and decode them
 * into a BitmapSource, returning null when the download is not successful. Writes upload the bytes
 * from an in-memory stream, which is disposed once the upload has been awaited.
 */
namespace Connecter.Teamwork.MetadataHervester
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using Components.VersionControlSystem.Azure;

    internal class AzureBloblStorage : IPreviewsStorage
    {
        private readonly StorageSchema mStorageSchema;
        private readonly AzureBlobStoreApi mStorageApi;

        public AzureBloblStorage(AzureBlobStoreApi storageApi, StorageSchema storageSchema)
        {
            mStorageApi = storageApi;
            mStorageSchema = storageSchema;
        }

        public async Task<BitmapSource> GetThumbnailAsync(IO.FileName thumbnailName)
        {
            var location = mStorageSchema.GetFilePathStorageLocation(thumbnailName);

            var downloadFileContentResult = await mStorageApi.DownloadFileAsync(location).ConfigureAwait(false);

            if (downloadFileContentResult.IsSuccessful == false)
            {
                return null;
            }

            return BitmapSourceFactory.FromBytes(downloadFileContentResult.FileContent);
        }

        public async Task<bool> StoreAsync(IO.FileName thumbnailName, byte[] data)
        {
            var location = mStorageSchema.GetFilePathStorageLocation(thumbnailName);

            using (var stream = data.ToMemoryStream())
            {
                await mStorageApi.UploadFileAsync(location, stream).ConfigureAwait(false);
            }

            // Reaching this point only means the upload did not throw, so success is reported
            // without checking the API's result.
            return true;
        }
    }
}
