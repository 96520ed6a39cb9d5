/*
 * Holds optional gamma, brightness and contrast values for FreeImage post-processing. Its setters
 * are private, so each change goes through a With method that returns a new copy. For example,
 * ProcessingDisabled.WithGamma(2.2) gives Gamma 2.2 with the other two values null, and
 * IsProcessingEnabled becomes true.
 */
namespace Connecter.Model
{
    internal class ImageProcessingConfiguration
    {
        public static readonly ImageProcessingConfiguration ProcessingDisabled = new ImageProcessingConfiguration();

        /// <summary>
        /// The argument order is gamma, brightness, contrast, so brightness comes before contrast.
        /// </summary>
        public static ImageProcessingConfiguration ProcessingEnabled(double? gamma, double? brightness, double? contrast)
        {
            return new ImageProcessingConfiguration {Gamma = gamma, Brightness = brightness, Contrast = contrast};
        }

        private ImageProcessingConfiguration()
        {
            
        }

        public bool IsProcessingEnabled
        {
            // True as soon as any one value is set; when all three are null, the reader skips the
            // adjustments.
            get { return Gamma != null || Contrast != null || Brightness != null; }
        }

        public double? Gamma { get; private set; }

        public double? Brightness { get; private set; }

        public double? Contrast { get; private set; }

        public ImageProcessingConfiguration WithGamma(double? gamma)
        {
            return new ImageProcessingConfiguration {Gamma = gamma, Brightness = Brightness, Contrast = Contrast};
        }

        public ImageProcessingConfiguration WithContrast(double? contrast)
        {
            return new ImageProcessingConfiguration {Gamma = Gamma, Brightness = Brightness, Contrast = contrast};
        }

        public ImageProcessingConfiguration WithBrightness(double? brightness)
        {
            return new ImageProcessingConfiguration { Gamma = Gamma, Brightness = brightness, Contrast = Contrast };
        }
    }
}
