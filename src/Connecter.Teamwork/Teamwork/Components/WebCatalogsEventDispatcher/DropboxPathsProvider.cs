using System;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Folder structure format:
    /// /WebCatalogs/{WebCatalogGuid}/Previews/{AssetGuid}/((CustomPreviews/{PreviewGuid})|(NativePreview))/(thumbnail|fullsize|metadata.json)
    /// </summary>
    internal static class DropboxPathsProvider
    {
        /// <summary>
        /// Declared but never referenced in this class; the catalogue root is the prefix of every
        /// path built below.
        /// </summary>
        private const string WebCatalogRootFolderPathFormat = "/WebCatalogs/{0}";
        /// <summary>
        /// Placeholder 0 is the web catalogue GUID and 1 the asset GUID; Guid formats with the
        /// default "D" form, e.g.
        /// /WebCatalogs/1b4e28ba-2fa1-11d2-883f-0016d3cca427/Previews/6fa459ea-ee8a-3ca4-894e-db77e160355e.
        /// </summary>
        private const string PreviewsRootPathFormat = "/WebCatalogs/{0}/Previews/{1}";

        /// <summary>
        /// Returns the same folder as GetAssetPreviewImagesRootPath, so deleting this folder
        /// removes the custom and native previews of the asset together.
        /// </summary>
        public static string GetAssetFolderPath(Guid webCatalogGuid, Guid assetGuid)
        {
            return GetAssetPreviewImagesRootPath(webCatalogGuid, assetGuid);
        }

        /// <summary>
        /// Generates <see cref="PreviewDropboxPaths"/> for an asset with the given
        /// <paramref name="webCatalogGuid"/> and <paramref name="assetGuid"/>, and a preview
        /// with the given <paramref name="previewDetails"/>.
        /// </summary>
        public static PreviewDropboxPaths GetDropboxPathsForPreview(
            Guid webCatalogGuid,
            Guid assetGuid,
            ItemPreviewDetails previewDetails)
        {
            // The order matters: the asset root is built first and the preview folder is appended
            // to it, so every file path ends up under one asset folder.
            var assetPreviewImagesRootPath = GetAssetPreviewImagesRootPath(webCatalogGuid, assetGuid);
            var previewFolderPath = GetImageRootPath(assetPreviewImagesRootPath, previewDetails);

            return CreateDropboxPaths(previewFolderPath);
        }

        /// <summary>
        /// Gets the root path for all preview images belonging to the given asset in the given 
        /// web catalog.
        /// </summary>
        private static string GetAssetPreviewImagesRootPath(Guid webCatalogGuid, Guid assetGuid)
        {
            return string.Format(PreviewsRootPathFormat, webCatalogGuid, assetGuid);
        }

        /// <summary>
        /// Gets the root path for the preview image with the given 
        /// <paramref name="previewDetails"/>.
        ///
        /// </summary>
        /// <param name="imagesRootPath">The root path for preview images of
        /// a given asset. <see cref="GetAssetPreviewImagesRootPath"/>
        /// </param>
        private static string GetImageRootPath(
            string imagesRootPath,
            ItemPreviewDetails previewDetails)
        {
            // Custom previews get their own folder per preview GUID so several can coexist; there
            // is only one native preview, so its folder name is fixed.
            if (previewDetails.Type == ItemPreviewType.Custom)
            {
                return string.Format("{0}/CustomPreviews/{1}", imagesRootPath, previewDetails.Guid);
            }
            else if (previewDetails.Type == ItemPreviewType.Native)
            {
                return $"{imagesRootPath}/NativePreview";
            }
            else
            {
                // Any other preview type has no folder in the layout, so it is rejected instead of
                // producing a path that collides with another preview.
                throw new NotSupportedException("Preview type is not supported");
            }
        }

        /// <summary>
        /// Creates <see cref="PreviewDropboxPaths"/> given a previews root path.
        /// </summary>
        /// <param name="previewsRootFolderPath">The root path for all files belonging to a preview,
        /// <see cref="DropboxPathsProvider.GetImageRootPath"/></param>
        private static PreviewDropboxPaths CreateDropboxPaths(string previewsRootFolderPath)
        {
            // The argument order must match the constructor: folder, thumbnail, fullsize,
            // metadata. All four are plain strings, so a swap would not fail to compile.
            return new PreviewDropboxPaths(
                previewsRootFolderPath,
                string.Format("{0}/thumbnail", previewsRootFolderPath),
                string.Format("{0}/fullsize", previewsRootFolderPath),
                string.Format("{0}/metadata.json", previewsRootFolderPath)
            );
        }
    }
    
    /// <summary>
    /// Value holder for the four Dropbox paths of one preview; the fields are readonly and fixed at
    /// construction.
    /// </summary>
    internal class PreviewDropboxPaths
    {
        public readonly string PreviewFolderPath;

        public readonly string ThumbnailPath;

        public readonly string FullSizePath;

        public readonly string MetadataFilePath;

        public PreviewDropboxPaths(string previewFolderPath, string thumbnailPath, string fullSizePath, string metadataFilePath)
        {
            PreviewFolderPath = previewFolderPath;
            ThumbnailPath = thumbnailPath;
            FullSizePath = fullSizePath;
            MetadataFilePath = metadataFilePath;
        }
    }
}
