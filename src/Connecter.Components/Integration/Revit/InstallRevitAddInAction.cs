/*
 * Installs a Revit add-in from an in-memory package archive into a target add-ins directory.
 * ExecuteAsync first works out an installation status from the add-in file on disk and the
 * installations provider. When installation may proceed, it removes earlier files, extracts the
 * package into a random temp directory, rewrites the add-in file's Assembly element to the target
 * main DLL path, and copies everything across. Copied paths are collected in a list field. Only a
 * successful result records the installation with the manifest version and publishes
 * RevitPluginInstalled. The already-installed, files-in-use and invalid-package outcomes come back
 * as result values.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integration.Revit
{
    internal class InstallRevitAddInAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IRevitAddInInstallationsProvider mPluginInstallationsProvider;
        private readonly InstallRevitAddInActionParams mParams;
        /// <summary>
        /// Gets one entry per copied file and one per top-level folder after a successful copy; it
        /// is never cleared, so a second ExecuteAsync on the same instance appends further entries.
        /// </summary>
        private readonly System.Collections.Generic.List<PluginFileSystemItem> mInstalledItems =
            new System.Collections.Generic.List<PluginFileSystemItem>();

        public InstallRevitAddInAction(IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IRevitAddInInstallationsProvider pluginInstallationsProvider,
            InstallRevitAddInActionParams prms)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mPluginInstallationsProvider = pluginInstallationsProvider;
            mParams = prms;
        }

        /// <summary>
        /// Runs the whole pipeline on a thread-pool task, so the synchronous file-system work below
        /// does not run on the caller's thread.
        /// </summary>
        public Task<InstallRevitAddInResult> ExecuteAsync()
            =>
            Task.Run(async () =>
            {
                var result = await this.TryExtractToPluginDirectoryAsync()
                    .ConfigureAwait(false);
                if (result.IsSuccessful)
                {
                    // Recording uses the version from the manifest read out of the extracted
                    // package, so it happens only after a successful copy.
                    this.RecordInstallation(result.Manifest.Version);
                    MessageBus
                        .PublishEventAsync(new RevitPluginInstalled());
                }
                return result;
            });

        private async Task<InstallRevitAddInResult> TryExtractToPluginDirectoryAsync()
        {
            // Stays null when status is AlreadyInstalled and replacement is not requested, and
            // then no files are touched.
            var result = default(InstallRevitAddInResult);
            var status = await this.GetInstallationStatusAsync()
                .ConfigureAwait(false);
            var success = false;
            switch (status)
            {
                case InstallationStatus.NotInstalled:
                    success = true;
                    break;
                case InstallationStatus.AlreadyInstalled:
                    if (mParams.Options.ReplaceExistingInstallation())
                    {
                        success = true;
                    }
                    else
                    {
                        result = InstallRevitAddInResult.AddInAlreadyInstalled();
                    }
                    break;
                case InstallationStatus.PluginFilesAvailableWithoutBeingRecorded:
                    success = true;
                    break;
            }
            if (success)
            {
                // Earlier files are removed before extraction; if either delete fails, nothing is
                // extracted and the result is AddInFilesAreInUse.
                if (this.TryRemoveExistingInstallations())
                {
                    result = this.ExtractPlugin();
                }
                else
                {
                    result = InstallRevitAddInResult.AddInFilesAreInUse();
                }
            }
            return result;
        }

        private InstallRevitAddInResult ExtractPlugin()
        {
            InstallRevitAddInResult resultInternal = null;
            var tempDirectoryPath = mSettingsManager.GetRandomTempDataDirectory();
            // The using block releases the temp directory whether the steps inside succeed, fail
            // or throw, so every read from it must happen inside the block.
            using (mFileSystem.GetOrCreateDirectoryForTemporaryUse(tempDirectoryPath))
            {
                this.ExtractPluginToTempDirectory(tempDirectoryPath);
                var addInFilePathInTempDir = RevitAddInFileStructureProvider.GetAddInFilePath(tempDirectoryPath);
                // A package whose archive lacks the add-in file at the expected place is
                // PackageIsInvalid and nothing is copied.
                if (mFileSystem.FileExists(addInFilePathInTempDir))
                {
                    if (this.TryInstallAddIn(tempDirectoryPath, addInFilePathInTempDir))
                    {
                        // The manifest is read from the temp copy while it still exists, before
                        // the using block ends.
                        var manifest = this.GetManifest(tempDirectoryPath);
                        resultInternal = InstallRevitAddInResult.Successfull(manifest);
                    }
                    else
                    {
                        resultInternal = InstallRevitAddInResult.AddInFilesAreInUse();
                    }
                }
                else
                {
                    resultInternal = InstallRevitAddInResult.PackageIsInvalid();
                }
            }
            return resultInternal;
        }

        private bool TryRemoveExistingInstallations()
        {
            var revitAddInFilePath = RevitAddInFileStructureProvider.GetAddInFilePath(mParams.RevitAddInsDirectoryPath);
            var previousDllDirectoryPath = RevitAddInFileStructureProvider.GetDllsDirectoryPath(mParams.RevitAddInsDirectoryPath);
            // Deletion only runs when the DLL directory exists. A lone add-in file without it is
            // left in place and is later overwritten by the copy. The directory goes first, so if
            // its deletion fails the add-in file stays untouched.
            if (mFileSystem.DirectoryExists(previousDllDirectoryPath))
            {
                if (!mFileSystem.DeleteDirectory(previousDllDirectoryPath.FullPath, false, false))
                {
                    return false;
                }
                if (!mFileSystem.DeleteFile(revitAddInFilePath, false))
                {
                    return false;
                }
            }
            return true;
        }

        private async Task<InstallationStatus> GetInstallationStatusAsync()
        {
            // The table works like this. File present and recorded gives AlreadyInstalled. File
            // present but not recorded gives PluginFilesAvailableWithoutBeingRecorded. No file
            // gives NotInstalled, even when the provider has a record.
            var addInFileExists = mFileSystem.FileExists(RevitAddInFileStructureProvider.GetAddInFilePath(mParams.RevitAddInsDirectoryPath));
            var hasInstallationWith = await mPluginInstallationsProvider.HasInstallationWithAsync(mParams.RevitAddInsDirectoryPath)
                .ConfigureAwait(false);
            if (addInFileExists && hasInstallationWith)
            {
                return InstallationStatus.AlreadyInstalled;
            }
            if (addInFileExists)
            {
                return InstallationStatus.PluginFilesAvailableWithoutBeingRecorded;
            }
            return InstallationStatus.NotInstalled;
        }

        private bool TryInstallAddIn(DirectoryPath tempDirectoryPath, FilePath addInFilePathInTempDir)
        {
            // The path is rewritten in the temp copy before copying, so the installed add-in file
            // already points at the target DLL.
            this.ReplaceAssemblyPathInAddInFile(addInFilePathInTempDir);
            var success = this.CopyPluginFilesToAddInsFolder(tempDirectoryPath);
            if (success)
            {
                this.RecordInstalledFileSystemItems(tempDirectoryPath);
            }
            return success;
        }

        private void RecordInstalledFileSystemItems(DirectoryPath tempDirectoryPath)
        {
            // Each file keeps its path relative to the temp directory. For example, temp/Lib/a.dll
            // maps to addins/Lib/a.dll.
            foreach (var filePath in mFileSystem.EnumerateFilePaths(tempDirectoryPath, SearchOption.AllDirectories))
            {
                var subPath = filePath.GetSubPath(tempDirectoryPath);
                var resultingFilePath = mParams.RevitAddInsDirectoryPath.GetFilePath(subPath);
                mInstalledItems.Add(new PluginFileSystemItem(resultingFilePath.FullPath, FileSystemItemType.File, isRootFolder: false));
            }
            // Files are listed recursively, but only top-level folders are recorded. Each folder
            // is flagged as a root folder of the add-in.
            foreach (var directoryPath in mFileSystem.EnumerateDirectoryPaths(tempDirectoryPath, SearchOption.TopDirectoryOnly))
            {
                var childSubPath = tempDirectoryPath.GetChildSubPath(directoryPath);
                var resultingDirPath = mParams.RevitAddInsDirectoryPath.GetChildDirectoryPath(childSubPath);
                mInstalledItems.Add(new PluginFileSystemItem(resultingDirPath.FullPath, FileSystemItemType.Folder, isRootFolder: true));
            }
        }

        private void ExtractPluginToTempDirectory(DirectoryPath tempDirectoryPath)
        {
            mParams.PackageBytes.ReadAsArchive(archive => archive.ExtractToDirectory(tempDirectoryPath.FullPath));
        }

        private void ReplaceAssemblyPathInAddInFile(FilePath addInFilePathInTempDir)
        {
            var addInText = mFileSystem.ReadTextFromFile(addInFilePathInTempDir.FullPath);
            var mainDllFilePath = RevitAddInFileStructureProvider.GetMainDllFilePath(mParams.RevitAddInsDirectoryPath);
            // Without RegexOptions.Singleline, "." stops at a line break, so only elements opened
            // and closed on one line match. The greedy group spans from the first opening tag to
            // the last closing tag on that line. With no match, the text is written back
            // unchanged.
            addInText = Regex.Replace(addInText, @"<Assembly>(.+)</Assembly>", $"<Assembly>{mainDllFilePath.FullPath}</Assembly>");
            mFileSystem.WriteDataToFile(addInFilePathInTempDir, addInText);
        }

        private bool CopyPluginFilesToAddInsFolder(DirectoryPath tempDirectoryPath)
        {
            var success = false;
            try
            {
                // The copy overwrites existing files. Only IOException and its subclasses become a
                // false result; any other exception propagates out of ExecuteAsync.
                mFileSystem.CopyDirectory(tempDirectoryPath, mParams.RevitAddInsDirectoryPath, overwriteEnabled: true);
                success = true;
            }
            catch (IOException)
            {
                // IOException for any I/O error or DirectoryNotFoundException for a bad source path
                success = false;
            }
            return success;
        }

        private void RecordInstallation(VersionInfo version)
        {
            var installation = new RevitAddInInstallationInfo(version, mParams.RevitAddInsDirectoryPath);
            // Stores the version against the add-ins directory path. A later status check that
            // passes the same path to HasInstallationWithAsync can then count as AlreadyInstalled.
            mPluginInstallationsProvider.AddOrUpdateInstallation(installation);
        }

        private PluginManifest GetManifest(DirectoryPath tempDirectoryPath)
        {
            return PluginManifestSerializer.DeserializeFromFile(mFileSystem, RevitAddInFileStructureProvider.GetManifestFilePath(tempDirectoryPath));
        }

        internal enum InstallationStatus
        {
            /// <summary>
            /// PluginFilesAvailableWithoutBeingRecorded proceeds like NotInstalled, without
            /// checking the replace option.
            /// </summary>
            NotInstalled, AlreadyInstalled, PluginFilesAvailableWithoutBeingRecorded
        }
    }
}
