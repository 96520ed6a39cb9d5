/*
 * Stores and reads catalog item preview images in Dropbox, under a per-item folder whose subfolder
 * depends on whether the preview is a custom image or the item's native preview. Both public
 * methods derive the same set of paths from the item and preview, so the metadata written by
 * UploadAsync is what GetMetadataAsync later downloads. UploadAsync writes the thumbnail bytes,
 * then the JSON-serialized metadata, then shares the thumbnail and returns that shared link as
 * both links of the result. Every Dropbox call passes the OAuth2 access token from the storage
 * settings built in the constructor.
 */
using Connecter.Model.BusinessObjects;
using Dropbox.Api.Files;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Teamwork.Components.VersionControlSystem.Dropbox;
using System;
using static Connecter.Serializers;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{

    internal class DropboxImageFilesUploader : IImageFilesUploader
    {
        #region Constant & Static Fields

        private const string PreviewsRootPath = "/WebCatalogs/Previews/";

        #endregion


        #region Instance Fields

        /// <summary>
        /// Built once per uploader from the workspace and settings factory; the token itself is
        /// read from it on each Dropbox call through AccessToken.
        /// </summary>
        private readonly DropboxStorageProviderSettings mStorageProviderSettings = null;

        #endregion


        #region Properties

        private string AccessToken
        {
            get { return mStorageProviderSettings.OAuth2AccessToken; }
        }

        #endregion

        public DropboxImageFilesUploader(
            IHostedTeamworkWorkspace hostedTeamworkWorkspace,
            IHostedTeamworkSharedSettingsProviderFactory settingsProviderFactory)
        {
            this.mStorageProviderSettings = new DropboxStorageProviderSettings(hostedTeamworkWorkspace, settingsProviderFactory);
        }

        #region Public Methods

        public async Task<ImageMetadata> GetMetadataAsync(
            IBaseItem item,
            IItemPreview preview)
        {
            var dropboxPaths = GetDropboxPaths(item, preview);

            // The null-conditional turns a null download result into null bytes rather than an
            // exception.
            byte[] metadataFileBytes = 
                (await DropboxFileService
                    .DownloadFileAsync(AccessToken, dropboxPaths.MetadataFilePath)
                    .ConfigureAwait(false))?.FileContent;

            // With no bytes the caller gets null instead of a deserialized ImageMetadata.
            return metadataFileBytes == null ? null : JSON.DeserializeFromBytes<ImageMetadata>(metadataFileBytes);
        }

        public async Task<ImageFileContentLinks> UploadAsync(
            IBaseItem item,
            IItemPreview preview,
            BitmapSource thumbnail,
            BitmapSource fullSizeImage,
            ImageMetadata imageMetadata)
        {
            var dropboxPaths = GetDropboxPaths(item, preview);

            // Upload thumbnail bytes
            FileMetadata thumbnailFile = await DropboxFileService
                .UploadFileAsync(AccessToken, dropboxPaths.ThumbnailPath, thumbnail.GetImageData(), System.Threading.CancellationToken.None).ConfigureAwait(false);

            // Awaited only after the thumbnail upload finishes, so the two uploads run one after
            // the other.
            FileMetadata metadataFile = await DropboxFileService
                .UploadFileAsync(AccessToken, dropboxPaths.MetadataFilePath, JSON.SerializeToBytes(imageMetadata), System.Threading.CancellationToken.None).ConfigureAwait(false);

            // Sharing runs only after both uploads finish, so the thumbnail file already exists
            // when its link is requested.
            return await GenerateDropboxLinksAsync(dropboxPaths).ConfigureAwait(false);
        }

        private PreviewDropboxPaths GetDropboxPaths(IBaseItem item, IItemPreview preview)
        {
            // For an item whose Guid is g, the native preview folder is
            // "/WebCatalogs/Previews/g/NativePreview" and a custom preview with Guid c gets
            // "/WebCatalogs/Previews/g/CustomPreviews/c".
            string previewFolderPath = $"{PreviewsRootPath}{item.Guid}";

            if (preview is ICustomImagePreview)
            {
                previewFolderPath += $"/CustomPreviews/{((ICustomImagePreview)preview).Guid}";
            }
            else
            {
                previewFolderPath += $"/NativePreview";
            }

            return PreviewDropboxPaths.FromPreviewPath(previewFolderPath);
        }

        private async Task<ImageFileContentLinks> GenerateDropboxLinksAsync(PreviewDropboxPaths dropboxPaths)
        {
            // The shared link returned by Dropbox for the thumbnail becomes both the thumbnail and
            // the full-size link of the result.
            var thumbnailSymolicLink = await DropboxFileService.ShareFileAsync(AccessToken, dropboxPaths.ThumbnailPath).ConfigureAwait(false);

            string thumbnailContentLink = thumbnailSymolicLink;

            return new ImageFileContentLinks(thumbnailContentLink, thumbnailContentLink);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Holds the folder and file paths for one preview, derived together from a single folder
        /// path.
        /// </summary>
        private class PreviewDropboxPaths
        {
            #region Public Instance Fields

            public readonly string PreviewFolderPath = null;
            public readonly string ThumbnailPath = null;
            public readonly string FullSizePath = null;
            public readonly string MetadataFilePath = null;

            #endregion

            #region Construction

            /// <summary>
            /// File names are fixed under the folder: ".../NativePreview" yields
            /// ".../NativePreview/thumbnail", ".../NativePreview/fullsize" and
            /// ".../NativePreview/metadata.json".
            /// </summary>
            public static PreviewDropboxPaths FromPreviewPath(string previewFolderPath)
            {
                return new PreviewDropboxPaths(previewFolderPath,
                    thumbnailPath: $"{previewFolderPath}/thumbnail",
                    fullSizePath: $"{previewFolderPath}/fullsize",
                    metadataFilePath: $"{previewFolderPath}/metadata.json");
            }

            public PreviewDropboxPaths(
                string previewFolderPath,
                string thumbnailPath, 
                string fullSizePath,
                string metadataFilePath)
            {
                this.PreviewFolderPath = previewFolderPath;
                this.ThumbnailPath = thumbnailPath;
                this.FullSizePath = fullSizePath;
                this.MetadataFilePath = metadataFilePath;
            }

            #endregion
        }

        #endregion
    }
}
