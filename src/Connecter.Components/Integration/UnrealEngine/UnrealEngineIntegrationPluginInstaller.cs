/*
 * Manages one Unreal Engine integration plugin package stored at a fixed file path, and the engine
 * installations recorded by the settings provider. Install, manual install, uninstall and
 * outdated-installation updates each build a one-shot action object from the injected services and
 * run it. Package replacement writes new bytes, taken either from the embedded resource or from
 * incoming update data, through a create-or-update action. Every one of these operations runs
 * under the same async lock, so a package swap cannot overlap an install or an update that is
 * reading the package file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility.Integration;
using Connecter.Integration;
using Connecter.Integration.Properties;
using Connecter.IPC.Api;
using Connecter.Services;
using Connecter.Threading;
using sybelio.Diagnostics;
using sybelio.IO;

using Log = sybelio.Diagnostics.Log;

namespace Connecter.Components.Integration.UnrealEngine
{
	/// <summary>
	/// Shared creation gives one instance for both exported interfaces, so both sides use the same
	/// operations lock.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (IIntegrationPluginInstaller))]
	[Export(typeof (IUnrealEngineIntegrationInstaller))]
	internal class UnrealEngineIntegrationPluginInstaller : IIntegrationPluginInstaller, IUnrealEngineIntegrationInstaller, IPluginInstallationsUpdater
	{
		private readonly IFileSystem mFileSystem;
		private readonly IMessageDialog mMessageDialog;
		private readonly ISettingsManager mSettingsManager;
		private readonly IMultiButtonDialog mMultiButtonDialog;
		private readonly INotificationsQueue mNotificationsQueue;
		private readonly IFolderBrowserDialog mFolderBrowserDialog;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly UnrealEngineSettingsProvider mSettingsProvider;
		/// <summary>
		/// Guards the package file and the installation list against overlapping operations.
		/// Helpers called while it is held, such as GetPluginsToUpdateAsync, do not acquire it
		/// themselves.
		/// </summary>
		private readonly AsyncLock mOperationsLock = new AsyncLock();

		public VersionInfo CurrentPluginVersion
		{
			// Reads the manifest from disk on every access, so the value changes right after a
			// package update.
			get { return GetCurrentPackageManifest().Version; }
		}

		public Guid ID
		{
			get { return UnrealEngineIntegrationSettings.PluginGuid; }
		}

		public string PluginName
		{
			get { return "Unreal Engine integration"; }
		}

		public VersionInfo IntegrationVersion
		{
			get 
            {
                return null;
            }
		}

		public IEnumerable<IntegrationPluginPackageInfo> Packages
		{
			get
			{
			    var packageManifest = GetCurrentPackageManifest();
			    // Reports exactly one package, using the on-disk manifest or the fallback
			    // manifest.
			    return new[] { IntegrationPluginPackageInfo.Create(UnrealEngineIntegrationSettings.Package.Guid, packageManifest) };
			}
		}

		[ImportingConstructor]
		public UnrealEngineIntegrationPluginInstaller(IFileSystem fileSystem, IMessageDialog messageDialog,
			ISettingsManager settingsManager, IMultiButtonDialog multiButtonDialog, 
            INotificationsQueue notificationsQueue, IFolderBrowserDialog folderBrowserDialog, UnrealEngineSettingsProvider settingsProvider,
			IPopupNotificationsQueue popupNotificationsQueue)
		{
		    mFileSystem = fileSystem;
			mMessageDialog = messageDialog;
			mSettingsManager = settingsManager;
			mNotificationsQueue = notificationsQueue;
			mMultiButtonDialog = multiButtonDialog;
			mFolderBrowserDialog = folderBrowserDialog;
			mSettingsProvider = settingsProvider;
			mPopupNotificationsQueue = popupNotificationsQueue;
		}

	    public Task<IEnumerable<UnrealEnginePluginData>> GetAvailablePluginsAsync()
		{
			// Reads the package bytes synchronously from the fixed path and only then parses them
			// asynchronously into per-engine-version plugin entries.
			return UnrealEnginePluginPackageReader.ReadAsync(ReadPluginDataForCurrentVersion());
		}

		public Task<IntegrationPluginUpdateResult> UpdateFromBuildInVersionAsync()
		{
			// Uses the package embedded in the application resources instead of one delivered by
			// update data.
			var packageBytes = Resources.UnrealEnginePlugin;
			return UpdatePackageAsync(packageBytes);
		}

		public async Task<IntegrationPluginUpdateResult> UpdatePackagesAsync(IntegrationPluginPackagesUpdateData packagesUpdateData)
		{
		    IntegrationPluginUpdateResult result = null;
		    // Only the entry whose ID matches this package is used and all other entries are
		    // ignored. When there is no match, NotUpdated is returned without taking the lock.
		    var updateInfo = packagesUpdateData.UpdatedPackages.FirstOrDefault(p => p.PackageInfo.ID == UnrealEngineIntegrationSettings.Package.Guid);
		    if (updateInfo != null)
			    result = await UpdatePackageAsync(updateInfo.PackageData.Bytes).ConfigureAwait(false);
		    else
			    result = IntegrationPluginUpdateResult.NotUpdated;

		    return result;
		}

		public async Task InstallPluginAsync()
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				// The bytes are read inside the lock, so a concurrent package update cannot
				// replace the file between the read and the install.
				var packageBytes = ReadPluginDataForCurrentVersion();
				var action = new InstallUnrealEnginePluginAction(mFileSystem, mMessageDialog, mSettingsManager, mFolderBrowserDialog, mMultiButtonDialog, 
					 mPopupNotificationsQueue, mSettingsProvider, new InstallUnrealEnginePluginActionParams(packageBytes));
				await action.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task ManuallyInstallPluginAsync()
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var packageBytes = ReadPluginDataForCurrentVersion();
				var action = new ManualInstallUnrealEnginePluginAction(mFileSystem, mMessageDialog, mSettingsManager, mFolderBrowserDialog, mMultiButtonDialog,
					 mPopupNotificationsQueue, mSettingsProvider, new InstallUnrealEnginePluginActionParams(packageBytes));
				await action.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task UninstallPluginAsync()
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				try
				{
					// Passes every recorded installation to the action; no version filtering is
					// done here.
					var uninstallParams = new UninstallPluginActionParams(mSettingsProvider.Installations);
					var uninstallPluginAction = new UninstallPluginAction(
					mFileSystem, mSettingsManager, mPopupNotificationsQueue,
					mSettingsProvider, new UnealEnginIInstallationNotificatonsProvider(), uninstallParams);
					await uninstallPluginAction.ExecuteAsync().ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					// Failures are only logged. Unlike the update path, no error notification is
					// shown to the user.
					Log.Error(ex, "Error while uninstalling plugin");
				}
			}
		}

		public Task<bool> HasOutdatedInstallationsAsync()
		{
			return HasOlderInstallationsAsync(CurrentPluginVersion);
		}

		public Task<bool> HasOlderInstallationsAsync(VersionInfo relativeToVersion)
		{
			// Uses a strict comparison, so equal versions are not outdated. For example,
			// installations at 1.2 and 1.4 checked against 1.4 give true, because of the 1.2
			// entry.
			return Task.Run(() => mSettingsProvider.Installations.Where(i => i.Version < relativeToVersion).Any());
		}


		public async Task UpdateOutdatedInstallationsAsync()
		{
		    using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
		    {
			    try
			    {
				    var pluginsData = await GetPluginsToUpdateAsync().ConfigureAwait(false);
				    // When nothing matches, no action is created, so no notifications are raised.
				    if (pluginsData.Any())
				    {
					    // Existing files in each installation folder are overwritten rather than
					    // kept.
					    var updatePluginsParams = new UpdatePluginsActionParams(pluginsData, PluginExtractionOptions.OverwriteExisingFiles);
					    var updatePluginAction = new UpdatePluginAction(mFileSystem, mSettingsManager, mPopupNotificationsQueue, 
						    mSettingsProvider, new UnealEnginIInstallationNotificatonsProvider(), updatePluginsParams);
					    await updatePluginAction.ExecuteAsync().ConfigureAwait(false);
				    }
			    }
			    catch (Exception ex)
			    {
				    mPopupNotificationsQueue.PushErrorNotification("Error occurred while updating Unreal Engine Plugins");
				    Log.Error(ex, "Error while updating plugin");
			    }
		    }
		}

		private async Task<List<PluginUpdateData>> GetPluginsToUpdateAsync()
		{
			var pluginsToUpdate = new List<PluginUpdateData>();

			var availablePlugins = await GetAvailablePluginsAsync().ConfigureAwait(false);
			var installations = mSettingsProvider.Installations;
			foreach (var installation in installations)
			{
				// The engine version is derived from the installation's plugin root path, not from
				// stored settings.
				var engineVersion = UnrealEngineFoldersService.GetEngineVersionFromPath(installation.PluginRootFolderFullPath);
				// An installation with no plugin for its engine version is skipped silently. If
				// several plugins target the same version, the first one wins.
				var matchingPlugin = availablePlugins.FirstOrDefault(d => d.TargetEngineVersion == engineVersion);
				if (matchingPlugin != null)
					pluginsToUpdate.Add(new PluginUpdateData(installation, matchingPlugin));
			}

			return pluginsToUpdate;
		}

		private byte[] ReadPluginDataForCurrentVersion()
		{
			return mFileSystem.ReadFileBytes(UnrealEngineIntegrationSettings.Package.FilePath);
		}

		private async Task<IntegrationPluginUpdateResult> UpdatePackageAsync(byte[] packageBytes)
		{
		    IntegrationPluginUpdateResult result = null;
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
			    var createOrUpdateAction = new CreateOrUpdatePackageAction(mFileSystem, mNotificationsQueue, this,
				    new CreateOrUpdatePackageActionParams(PluginName, packageBytes, UnrealEngineIntegrationSettings.Package.FilePath, true));
			    var plugin = await createOrUpdateAction.ExecuteAsync().ConfigureAwait(false);
			    // Converts the action's outcome into the result returned to both package-update
			    // entry points.
			    result = plugin.ToIntegrationPluginUpdateResult();
		    }

		    return result;
		}

		private PackageManifest GetCurrentPackageManifest()
		{
			PackageManifest result = null;
            // Checks that the file exists first, so a missing package falls through to the
            // fallback instead of reaching the archive reader.
            if (mFileSystem.FileExists(UnrealEngineIntegrationSettings.Package.FilePath))
            {
				result = PluginArchiveReader.GetPackageManifestFromFile(mFileSystem, UnrealEngineIntegrationSettings.Package.FilePath);
            }
			if (result == null)
			{
				// Fallback used when the file is missing or yields no manifest, so
				// CurrentPluginVersion and Packages always have a value.
				result = new PackageManifest(UnrealEngineIntegrationSettings.Package.Version, 5);
			}

			return result;
		}
	}
}
