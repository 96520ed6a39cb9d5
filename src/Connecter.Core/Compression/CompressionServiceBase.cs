/*
 * The base class for compression services. Subclasses implement the stream-to-stream CompressAsync
 * and DecompressAsync. The base adds byte-array and stream-to-byte-array overloads that buffer
 * through MemoryStreams and return the collected output. The CompressionType is fixed at
 * construction.
 */
using System.Threading.Tasks;
using sybelio;

namespace Connecter.Compression
{
    public abstract class CompressionServiceBase : ICompressionService
    {
        public abstract Task CompressAsync(System.IO.Stream inputStream, System.IO.Stream outputStream);
        public abstract Task DecompressAsync(System.IO.Stream compressedInputStream, System.IO.Stream outputStream);

        public CompressionType CompressionType
        {
            get;
            private set;
        }

        public CompressionServiceBase(CompressionType compressionType)
        {
            CompressionType = compressionType;
        }

        public async Task<byte[]> CompressAsync(byte[] bytes)
        {
            using (var input = new System.IO.MemoryStream(bytes))
            using (var output = new System.IO.MemoryStream())
            {
                await CompressAsync(input, output).ConfigureAwait(false);
                // ToArray runs after the awaited call returns, so output a subclass writes when it
                // disposes its own stream (GZip's footer, for instance) is already included.
                return output.ToArray();
            }
        }

        public async Task<byte[]> DecompressAsync(byte[] bytes)
        {
            using (var input = new System.IO.MemoryStream(bytes))
            {
                // The MemoryStream wrapper is disposed here, but the stream overload it calls only
                // reads from the stream it is given.
                return await DecompressAsync(input).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The caller's stream is read from its current position and is not disposed by this
        /// method.
        /// </summary>
        public async Task<byte[]> DecompressAsync(System.IO.Stream compressedStream)
        {
            using (var output = new System.IO.MemoryStream())
            {
                await DecompressAsync(compressedStream, output).ConfigureAwait(false);
                return output.ToArray();
            }
        }
    }
}
