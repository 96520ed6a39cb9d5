using System;
using System.IO.Compression;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.IO;

namespace Connecter.ViewModels.MaterialBuilder
{
    /// <summary>
    /// Reads one archive entry whole, written from its caller (a texture dropped from an archive
    /// onto a slot).
    /// </summary>
    internal static class FileSystemArchiveEntryExtensions
    {
        /// <summary>
        /// The entry's bytes; empty when the archive or the entry cannot be read.
        /// </summary>
        internal static async Task<byte[]> TryReadEntryDataAsync(this IFileSystem fileSystem, ArchiveEntryPath entryPath)
        {
            try
            {
                return await fileSystem.OpenZipArchiveForReadingAsync(entryPath.ArchiveFilePath, async archive =>
                {
                    var entry = archive.GetEntry(entryPath.FullName);
                    return entry == null ? new byte[0] : await entry.GetDataAsync().ConfigureAwait(false);
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while reading archive entry {0}", entryPath);
                return new byte[0];
            }
        }
    }
}
