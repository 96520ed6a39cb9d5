/*
 * Pairs image conversion options with transparency options in an immutable object. Changing either
 * side builds a new instance: WithTransparanceOptions keeps the conversion options, while the
 * static WithConvertionOptions starts from Default transparency. The three presets differ only in
 * transparency.
 */
namespace Connecter.Model
{
    public class ImageGenerationOptions
    {
        public ImageGenerationOptions(ImageConversionOptions imageConversionOptions, ImageTransparencyOptions transparencyOptions)
        {
            this.ImageConversionOptions = imageConversionOptions;
            this.TransparencyOptions = transparencyOptions;
        }

        public ImageGenerationOptions WithTransparanceOptions(ImageTransparencyOptions imageTransparencyOptions)
        {
            return new ImageGenerationOptions(this.ImageConversionOptions, imageTransparencyOptions);
        }

        public static ImageGenerationOptions WithConvertionOptions(ImageConversionOptions options)
        {
            return new ImageGenerationOptions(options, ImageTransparencyOptions.Default);
        }

        public ImageConversionOptions ImageConversionOptions { get; private set; }
        public ImageTransparencyOptions TransparencyOptions { get; private set; }

        public static readonly ImageGenerationOptions None = new ImageGenerationOptions(ImageConversionOptions.None, ImageTransparencyOptions.Default);
        public static readonly ImageGenerationOptions UseSolidColorBackground = new ImageGenerationOptions(ImageConversionOptions.None, ImageTransparencyOptions.UseSolidColorBackground);
        public static readonly ImageGenerationOptions UseTransparentBackgound = new ImageGenerationOptions(ImageConversionOptions.None, ImageTransparencyOptions.UseTransparentBackgound);
    }    public static class ImageGenerationOptionsExtensions
    {
        public static bool IsNullOrNone(this ImageGenerationOptions options)
        {
            // Checks only the conversion options, so UseSolidColorBackground and
            // UseTransparentBackgound, whose conversion is None, also return true although their
            // transparency is not Default.
            return options == null || options.ImageConversionOptions == ImageConversionOptions.None;
        }

        public static bool IsNotNullOrNone(this ImageGenerationOptions options)
        {
            // Works on a null receiver, because the extension call passes the null on to
            // IsNullOrNone, which tests for it first.
            return !options.IsNullOrNone();
        }
    }
}
