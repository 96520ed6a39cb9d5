namespace Connecter.Components.ModelsVisualizer
{
    /// <summary> Graphical quality of output images </summary>
    internal enum PbrRenderingQuality
    {
        /// <summary>
        /// Ordered lowest to highest quality.
        /// </summary>
        Low,
        Mid,
        High,
        VeryHigh
    }
}
