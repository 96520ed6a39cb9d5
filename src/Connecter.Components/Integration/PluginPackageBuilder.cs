/*
 * Builds a plugin package zip from a plugin archive. It extracts the archive into a fresh random
 * folder beside the package file and, if config data is given, drops a config file into the
 * plugin's root folder. It then zips that root folder into the package and deletes the scratch
 * folder.
 */
using Connecter.IO;
using sybelio.IO;
using System.IO.Compression;

namespace Connecter.Components.Integration
{
    internal class PluginPackageBuilder
    {
        private readonly IFileSystem mFileSystem;

        public PluginPackageBuilder(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        public void Build(FilePath packageFilePath, byte[] pluginArchiveData, ConfigFileData configFileData)
        {
            // Opens the bytes as a zip archive and runs the ZipArchive overload on it.
            pluginArchiveData.ReadAsArchive(pluginArchive => { Build(packageFilePath, pluginArchive, configFileData); });
        }

        public void Build(FilePath packageFilePath, ZipArchive pluginArchive, ConfigFileData configFileData)
        {
            // A new random subfolder keeps ExtractToDirectory from meeting files that already
            // exist there.
            DirectoryPath extractDirectoryPath = packageFilePath.DirectoryPath.GetRandomSubdirectoryPath();
            try
            {
                mFileSystem.CreateDirectoryIfNotExists(extractDirectoryPath);

                DirectoryName pluginRootFolderName = PluginArchiveReader.GetRootFolderName(pluginArchive);

                ExtractToFolder(pluginArchive, configFileData, extractDirectoryPath, pluginRootFolderName);
                CreatePackage(packageFilePath, extractDirectoryPath, pluginRootFolderName);
            }
            finally
            {
                // Removes the scratch folder whether or not the package was created.
                mFileSystem.DeleteDirectory(extractDirectoryPath.FullPath, false, false);
            }
        }

        private static void CreatePackage(FilePath packageFilePath, DirectoryPath tempFolder,
            DirectoryName pluginRootFolderName)
        {
            // Only the root folder is zipped, uncompressed, with includeBaseDirectory true, so
            // every entry keeps the root name as a prefix, e.g. MyPlugin/... ZipFile throws if the
            // package file already exists.
            ZipFile.CreateFromDirectory(tempFolder.GetChildDirectoryPath(pluginRootFolderName).FullPath,
                packageFilePath.FullPath, CompressionLevel.NoCompression, true);
        }

        private void ExtractToFolder(ZipArchive pluginArchive, ConfigFileData configFileData,
            DirectoryPath destFolderPath, DirectoryName pluginRootFolderName)
        {
            pluginArchive.ExtractToDirectory(destFolderPath.FullPath);

            if (configFileData != null)
            {
                DirectoryPath pluginRootPath = destFolderPath.GetChildDirectoryPath(pluginRootFolderName);
                FilePath configFilePath = configFileData.GetPathInDirectory(pluginRootPath);

                mFileSystem.CreateFile(configFilePath, configFileData.Content);
            }
        }
    }
}
