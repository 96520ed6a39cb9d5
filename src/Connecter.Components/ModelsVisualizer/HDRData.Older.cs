/*
 * Carries an image's width, height and raw pixel bytes, fixed at construction, for upload as an
 * Rgb16F texture.
 */
namespace Connecter.Components.ModelsVisualizer
{
    internal class HDRData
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
