/*
 * Contract for asynchronous stream-to-stream compression and decompression, tagged with the
 * CompressionType it implements.
 */
using System.IO;
using System.Threading.Tasks;

namespace Connecter.Compression
{
	public interface ICompressionService
    {
        CompressionType CompressionType { get; }

        Task CompressAsync(Stream inputStream, Stream outputStream);

        Task DecompressAsync(Stream compressedInputStream, Stream outputStream);
    }
}
