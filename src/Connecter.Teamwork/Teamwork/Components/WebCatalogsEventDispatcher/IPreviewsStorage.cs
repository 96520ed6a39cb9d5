/*
 * Contract for storing a web catalog's asset preview images, each addressed by catalog GUID, asset
 * GUID and ItemPreviewDetails. Paths come from GetPathsForPreview and feed
 * GenerateContentLinksAsync and one GetMetadataAsync overload; the other overload takes the raw
 * identifiers instead.
 */
using Connecter.Model.BusinessObjects;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    interface IPreviewsStorage
    {
        PreviewPaths GetPathsForPreview(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails);

        Task<ImageFileContentLinks> GenerateContentLinksAsync(PreviewPaths previewPaths);

        Task<ImageMetadata> GetMetadataAsync(PreviewPaths previewPaths);

        Task<ImageMetadata> GetMetadataAsync(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails);

        Task UploadMetadataAsync(
            Guid webCatalogGuid,
            Guid assetGuid,
            ItemPreviewDetails previewDetails,
            ImageMetadata imageMetadata,
            CancellationToken cancellation);

        /// <summary>
        /// Takes a thumbnail and a full-size bitmap together with their metadata, and returns the
        /// content links for the uploaded images.
        /// </summary>
        Task<ImageFileContentLinks> UploadAsync(
            Guid webCatalogGuid,
            Guid assetGuid,
            ItemPreviewDetails previewDetails,
            BitmapSource thumbnail,
            BitmapSource fullSizeImage,
            ImageMetadata imageMetadata,
            CancellationToken cancellation);

        Task DeleteAllAssetPreviewsAsync(Guid webCatalogGuid, Guid assetGuid);

        Task DeletePreviewAsync(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails);
    }
}
