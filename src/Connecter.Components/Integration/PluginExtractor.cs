/*
 * Installs a plugin zip into one or more application plugin folders and returns where each plugin
 * root landed. Extract extracts in-process when every target folder is writable and otherwise
 * hands the job to PluginInstallerTool. Either way, it reads the archive's root folder name to
 * build one root path per target folder. It then deletes the package file, including when
 * extraction throws.
 */
using Connecter.IO;
using sybelio.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace Connecter.Components.Integration
{
    internal class PluginExtractor
    {
        private readonly IFileSystem mFileSystem;
        private readonly PluginExtractionOptions mOptions;

        public PluginExtractor(IFileSystem fileSystem, PluginExtractionOptions options)
        {
            mFileSystem = fileSystem;
            mOptions = options;
        }

        public PluginExtractionResult Extract(FilePath packageFilePath,
            IEnumerable<DirectoryPath> appPluginsFolderPaths)
        {
            // Stays null if ExtractPackage throws; the exception then propagates after the delete
            // in finally.
            PluginExtractionResult result = null;

            try
            {
                result = ExtractPackage(packageFilePath, appPluginsFolderPaths);
            }
            finally
            {
                // Runs even on failure, and the returned task is not awaited. The root paths were
                // already read from the archive inside ExtractPackage.
                mFileSystem.DeleteFileAsync(packageFilePath, false);
            }

            return result;
        }

        private PluginExtractionResult ExtractPackage(FilePath packageFilePath,
            IEnumerable<DirectoryPath> appPluginsFolderPaths)
        {
            PluginExtractionResult result = null;

            if (FileSystemUtils.HasWritePermissionOnAllDirectoriesInPaths(mFileSystem, appPluginsFolderPaths))
            {
                result = ExtractToFolders(packageFilePath, appPluginsFolderPaths);
            }
            else
            {
                result = ExtractWithExternalTool(packageFilePath, appPluginsFolderPaths);
            }

            return result;
        }

        private PluginExtractionResult ExtractToFolders(FilePath packageFilePath,
            IEnumerable<DirectoryPath> appPluginsFolderPaths)
        {
            foreach (DirectoryPath appPluginsFolderPath in appPluginsFolderPaths)
            {
                // Existing files are overwritten only when the options equal
                // OverwriteExisingFiles.
                mFileSystem.ExtractZipToDirectory(packageFilePath, appPluginsFolderPath,
                    mOptions == PluginExtractionOptions.OverwriteExisingFiles);
            }

            return PluginExtractionResult.Successful(GetRootPluginFolderPaths(packageFilePath, appPluginsFolderPaths));
        }

        private PluginExtractionResult ExtractWithExternalTool(FilePath packageFilePath,
            IEnumerable<DirectoryPath> appPluginsFolderPaths)
        {
            PluginInstallerToolResult installerToolResult =
                PluginInstallerTool.Install(packageFilePath, appPluginsFolderPaths);

            // Only Canceled maps to a canceled result. RunTool throws on a non-zero exit code, so
            // any value that reaches this switch otherwise counts as success.
            switch (installerToolResult)
            {
                case PluginInstallerToolResult.Canceled:
                    return PluginExtractionResult.Canceled();
                default:
                    return
                        PluginExtractionResult.Successful(GetRootPluginFolderPaths(packageFilePath,
                            appPluginsFolderPaths));
            }
        }

        private IEnumerable<DirectoryPath> GetRootPluginFolderPaths(FilePath packageFilePath,
            IEnumerable<DirectoryPath> appPluginsFolderPaths)
        {
            // ToArray forces every path to be built inside the callback, while the archive is
            // still handed to it.
            return mFileSystem.OpenZipArchiveForReading(packageFilePath,
                pluginArchive => appPluginsFolderPaths.Select(p => GetRootPluginFolderPath(pluginArchive, p)).ToArray());
        }

        private DirectoryPath GetRootPluginFolderPath(ZipArchive pluginArchive, DirectoryPath appPluginsFolderPath)
        {
            // The root name comes from the same archive for every target folder. For example, root
            // MyPlugin with targets C:\A and C:\B gives C:\A\MyPlugin and C:\B\MyPlugin.
            DirectoryName pluginRootFolderName = PluginArchiveReader.GetRootFolderName(pluginArchive);
            return appPluginsFolderPath.GetChildDirectoryPath(pluginRootFolderName);
        }
    }
}
