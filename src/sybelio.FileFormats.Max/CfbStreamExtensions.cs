using System.IO;
using OpenMcdf;

namespace Sybelio.FileFormats.Max
{
    /// <summary>
    /// Whole-stream reads and writes on OpenMcdf 3 streams, the form this reader's compound file
    /// code uses.
    /// </summary>
    internal static class CfbStreamExtensions
    {
        public static byte[] GetData(this CfbStream stream)
        {
            var data = new byte[stream.Length];
            stream.Position = 0;
            var read = 0;
            while (read < data.Length)
            {
                var count = stream.Read(data, read, data.Length - read);
                if (count == 0)
                    throw new EndOfStreamException();
                read += count;
            }
            return data;
        }

        /// <summary>
        /// Replaces the stream's whole content.
        /// </summary>
        public static void SetData(this CfbStream stream, byte[] data)
        {
            stream.SetLength(0);
            stream.Position = 0;
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }
    }
}
