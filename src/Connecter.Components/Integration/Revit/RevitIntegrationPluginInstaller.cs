/*
 * Keeps a Revit add-in package as a zip in the component root directory and installs it into
 * Revit's user add-ins folders. Package bytes come either from an update feed
 * (UpdatePackagesAsync) or from embedded resources (UpdateFromBuildInVersionAsync), and both paths
 * write the same file and record the manifest version in the settings provider. InstallAsync later
 * reads that stored file, asks the user to pick a Revit installation and installs into that
 * version's folder. Checks and updates of add-ins that are already installed are delegated to a
 * RevitAddInUpdater. Package writes and user installs are serialized by one async lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility.Integration;
using Connecter.Integration.Properties;
using Connecter.IO;
using Connecter.Services;
using Connecter.Threading;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.Revit
{
	/// <summary>
	/// Exported as a shared part under both interfaces, so both resolve to the same instance and
	/// share its lock and updater.
	/// </summary>
	[Export(typeof(IRevitAddInInstaller))]
	[Export(typeof(IIntegrationPluginInstaller))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class RevitIntegrationPluginInstaller : IIntegrationPluginInstaller, IRevitAddInInstaller, IPluginInstallationsUpdater
	{
		// Private fields
		// --------------
		private static readonly Guid PackageGuid = Guid.Parse("1cb791b2-1dd0-4142-8d23-544f731fc810");

		/// <summary>
		/// Combined with ComponentRootDirectory in GetPackageFilePath, so writers and readers of
		/// the package use the same path.
		/// </summary>
		private const string RevitPackageFileName = "RevitAddIn.zip";

		/// <summary>
		/// Held for the whole of InstallAsync and UpdatePackageAsync, so a user install never reads
		/// the zip while an update is rewriting it.
		/// </summary>
		private readonly AsyncLock mOperationsLock = new AsyncLock();

		private readonly sybelio.IO.IFileSystem mFileSystem;
		private readonly IRevitLocator mRevitLocator;
		private readonly ISettingsManager mSettingsManager;
		private readonly IMultiButtonDialog mMultiButtonDialog;

		private readonly IRevitSettingsProvider mSettingsProvider;
		private readonly IPopupNotificationsQueue mPopuNotificationQueue;
		private readonly INotificationsQueue mNotificationsQueue;


		private readonly IRevitAddInsFoldersLocator mRevitAddInsFoldersLocator;
		private readonly IRevitAddInInstallationsProvider mInstallationsProvider;

		private readonly RevitAddInUpdater mUpdater;


		/// <summary>
		/// Written by UpdatePackageAsync only after a package really changed, and reported through
		/// Packages.
		/// </summary>
		private VersionInfo CurrentAddInVersion
		{
			get { return mSettingsProvider.Version; }
		}

		// IIntegrationPluginInstaller
		// ---------------------------
		public Guid ID
		{
			get { return RevitSettings.PluginGuid; }
		}

		public IEnumerable<IntegrationPluginPackageInfo> Packages
		{
			get { return new[] { IntegrationPluginPackageInfo.Create(PackageGuid, CurrentAddInVersion, 0) }; }
		}

		public string PluginName
		{
			get { return "Revit integration"; }
		}

		public VersionInfo IntegrationVersion
		{
			get { return null; }
		}

		public async Task<IntegrationPluginUpdateResult> UpdatePackagesAsync(IntegrationPluginPackagesUpdateData packagesUpdateData)
		{
			IntegrationPluginUpdateResult result = null;

			IEnumerable<IntegrationPluginPackageUpdateData> updatedPackages = packagesUpdateData.UpdatedPackages;
			// Only the first entry whose ID matches PackageGuid is used and the rest are ignored.
			// With no match the result is NotUpdated and the lock is never taken.
			IntegrationPluginPackageUpdateData modelUpdateData = updatedPackages.FirstOrDefault(p => p.PackageInfo.ID == PackageGuid);
			
			if (modelUpdateData != null)
			{
				result = await UpdatePackageAsync(modelUpdateData.PackageData.Bytes).ConfigureAwait(false);
			}
			else
			{
				result = IntegrationPluginUpdateResult.NotUpdated;
			}

			return result;
		}

		public Task<IntegrationPluginUpdateResult> UpdateFromBuildInVersionAsync()
		{
			// Embedded bytes go through the same write-and-version path as downloaded packages.
			return UpdatePackageAsync(Resources.RevitAddin);
		}

		public async Task InstallAsync()
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				try
				{
					// Null means either that no Revit installation was found or that the dialog
					// closed without a button click. Both cases show "Revit is not available".
					RevitInstallationInfo revitInstallation = await AskUserToSelectInstallationAsync().ConfigureAwait(false);
					if (revitInstallation != null)
					{
                        // The target folder is chosen by the selected installation's VersionName,
                        // so each Revit version gets its own user add-ins folder.
                        DirectoryPath addInsDirectoryPath = mRevitAddInsFoldersLocator.LocateUserAddInsFolderForVersion(revitInstallation.VersionName);

						await InstallAddInAsync(addInsDirectoryPath).ConfigureAwait(false);
					}
					else
					{
						mPopuNotificationQueue.PushNotification("Revit is not available");
					}
				}
				catch (Exception exception)
				{
					Log.Error(exception, "Error while installing Revit Add-In");
					mPopuNotificationQueue.PushNotification("Revit Plugin installation failed");
				}
			}
		}

		public Task<bool> HasOutdatedInstallationsAsync()
		{
			return mUpdater.HasAddInsToUpdateAsync();
		}

		public Task<bool> HasOlderInstallationsAsync(VersionInfo relativeToVersion)
		{
			return mUpdater.HasOlderInstallationsAsync(relativeToVersion);
		}

		public async Task UpdateOutdatedInstallationsAsync()
		{
			FilePath packageFilePath = GetPackageFilePath();
			// Reads the zip last written by UpdatePackageAsync and hands its bytes to the updater
			// for every outdated installation.
			await mUpdater.UpdateInstalledAddInsAsync(mFileSystem.ReadFileBytes(packageFilePath)).ConfigureAwait(false);
		}

		private async Task<RevitInstallationInfo> AskUserToSelectInstallationAsync()
		{
			RevitInstallationInfo result = null;

			IEnumerable<RevitInstallationInfo> availableInstallations = await mRevitLocator.LocateAsync().ConfigureAwait(false);
			if (availableInstallations.Any())
			{
				var options = new MultiButtonDialogOptions { Caption = "Select installation", CloseOnButtonClick = true };

				foreach (var installation_ in availableInstallations)
				{
					// Each button's lambda captures its own copy of the installation.
					RevitInstallationInfo installation = installation_;

					options.AddButton(installation.DisplayName, () =>
						{
							// Runs on a button click. Because CloseOnButtonClick is set, the
							// awaited ShowDialogAsync returns afterwards with result holding the
							// chosen installation.
							result = installation;
						});
				}

				await mMultiButtonDialog.ShowDialogAsync(options).ConfigureAwait(false);
			}

			return result;
		}

		private async Task<IntegrationPluginUpdateResult> UpdatePackageAsync(byte[] packageBytes)
		{
			IntegrationPluginUpdateResult result = null;

			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				// Passes this installer along with the plugin name, new bytes and target path. The
				// action decides whether the stored package actually changes.
				var action = new CreateOrUpdatePackageAction(
					mFileSystem,
					mNotificationsQueue,
					this,
					new CreateOrUpdatePackageActionParams(PluginName, packageBytes, GetPackageFilePath()));
				CreateOrUpdatePackageResult updatePackageResult = await action.ExecuteAsync().ConfigureAwait(false);

				// Saving the version only on a real update keeps Packages from advertising a
				// version that was never written.
				if (updatePackageResult.HasUpdatedPackage)
				{
					// save version info
					mSettingsProvider.Version = updatePackageResult.Manifest.Version;
				}

				result = updatePackageResult.ToIntegrationPluginUpdateResult();
			}

			return result;
		}

		private async Task InstallAddInAsync(DirectoryPath addInsDirectoryPath)
		{
			FilePath packageFilePath = GetPackageFilePath();
			byte[] packageBytes = await mFileSystem.ReadFileBytesAsync(packageFilePath).ConfigureAwait(false);

			var action = new InstallRevitAddInAction(mFileSystem, mSettingsManager, mInstallationsProvider,
				new InstallRevitAddInActionParams(packageBytes, addInsDirectoryPath, RevitAddInInstallOptions.None)
			);
			InstallRevitAddInResult result = await action.ExecuteAsync().ConfigureAwait(false);

			// Any status not listed here produces no popup.
			switch (result.Status)
			{
				case InstallRevitAddInStatus.Success:
					mPopuNotificationQueue.PushNotification("Revit Plugin installed successfully");
					break;

				case InstallRevitAddInStatus.PackageIsNotValid:
					mPopuNotificationQueue.PushNotification("Revit Plugin installation failed", "Package is invalid", "MessageDialogErrorIconGeometry");
					break;

				case InstallRevitAddInStatus.AddInAlreadyInstalled:
					mPopuNotificationQueue.PushNotification("Revit Plugin installation failed", "The Plugin is alrady installed",
						"MessageDialogWarningIconGeometry");
					break;

				case InstallRevitAddInStatus.AddInFilesAreInUse:
					mPopuNotificationQueue.PushNotification("Revit Plugin installation failed", "Stop Revit and try again",
						"MessageDialogWarningIconGeometry");
					break;
			}
		}

		private FilePath GetPackageFilePath()
		{
			return mSettingsProvider.ComponentRootDirectory.GetFilePath(RevitPackageFileName);
		}

		[ImportingConstructor]
		public RevitIntegrationPluginInstaller(sybelio.IO.IFileSystem fileSystem, IRevitLocator revitLocator,
			ISettingsManager settingsManager, IMultiButtonDialog multiButtonDialog, IRevitSettingsProvider settingsProvider,
			INotificationsQueue notificationsQueue, IPopupNotificationsQueue popupNotificationsQueue, IRevitAddInsFoldersLocator revitAddInsFoldersLocator,
			IRevitAddInInstallationsProvider installationsProvider)
		{
			mFileSystem = fileSystem;
			mRevitLocator = revitLocator;
			mSettingsManager = settingsManager;
			mSettingsProvider = settingsProvider;
			mMultiButtonDialog = multiButtonDialog;

			mNotificationsQueue = notificationsQueue;
			mPopuNotificationQueue = popupNotificationsQueue;

			mInstallationsProvider = installationsProvider;
			mRevitAddInsFoldersLocator = revitAddInsFoldersLocator;

			// The updater is built here from the same dependencies rather than imported, so it
			// reads the same settings provider that UpdatePackageAsync writes.
			mUpdater = new RevitAddInUpdater(mFileSystem, mSettingsManager, mSettingsProvider, mPopuNotificationQueue, installationsProvider);
		}
	}
}
