/*
 * Extends the asset-reading contract with Try-style reads of a scene file's thumbnail and version,
 * plus reads of its assigned renderer and file info, each offered from a path or from a stream.
 */
namespace Sybelio.FileFormats.Max
{
    using System.IO;
    using System.Windows.Media.Imaging;

    public interface IMaxFileReader : IAssetsReader
    {
        bool ReadThumbnail(string filePath, out BitmapSource thumbnail);
        bool ReadThumbnail(Stream stream, out BitmapSource thumbnail);
        bool ReadFileVersion(string filePath, out MaxFileVersion version);
        bool ReadFileVersion(Stream filePath, out MaxFileVersion version);
        ReadRendererResult ReadAssignedRenderer(string filePath);
        ReadRendererResult ReadAssignedRenderer(Stream stream);

        MaxFileInfo ReadMaxFileInfo(string filePath);
        MaxFileInfo ReadMaxFileInfo(Stream stream);
    }
}
