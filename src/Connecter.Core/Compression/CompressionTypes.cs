/*
 * Holds the shared compression type instances that services report and callers compare against.
 */
namespace Connecter.Compression
{
    public static class CompressionTypes
    {
        public static readonly CompressionType NoCompression = new CompressionType("NoCompression");
        public static readonly CompressionType GZip= new CompressionType("GZip");
    }
}
