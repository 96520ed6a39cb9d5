/*
 * Saves and loads thumbnail images in remote storage. The storage schema maps each file name to a
 * remote path, and the API uploads or downloads the bytes at that path. Loading turns the
 * downloaded bytes into a bitmap, or gives null when the download result is not successful.
 * Storing wraps the given bytes in a memory stream for the upload.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Teamwork.Components.VersionControlSystem.OneDrive;
using Connecter.IO;

namespace Connecter.Teamwork.MetadataHervester
{
    #region Types

    internal class OneDriveStorage : IPreviewsStorage
    {
        #region Constructors

        public OneDriveStorage(OneDriveApi storageApi, StorageSchema storageSchema)
        {
            mStorageApi = storageApi;
            mStorageSchema = storageSchema;
        }

        #endregion

        #region Methods

        public async Task<BitmapSource> GetThumbnailAsync(FileName thumbnailName)
        {
            WebResourcePath path = mStorageSchema.GetStorageLocation(thumbnailName);
            var downloadContent = await mStorageApi.DownloadFileAsync(path).ConfigureAwait(false);

            // An unsuccessful download gives null instead of a bitmap, so callers must check for
            // null before using the result.
            if (downloadContent.IsSuccessful)
            {
                return BitmapSourceFactory.FromBytes(downloadContent.FileContent);
            }
            else
            {
                return null;
            }
        }

        public async Task<bool> StoreAsync(FileName thumbnailName, byte[] data)
        {
            WebResourcePath path = mStorageSchema.GetStorageLocation(thumbnailName);

            // The using block disposes the memory stream only after the awaited upload has
            // finished with it.
            using (var stream = data.ToMemoryStream())
            {
                await mStorageApi.UploadFileAsync(stream, path).ConfigureAwait(false);
            }

            // True is returned whenever UploadFileAsync completes without throwing, because the
            // upload call returns nothing that is checked here.
            return true;
        }

        #endregion

        #region Variables

        private readonly OneDriveApi mStorageApi;
        private readonly StorageSchema mStorageSchema;

        #endregion
    }

    #endregion

}
