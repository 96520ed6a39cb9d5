/*
 * Implements every compression service member with a body that does no work and returns null, both
 * for the type and for each task.
 */
using System.IO;
using System.Threading.Tasks;

namespace Connecter.Compression
{
    public class ICompressionServiceContracts : ICompressionService
    {
        public CompressionType CompressionType => null;

        public Task<byte[]> CompressAsync(byte[] bytes)
        {
            // default of a task type is null, not a completed task, so awaiting this result raises
            // NullReferenceException.
            return default(Task<byte[]>);
        }

        public Task CompressAsync(Stream inputStream, Stream outputStream)
        {
            return default(Task);
        }

        public Task<byte[]> DecompressAsync(byte[] bytes)
        {
            return default(Task<byte[]>);
        }

        public Task<byte[]> DecompressAsync(Stream compressedStream)
        {
            return default(Task<byte[]>);
        }

        public Task DecompressAsync(Stream compressedInputStream, Stream outputStream)
        {
            return default(Task);
        }
    }
}
