// Stand-in for the FreeImage .NET wrapper's FIBITMAP handle and its enums FREE_IMAGE_TYPE and
// FREE_IMAGE_TMO, written from the callers in 009 (FreeImageThumbnailReader, FreeImageReaderHelper,
// ConfigureFreeImageAction). A handle here carries the decoded Magick.NET image and its pixel type.
using ImageMagick;

namespace FreeImageAPI
{
    /// <summary>
    /// Pixel type of a loaded bitmap: FIT_BITMAP is a standard 1 to 32 bpp image, the others hold
    /// 16 bits or floats a channel and need tone mapping before they can be shown.
    /// </summary>
    public enum FREE_IMAGE_TYPE
    {
        FIT_UNKNOWN,
        FIT_BITMAP,
        FIT_UINT16,
        FIT_RGB16,
        FIT_RGBA16,
        FIT_RGBF,
        FIT_RGBAF,
    }

    /// <summary>
    /// Tone mapping operators (high-range image to a standard 24 bpp one).
    /// </summary>
    public enum FREE_IMAGE_TMO
    {
        FITMO_DRAGO03,
        FITMO_REINHARD05,
        FITMO_FATTAL02,
    }

    /// <summary>
    /// Handle of a loaded bitmap. Zero (IsNull) stands for "no bitmap", as returned by a failed
    /// load or conversion; a handle is freed with FreeImage.UnloadEx.
    /// </summary>
    public struct FIBITMAP
    {
        public static readonly FIBITMAP Zero = default(FIBITMAP);

        internal FIBITMAP(MagickImage image, FREE_IMAGE_TYPE type)
        {
            Image = image;
            Type = type;
        }

        internal MagickImage Image { get; }

        internal FREE_IMAGE_TYPE Type { get; }

        public bool IsNull
        {
            get { return Image == null; }
        }
    }
}
