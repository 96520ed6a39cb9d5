/*
 * Keeps preview thumbnails in Google Drive. The storage schema turns a thumbnail file name into a
 * Drive location, which is then either downloaded and decoded into a bitmap or uploaded from a
 * byte array.
 */
namespace Connecter.Teamwork.MetadataHervester
{
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;

    using Connecter.Teamwork.Components.VersionControlSystem.Google.Drive;

    using ConnecterIO = Connecter.IO;

    internal class GoogleDriveStorage : IPreviewsStorage
    {
        private readonly GoogleDriveApi mStorageApi;

        private readonly StorageSchema mStorageSchema;

        public GoogleDriveStorage(GoogleDriveApi storageApi, StorageSchema storageSchema)
        {
            mStorageApi = storageApi;
            mStorageSchema = storageSchema;
        }

        public async Task<BitmapSource> GetThumbnailAsync(ConnecterIO.FileName thumbnailName)
        {
            // StoreAsync uses the same schema mapping, so a thumbnail stored under a name is read
            // back from the same location.
            var thumbnailLocation = mStorageSchema.GetStorageLocation(thumbnailName);
            var result = await mStorageApi.DownloadFileAsync(thumbnailLocation, ListDriveItemsOptions.None).ConfigureAwait(false);

            // An unsuccessful download result yields null, so callers must handle a missing
            // thumbnail.
            if (!result.IsSuccessful)
            {
                return null;
            }

            var thumbnailContent = result.FileContent;

            return BitmapSourceFactory.FromBytes(thumbnailContent);
        }

        public async Task<bool> StoreAsync(ConnecterIO.FileName thumbnailName, byte[] data)
        {
            var thumbnailLocation = mStorageSchema.GetStorageLocation(thumbnailName);

            using (var stream = data.ToMemoryStream())
            {
                // The stream is disposed only after the awaited upload finishes, and true is
                // returned once that call completes.
                await mStorageApi.UploadFileAsync(thumbnailLocation, stream, ListDriveItemsOptions.None).ConfigureAwait(false);
                return true;
            }
        }
    }
}
