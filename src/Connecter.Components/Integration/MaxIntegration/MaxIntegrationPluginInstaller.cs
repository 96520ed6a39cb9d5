/*
 * Installs, updates and reinstalls the Max integration scripts, and reports which integration
 * version is installed. Every operation takes the same AsyncLock, so only one runs at a time. Each
 * one passes the file work to MaxScriptPackagesManager, and the installed version is recorded by
 * rewriting the manifest through IntegrationManifestUpdater. The packages manager holds the same
 * updater instance. The installed version is read back from the manifest file, and the build-in
 * version is used when that file is missing or can't be read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Threading.Tasks;
using Connecter.Extensibility.Integration;
using Connecter.IO;
using Connecter.Threading;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    /// <summary>
    /// The Shared creation policy gives one instance behind both exported interfaces, so the single
    /// lock covers calls made through either of them.
    /// </summary>
    [Export(typeof(IIntegrationPluginInstaller))]
    [Export(typeof(IMaxPluginInstaller))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MaxIntegrationPluginInstaller : IIntegrationPluginInstaller, IMaxPluginInstaller
    {
        private readonly IFileSystem mFileSystem;
        private readonly INotificationsQueue mNotificationsQueue;
        private readonly IPopupNotificationsQueue mPopupNotificationQueue;
        private readonly MaxScriptPackagesManager mPackagesManager;
        private readonly IntegrationManifestUpdater mIntegrationManifestUpdater;

        /// <summary>
        /// Holds the updates, the installs and the reinstall back from running at the same time,
        /// since each of them rewrites the installed files and the manifest.
        /// </summary>
        private readonly AsyncLock mOperationsLock = new AsyncLock();

        public Guid ID => MaxIntegrationSettings.PluginGuid;
        public string PluginName => "3ds Max integration";
        /// <summary>
        /// Works the value out again on every access, which reads and deserializes the manifest
        /// file each time.
        /// </summary>
        public VersionInfo IntegrationVersion => GetIntegrationVersion();
        public IEnumerable<IntegrationPluginPackageInfo> Packages => mPackagesManager.GetPackages();

        [ImportingConstructor]
        public MaxIntegrationPluginInstaller(
            IFileSystem fileSystem,
            INotificationsQueue notificationsQueue,
            IPopupNotificationsQueue popupNotificationsQueue)
        {
            mFileSystem = fileSystem;
            mNotificationsQueue = notificationsQueue;
            mPopupNotificationQueue = popupNotificationsQueue;
            // This one updater is also handed to the packages manager, so both write the manifest
            // through the same object.
            mIntegrationManifestUpdater = new IntegrationManifestUpdater(mFileSystem);
            mPackagesManager = new MaxScriptPackagesManager(mFileSystem, mIntegrationManifestUpdater);
        }

        async Task<IntegrationPluginUpdateResult> IIntegrationPluginInstaller.UpdateFromBuildInVersionAsync()
        {
            // Stays NotUpdated when the packages manager reports neither updates nor failed
            // installs.
            var result = IntegrationPluginUpdateResult.NotUpdated;
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var updateResult = await mPackagesManager
                    .InstallIntegrationFromBuildInVersion(ScriptInstallOptions.None)
                    .ConfigureAwait(false);
                // The manifest is rewritten only when it is missing or older than the build-in
                // version. For example, an installed 2.1 against a build-in 2.0 is left as it is,
                // so a newer version installed from a package is not rolled back.
                if (ShouldUpdateIntegrationManifestFromBuildInVersion())
                {
                    mIntegrationManifestUpdater.Update(MaxIntegrationSettings.BuildInIntegrationVersion);

                    if (updateResult.HasUpdates)
                    {
                        mNotificationsQueue.PushInstallMaxPluginSuccessfulNotification(IntegrationVersion);
                    }
                }

                // Published on every call, even when nothing changed, carrying whatever version
                // the manifest holds at this point.
                await MessageBus
                    .PublishEventAsync(new MaxIntegrationVersionUpdated(IntegrationVersion))
                    .ConfigureAwait(false);

                // Updates are checked first, so a run that has both updates and failed installs
                // reports Updated.
                if (updateResult.HasUpdates)
                {
                    result = IntegrationPluginUpdateResult.Updated(IntegrationVersion);
                }
                else if (updateResult.HasFailedInstalls)
                {
                    result = IntegrationPluginUpdateResult.UpdateFailed(IntegrationVersion);
                }
            }

            return result;
        }

        async Task<IntegrationPluginUpdateResult> IIntegrationPluginInstaller.UpdatePackagesAsync(IntegrationPluginPackagesUpdateData packagesUpdateData)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                await mPackagesManager.UpdateIntegrationFromPackagesAsync(
                        packagesUpdateData.IntegrationVersion,
                        packagesUpdateData.UpdatedPackages)
                    .ConfigureAwait(false);
                // Unlike the build-in path, the manifest is written here without comparing
                // versions, so a lower version can replace a higher one.
                mIntegrationManifestUpdater.Update(packagesUpdateData.IntegrationVersion);

                mNotificationsQueue.PushInstallMaxPluginSuccessfulNotification(packagesUpdateData.IntegrationVersion);
            }
            // Reports Updated whenever the awaited steps finish. An exception from them propagates
            // instead of producing a result.
            return IntegrationPluginUpdateResult.Updated(packagesUpdateData.IntegrationVersion);
        }

        async Task IMaxPluginInstaller.InstallNewVersionAsync(FilePath filePath)
        {
            // The package file is read before the lock is taken, so only the install itself is
            // serialized.
            var packageBytes = await mFileSystem.ReadFileBytesAsync(filePath).ConfigureAwait(false);
            await InstallIntegrationFromPackageAsync(packageBytes).ConfigureAwait(false);
        }

        async Task IMaxPluginInstaller.ReinstallPluginAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var reinstallAction = new ReinstallIntegrationBuildInVersionAction(
                    mPopupNotificationQueue,
                    mPackagesManager,
                    mIntegrationManifestUpdater,
                    new ReinstallIntegrationBuildInVersionActionParams(
                        MaxIntegrationSettings.BuildInIntegrationVersion));
                await reinstallAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gives true when no manifest exists, and otherwise only when the installed version is
        /// strictly lower than the build-in one. Equal versions give false.
        /// </summary>
        private bool ShouldUpdateIntegrationManifestFromBuildInVersion()
        {
            var result = true;
            if (mFileSystem.FileExists(MaxIntegrationSettings.IntegrationManifestFilePath))
            {
                // A manifest that exists but fails to parse falls back to the build-in version,
                // which compares equal, so the result is false and the manifest is not rewritten.
                var installedIntegrationVersion = GetIntegrationVersion();
                result = installedIntegrationVersion < MaxIntegrationSettings.BuildInIntegrationVersion;
            }

            return result;
        }

        [SuppressMessage("ReSharper", "AccessToDisposedClosure")]
        private async Task InstallIntegrationFromPackageAsync(byte[] packageBytes)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var installNewIntegrationAction = new InstallNewIntegrationFromPackageAction(
                    mNotificationsQueue,
                    mPopupNotificationQueue,
                    mPackagesManager,
                    new InstallNewIntegrationFromPackageActionParams(packageBytes));
                await installNewIntegrationAction.ExecuteAsync()
                    .ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Any exception from checking or deserializing the manifest is logged and swallowed, and
        /// the method then returns the build-in version, the same as when the file is absent.
        /// </summary>
        private VersionInfo GetIntegrationVersion()
        {
            try
            {
                var integrationManifestFilePath = MaxIntegrationSettings.IntegrationManifestFilePath;
                if (mFileSystem.FileExists(integrationManifestFilePath))
                {
                    var pluginManifest = PluginManifestSerializer.DeserializeFromFile(mFileSystem, integrationManifestFilePath);
                    return pluginManifest.Version;
                }
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while reading integration version");
            }

            return MaxIntegrationSettings.BuildInIntegrationVersion;
        }
    }
}
