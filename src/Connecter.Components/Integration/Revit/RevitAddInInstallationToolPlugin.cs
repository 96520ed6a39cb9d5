/*
 * Adds a menu entry to the host that installs, updates and lists Revit add-in installations. Run
 * shows a loading dialog while it queries the installations provider and the installer. It then
 * builds a button dialog: "View installations" only when installations exist, "Update" only when
 * outdated ones are found, and "Install" always. Each button handler either opens a further dialog
 * listing installation folders or hands work to the installer without waiting for it.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Components.Integration.Revit
{
	/// <summary>
	/// NonShared makes MEF create a fresh plugin instance for each import instead of reusing one.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IIntegrationPlugin))]
	class RevitAddInInstallationToolPlugin : IntegrationPluginBase
	{
		private readonly IMultiButtonDialog mMultiButtonDialog;
		private readonly IRevitAddInInstaller mRevitAddInInstaller;
		private readonly IPopupNotificationsQueue mPopuNotificationQueue;
		private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
		private readonly IRevitAddInInstallationsProvider mRevitAddInInstallationsLocator;

		/// <summary>
		/// MEF supplies all five services through this constructor when it composes the plugin.
		/// </summary>
		[ImportingConstructor]
		public RevitAddInInstallationToolPlugin(
			IMultiButtonDialog multiButtonDialog,
			IRevitAddInInstaller revitAddInInstaller,
			IPopupNotificationsQueue popupNotificationsQueue,
			ILoadingDialogPresenterService loadingDialogPresenterService,
			IRevitAddInInstallationsProvider revitAddInInstallationsLocator
		)
			: base("Revit Integration Installer", PluginAvailability.Enabled, IntegrationPluginGroups.Revit, 115)
		{
			mMultiButtonDialog = multiButtonDialog;
			mRevitAddInInstaller = revitAddInInstaller;
			mPopuNotificationQueue = popupNotificationsQueue;
			mLoadingDialogPresenterService = loadingDialogPresenterService;
			mRevitAddInInstallationsLocator = revitAddInInstallationsLocator;
		}

		public override async void Run()
		{
			// ConfigureAwait(false) lets the rest of Run continue on whatever thread completes the
			// await, not necessarily the caller's.
			var loadingDialog = await mLoadingDialogPresenterService.ShowLoadingDialogAsync("Gathering data...").ConfigureAwait(false);

			try
			{
				var menuOptions = new MultiButtonDialogOptions
				{
					Caption = "Revit Integration Installer",
					CloseOnButtonClick = true
				};

				//Has installations?
				try
				{
					// This check has its own try block, so a failure here only drops the "View
					// installations" button and the menu is still shown.
					bool hasInstallations = await mRevitAddInInstallationsLocator.HasInstallationsAsync().ConfigureAwait(false);
					if (hasInstallations)
					{
						menuOptions.AddButton("View installations", OnViewInstallationsButtonClick);
					}
				}
				catch (System.Exception exception)
				{
					Log.Error(exception, "Error while checking existing AddIn installations");
				}




				//Update 
				try
				{
					// As with the installations check, an error here only omits the "Update"
					// button.
					var hasOutdatedInstallations = await mRevitAddInInstaller.HasOutdatedInstallationsAsync().ConfigureAwait(false);
					if (hasOutdatedInstallations)
					{
						menuOptions.AddButton("Update", OnUpdateAddInButtonClick);
					}
				}
				catch (System.Exception exception)
				{
					Log.Error(exception, "Error while checking for AddIns to upate");
				}


				//Vanilla install
				menuOptions.AddButton("Install", OnAutomaticInstallButtonClick);
				
				mMultiButtonDialog.ShowDialogAsync(menuOptions);
			}
			catch (System.Exception exception)
			{
				Log.Error(exception, "Error when building view");
			}

			finally
			{
				// Runs even when building the menu throws, so the loading indicator is stopped in
				// every case.
				loadingDialog.StopLoadingAsync();
			}

		}


		private async void OnViewInstallationsButtonClick()
		{
			try
			{
				var revitAddInInstallationInfos = await mRevitAddInInstallationsLocator.GetInstallationsAsync().ConfigureAwait(false);

				// An empty result produces a popup notification instead of an empty dialog.
				if (revitAddInInstallationInfos.Any())
				{
					var menuOptions = new MultiButtonDialogOptions()
					{
						Caption = "Installations",
						CloseOnButtonClick = true
					};

					foreach (var installation in revitAddInInstallationInfos)
					{
						// Each button's lambda captures its own loop variable, so clicking a
						// button opens that particular installation's add-ins folder.
						menuOptions.AddButton(
							$"Version: {installation.Version}, Add-Ins Folder {installation.RevitAddInsDirectoryPath}"
							, () =>
							{
								WindowsUtils.OpenDirectoryInExplorer(installation.RevitAddInsDirectoryPath);
							});
					}

					mMultiButtonDialog.ShowDialogAsync(menuOptions);
				}
				else
				{
					mPopuNotificationQueue.PushNotification("No Revit plugin installations found");
				}
			}
			catch (System.Exception exception)
			{
				Log.Error(exception, "Error in OnViewInstallationsButtonClick");
			}
		}

		private void OnUpdateAddInButtonClick()
		{
			// The returned task is not awaited, so the click handler returns at once while the
			// update proceeds.
			mRevitAddInInstaller.UpdateOutdatedInstallationsAsync();
		}

		private void OnAutomaticInstallButtonClick()
		{
			mRevitAddInInstaller.InstallAsync();
		}
	}
}
