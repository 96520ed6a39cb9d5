using Connecter.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Params that GenerateLibraryManifestAction requires
    /// </summary>
    internal class GenerateLibraryManifestActionParams
    {
        /// <summary>
        /// Dest directory path
        /// </summary>
        public DirectoryPath DestDirectoryPath { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public GenerateLibraryManifestActionParams(DirectoryPath destDirectoryPath)
        {
            // This one directory is both scanned for top-level *.json studio manifests and used as
            // the destination for studio_library.json.
            DestDirectoryPath = destDirectoryPath;
        }
    }
}
