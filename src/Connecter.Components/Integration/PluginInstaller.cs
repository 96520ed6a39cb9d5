/*
 * Exposes install, uninstall and update as async operations. Each call builds a new action object
 * from the injected file system, installations provider and, except for uninstall, settings
 * manager. The action gets a parameter object wrapping the call's arguments, and its ExecuteAsync
 * result is returned unchanged. No state is kept between calls beyond the three dependencies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Components.Integration.InstallerActions;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integration
{
	internal class PluginInstaller
	{
		private readonly IFileSystem mFileSystem;
		private readonly ISettingsManager mSettingsManager;
		private readonly IPluginInstallationsProvider mInstallationsProvider;

		public PluginInstaller(IFileSystem fileSystem, ISettingsManager settingsManager, IPluginInstallationsProvider installationsProvider)
		{
			mFileSystem = fileSystem;
			mSettingsManager = settingsManager;
			mInstallationsProvider = installationsProvider;
		}

		public async Task<PluginInstallerResult> InstallPluginAsync(IEnumerable<DirectoryPath> appPluginsFolderPaths, PluginData pluginData, PluginExtractionOptions extractionOptions)
		{
			var action = new InstallPluginToApplicationAction(mFileSystem, mSettingsManager, mInstallationsProvider, new InstallPluginToApplicationActionParams(pluginData, appPluginsFolderPaths, extractionOptions));
			// ConfigureAwait(false) lets the continuation run without returning to the caller's
			// synchronization context; the other two methods use the same pattern.
			return await action.ExecuteAsync()
				.ConfigureAwait(false);
		}

		public async Task<PluginInstallerResult> UninstallPluginAsync(IEnumerable<PluginInstallationInfo> installations)
		{
			// Uninstalling needs no settings manager or extraction options, only the installations
			// to remove.
			var action = new UninstallPluginFromApplicationAction(mFileSystem, mInstallationsProvider, new UninstallPluginFromApplicationActionParams(installations));
			return await action.ExecuteAsync()
				.ConfigureAwait(false);
		}

		public async Task<PluginInstallerResult> UpdatePluginAsync(IEnumerable<PluginUpdateData> installations, PluginExtractionOptions extractionOptions)
		{
			var action = new UpdateInstalledPluginsAction(mFileSystem, mSettingsManager, mInstallationsProvider, new UpdateInstalledPluginsActionParams(installations, extractionOptions));
			return await action.ExecuteAsync()
				.ConfigureAwait(false);
		}
	}
}
