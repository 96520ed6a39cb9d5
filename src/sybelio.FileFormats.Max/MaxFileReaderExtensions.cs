namespace Sybelio.FileFormats.Max
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public static class MaxFileReaderExtensions
    {
        /// <summary>
        /// Updates the existing assets from file
        /// This also removes assets which doesn't any path anymore
        /// </summary>
        /// <param name="maxFileReader"></param>
        /// <param name="filePath"></param>
        /// <param name="destFilePath"></param>
        /// <param name="bitmapAssets"></param>
        public static Task<bool> SetReferencedMapPathsAsync(this MaxFileReader maxFileReader, string filePath, string destFilePath, IEnumerable<AssetMetaData> bitmapAssets)
        {
            // This runs the synchronous rewrite on a thread-pool thread. The asset enumeration is
            // read on that thread, so the caller must not change it until the task ends.
            return Task.Run(() => maxFileReader.SetReferencedMapPaths(filePath, destFilePath, bitmapAssets));
        }
    }
}
