using Sybelio.FileFormats.Core;

namespace Sybelio.FileFormats.Dwg
{
    /// <summary>
    /// The thumbnail reader of DWG drawings, which reads the preview the drawing embeds.
    /// </summary>
    public interface IDwgThumbnailReader : IThumbnailReader
    {
    }
}
