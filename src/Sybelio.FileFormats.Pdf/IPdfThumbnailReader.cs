using Sybelio.FileFormats.Core;

namespace Sybelio.FileFormats.Pdf
{
    /// <summary>
    /// The thumbnail reader of PDF documents.
    /// </summary>
    public interface IPdfThumbnailReader : IThumbnailReader
    {
    }
}
