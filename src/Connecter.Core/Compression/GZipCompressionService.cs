/*
 * GZip implementation of the base class's stream methods, compressing with GZipStream at
 * CompressionLevel.Optimal and decompressing with CompressionMode.Decompress.
 */
using System.Threading.Tasks;

namespace Connecter.Compression
{
    public class GZipCompressionService : CompressionServiceBase
    {
        public GZipCompressionService()
            : base(CompressionTypes.GZip)
        { }

        public override async Task CompressAsync(System.IO.Stream inputStream, System.IO.Stream outputStream)
        {
            // leaveOpen keeps the caller's output stream usable. Disposing the compressor at the
            // end of the using block writes the remaining compressed data and the gzip footer.
            using (var compressor = new System.IO.Compression.GZipStream(outputStream, System.IO.Compression.CompressionLevel.Optimal, leaveOpen: true))
            { await inputStream.CopyToAsync(compressor).ConfigureAwait(continueOnCapturedContext: false); }
        }

        public override async Task DecompressAsync(System.IO.Stream compressedInputStream, System.IO.Stream outputStream)
        {
            // leaveOpen leaves the compressed input open for the caller to dispose.
            using (var decompressor = new System.IO.Compression.GZipStream(compressedInputStream, System.IO.Compression.CompressionMode.Decompress, leaveOpen: true))
            { await decompressor.CopyToAsync(outputStream).ConfigureAwait(continueOnCapturedContext: false); }
        }
    }
}
