/*
 * Carries a loaded HDR image's size plus its pixels in one of two forms. The byte-array
 * constructor fills Pixels and leaves PixelData null, and the other does the reverse, so readers
 * must check which is set.
 */
namespace Connecter.Components.ModelsVisualizer
{
	internal class HDRData
	{
		public int Width { get; private set; }

		public int Height { get; private set; }

		public byte[] Pixels { get; private set; }

		public BitmapPixelData PixelData { get; private set; }

		public HDRData(int width, int height, byte[] pixels)
		{
			Width = width;
			Height = height;
			Pixels = pixels;
		}

		public HDRData(int width, int height, BitmapPixelData pixelData)
		{
			Width = width;
			Height = height;
			PixelData = pixelData;
		}
	}
}
