/*
 * Installs, updates and exports the Rhino integration plugin package. Package bytes and the
 * reported version come from the package file on disk when it exists, and otherwise from the
 * built-in resource and version. Auto-install and package updates each run under one shared async
 * lock, so at most one of them works at a time. The update path builds a create-or-update action
 * that writes the package file and is handed AutoInstallAsync through its installations updater.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.Integration;
using Connecter.Extensibility.Integration;
using Connecter.Integration;
using Connecter.Integration.Properties;
using Connecter.IO;
using Connecter.Services;
using Connecter.Threading;
using sybelio.IO;

#endregion

namespace Connecter.Model.Components.Rhino
{
    /// <summary>
    /// Shared creation under both exports means importers of either interface get the same
    /// instance, and with it the same lock.
    /// </summary>
    [Export(typeof (IRhinoPluginInstaller))]
    [Export(typeof (IIntegrationPluginInstaller))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RhinoIntegrationInstaller : IIntegrationPluginInstaller, IRhiGenerator, IRhinoPluginInstaller
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IDispatcherService mDispatcherService;
        private readonly INotificationsQueue mNotificationsQueue;
        private readonly IIntegrationSettings mIntegrationSettings;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        /// <summary>
        /// Guards AutoInstallAsync and UpdatePackageAsync; each holds it for the full duration of
        /// its action.
        /// </summary>
        private readonly AsyncLock mOperationsLock = new AsyncLock();

        [ImportingConstructor]
        public RhinoIntegrationInstaller(IFileSystem fileSystem,
            ISettingsManager settingsManager, IDispatcherService dispatcherService, INotificationsQueue notificationsQueue,
            IIntegrationSettings integrationSettings,
            IFolderBrowserDialog folderBrowserDialog, IPopupNotificationsQueue popupNotificationsQueue)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mDispatcherService = dispatcherService;
            mNotificationsQueue = notificationsQueue;
            mIntegrationSettings = integrationSettings;
            mFolderBrowserDialog = folderBrowserDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        #region setup

        public Guid ID
        {
            get { return RhinoIntegrationSettings.PluginGuid; }
        }

        public string PluginName
        {
            get { return "Rhino integration"; }
        }

        public VersionInfo IntegrationVersion
        {
            // No integration version is reported here; the package version is exposed through
            // Packages instead.
            get { return null; }
        }

        public IEnumerable<IntegrationPluginPackageInfo> Packages
        {
            get
            {
                // Yields exactly one package, and its version is re-read from disk each time the
                // property is read, so it follows the current package file.
                return new[]
                {
                    IntegrationPluginPackageInfo.Create(RhinoIntegrationSettings.PackageGuid, GetPackageVersion())
                };
            }
        }

        #endregion

        #region IRhiGenerator members

        async Task IRhiGenerator.GenerateRhiAsync(FilePath filePath)
        {
            // GetPackageBytes makes the generated file carry the package on disk if present,
            // otherwise the built-in one.
            var generateRhiAction = new GenerateRhiAction(mFileSystem, mIntegrationSettings,
                new GenerateRhiActionParams(filePath, GetPackageBytes()));
            await generateRhiAction.RunAsync().ConfigureAwait(false);
        }

        #endregion

        #region IRhinoPluginInstaller members

        // ReSharper disable once AsyncVoidMethod
        async void IRhinoPluginInstaller.AutoInstall()
        {
            // The interface method returns void, so its caller cannot await completion or observe
            // exceptions from the install.
            await AutoInstallAsync().ConfigureAwait(false);
        }

        // ReSharper disable once AsyncVoidMethod
        async void IRhinoPluginInstaller.GenerateInstallFile()
        {
            // Passes this instance in, so the action works against this installer rather than a
            // separate one.
            var generateRhiFileInFolderAction = new GenerateRhiFileInFolderAction(this, mDispatcherService,
                mFolderBrowserDialog, mPopupNotificationsQueue);
            await generateRhiFileInFolderAction.ExecuteAsync().ConfigureAwait(false);
        }

        public Task<IntegrationPluginUpdateResult> UpdateFromBuildInVersionAsync()
        {
            // Updates from the package bytes embedded as a resource rather than from downloaded
            // data.
            return UpdatePackageAsync(Resources.RhinoPlugin);
        }

        public async Task<IntegrationPluginUpdateResult> UpdatePackagesAsync(
            IntegrationPluginPackagesUpdateData packagesUpdateData)
        {
            IntegrationPluginUpdateResult updateResult = null;
            // Only the first package whose ID matches the Rhino package GUID is used; other
            // packages in the update data are ignored.
            var rhinoPackageInfo =
                packagesUpdateData.UpdatedPackages.FirstOrDefault(p => p.PackageInfo.ID == RhinoIntegrationSettings.PackageGuid);
            if (rhinoPackageInfo != null)
            {
                updateResult = await UpdatePackageAsync(rhinoPackageInfo.PackageData.Bytes).ConfigureAwait(false);
            }
            else
            {
                // With no matching package, the result is NotUpdated and the lock is never taken.
                updateResult = IntegrationPluginUpdateResult.NotUpdated;
            }
            return updateResult;
        }

        #endregion

        private async Task AutoInstallAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var autoInstallAction = new AutoInstallRhinoPluginAction(this, mSettingsManager, mDispatcherService,
                    mPopupNotificationsQueue);
                await autoInstallAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        private async Task<IntegrationPluginUpdateResult> UpdatePackageAsync(byte[] packageBytes)
        {
            IntegrationPluginUpdateResult updateResult = null;
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // The updater is given a predicate that always yields true, together with
                // AutoInstallAsync; the package is written to the fixed package file path.
                var updateAction = new CreateOrUpdatePackageAction(mFileSystem, mNotificationsQueue,
                    new DelegatedPluginInstallationsUpdater(v => Task.FromResult(true), AutoInstallAsync),
                    new CreateOrUpdatePackageActionParams(PluginName, packageBytes,
                        RhinoIntegrationSettings.PackageFilePath));
                CreateOrUpdatePackageResult createPackageResult =
                    await updateAction.ExecuteAsync().ConfigureAwait(false);
                // Maps the action's own result type onto the result type the installer interfaces
                // return.
                updateResult = createPackageResult.ToIntegrationPluginUpdateResult();
            }

            return updateResult;
        }

        private byte[] GetPackageBytes()
        {
            byte[] packageBytes;
            // A missing file falls back to the resource bytes, so callers always get some package
            // content.
            if (mFileSystem.FileExists(RhinoIntegrationSettings.PackageFilePath))
            {
                packageBytes = mFileSystem.ReadFileBytes(RhinoIntegrationSettings.PackageFilePath);
            }
            else
            {
                packageBytes = Resources.RhinoPlugin;
            }
            return packageBytes;
        }

        private VersionInfo GetPackageVersion()
        {
            if (mFileSystem.FileExists(RhinoIntegrationSettings.PackageFilePath))
            {
                // The version comes from the archive manifest; if the file is missing or no
                // manifest is read, the built-in integration version is returned.
                var manifest =
                    PluginArchiveReader.GetManifestFromFile(mFileSystem, RhinoIntegrationSettings.PackageFilePath);
                if (manifest != null)
                {
                    return manifest.Version;
                }
            }
            return RhinoIntegrationSettings.BuildInIntegrationVersion;
        }
    }
}
