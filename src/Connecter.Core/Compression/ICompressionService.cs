using System;
using System.Threading.Tasks;

namespace Connecter.Compression
{
    /// <summary>
    /// CompressionType identifies the algorithm, so data compressed by one implementation is
    /// decompressed by a matching one.
    /// </summary>
    public interface ICompressionService
    {
        CompressionType CompressionType { get; }

        Task<Byte[]> CompressAsync(Byte[] bytes);

        /// <summary>
        /// Stream overload that writes into the caller's output stream rather than returning a
        /// buffer.
        /// </summary>
        Task CompressAsync(System.IO.Stream inputStream, System.IO.Stream outputStream);

        Task<Byte[]> DecompressAsync(Byte[] bytes);

        Task<Byte[]> DecompressAsync(System.IO.Stream compressedStream);

        Task DecompressAsync(System.IO.Stream compressedInputStream, System.IO.Stream outputStream);
    }
}
