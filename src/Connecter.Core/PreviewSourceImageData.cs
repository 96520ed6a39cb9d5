/*
 * Holds raw image bytes with their file format, both fixed at construction; PreviewSource wraps
 * its byte-array arguments in it.
 */
namespace Connecter
{
    public class PreviewSourceImageData
    {
        public byte[] Data { get; private set; }
        public Connecter.IO.FileExtension Format { get; private set; }

        public PreviewSourceImageData(byte[] data, Connecter.IO.FileExtension format)
        {
            Data = data;
            this.Format = format;
        }
    }
}
