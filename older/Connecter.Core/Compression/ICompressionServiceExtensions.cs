/*
 * Wraps the stream-to-stream compress and decompress calls of ICompressionService so callers can
 * work with byte arrays, Base64 strings or files instead. Most helpers open memory or file streams
 * around their input and pass them to the service's stream overloads. When the service call
 * finishes, they copy an in-memory output stream to an array. The string helpers build on the
 * byte-array helpers, encoding text as UTF-8 before compressing and decoding UTF-8 after
 * decompressing. Every await uses ConfigureAwait(false), so continuations need not resume on the
 * caller's synchronization context.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.IO.Compression;
using sybelio.IO;
using Connecter.IO;

namespace Connecter.Compression
{
    /// <summary>
    /// Extension class for <see cref="ICompressionService"/> especially for async method call of compression.
    /// </summary>
    public static class ICompressionServiceExtensions
    {
        #region Params

        #region CompressAsync

        /// <summary>
        /// The input MemoryStream is closed as soon as the service returns, while the output stream
        /// stays open until ToArray copies its contents out.
        /// </summary>
        public static async Task<byte[]> CompressAsync(this ICompressionService service, byte[] bytes)
        {
            using (var outputStream = new MemoryStream())
            {
                using (var inputStream = new MemoryStream(bytes))
                {
                    await service.CompressAsync(inputStream, outputStream).ConfigureAwait(continueOnCapturedContext: false);
                }

                return outputStream.ToArray();
            }
        }

        #endregion

        #region DecompressAsync

        public static async Task<byte[]> DecompressAsync(this ICompressionService service, byte[] bytes)
        {
            using (var inputStream = new MemoryStream(bytes))
            {
                return await service.DecompressAsync(inputStream).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// The caller keeps ownership of compressedStream, which is read but not disposed here;
        /// this lets the byte-array overload dispose the stream it created.
        /// </summary>
        public static async Task<byte[]> DecompressAsync(this ICompressionService service, Stream compressedStream)
        {
            using (var outputStream = new MemoryStream())
            {
                await service.DecompressAsync(compressedStream, outputStream).ConfigureAwait(continueOnCapturedContext: false);
                return outputStream.ToArray();
            }
        }

        #endregion

        #region String

        /// <summary>
        /// Base64 output takes four characters per three bytes, rounded up, so 10 compressed bytes
        /// become a 16-character string.
        /// </summary>
        public static async Task<string> CompressToBase64String(this ICompressionService service, string str)
        {
            var bytes = await service.CompressAsync(Encoding.UTF8.GetBytes(str)).ConfigureAwait(continueOnCapturedContext: false);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Throws FormatException before any decompression starts if str is not valid Base64.
        /// </summary>
        public static async Task<string> DecompressBase64String(this ICompressionService service, string str)
        {
            var bytes = Convert.FromBase64String(str);
            bytes = await service.DecompressAsync(bytes).ConfigureAwait(continueOnCapturedContext: false);
            return Encoding.UTF8.GetString(bytes);
        }

        #endregion

        #region FileSystem

        public static async Task CompressToFileAsync(this ICompressionService service, IFileSystem fileSystem, Stream inputStream, FilePath outputFilePath)
        {
            // FileMode.Create overwrites an existing file, and FileShare.None keeps other openers
            // out until compression has finished.
            using (var outputStream = fileSystem.OpenFileStream(outputFilePath.FullPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await service.CompressAsync(inputStream, outputStream).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public static async Task<byte[]> DecompressFileAsync(this ICompressionService service, IFileSystem fileSystem, FilePath filePath)
        {
            using (var outputStream = new MemoryStream())
            {
                // FileShare.Read lets other readers open the file at the same time but blocks
                // writers while it is decompressed.
                using (var compressedStream = fileSystem.OpenFileStream(filePath.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    await service.DecompressAsync(compressedStream, outputStream).ConfigureAwait(continueOnCapturedContext: false);
                }
                return outputStream.ToArray();
            }
        }

        #endregion

        #endregion
    }
}
