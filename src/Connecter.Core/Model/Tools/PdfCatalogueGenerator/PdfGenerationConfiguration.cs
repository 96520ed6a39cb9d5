using Connecter.IO;

namespace Connecter.Model.Tools.PdfCatalogueGenerator
{
    // Pdf generation configuration
    public class PdfGenerationConfiguration
    {
        // Pdf file path
        public FilePath PdfFilePath { get; private set; }

        // Catalogue name
        public string CatalogueName { get; set; }

        /// <summary>Indicatest whether to show file names.</summary>
        public bool ShowFileNames { get; set; }

        /// <summary>Indicates wheter to replace file names with number.</summary>
        public bool ReplaceFileNamesWithNumbers { get; set; }

        /// <summary>Indicates whether to export all images in their full size.</summary>
        public bool ExportFullSizeImages { get; set; }

        /// <summary>Creates instance of <see cref="PdfGenerationConfiguration"/> class.</summary>
        /// <param name="pdfFilePath">Pdf file path.</param>
        public PdfGenerationConfiguration(FilePath pdfFilePath)
        {
            // Only the path is required. The other options keep their defaults, false or null,
            // until they are set.
            PdfFilePath = pdfFilePath;
        }
    }
}
