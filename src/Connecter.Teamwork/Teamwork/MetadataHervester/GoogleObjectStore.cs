/*
 * Keeps preview thumbnails in Google object storage. It works like the Drive store but finds each
 * thumbnail through the schema's file-path location and calls the object API with no listing
 * options.
 */
using System;
using System.Threading.Tasks;

namespace Connecter.Teamwork.MetadataHervester
{
    using System.Windows.Media.Imaging;

    using Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage;

    using ConnecterIO = Connecter.IO;

    internal class GoogleObjectStore : IPreviewsStorage
    {
        private readonly GoogleObjectStorageApi mStorageApi;

        private readonly StorageSchema mStorageSchema;

        public GoogleObjectStore(GoogleObjectStorageApi storageApi, StorageSchema storageSchema)
        {
            mStorageApi = storageApi;
            mStorageSchema = storageSchema;
        }

        public async Task<BitmapSource> GetThumbnailAsync(ConnecterIO.FileName thumbnailName)
        {
            // Reads and writes both use GetFilePathStorageLocation, so a stored name maps to the
            // same object path on download.
            var thumbnailLocation = mStorageSchema.GetFilePathStorageLocation(thumbnailName);
            var result = await mStorageApi.DownloadFileAsync(thumbnailLocation).ConfigureAwait(false);

            // An unsuccessful result returns null instead of a bitmap.
            if (!result.IsSuccessful)
            {
                return null;
            }

            var thumbnailContent = result.FileContent;

            return BitmapSourceFactory.FromBytes(thumbnailContent);
        }

        public async Task<bool> StoreAsync(ConnecterIO.FileName thumbnailName, byte[] data)
        {
            var thumbnailLocation = mStorageSchema.GetFilePathStorageLocation(thumbnailName);

            using (var stream = data.ToMemoryStream())
            {
                // The upload is awaited inside the using block so the memory stream stays open for
                // the whole upload, and true follows its completion.
                await mStorageApi.UploadFileAsync(thumbnailLocation, stream).ConfigureAwait(false);
                return true;
            }
        }
    }
}
