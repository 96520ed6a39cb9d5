/*
 * Holds the options for an export: pixel format, output size, file format, target folder, and two
 * parameter sets. Each property except Parameters carries a DynamicAttributeDescriptor with a
 * label and an order value from 1 to 5.
 */
using Connecter.IO;
using Sybelio.FileFormats.Substance;


namespace Connecter.Components.ModelsVisualizer
{
    class ExportMpasFromSbsarSettings
    {
        [DynamicAttributeDescriptor("Pixel format", 1d)]
        public ExportPixelFormat PixelFormat { get; set; }
        [DynamicAttributeDescriptor("Size", 2d)]
        public SbsOutputSize Size { get; set; }
        [DynamicAttributeDescriptor("Format", 3d)]
        public BitmapSourceSaveFormat Format { get; set; }
        [DynamicAttributeDescriptor("Export folder", 4d)]
        public DirectoryPath DirectoryPath { get; set; }
        /// <summary>
        /// Unlike its neighbours, this set has no descriptor attribute, so it has no label or order
        /// value of its own.
        /// </summary>
        public ParameterSet Parameters { get; set; }
        [DynamicAttributeDescriptor("Channels", 5d)]
        public ParameterSet Channels { get; set; }

        /// <summary>
        /// Defaults are a 512x512 output, PNG files and 16-bit RGBA pixels. The parameter and
        /// channel sets start empty rather than null.
        /// </summary>
        public ExportMpasFromSbsarSettings(DirectoryPath directoryPath)
        {
            Size = SbsOutputSize.Size512;
            Format = BitmapSourceSaveFormat.Png;
            PixelFormat = ExportPixelFormat.RGBA16;
            DirectoryPath = directoryPath;
            Parameters = new ParameterSet();
            Channels = new ParameterSet();
        }
    }
}
