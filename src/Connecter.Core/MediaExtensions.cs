/*
 * Extension helpers on WPF PixelFormat that report alpha presence, row stride and per-pixel and
 * per-channel byte sizes.
 */
using System.Windows.Media;

namespace Connecter
{
	public static class MediaExtensions
	{
		public static bool HasAlpha(this PixelFormat format) => format == PixelFormats.Bgra32
																|| format == PixelFormats.Pbgra32
																|| format == PixelFormats.Prgba64
																|| format == PixelFormats.Rgba64
																|| format == PixelFormats.Rgba128Float
																|| format == PixelFormats.Prgba128Float;

		public static int GetStride(this PixelFormat format, int width)
		{
			// Rounds the row's bit count up to whole bytes: width 5 at 1 bit per pixel gives (5 +
			// 7) / 8 = 1, and width 3 at 24 bits gives 9.
			return (width * format.BitsPerPixel + 7) / 8;
		}

		public static int BytesPerPixel(this PixelFormat format)
		{
			// Integer division, so formats under 8 bits per pixel give 0.
			return format.BitsPerPixel / 8;
		}

		public static int ChannelsCount(this PixelFormat format) => format.Masks.Count;

		public static int BytesPerChannel(this PixelFormat format)
		{
			return format.BytesPerPixel() / format.Masks.Count;
		}

		public static int AlphaChannelIndex(this PixelFormat format)
		{
			if (format.HasAlpha())
				return 3;
			return -1;
		}
	}
}
