/*
 * Holds an image's width, height and pixel bytes, set once in the constructor and read-only to
 * other code.
 */
namespace Connecter.Model.ModelsVisualizer
{
    public class HDRData
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public byte[] Pixels { get; private set; }

        public HDRData(int width, int height, byte[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }
    }
}
