/*
 * Stores and fetches preview images in Dropbox through DropboxApi, addressing each one by the path
 * StorageSchema derives from its file name. Unlike the S3 and Azure variants, it asks for a
 * WebResourcePath and passes its FullPathStartingWithSlashPrefix form to the API. It also uploads
 * the raw byte array directly instead of a stream.
 */
namespace Connecter.Teamwork.MetadataHervester
{
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using Components.VersionControlSystem.Dropbox;

    internal class DropboxStorage : IPreviewsStorage
    {
        private readonly StorageSchema mStorageSchema;
        private readonly DropboxApi mStorageApi;

        public DropboxStorage(DropboxApi storageApi, StorageSchema storageSchema)
        {
            mStorageApi = storageApi;
            mStorageSchema = storageSchema;
        }

        public async Task<BitmapSource> GetThumbnailAsync(IO.FileName thumbnailName)
        {
            var location = mStorageSchema.GetStorageLocation(thumbnailName);

            var downloadFileContentResult = await mStorageApi.DownloadFileAsync(location.FullPathStartingWithSlashPrefix).ConfigureAwait(false);

            // A failed download yields a null thumbnail rather than an exception, so callers must
            // handle null.
            if (downloadFileContentResult.IsSuccessful == false)
            {
                return null;
            }

            return BitmapSourceFactory.FromBytes(downloadFileContentResult.FileContent);
        }

        public async Task<bool> StoreAsync(IO.FileName thumbnailName, byte[] data)
        {
            var location = mStorageSchema.GetStorageLocation(thumbnailName);

            await mStorageApi.UploadFileAsync(location.FullPathStartingWithSlashPrefix, data, CancellationToken.None).ConfigureAwait(false);

            return true;
        }
    }
}
