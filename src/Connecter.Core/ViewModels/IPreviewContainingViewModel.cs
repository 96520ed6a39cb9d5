/*
 * Preview images for a view model: thumbnail and full-size bitmaps that may be null, each with its
 * own load status, plus the preview's proportions, width and height.
 */
using System.Windows.Media.Imaging;
using sybelio.Media;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IPreviewContainingViewModel
    {
        [CanBeNull] BitmapSource PreviewThumbnail { get; }
        [CanBeNull] BitmapSource PreviewFullSize { get; }
        ImageStatus PreviewThumbnailStatus { get; }
        ImageStatus PreviewFullSizeStatus { get; }
        ImageProportions PreviewProportions { get; }
        double PreviewWidth { get; }
        double PreviewHeight { get; }
    }
}
