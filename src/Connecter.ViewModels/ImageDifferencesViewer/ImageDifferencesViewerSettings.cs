using System.Windows.Media;

namespace Connecter.ViewModels.ImageDifferencesViewer
{
    /// <summary>
    /// Encapsulates the settings which will be used
    /// when <see cref="ImageDifferencesViewerViewModel"/> is initializing,
    /// defining settings such as threshold, differences color, opacity, etc.
    /// </summary>
    internal class ImageDifferencesViewerSettings
    {
        /// <summary>
        /// The default threshold used when creating differences images.
        /// , ie: diffences are determined when between the left
        /// and right actual image, it has a difference greater than this threshold.
        /// </summary>
        public const int DefaultThreshold = 10;

        /// <summary>
        /// The default opacity used for overlaying differences with
        /// the left and right images.
        /// </summary>
        public const double DefaultOpacity = 0.3;

        /// <summary>
        /// Gets or sets the color difference regions should be colored.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Gets or sets the overlay opacity between the translucent difference
        /// images and the left+right ones.
        /// </summary>
        public double Opacity { get; set; }

        /// <summary>
        /// How much a difference between the two images pixels should be detected.
        /// </summary>
        public byte Threshold { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating if differences images will be showed, overlayed with
        /// the left and right ones.
        /// </summary>
        public bool ShowDifferences { get; set; }

        /// <summary>
        /// Sets default values.
        /// </summary>
        public ImageDifferencesViewerSettings()
        {
            // Threshold is a byte, so DefaultThreshold (10) must stay within 0 to 255.
            Opacity = DefaultOpacity;
            Threshold = DefaultThreshold;
            // Opaque yellow by default: alpha 255, red 255, green 255, blue 0.
            Color = Color.FromArgb(255, 255, 255, 0);
        }
    }
}
