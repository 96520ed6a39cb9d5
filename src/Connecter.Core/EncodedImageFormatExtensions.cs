/*
 * Maps image format enums to the file extension that matches their encoded output.
 */
namespace Connecter
{
    public static class BitmapSourceSaveFormatExtensions
    {
        public static IO.FileExtension GetAssociatedExtension(this BitmapSourceSaveFormat format)
        {
            // None maps to an empty extension, while any unlisted value maps to PNG, the same
            // default that ImageService.CreateEncoder uses, so the extension agrees with what is
            // written.
            switch (format)
            {
                case BitmapSourceSaveFormat.None:
                    return IO.FileExtension.Empty;
                case BitmapSourceSaveFormat.Bmp:
                    return IO.FileExtensions.BMP;
                case BitmapSourceSaveFormat.Gif:
                    return IO.FileExtensions.GIF;
                case BitmapSourceSaveFormat.Jpeg:
                    return IO.FileExtensions.JPG;
                case BitmapSourceSaveFormat.Png:
                    return IO.FileExtensions.PNG;
                case BitmapSourceSaveFormat.Tiff:
                    return IO.FileExtensions.TIFF;
                default:
                    return IO.FileExtensions.PNG;
            }
        }
    }

    public static class EncodedImageFormatExtensions
    {
        public static IO.FileExtension GetAssociatedExtension(this EncodedImageFormat format)
        {
            switch (format)
            {
                case EncodedImageFormat.Jpg:
                    // Jpg maps to the JPEG extension constant, not JPG; any value other than Jpg
                    // and Png gets an empty extension.
                    return IO.FileExtensions.JPEG;
                case EncodedImageFormat.Png:
                    return IO.FileExtensions.PNG;
                default:
                    return IO.FileExtension.Empty;
            }
        }
    }
}
