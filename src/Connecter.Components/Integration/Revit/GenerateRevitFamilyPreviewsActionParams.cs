/*
 * Carries the inputs for the family previews action: the source file, the folder that receives the
 * finished previews, the service mode, the relative pixel size and a cancellation token. The
 * action copies all of these into its own fields when it is constructed.
 */
namespace Connecter.Components.Integration.Revit
{
    using Connecter.IO;
    using System.Threading;

    internal class GenerateRevitFamilyPreviewsActionParams
    {
        public FilePath FilePath { get; private set; }

        public DirectoryPath PreviewsDirectoryPath { get; private set; }

        public ServiceMode ServiceMode { get; private set; }

        public int RelativePixelSize { get; set; }

        public CancellationToken Cancellation { get; private set; }

        /// <summary>
        /// The destDirectoryPath argument is stored as PreviewsDirectoryPath. Values are stored
        /// unchanged, with no validation.
        /// </summary>
        public GenerateRevitFamilyPreviewsActionParams(
            FilePath filePath,
            DirectoryPath destDirectoryPath,
            ServiceMode serviceMode,
            int relativePixelSize,
            CancellationToken cancellation)
        {
            this.FilePath = filePath;
            this.ServiceMode = serviceMode;
            this.PreviewsDirectoryPath = destDirectoryPath;
            this.RelativePixelSize = relativePixelSize;
            this.Cancellation = cancellation;
        }
    }
}
