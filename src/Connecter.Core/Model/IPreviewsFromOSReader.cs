/*
 * Declares synchronous, cancellable reads of operating-system previews: a general preview result,
 * or a thumbnail for a given previewThumbBigSide value.
 */
using Connecter.IO;

namespace Connecter.Model
{
    public interface IPreviewsFromOSReader
    {
        GetPreviewFromOSResult GetPreviewFromOS(FilePath filePath, System.Threading.CancellationToken cancellation);

        ThumbnailData GetThumbnailFromOS(FilePath filePath, int previewThumbBigSide, System.Threading.CancellationToken cancellation);
    }
}
