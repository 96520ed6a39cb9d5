using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sybelio.FileFormats.Max
{
    /// <summary>
    /// A reader for the asset references kept inside files of the supported extensions.
    /// </summary>
    public interface IAssetsReader
    {
        IEnumerable<string> SupportedExtensions { get; }

        bool SupportsExtension(string extension);

        /// <summary>
        /// Reads the assets from the specified filepath.
        /// </summary>
        /// <param name="fileFullPath">The file full path.</param>
        /// <returns>a enumeration of the available assets</returns>
        IEnumerable<AssetMetaData> ReadAssets(string fileFullPath);
        /// <summary>
        /// The stream overload reads the same data as the path overload, for sources that are not
        /// on disk.
        /// </summary>
        IEnumerable<AssetMetaData> ReadAssets(Stream stream);

        /// <summary>
        /// Updates the existing assets from file
        /// This also removes assets which doesn't any path anymore
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="assets"></param>
        void UpdateAssetsInFile(string fileFullPath, IEnumerable<AssetMetaData> assets);

        /// <summary>
        /// Deletes the given assets from file.
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="assetsToDelete"></param>
        void DeleteAssetsFromFile(string fileFullPath, IEnumerable<AssetMetaData> assetsToDelete);
    }
}
