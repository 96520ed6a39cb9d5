/*
 * Installs, updates and uninstalls the Cinema4D integration plugin, and keeps its zipped package
 * at a fixed path under the component root directory. Each mutating operation takes the shared
 * AsyncLock, builds an action object from the injected services and runs it, so these operations
 * on this shared instance do not overlap. A package update writes the zip and, when the action
 * reports a change, stores the manifest version in the settings provider. Later installs and
 * installation updates read that zip back and label it with the stored version. Installation
 * records and the current version both come from the settings provider.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility.Integration;
using Connecter.Services;
using Connecter.Threading;
using sybelio.IO;

namespace Connecter.Components.Integration.Cinema4D
{
    /// <summary>
    /// The shared creation policy yields one instance behind both exported contracts, so callers
    /// using either interface contend for the same mOperationsLock.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICinema4DIntegrationInstaller))]
    [Export(typeof(Connecter.Extensibility.Integration.IIntegrationPluginInstaller))]
    class Cinema4DIntegrationPluginInstaller : Connecter.Extensibility.Integration.IIntegrationPluginInstaller, ICinema4DIntegrationInstaller, IPluginInstallationsUpdater
    {
        readonly IFileSystem mFileSystem;
        readonly IMessageDialog mMessageDialog;
        readonly ISettingsManager mSettingsManager;
        readonly IFolderBrowserDialog mFolderBrowserDialog;
        readonly INotificationsQueue mNotificationsQueue;
        readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        readonly Cinam4DPluginInstallDataFactory mPluginDataFactory;
        readonly Cinema4DComponentSettingsProvider mSettingsProvider;
        /// <summary>
        /// Held for the whole of every install, uninstall, package update and installation update;
        /// HasOlderInstallationsAsync reads installations without it.
        /// </summary>
        readonly AsyncLock mOperationsLock = new AsyncLock();

        /// <summary>
        /// This is the version stored by the last UpdatePackageAsync that changed the package.
        /// Installs use it to label the zip bytes, and installation updates use it to decide which
        /// installations are outdated.
        /// </summary>
        Connecter.VersionInfo CurrentPluginVersion
        {
            get
            {
                return mSettingsProvider.Version;
            }
        }

        public Guid ID
        {
            get
            {
                return Cinema4DComponentSettings.PluginGuid;
            }
        }

        public string PluginName
        {
            get
            {
                return "Cinema4D integration";
            }
        }

        public IEnumerable<IntegrationPluginPackageInfo> Packages
        {
            get
            {
                // Exactly one package is advertised, identified by PackageGuid and carrying the
                // version currently stored in settings.
                return new IntegrationPluginPackageInfo[]
                {
                    IntegrationPluginPackageInfo.Create(Cinema4DComponentSettings.PackageGuid, mSettingsProvider.Version, 0)
                };
            }
        }

        public IEnumerable<PluginInstallationInfo> Installations
        {
            get
            {
                return mSettingsProvider.Installations;
            }
        }

        public VersionInfo IntegrationVersion
        {
            get
            {
                // No separate integration version is reported, so callers get null here.
                return null;
            }
        }

        [ImportingConstructor]
        public Cinema4DIntegrationPluginInstaller(IFileSystem fileSystem, IMessageDialog messageDialog,
            ISettingsManager settingsManager, IFolderBrowserDialog folderBrowserDialog,
            INotificationsQueue notificationsQueue, IPopupNotificationsQueue popupNotificationsQueue,
            Connecter.Integration.IIntegrationSettings integrationSettings,
            Cinema4DComponentSettingsProvider settingsProvider)
        {
            this.mFileSystem = fileSystem;
            this.mMessageDialog = messageDialog;
            this.mSettingsManager = settingsManager;
            this.mFolderBrowserDialog = folderBrowserDialog;
            this.mNotificationsQueue = notificationsQueue;
            this.mPopupNotificationsQueue = popupNotificationsQueue;
            this.mSettingsProvider = settingsProvider;
            // integrationSettings is used only to build this factory and is not kept otherwise.
            this.mPluginDataFactory = new Cinam4DPluginInstallDataFactory(integrationSettings);
        }

        public Task<IntegrationPluginUpdateResult> UpdateFromBuildInVersionAsync()
        {
            // The package embedded in the resources goes through the same locked path as
            // downloaded package bytes.
            return this.UpdatePackageAsync(Connecter.Integration.Properties.Resources.Cinema4DPlugin);
        }

        public Task InstallAsync()
        {
            // The default install lets this locator look for Cinema4D plugin folders through the
            // file system.
            return this.InstallCoreAsync(new Cinema4DPluginsFolderLocator(this.mFileSystem));
        }

        public Task InstallAsync(Connecter.IO.DirectoryPath folderPath)
        {
            // The overload skips the search and targets the folder it is given.
            return this.InstallCoreAsync(new FromFoldersApplicationPluginsFoldersLocator(folderPath));
        }

        public async Task UninstallPluginAsync()
        {
            using (var lockToken = await this.mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                // The parameters capture the installations known at this point, while the lock is
                // held.
                var parameters = new UninstallPluginActionParams(mSettingsProvider.Installations);

                var action = new UninstallPluginAction(
                    this.mFileSystem,
                    this.mSettingsManager,
                    this.mPopupNotificationsQueue,
                    this.mSettingsProvider,
                    new Cinema4DNotificationsProvider(),
                    parameters);

                await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public async Task<IntegrationPluginUpdateResult> UpdatePackageAsync(byte[] packageBytes)
        {
            IntegrationPluginUpdateResult result = null;

            using (var lockToken = await this.mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                var action = new CreateOrUpdatePackageAction(
                     this.mFileSystem,
                     this.mNotificationsQueue,
                     this,
                     new CreateOrUpdatePackageActionParams(this.PluginName, packageBytes, GetPackageFilePath()));

                var createOrUpdatePackageResult = await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);

                // The version changes only when the action reports an updated package, so an
                // unchanged package leaves CurrentPluginVersion as it was and existing
                // installations are not newly flagged as outdated.
                if (createOrUpdatePackageResult.HasUpdatedPackage)
                {
                    this.mSettingsProvider.Version = createOrUpdatePackageResult.Manifest.Version;
                }

                result = createOrUpdatePackageResult.ToIntegrationPluginUpdateResult();
            }

            return result;
        }

        public async Task<IntegrationPluginUpdateResult> UpdatePackagesAsync(IntegrationPluginPackagesUpdateData packagesUpdateData)
        {
            IntegrationPluginUpdateResult result = null;

            // Only the entry whose package ID equals PackageGuid is used and other entries are
            // ignored. When none matches, NotUpdated is returned without taking the lock.
            var packageData = packagesUpdateData.UpdatedPackages
                .FirstOrDefault(p => p.PackageInfo.ID == Cinema4DComponentSettings.PackageGuid);

            if (packageData != null)
            {
                result = await this.UpdatePackageAsync(packageData.PackageData.Bytes).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                result = IntegrationPluginUpdateResult.NotUpdated;
            }

            return result;
        }

        public Task<bool> HasOutdatedInstallationsAsync()
        {
            // For example, with installations at 1.2 and 1.4 and a current version of 1.4, the
            // result is true because 1.2 < 1.4.
            return HasOlderInstallationsAsync(this.CurrentPluginVersion);
        }

        public Task<bool> HasOlderInstallationsAsync(VersionInfo relativeToVersion)
        {
            // The check runs on the thread pool without the operations lock, so it can overlap a
            // running install or update.
            return Task.Run(() =>
            {
                return this.mSettingsProvider.Installations
                    .Where(i => i.Version < relativeToVersion)
                    .Any();
            });
        }

        public async Task UpdateOutdatedInstallationsAsync()
        {
            using (var lockToken = await this.mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                var pluginData = CreatePluginDataForCurrentVersion();
                // The filter is the same as in HasOlderInstallationsAsync, but it runs inside the
                // lock. ToArray fixes the set before the action starts changing installation
                // records.
                var installations = this.mSettingsProvider.Installations.Where(i => i.Version < CurrentPluginVersion).ToArray();

                // One plugin payload is applied to every outdated installation with extraction
                // options None, whereas InstallCoreAsync overwrites existing files.
                var paramsForAllInstallations = UpdatePluginsActionParams.SinglePluginToMultipleInstalls(pluginData, installations, PluginExtractionOptions.None);

                var action = new UpdatePluginAction(
                    this.mFileSystem,
                    this.mSettingsManager,
                    this.mPopupNotificationsQueue,
                    this.mSettingsProvider,
                    new Cinema4DNotificationsProvider(),
                    paramsForAllInstallations);

                await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        async Task InstallCoreAsync(IApplicationPluginsFoldersLocator folderLocator)
        {
            using (var lockToken = await this.mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                var packageData = CreatePluginDataForCurrentVersion();

                // The install runs in Auto mode and overwrites existing files. The failure mode
                // hands control back to the user, and the validator passed below accepts whatever
                // folder the locator or user supplies.
                var installParams = new InstallPluginActionParams(packageData, PluginInstallMode.Auto, PluginExtractionOptions.OverwriteExisingFiles,
                    PluginInstallFailureMode.AskUserToIstallManually);

                var action = new InstallPluginAction(
                    this.mFileSystem,
                    this.mMessageDialog,
                    this.mSettingsManager,
                    this.mFolderBrowserDialog,
                    folderLocator,
                    this.mPopupNotificationsQueue,
                    this.mSettingsProvider,
                    new Cinema4DNotificationsProvider(),
                    AlwaysValidApplicationPluginsFolderValidator.Instance,
                    installParams);

                await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        Connecter.IO.FilePath GetPackageFilePath()
        {
            // The file name is fixed, so package updates and installs meet at this single path.
            return mSettingsProvider.ComponentRootDirectory.GetFilePath("Cinema4DPlugin.zip");
        }

        PluginData CreatePluginDataForCurrentVersion()
        {
            var path = GetPackageFilePath();

            // The zip is read again on every call, so each install or installation update uses the
            // bytes last written by UpdatePackageAsync, paired with the version stored alongside
            // them.
            return this.mPluginDataFactory.CreatePluginData(
                this.CurrentPluginVersion, this.mFileSystem.ReadFileBytes(path));
        }
    }
}
