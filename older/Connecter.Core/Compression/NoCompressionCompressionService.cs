/*
 * A pass-through ICompressionService whose compress and decompress both copy the input stream to
 * the output unchanged, reporting CompressionTypes.NoCompression as its type.
 */
using System.Threading.Tasks;
using System.IO;

namespace Connecter.Compression
{
    public class NoCompressionCompressionService : ICompressionService
    {
        public CompressionType CompressionType
        {
            get
            { return CompressionTypes.NoCompression; }
        }

        public async Task CompressAsync(Stream inputStream, Stream outputStream)
        {
            // Copies from the input's current position to its end; neither stream is rewound or
            // disposed here.
            await inputStream.CopyToAsync(outputStream).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task DecompressAsync(Stream compressedInputStream, Stream outputStream)
        {
            await compressedInputStream.CopyToAsync(outputStream).ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
