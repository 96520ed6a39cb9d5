/*
 * Stores and fetches preview images in an Amazon S3 bucket through AmazonS3Api, keyed by a path
 * that StorageSchema builds from the image's file name. Reads download the bytes and decode them
 * into a BitmapSource, giving null when the download reports failure. Writes wrap the bytes in a
 * memory stream and upload it.
 */
namespace Connecter.Teamwork.MetadataHervester
{
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using Components.VersionControlSystem.AmazonS3;

    internal class AmazonS3Storage : IPreviewsStorage
    {
        private readonly StorageSchema mStorageSchema;
        private readonly AmazonS3Api mStorageApi;

        public AmazonS3Storage(AmazonS3Api storageApi, StorageSchema StorageSchema)
        {
            mStorageApi = storageApi;
            mStorageSchema = StorageSchema;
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

            // True is returned whenever the upload call finishes without throwing; the upload's
            // own outcome is not inspected.
            return true;
        }
    }
}
