/*
 * Installs a plugin from its archive data into one or more application plugin folders and records
 * the resulting installations. ExecuteAsync runs on the thread pool and opens the plugin archive
 * data as a ZipArchive. It hands the archive to a callback that validates it, rebuilds it with the
 * config file data into a temporary zip package, extracts that package into the target folders,
 * reads installation info from the extracted plugin root folders and registers that info with the
 * installations provider. Any exception on this path becomes a failed result that is logged and
 * returned, not thrown to the caller.
 */
using Connecter.IO;
using sybelio.Diagnostics;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Collections.Generic;
using sybelio.IO;

namespace Connecter.Components.Integration.InstallerActions
{
    internal class InstallPluginToApplicationAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IPluginInstallationsProvider mInstallationsProvider;
        private readonly InstallPluginToApplicationActionParams mParams;

        public InstallPluginToApplicationAction(IFileSystem fileSystem, ISettingsManager settingsManager, IPluginInstallationsProvider installationsProvider, InstallPluginToApplicationActionParams prms)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mInstallationsProvider = installationsProvider;
            mParams = prms;
        }

        #region Public methods

        /// <summary>
        /// Callers learn the outcome only through the returned result (Failed, Canceled or
        /// Successful), because exceptions are caught inside the task.
        /// </summary>
        public Task<PluginInstallerResult> ExecuteAsync()
        {
            return Task.Run(async () =>
            {
                // The callback sets this because the archive read returns no value of its own; the
                // catch block replaces it on any exception.
                PluginInstallerResult result = null;

                try
                {
                    // Validation and installation run inside this callback so that both use the
                    // archive while ReadAsArchiveAsync holds it open.
                    Func<ZipArchive, Task> installPluginAsyncFunc = async pluginArchive =>
                    {
                        PerformValidation(pluginArchive);
                        result = await InstallPluginAsync(pluginArchive).ConfigureAwait(false);
                    };

                    await mParams.PluginData.PluginArchiveData.ReadAsArchiveAsync(installPluginAsyncFunc).ConfigureAwait(false);
                }
                catch (Exception exc)
                {
                    result = PluginInstallerResult.Failed(exc);
                }

                if (result.HasFailed)
                {
                    Log.Error(result.Exception, "Installing plugins failed");
                }
                return result;
            });
        }

        #endregion


        #region  Private methods

        private void PerformValidation(ZipArchive pluginArchive)
        {
            if (!PluginArchiveValidator.Validate(pluginArchive))
            {
                // The catch in ExecuteAsync turns this exception into a failed result, so an
                // invalid package never reaches the build or extraction steps.
                throw new InvalidOperationException("Invalid package");
            }
        }

        private async Task<PluginInstallerResult> InstallPluginAsync(ZipArchive pluginArchive)
        {
            // Each install builds a fresh package at a random temp path, so separate runs do not
            // overwrite each other's package file.
            FilePath packageFilePath = BuildPackage(pluginArchive);

            PluginExtractionResult extractionResult = ExtractPackage(packageFilePath);

            // A canceled extraction returns before any installation info is read or registered,
            // which leaves the provider unchanged.
            if (extractionResult.IsCanceled)
            {
                return PluginInstallerResult.Canceled();
            }

            IEnumerable<PluginInstallationInfo> installations = await ReadInstallationInfoListAsync(
                    extractionResult.PluginRootFolderPaths)
                .ConfigureAwait(false);

            // Registration happens before the result is built, and every installation that was
            // read is reported as successful.
            mInstallationsProvider.AddOrUpdateInstallations(installations);

            PluginInstallResult[] pluginResults = installations.Select(i =>
                PluginInstallResult.Successful(i))
                .ToArray();

            return PluginInstallerResult.Successful(pluginResults);
        }

        private FilePath BuildPackage(ZipArchive pluginArchive)
        {
            PluginPackageBuilder builder = new PluginPackageBuilder(mFileSystem);

            // The settings manager supplies the temp path with a zip extension, and Build writes
            // the package to that file.
            FilePath packageFilePath = mSettingsManager.GetRandomTempFile(FileExtensions.ZIP);
            builder.Build(packageFilePath, pluginArchive, mParams.PluginData.ConfigFileData);

            return packageFilePath;
        }

        private PluginExtractionResult ExtractPackage(FilePath packageFilePath)
        {
            PluginExtractor extractor = new PluginExtractor(mFileSystem, mParams.ExtractionOptions);
            // The package is extracted into every folder in AppPluginsFolderPaths, and the
            // extraction options come from the action parameters.
            return extractor.Extract(packageFilePath, mParams.AppPluginsFolderPaths);
        }

        private async Task<IEnumerable<PluginInstallationInfo>> ReadInstallationInfoListAsync(IEnumerable<DirectoryPath> pluginDirectories)
        {
            PluginDirectoryReader reader = new PluginDirectoryReader(mFileSystem);
            return await reader.ReadInstallationInfoListAsync(pluginDirectories).ConfigureAwait(false);
        }

        #endregion
    }
}
