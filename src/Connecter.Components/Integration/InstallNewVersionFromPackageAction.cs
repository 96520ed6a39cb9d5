/*
 * Lets the user pick a plugin .zip package, then installs or updates from it. ExecuteAsync asks
 * for the file, reads its bytes through the file system and has the install data factory turn them
 * into PluginData. It then hands off to UpdatePluginAction when existing installations were passed
 * in, or to InstallPluginAction otherwise. The injected services are not used here beyond being
 * passed on to those actions. Any exception along the way is logged and becomes the provider's
 * InstallingFailed popup.
 */
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Services;
using sybelio.IO;
using sybelio.Diagnostics;

namespace Connecter.Components.Integration
{
	internal class InstallNewVersionFromPackageAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly IMessageDialog mMessageDialog;
		private readonly ISettingsManager mSettingsManager;
		private readonly IFileBrowserDialog mFileBrowserDialog;
		private readonly IFolderBrowserDialog mFolderBrowserDialog;
		private readonly IPluginInstallDataFactory mInstallDataFactory;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly IPluginInstallationsProvider mInstallationsProvider;
		private readonly IPluginInstallationNotificationsProvider mNotificationsProvider;
		private readonly IApplicationPluginsFoldersLocator mApplicationPluginsFolderLocator;

		/// <summary>
		/// Taken from the params at construction. An empty sequence selects the fresh-install path;
		/// otherwise the same sequence is handed whole to the update action.
		/// </summary>
		private readonly System.Collections.Generic.IEnumerable<PluginInstallationInfo> mExistingInstallations;

		public InstallNewVersionFromPackageAction(
			IFileSystem fileSystem,
			IMessageDialog messageDialog,
			ISettingsManager settingsManager,
			IFileBrowserDialog fileBrowserDialog,
			IFolderBrowserDialog folderBrowserDialog,
			IApplicationPluginsFoldersLocator pluginsFolderLocator,
			IPopupNotificationsQueue popupNotificationsQueue,
			IPluginInstallationNotificationsProvider notificationsProvider,
			IPluginInstallationsProvider pluginInstallationsProvider,
			IPluginInstallDataFactory installDataFactory,
			InstallNewVersionFromPackageActionParams actionParams)
		{
			mFileSystem = fileSystem;
			mMessageDialog = messageDialog;
			mSettingsManager = settingsManager;
			mFileBrowserDialog = fileBrowserDialog;
			mFolderBrowserDialog = folderBrowserDialog;
			mApplicationPluginsFolderLocator = pluginsFolderLocator;
			mPopupNotificationsQueue = popupNotificationsQueue;
			mNotificationsProvider = notificationsProvider;
			mInstallationsProvider = pluginInstallationsProvider;
			mInstallDataFactory = installDataFactory;

			mExistingInstallations = actionParams.ExistingInstallations;
		}

		public async Task ExecuteAsync()
		{
			try
			{
				var packageFilePath = await AskUserForPluginPackageAsync().ConfigureAwait(false);

				// When the dialog yields no path, the method returns without reading anything or
				// showing any popup.
				if (packageFilePath.IsNotNullOrEmpty())
				{
					var pluginData = await CreatePluginDataAsync(packageFilePath).ConfigureAwait(false);

					// With, say, two known installations, both go to one update action; with none,
					// a single fresh install runs.
					if (mExistingInstallations.Any())
						await UpdateExistingInstallationsAsync(pluginData).ConfigureAwait(false);
					else
						await InstallAsync(pluginData).ConfigureAwait(false);
				}
			}
			catch (System.Exception exception)
			{
				// This catch covers reading the file, building plugin data and the chosen action.
				// Whether the update or install path threw, the user sees the same install-failed
				// popup.
				Log.Error(exception, "Error while installing new version for plugin");
				PushErrorWhileInstalingPluginNotification();
			}
		}

		private async Task<FilePath> AskUserForPluginPackageAsync()
		{
			// The filter limits the dialog to .zip files under the label "Archive".
			return await mFileBrowserDialog.BrowseForFileAsync("Select plugin",
				new DialogFilesFilter("Archive", ".zip")).ConfigureAwait(false);
		}

		private async Task InstallAsync(PluginData pluginData)
		{
			// A new InstallPluginAction is built on each call from the shared services, in
			// PluginInstallMode.Auto.
			var parameters = new InstallPluginActionParams(pluginData, PluginInstallMode.Auto);

			var installAction = new InstallPluginAction(
				mFileSystem,
				mMessageDialog,
				mSettingsManager,
				mFolderBrowserDialog,
				mApplicationPluginsFolderLocator,
				mPopupNotificationsQueue,
				mInstallationsProvider,
				mNotificationsProvider,
				parameters);

			await installAction.ExecuteAsync().ConfigureAwait(false);
		}

		private async Task UpdateExistingInstallationsAsync(PluginData pluginData)
		{
			var parameters = new UpdatePluginsActionParams(pluginData, mExistingInstallations);

			var updateAction = new UpdatePluginAction(
				mFileSystem,
				mSettingsManager,
				mPopupNotificationsQueue,
				mInstallationsProvider,
				mNotificationsProvider,
				parameters);

			await updateAction.ExecuteAsync().ConfigureAwait(false);
		}

		private async Task<PluginData> CreatePluginDataAsync(FilePath packageFilePath)
		{
			// The whole archive is read into memory before the factory sees it.
			var packageArchiveBytes = await mFileSystem.ReadFileBytesAsync(packageFilePath).ConfigureAwait(false);
			var pluginData = await mInstallDataFactory.CreatePluginDataFromPackageArchiveAsync(packageArchiveBytes).ConfigureAwait(false);
			return pluginData;
		}

		private void PushErrorWhileInstalingPluginNotification()
		{
			mPopupNotificationsQueue.PushNotification(mNotificationsProvider.InstallingFailed());
		}
	}
}
