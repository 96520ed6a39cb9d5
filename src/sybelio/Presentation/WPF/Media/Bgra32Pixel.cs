namespace sybelio.Media
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// One pixel of a Bgra32 bitmap, laid out byte for byte as in the bitmap's buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Bgra32Pixel
    {
        public byte Blue;
        public byte Green;
        public byte Red;
        public byte Alpha;
    }
}
