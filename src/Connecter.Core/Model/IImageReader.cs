using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using sybelio;

namespace Connecter.Model
{
    /// <summary>
    /// Readers declare a priority, presumably so one can be chosen when several accept the same
    /// extension. Previews are generated for SupportedImageExtensions, while AllSupportedExtensions
    /// may be wider.
    /// </summary>
    public interface IImageReader
    {
        IEnumerable<FileExtension> AllSupportedExtensions { get; }

        IEnumerable<FileExtension> SupportedImageExtensions { get; }

        /// <summary>
        /// Raised with the extensions whose preview generation has changed.
        /// </summary>
        event SingleValueArgsEventHandler<IEnumerable<FileExtension>> PreviewsGenerationChanged;

        ImageReaderPriority Priority { get; }

        bool CanRead(FileExtension ext);

        Task<ThumbnailData> ReadThumbnailAsync(FilePath filePath, ThumbnailGenerationOptions options,
            System.Threading.CancellationToken cancellation);

        Task<BitmapSource> ReadFullSizeImageAsync(FilePath filePath, System.Threading.CancellationToken cancellation);
    }

    /// <summary>
    /// Order of declaration runs from lowest to highest priority.
    /// </summary>
    public enum ImageReaderPriority
    {
        Low,
        Normal,
        High
    }

    public interface IImageFileInfo
    {
        int Width { get; }

        int Height { get; }

        // Horizontal (X dimension) resolution in pixels per unit.
        float HorizontalResolution { get; }

        // Vertical (Y dimension) resolution in pixels per unit.
        float VerticalResolution { get; }

        // Gets the number of bits per pixel of the image.
        int BitsPerPixel { get; }

        // Collection of keywords of the image.
        IEnumerable<string> Keywords { get; }
    }
}
