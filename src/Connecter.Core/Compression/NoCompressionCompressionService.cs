/*
 * Passes data through unchanged while reporting the no-compression type, so callers can keep the
 * same service interface without compressing.
 */
using System.IO;
using System.Threading.Tasks;

namespace Connecter.Compression
{
    public class NoCompressionCompressionService : ICompressionService
    {
        public CompressionType CompressionType =>
            CompressionTypes.NoCompression;

        /// <summary>
        /// Hands back the same array instance, not a copy.
        /// </summary>
        public Task<byte[]> CompressAsync(byte[] bytes) =>
            Task.FromResult(bytes);

        public async Task CompressAsync(Stream inputStream, Stream outputStream)
        {
            // Copies from the input's current position to its end; neither stream is rewound or
            // closed.
            await inputStream.CopyToAsync(outputStream).ConfigureAwait(false);
        }

        public Task<byte[]> DecompressAsync(byte[] bytes) =>
            Task.FromResult(bytes);

        public Task<byte[]> DecompressAsync(Stream compressedStream) =>
            compressedStream.GetDataAsync(false);

        public async Task DecompressAsync(Stream compressedInputStream, Stream outputStream)
        {
            await compressedInputStream.CopyToAsync(outputStream).ConfigureAwait(false);
        }
    }
}
