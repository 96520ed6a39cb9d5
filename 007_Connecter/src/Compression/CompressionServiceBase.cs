using System.Threading.Tasks;
using sybelio;

namespace Connecter.Compression
{
    /// <summary>
    /// Base for services whose compression type is fixed once at construction.
    /// </summary>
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
    }
}
