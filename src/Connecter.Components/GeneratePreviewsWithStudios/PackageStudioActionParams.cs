/*
 * Carries the inputs for one packaging run: the studio file, the destination directory, whether to
 * skip external assets, and the studio details. Values are set only in the constructor, since
 * every setter is private.
 */
using Connecter.IO;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class PackageStudioActionParams
    {
        public FilePath StudioFilePath { get; private set; }

        public DirectoryPath DestDirectoryPath { get; private set; }

        public PackagePreviewRenderingStudioDetails Details { get; private set; }

        public bool SkipExternalFiles { get; private set; }

        public PackageStudioActionParams(FilePath studioFilePath,
            DirectoryPath destDirectoryPath,
            bool skipExternalFiles,
            PackagePreviewRenderingStudioDetails details)
        {
            this.StudioFilePath = studioFilePath;
            this.DestDirectoryPath = destDirectoryPath;
            this.SkipExternalFiles = skipExternalFiles;
            this.Details = details;
        }

    }
}
