using Connecter.IO;
using Sybelio.FileFormats.Substance;


namespace Connecter.Components.ModelsVisualizer
{
    class ExportMpasFromSbsarSettings
    {
        public ExportPixelFormat PixelFormat { get; set; }
        public SbsOutputSize Size { get; set; }
        public BitmapSourceSaveFormat Format { get; set; }
        public DirectoryPath DirectoryPath { get; set; }
        public ParameterSet Parameters { get; set; }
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
