/*
 * Preview size and background color, with the shorter constructors chaining to the two-argument
 * one for their defaults.
 */
namespace Connecter.Components.Integration.Revit
{
    public class PreviewsSettings
    {
        /// <summary>
        /// The default is 256 pixels on a "#FFFFFF" background.
        /// </summary>
        public PreviewsSettings()
            : this(256, "#FFFFFF")
        {
        }

        /// <summary>
        /// For example, new PreviewsSettings(128) yields PixelSize 128 with BackgroundColor
        /// "#FFFFFF".
        /// </summary>
        public PreviewsSettings(int pixelSize)
            : this(pixelSize, "#FFFFFF")
        {
        }

        public PreviewsSettings(int pixelSize, string backgroundColor)
        {
            this.PixelSize = pixelSize;
            this.BackgroundColor = backgroundColor;
        }

        public int PixelSize { get; set; }

        public string BackgroundColor { get; set; }
    }
}
