/*
 * Adds string and file helpers on top of any compression service: strings round-trip as UTF-8
 * bytes carried in Base64 text, and files are opened through the given file system and streamed
 * through the service's stream overloads.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Compression
{
    public static class ICompressionServiceExtensions
    {
        public static async Task<string> CompressToBase64StringAsync(this ICompressionService service, string str)
        {
            var compressed = await service.CompressAsync(
                                            Encoding.UTF8.GetBytes(str))
                                            .ConfigureAwait(false);

            // Base64 uses 4 characters per 3 bytes, padded, so 10 compressed bytes become 16
            // characters.
            return Convert.ToBase64String(compressed);
        }

        public static async Task<string> DecompressBase64StringAsync(this ICompressionService service, string str)
        {
            // Throws FormatException for text that is not valid Base64, before the service is
            // called.
            var compressed = Convert.FromBase64String(str);

            var decompressed = await service.DecompressAsync(compressed).ConfigureAwait(false);

            return Encoding.UTF8.GetString(decompressed);
        }

        public static async Task CompressToFileAsync(this ICompressionService service, IFileSystem fileSystem, Stream inputStream, FilePath outputFilePath)
        {
            // Only the output stream is disposed here; the input stream stays open and belongs to
            // the caller.
            using (var outputStream = fileSystem.OpenFileStreamForWriting(outputFilePath))
            {
                await service.CompressAsync(inputStream, outputStream).ConfigureAwait(false);
            }
        }

        public static async Task<byte[]> DecompressFileAsync(this ICompressionService service, IFileSystem fileSystem, FilePath filePath)
        {
            using (var outputStream = new MemoryStream())
            {
                using (var inputStream = fileSystem.OpenFileStreamForReading(filePath))
                {
                    await service.DecompressAsync(inputStream, outputStream).ConfigureAwait(false);
                }

                return outputStream.ToArray();
            }
        }
    }
}
