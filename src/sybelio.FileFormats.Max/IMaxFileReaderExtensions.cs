/*
 * Runs the reader's synchronous methods on the thread pool with Task.Run. For the thumbnail and
 * version reads, the success flag and the out value are packed into a tuple because async methods
 * cannot return out parameters. The renderer read returns its result object directly.
 */
using System.Threading.Tasks;

namespace Sybelio.FileFormats.Max
{
    public static class IMaxFileReaderExtensions
    {
        public static Task<System.Tuple<bool, System.Windows.Media.Imaging.BitmapSource>> ReadThumbnailAsync(this IMaxFileReader maxFileReader, string filePath)
        {
            return Task.Run(() =>
            {
                System.Windows.Media.Imaging.BitmapSource preview = null;
                var success = maxFileReader.ReadThumbnail(filePath, out preview);
                return System.Tuple.Create(success, preview);
            });
        }

        public static Task<System.Tuple<bool, MaxFileVersion>> ReadFileVersionAsync(this IMaxFileReader maxFileReader, string filePath)
        {
            return Task.Run(() =>
            {
                MaxFileVersion version = null;
                var success = maxFileReader.ReadFileVersion(filePath, out version);
                return System.Tuple.Create(success, version);
            });
        }

        public static Task<ReadRendererResult> ReadAssignedRendererAsync(this IMaxFileReader maxFileReader, string filePath)
        {
            return Task.Run(() => maxFileReader.ReadAssignedRenderer(filePath));
        }
    }
}
