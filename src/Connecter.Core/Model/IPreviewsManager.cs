using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.Model
{
    /// <summary>
    /// Encapsulates all the logic to handle <see cref="IImagePreview"/> previews, including generating them in the background.
    /// The previews are cached in the memory cache <see cref="Connecter.Model.IWebProductPreviewsCache"/>.
    /// 
    /// Generating previews may be performance intensive, therefore the background queues are an important part
    /// for generating all the previews so that there aren't unnecessary generation of previews.
    /// </summary>
    public interface IPreviewsManager
    {
        /// <summary>
        /// Gets preview image at <see cref="ImagePreviewSize.Thumbnail"/> size.
        /// 
        /// If preview does not exist it will generate the preview.
        /// If preview generation is queued and not yet generated then in case of <see cref="ThumbnailGenerationOptions.OutputLowerQualityPreviewIfNotAvailable"/>
        /// flag it will output a lower quality preview and queue the generation with a higher priority.
        /// </summary>
        Task<ImageResult> GetPreviewThumbnailAsync(IImagePreview preview, System.Threading.CancellationToken cancellation);

        /// <summary>
        /// The resolution strategy decides what is returned when the file cannot supply a full-size
        /// image at the requested size.
        /// </summary>
        Task<GetPreviewImageResult> GetPreviewFullSizeAsync(IImagePreview preview, UnsupportedFullSizeResolutionStrategy resolutionStrategy, ImageGenerationOptions imageGenerationOptions, System.Threading.CancellationToken cancellation);
    }
}
