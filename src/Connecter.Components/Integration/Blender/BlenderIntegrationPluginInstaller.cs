/*
 * Installs and updates the Blender integration plugin. On the update paths,
 * CreateOrUpdatePackageAction writes the package to BlenderIntegrationSettings.PackageFilePath,
 * using either the built-in resource bytes or a downloaded package whose ID matches PackageGuid.
 * When the package changes, its manifest version is stored in the settings provider, and Version
 * and Packages then report that version. InstallAsync asks the user for a folder, reads the stored
 * package file, builds a versioned zip there with PluginPackageBuilder, and offers to open the
 * file or copy its path. Install and update both hold mOperationsLock while they run.
 */
using Connecter.Extensibility.Integration;
using Connecter.Integration;
using Connecter.IO;
using Connecter.Services;
using Connecter.Threading;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.Blender
{
    /// <summary>
    /// Shared creation means one instance serves both exported contracts, so both contracts use the
    /// same mOperationsLock.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlenderPluginInstaller))]
    [Export(typeof(IIntegrationPluginInstaller))]
    internal class BlenderIntegrationPluginInstaller : IIntegrationPluginInstaller, IBlenderPluginInstaller
    {
        /// <summary>
        /// Identifies this plugin's package in Packages and selects the matching entry in
        /// UpdatePackagesAsync.
        /// </summary>
        private static readonly Guid PackageGuid = Guid.Parse("d054553a-d247-4315-82bc-7e2050a84655");

        public Guid ID
        {
            get { return BlenderIntegrationSettings.PluginGuid; }
        }

        public string PluginName
        {
            get { return "Blender integration"; }
        }

        public VersionInfo IntegrationVersion
        {
            get { return null; }
        }

        public IEnumerable<IntegrationPluginPackageInfo> Packages
        {
            // A new array is built on each get from the stored version, so it reflects the last
            // update that changed the package.
            get { return new[] { IntegrationPluginPackageInfo.Create(PackageGuid, Version, 0) }; }
        }

        private VersionInfo Version
        {
            get { return mSettingsProvider.Version; }
        }

        /// <summary>
        /// The lock is held while the folder dialog is open; a null or empty result (the user
        /// cancelling) skips extraction.
        /// </summary>
        public async Task InstallAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                DirectoryPath directory =
                    await mFolderBrowserDialog.BrowseForFolderAsync("Select folder").ConfigureAwait(false);
                if (directory.IsNotNullOrEmpty())
                {
                    await ExtractPluginAsync(directory).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The embedded resource bytes take the same path as a downloaded package, including
        /// storing the version when the package changes.
        /// </summary>
        public Task<IntegrationPluginUpdateResult> UpdateFromBuildInVersionAsync()
        {
            byte[] packageBytes = Connecter.Integration.Properties.Resources.BlenderPlugin;
            return UpdatePackageAsync(packageBytes);
        }

        public async Task<IntegrationPluginUpdateResult> UpdatePackageAsync(byte[] packageBytes)
        {
            IntegrationPluginUpdateResult result;
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                CreateOrUpdatePackageAction createOrUpdatePackagePackageAction =
                    new CreateOrUpdatePackageAction(mFileSystem,
                        mNotificationsQueue,
                        new DelegatedPluginInstallationsUpdater(v => Task.FromResult(true), InstallAsync),
                        new CreateOrUpdatePackageActionParams(PluginName,
                            packageBytes,
                            BlenderIntegrationSettings.PackageFilePath,
                            false));

                CreateOrUpdatePackageResult createOrUpdatePackageResult =
                    await createOrUpdatePackagePackageAction.ExecuteAsync().ConfigureAwait(false);

                // The stored version changes only when the action reports an updated package;
                // otherwise the previous version stays in settings.
                if (createOrUpdatePackageResult.HasUpdatedPackage)
                {
                    mSettingsProvider.Version = createOrUpdatePackageResult.Manifest.Version;
                }

                result = createOrUpdatePackageResult.ToIntegrationPluginUpdateResult();
            }

            return result;
        }

        public async Task<IntegrationPluginUpdateResult> UpdatePackagesAsync(IntegrationPluginPackagesUpdateData packagesUpdateData)
        {
            // Stays NotUpdated when no entry carries PackageGuid; if several do, FirstOrDefault
            // takes the first.
            var result = IntegrationPluginUpdateResult.NotUpdated;
            IntegrationPluginPackageUpdateData updateData = packagesUpdateData.UpdatedPackages
                .FirstOrDefault(p => p.PackageInfo.ID == PackageGuid);

            if (updateData != null)
            {
                result = await UpdatePackageAsync(updateData.PackageData.Bytes).ConfigureAwait(false);
            }
            return result;
        }

        [ImportingConstructor]
        public BlenderIntegrationPluginInstaller(IFileSystem fileSystem, IMessageDialog messageDialog, IClipboardService clipboardService, IFolderBrowserDialog folderBrowserDialog,
            IIntegrationSettings integrationSettings, INotificationsQueue notificationsQueue, BlenderComponentSettingsProvider settingsProvider)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mClipboardService = clipboardService;
            mSettingsProvider = settingsProvider;
            mFolderBrowserDialog = folderBrowserDialog;
            mNotificationsQueue = notificationsQueue;
            mPluginDataFactory = new BlenderPluginDataFactory(integrationSettings);
        }

        /// <summary>
        /// Any exception from building the zip or from the question dialog is logged and the user
        /// sees a generic error message. The Yes answer opens the zip's location in Explorer, No
        /// copies its full path, and any other answer does nothing.
        /// </summary>
        private async Task ExtractPluginAsync(DirectoryPath folderPath)
        {
            try
            {
                FilePath filePath = ExtractPackageNotLocking(folderPath);
                MessageDialogResult result = await mMessageDialog.ShowQuestionAsync("Extracting plugin successful",
                    "Open folder",
                    "Copy path to clipboard",
                    true,
                    "Exit")
                    .ConfigureAwait(false);
                if (Equals(result, MessageDialogResult.Yes))
                {
                    WindowsUtils.OpenFileInExplorer(filePath);
                }
                else if (Equals(result, MessageDialogResult.No))
                {
                    mClipboardService.CopyStringToClipboardAsync(filePath.FullPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while extracting plugin");
                mMessageDialog.ShowErrorAsync("Sorry... something went wrong");
            }
        }

        private FilePath ExtractPackageNotLocking(DirectoryPath directoryPath)
        {
            PluginData data = CreatePluginDataForCurrentVersion();
            return ExtractPlugin(directoryPath, data);
        }

        /// <summary>
        /// Pairs the package file last written by an update with the version stored at that time,
        /// so the zip's name and contents match the stored version.
        /// </summary>
        private PluginData CreatePluginDataForCurrentVersion()
        {
            FilePath filePath = BlenderIntegrationSettings.PackageFilePath;
            return mPluginDataFactory.CreatePluginData(Version, mFileSystem.ReadFileBytes(filePath));
        }

        private FilePath ExtractPlugin(DirectoryPath directoryPath, PluginData pluginData)
        {
            // The file name embeds the version's string form, e.g. a version that prints as 1.2.0
            // gives BlenderPlugin_1.2.0.zip in the chosen folder.
            FilePath filePath = directoryPath.GetFilePath(string.Format("BlenderPlugin_{0}.zip", pluginData.Version));
            var packageBuilder = new PluginPackageBuilder(mFileSystem);
            // Any earlier zip with the same name is removed first, so the builder writes to a
            // fresh file.
            mFileSystem.DeleteFile(filePath, false);
            packageBuilder.Build(filePath, pluginData.PluginArchiveData, pluginData.ConfigFileData);
            return filePath;
        }

        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        /// <summary>
        /// Shared by InstallAsync and UpdatePackageAsync, so an install and an update never
        /// overlap.
        /// </summary>
        private readonly AsyncLock mOperationsLock = new AsyncLock();
        private readonly IClipboardService mClipboardService;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly INotificationsQueue mNotificationsQueue;
        private readonly BlenderPluginDataFactory mPluginDataFactory;
        private readonly BlenderComponentSettingsProvider mSettingsProvider;
    }
}
