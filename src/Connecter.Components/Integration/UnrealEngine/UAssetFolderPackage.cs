/*
 * Works out, from a single package folder, where its metadata manifest file and its Previews
 * subfolder live. The private setters fix all three paths once, at construction.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
    using Connecter.IO;

    internal class UAssetFolderPackage
    {
        public DirectoryPath DirectoryPath { get; private set; }

        public DirectoryPath PreviewsDirectoryPath { get; private set; }

        public FilePath ManifestFilePath { get; private set; }

        public UAssetFolderPackage(DirectoryPath packageDirectoryPath)
        {
            DirectoryPath = packageDirectoryPath;
            // Both derived paths sit directly inside the given package folder.
            ManifestFilePath = packageDirectoryPath.GetFilePath("package_metadata.json");
            PreviewsDirectoryPath = packageDirectoryPath.GetChildDirectoryPath("Previews");
        }
    }
}
