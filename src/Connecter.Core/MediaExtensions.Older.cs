/*
 * Reports whether a WPF pixel format has an alpha channel by matching it against six formats,
 * premultiplied or straight. Every other format gives false.
 */
using System.Windows.Media;

namespace Connecter
{
    public static class MediaExtensions
    {
        public static bool HasAlpha(this PixelFormat format)
        {
            return format == PixelFormats.Bgra32 ||
                format == PixelFormats.Pbgra32 ||
                format == PixelFormats.Prgba64 ||
                format == PixelFormats.Rgba64 ||
                format == PixelFormats.Rgba128Float ||
                format == PixelFormats.Prgba128Float;
        }
    }
}
