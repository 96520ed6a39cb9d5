/*
 * Conversion flags: None at 0, or LimitPixelDepthTo32Bpp at 1.
 */
namespace Connecter.Model
{
    public enum ImageConversionOptions
    {
        None = 0,

        LimitPixelDepthTo32Bpp = 1
    }
}
