/*
 * Integration plugin that exposes an installer menu for the Unreal Engine integration and
 * registers asset context menu commands. Initialize registers the commands. Run builds a
 * multi-button dialog whose buttons depend on the recorded installations and on an
 * outdated-installations check. The install, uninstall and update buttons start tasks on the
 * injected installer and return without waiting for them.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Model.Items;
using Connecter.Services;

namespace Connecter.Components.Integration.UnrealEngine
{
	/// <summary>
	/// NonShared creation gives every importer its own instance. The base receives a title, enabled
	/// availability, the Unreal group and 135, which is the same value the descriptor uses as its
	/// display ordering.
	/// </summary>
	[Export(typeof(IIntegrationPlugin))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal class UnrealEngineIntegrationComponent : IntegrationPluginBase
	{
		private readonly Connecter.Services.IMessageDialog mMessageDialog;
		private readonly IFolderBrowserDialog mFolderBrowserDialog;
		private readonly UnrealIntegrationMessageSender mMessageSender;
		private readonly IItemsContextMenuService mItemsContextMenuService;
		private readonly Connecter.Services.IMultiButtonDialog mMultiButtonDialog;
		private readonly UnrealEngineSettingsProvider mSettingsProvider;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly UAssetPackageExtractor mPackageExtractor;
		private readonly IUnrealEngineIntegrationInstaller mIntegrationInstaller;

		[ImportingConstructor]
		public UnrealEngineIntegrationComponent(Connecter.Services.IMessageDialog messageDialog, IFolderBrowserDialog folderBrowserDialog,
			UnrealIntegrationMessageSender messageSender, IItemsContextMenuService itemsContextMenuService, IMultiButtonDialog multiButtonDialog,
			UnrealEngineSettingsProvider settingsProvider, IUnrealEngineIntegrationInstaller integrationInstaller,
			IPopupNotificationsQueue popupNotificationsQueue, UAssetPackageExtractor packageExtractor) : base("Unreal Engine Integration Installer",
			PluginAvailability.Enabled, IntegrationPluginGroups.UnrealEngine, 135)
		{
			mMessageDialog = messageDialog;
			mFolderBrowserDialog = folderBrowserDialog;
			mMessageSender = messageSender;
			mItemsContextMenuService = itemsContextMenuService;
			mMultiButtonDialog = multiButtonDialog;
			mSettingsProvider = settingsProvider;
			mIntegrationInstaller = integrationInstaller;
			mPopupNotificationsQueue = popupNotificationsQueue;
			mPackageExtractor = packageExtractor;
		}

		public override PluginInitResult Initialize()
		{
			RegisterCommands();

			return PluginInitResult.Keep;
		}

		/// <summary>
		/// Async void, so callers cannot await it; failures while building the dialog or checking
		/// for outdated installations are logged here rather than thrown.
		/// </summary>
		public override async void Run()
		{
			try
			{
				var options = new MultiButtonDialogOptions {Caption = "Unreal Engine Integration Installer"};

				options.AddButton("View integration version", ViewPluginVersion);
				// Evaluated once, so the View installations and Uninstall buttons appear together
				// or not at all.
				bool hasPluginIstallations = mSettingsProvider.Installations.Any();

				if (hasPluginIstallations)
				{
					options.AddButton("View installations", ViewInstlalations);
				}

				options.AddButton("Automatic install", InstallPlugin, true);
				options.AddButton("Manual install", ManuallyInstallPlugin, true);

				if (hasPluginIstallations)
				{
					options.AddButton("Uninstall", UninstallPlugin, true);
				}

				// The dialog is shown only after this check completes, so the Update button
				// reflects the current state.
				bool hasOutdatedInstallations = await mIntegrationInstaller.HasOutdatedInstallationsAsync();

				if (hasOutdatedInstallations)
				{
					options.AddButton("Update", UpdatePlugin, true);
				}

				// The returned task is not awaited, so Run finishes once the dialog has started.
				mMultiButtonDialog.ShowDialogAsync(options);
			}
			catch (Exception e)
			{
				sybelio.Diagnostics.Log.Error(e, "Error while running tools");
			}
		}

		private void ViewPluginVersion()
		{
			mMessageDialog.ShowInfoAsync(mIntegrationInstaller.CurrentPluginVersion.ToString());
		}

		/// <summary>
		/// Lists one button per available plugin, labelled with its target engine version without
		/// the build part; ConfigureAwait(false) lets the rest of the method run off the calling
		/// context.
		/// </summary>
		private async void ViewAvailablePluginVersions()
		{
			try
			{
				var availablePluginsData = await mIntegrationInstaller.GetAvailablePluginsAsync().ConfigureAwait(false);

				var options = new MultiButtonDialogOptions {Caption = "Available plugins", CloseOnButtonClick = true};

				foreach (var data in availablePluginsData)
				{
					options.AddButton(data.TargetEngineVersion.ToDisplayString(), false);
				}

				mMultiButtonDialog.ShowDialogAsync(options);
			}
			catch (Exception e)
			{
				sybelio.Diagnostics.Log.Error(e, "Error while trying to show available versions");
			}
		}

		private void ViewInstlalations()
		{
			var options = new MultiButtonDialogOptions {Caption = "Unreal Engine Integration Installer"};

			foreach (var installation in mSettingsProvider.Installations)
			{
				string text = $"{installation.Version.ToString()}: {installation.PluginRootFolderFullPath}";
				// Each iteration's installation is captured separately, so every button opens its
				// own plugin root folder.
				options.AddButton(text, () => WindowsUtils.OpenDirectoryInExplorer(installation.PluginRootFolderFullPath));
			}

			mMultiButtonDialog.ShowDialogAsync(options);
		}

		private void InstallPlugin()
		{
			// Only a faulted task reaches the logging continuation; success and cancellation are
			// not logged.
			mIntegrationInstaller.InstallPluginAsync().ContinueWith(t => sybelio.Diagnostics.Log.Error(t.Exception, "Error while installing plugin"), TaskContinuationOptions.OnlyOnFaulted);
		}

		private void ManuallyInstallPlugin()
		{
			// Uses the same fault-only logging as InstallPlugin, for the manual install path.
			mIntegrationInstaller.ManuallyInstallPluginAsync().ContinueWith(t => sybelio.Diagnostics.Log.Error(t.Exception, "Error while manually installing plugin"), TaskContinuationOptions.OnlyOnFaulted);
		}

		private void UninstallPlugin()
		{
			mIntegrationInstaller.UninstallPluginAsync();
		}

		private void UpdatePlugin()
		{
			mIntegrationInstaller.UpdateOutdatedInstallationsAsync();
		}

		/// <summary>
		/// The commands share the same notification queue, message sender and package extractor
		/// instances.
		/// </summary>
		private void RegisterCommands()
		{
			mItemsContextMenuService.RegisterCommands(new ExtractAssetPakItemsContextMenuCommand(mFolderBrowserDialog, mPopupNotificationsQueue,
				mPackageExtractor),
				new ExtractAssetPakToActiveProjectItemsContextMenuCommand(mMultiButtonDialog, mPopupNotificationsQueue, mMessageSender,
					mPackageExtractor),
				new LocateAssetInUnrealItemsContextMenuCommand(mPopupNotificationsQueue, mMessageSender));
		}
	}
}
