using OpenMcdf;

namespace Sybelio.FileFormats.Revit
{
    /// <summary>
    /// Whole-stream read on OpenMcdf 3 streams, the form this reader's OLE code uses.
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
                    throw new System.IO.EndOfStreamException();
                read += count;
            }
            return data;
        }
    }
}
