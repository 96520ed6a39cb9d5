/*
 * A component-framework (MEF) plugin that shows a multi-button dialog for installing, updating,
 * listing and uninstalling the Cinema4D integration, passing each choice to the injected
 * installer. Before the dialog is shown, the installer's state decides which buttons appear:
 * Update only when outdated installations exist, and View and Uninstall only when installations
 * are known. Manual and package installs first ask the user for a folder or a zip file, and do
 * nothing when no path comes back. Exceptions raised while building or showing the dialog are
 * logged rather than rethrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Connecter.IO;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.Cinema4D
{
	/// <summary>
	/// Each import gets a new instance because of NonShared, so the injected services are not
	/// shared with other imports of this plugin.
	/// </summary>
	[Export(typeof(global::Connecter.Extensibility.Integration.IIntegrationPlugin))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal class Cinema4DToolPlugin
		: Connecter.Extensibility.Integration.IntegrationPluginBase
	{
		private readonly IFileSystem mFileSystem;
		private readonly IMessageDialog mMessageDialog;
		private readonly IMultiButtonDialog mMultiButtonDialog;
		private readonly IFileBrowserDialog mFileBrowserDialog;
		private readonly IFolderBrowserDialog mFolderBrowserDialog;
		private readonly ICinema4DIntegrationInstaller mInstaller;

		[ImportingConstructor]
		public Cinema4DToolPlugin(
			IFileSystem fileSystem,
			IMessageDialog messageDialog,
			IFolderBrowserDialog folderBrowserDialog,
			IFileBrowserDialog fileBrowserDialog,
			IMultiButtonDialog multiButtonDialog,
			ICinema4DIntegrationInstaller installer
		)
			: base("Cinema4D Integration Installer", Extensibility.PluginAvailability.Enabled,
				  Extensibility.Integration.IntegrationPluginGroups.Cinema4D, 90.0)
		{
			mFileSystem = fileSystem;
			mMessageDialog = messageDialog;
			mMultiButtonDialog = multiButtonDialog;
			mFileBrowserDialog = fileBrowserDialog;
			mFolderBrowserDialog = folderBrowserDialog;
			mInstaller = installer;
		}

		// ------------------------------------------------------------------------
		public override async void Run()
		{
			// Run is async void, so no caller can observe an exception that escapes it; this catch
			// logs such exceptions instead.
			try
			{
				await ShowActionsDialogAsync().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while installing Cinema4D plugin");
			}
		}

		// ------------------------------------------------------------------------
		private async Task ShowActionsDialogAsync()
		{
			try
			{
				var options = new MultiButtonDialogOptions()
				{
					Caption = "Cinema4D Integration Installer",
					CloseOnButtonClick = true
				};

				// This is awaited before any buttons are added, so the Update button appears only
				// when the installer reports outdated installations.
				bool has_updates = await mInstaller.HasOutdatedInstallationsAsync();

				if (has_updates)
					options.AddButton("Update", () => UpdatePluginAsync());

				options.AddButtons(
					new ButtonInfo("Automatic install", () => AutoInstallPluginAsync()),
					new ButtonInfo("Manual install", () => ManuallyInstallPluginAsync()),
					new ButtonInfo("Install New Version", () => InstallNewVersionFromPackgeAsync())
				);

				// Installations is read once here, when the dialog is built, so later changes do
				// not add or remove these two buttons.
				if (mInstaller.Installations.Any())
				{
					options.AddButton("View installations", () => ViewInstallationsAsync());
					options.AddButton("Uninstall", () => UninstallPluginAsync());
				}

				// Exit has no action; because CloseOnButtonClick is true, clicking it only closes
				// the dialog.
				options.AddButton("Exit");

				await mMultiButtonDialog.ShowDialogAsync(options).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while running tool");
			}
		}

		// ------------------------------------------------------------------------
		private Task UpdatePluginAsync()
		{
			return mInstaller.UpdateOutdatedInstallationsAsync();
		}

		// ------------------------------------------------------------------------
		private Task AutoInstallPluginAsync()
		{
			return mInstaller.InstallAsync();
		}

		// ------------------------------------------------------------------------
		private async Task ManuallyInstallPluginAsync()
		{
			// This is null when the user does not confirm the folder dialog with OK.
			DirectoryPath plugins_folder = await AskUserToSelectPluginsFolderAsync().ConfigureAwait(false);

			// A null or empty folder skips the install, so cancelling the dialog is not treated as
			// an error.
			if (plugins_folder.IsNotNullOrEmpty())
			{
				await mInstaller.InstallAsync(plugins_folder).ConfigureAwait(false);
			}
		}

		// ------------------------------------------------------------------------
		private async Task InstallNewVersionFromPackgeAsync()
		{
			// The file dialog is limited to zip files, the only package form this path accepts.
			DialogFilesFilter filter = DialogFilesFilter.ForExtension(IO.FileExtensions.ZIP);

			FilePath file_path = await mFileBrowserDialog.BrowseForFileAsync(filter)
				.ConfigureAwait(false);

			// A null or empty path skips both the file read and the install.
			if (file_path.IsNotNullOrEmpty())
			{
				byte[] file_bytes = await mFileSystem.ReadFileBytesAsync(file_path)
					.ConfigureAwait(false);

				await InstallFromBytesAsync(file_bytes).ConfigureAwait(false);
			}
		}

		// ------------------------------------------------------------------------
		private async Task InstallFromBytesAsync(byte[] fileBytes)
		{
			// The package update is awaited first, so the automatic install starts only after the
			// new bytes have been handed to the installer.
			await mInstaller.UpdatePackageAsync(fileBytes).ConfigureAwait(false);

			await mInstaller.InstallAsync().ConfigureAwait(false);
		}

		// ------------------------------------------------------------------------
		private async Task ViewInstallationsAsync()
		{
			var installations = mInstaller.Installations;

			// The list is checked again here, so an empty list still produces a message instead of
			// an empty dialog.
			if (installations.Any())
			{
				var sb = new StringBuilder();

				foreach (PluginInstallationInfo info in installations)
				{
					// Argument {2} is the version, {0} is the root folder and {1} is a newline
					// used twice, so each entry ends with a blank line, for example "Version: 2.0
					// Locaton: C:\Plugins\X" followed by two line breaks.
					sb.AppendFormat("Version: {2} Locaton: {0}{1}{1}", info.PluginRootFolderFullPath,
						Environment.NewLine, info.Version);
				}

				await mMessageDialog.ShowInfoAsync(sb.ToString()).ConfigureAwait(false);
			}
			else
			{
				await mMessageDialog.ShowInfoAsync("No installations found").ConfigureAwait(false);
			}
		}

		// ------------------------------------------------------------------------
		private Task UninstallPluginAsync()
		{
			return mInstaller.UninstallPluginAsync();
		}

		// ------------------------------------------------------------------------
		private async Task<DirectoryPath> AskUserToSelectPluginsFolderAsync()
		{
			// The path stays null unless the user chooses OK, and callers test for that.
			DirectoryPath dir_path = null;

			var options = new FolderBrowserDialogOptions("Select plugins folder");

			FolderBrowserDialogResult result = await mFolderBrowserDialog.ShowDialogAsync(options)
				.ConfigureAwait(false);

			if (result.UserChoice == DialogUserChoice.OK)
			{
				dir_path = result.DirectoryPath;
			}

			return dir_path;
		}
	}
}
