/*
 * Updates installed plugins in two phases. First it uninstalls every listed installation through
 * UninstallPluginFromApplicationAction. Then, for each installation whose removal succeeded, it
 * opens the plugin archive, validates it, writes a rebuilt package to a temp zip and reinstalls
 * the plugin. The reinstall goes through InstallPluginToApplicationAction when every directory in
 * the path of the plugin root's parent folder is writable, and through PluginInstallerTool
 * otherwise, after which the installation info is read back and stored in the provider. The first
 * unsuccessful reinstall ends the run with that result, and any exception becomes a logged failed
 * result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO.Compression;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.IO;

namespace Connecter.Components.Integration.InstallerActions
{

    /// <summary>
    /// Updates every installation listed in the params. All of them are removed first, and only
    /// then is each removed installation reinstalled.
    /// </summary>
    internal class UpdateInstalledPluginsAction
    {

        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IPluginInstallationsProvider mInstallationsProvider;
        /// <summary>
        /// Supplies the installations, whose order the removal results follow, and the extraction
        /// options passed to each direct install.
        /// </summary>
        private readonly UpdateInstalledPluginsActionParams mParams;


        public UpdateInstalledPluginsAction(IFileSystem fileSystem, ISettingsManager settingsManager, IPluginInstallationsProvider installationsProvider, UpdateInstalledPluginsActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mSettingsManager = settingsManager;
            this.mInstallationsProvider = installationsProvider;
            this.mParams = prms;
        }


        /// <summary>
        /// Runs the whole update on a thread-pool task. The reinstall phase starts only if the
        /// removal reports success, and it gets the removal's per-installation results as an array
        /// so they can be indexed by position.
        /// </summary>
        public Task<PluginInstallerResult> ExecuteAsync()
        {
            return Task.Run(async () =>
            {
                PluginInstallerResult result = null;

                try
                {
                    result = await RemoveInstallationsAsync().ConfigureAwait(false);

                    if (result.IsSuccessful)
                    {
                        result = await UpdateInstallationsAsync(result.PluginInstallResults.ToArray()).ConfigureAwait(false);
                    }


                }
                catch (Exception e)
                {
                    // Exceptions from removal, validation, packaging or reinstalling all land
                    // here, so the returned task carries a failed result instead of faulting.
                    result = PluginInstallerResult.Failed(e);
                }

                // Failures are logged once here, whether they came back as a result or were caught
                // above.
                if (result.HasFailed)
                {
                    Log.Error(result.Exception, "Error while updating plugin");
                }

                return result;
            });
        }


        private async Task<PluginInstallerResult> UpdateInstallationsAsync(PluginInstallResult[] removeResults)
        {
            // The removal gives one result per installation, in their order. An installation whose
            // removal failed is not reinstalled over, and its failed result is kept.
            var results = removeResults.Where(r => r.HasFailed).ToList();
            PluginInstallerResult stopResult = null;

            // The indexed Where pairs each installation with the removal result at the same
            // position. For example, with three installations where the second removal failed,
            // only the first and third are reinstalled, and results starts with the second one's
            // failure.
            foreach (var pluginUpdateData in mParams.Installations.Where((installation, index) => removeResults[index].IsSuccessful))
            {
                // Validation, packaging and the reinstall all run inside this callback, which
                // receives the opened archive.
                await pluginUpdateData.PluginData.PluginArchiveData.ReadAsArchiveAsync(async pluginArchive =>
                {
                    PerformValidation(pluginArchive);

                    var result = await UpdateAsync(pluginArchive, pluginUpdateData).ConfigureAwait(false);

                    if (!result.IsSuccessful)
                    {
                        // A return inside the lambda cannot leave the enclosing method, so the
                        // unsuccessful result is captured and checked once the callback completes.
                        stopResult = result;
                        return;
                    }

                    results.AddRange(result.PluginInstallResults);
                }).ConfigureAwait(false);

                if (stopResult != null)
                {
                    // Installations not yet reached stay removed, and the results gathered so far
                    // are dropped in favour of this result.
                    return stopResult;
                }
            }

            // Reaching this point means every removed plugin was processed without throwing.
            return PluginInstallerResult.Successful(results);
        }


        /// <summary>
        /// An invalid archive throws, which skips this and every later reinstall and surfaces
        /// through the catch in ExecuteAsync as a failed result.
        /// </summary>
        private void PerformValidation(ZipArchive pluginArchive)
        {
            var isValid = PluginArchiveValidator.Validate(pluginArchive);
            if (!isValid)
            {
                // there are errors
                throw new InvalidOperationException("Invalid package");
            }
        }


        /// <summary>
        /// The package is built before the permission check, so it exists on both paths. Write
        /// permission is checked on the parent of the plugin root folder, which is the folder the
        /// plugin is reinstalled into.
        /// </summary>
        private async Task<PluginInstallerResult> UpdateAsync(ZipArchive pluginArchive, PluginUpdateData pluginUpdateData)
        {
            PluginInstallerResult ret = null;

            var packageFilePath = BuildPackage(pluginArchive, pluginUpdateData.PluginData);

            var pluginsParentFolderPath = pluginUpdateData.InstallationInfo.PluginRootFolderFullPath.Parent;

            var hasWritePermission = mFileSystem.HasWritePermissionOnAllDirectoriesInPath(pluginsParentFolderPath);

            if (hasWritePermission)
            {
                ret = await InstallPluginAsync(pluginUpdateData.PluginData, pluginsParentFolderPath).ConfigureAwait(false);
            }
            else
            {
                ret = await UpdateWithExternalToolAsync(packageFilePath, pluginsParentFolderPath, pluginUpdateData.InstallationInfo.PluginRootFolderFullPath).ConfigureAwait(false);
            }

            return ret;
        }


        private FilePath BuildPackage(ZipArchive pluginArchive, PluginData pluginData)
        {
            var packageBuilder = new PluginPackageBuilder(mFileSystem);

            // The package goes to a random temp file with a zip extension obtained from the
            // settings manager, and it is not deleted here.
            var ret = mSettingsManager.GetRandomTempFile(FileExtensions.ZIP);

            packageBuilder.Build(ret, pluginArchive, pluginData.ConfigFileData);

            return ret;
        }

        private async Task<PluginInstallerResult> UpdateWithExternalToolAsync(FilePath packageFilePath, DirectoryPath appPluginsFolderPath, DirectoryPath pluginRootFolderPath)
        {
            PluginInstallerResult ret = null;

            // Only Canceled is checked, and every other tool result takes the branch that rereads
            // the installation.
            var result = PluginInstallerTool.Update(packageFilePath, new[] { appPluginsFolderPath });

            if (result == PluginInstallerToolResult.Canceled)
            {
                ret = PluginInstallerResult.Canceled();
            }
            else
            {
                // retrieve the reinstalled plugin installation info
                var installationInfo = await ReadInstallationInfoLAsync(pluginRootFolderPath).ConfigureAwait(false);

                // update the installation
                this.mInstallationsProvider.AddOrUpdateInstallation(installationInfo);

                // The successful result lists every installation in the params, each built from
                // the InstallationInfo it held in the params.
                ret = PluginInstallerResult.Successful(this.mParams.Installations.Select(i => PluginInstallResult.Successful(i.InstallationInfo)));
            }

            return ret;
        }


        private async Task<PluginInstallerResult> InstallPluginAsync(PluginData pluginData, DirectoryPath appPluginsFolderPath)
        {
            // The direct install gets the original plugin data, the parent folder and the
            // extraction options from these params.
            var action = new InstallPluginToApplicationAction(mFileSystem, mSettingsManager, mInstallationsProvider, new InstallPluginToApplicationActionParams(pluginData, appPluginsFolderPath, this.mParams.ExtractionOptions));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }


        private async Task<PluginInstallerResult> RemoveInstallationsAsync()
        {
            // All listed installations are removed in one action before any reinstall starts.
            var action = new UninstallPluginFromApplicationAction(mFileSystem, mInstallationsProvider, new UninstallPluginFromApplicationActionParams(this.mParams.Installations.Select(i => i.InstallationInfo).ToArray()));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }




        /// <summary>
        /// Reads the installation info from the plugin root folder after the external tool has
        /// reinstalled it.
        /// </summary>
        private async Task<PluginInstallationInfo> ReadInstallationInfoLAsync(DirectoryPath pluginFolderPath)
        {
            var reader = new PluginDirectoryReader(this.mFileSystem);
            return await reader.ReadInstallationInfoAsync(pluginFolderPath).ConfigureAwait(false);
        }


    }


}
