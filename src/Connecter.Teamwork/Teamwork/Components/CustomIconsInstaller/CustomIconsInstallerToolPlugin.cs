/*
 * Lets a user install or remove custom icon packages through chained multi-button dialogs. Run
 * opens a two-button menu. The install branch downloads the list of available packages behind a
 * loading dialog and offers one button per package. The uninstall branch asks the icons manager
 * for installed packages and offers one button per package, or reports that none are installed.
 * Each package button starts an async install or uninstall that reports its progress and outcome
 * as popup notifications. The plugin is available only in hosted Teamwork workspaces, and a
 * HideInternalFeaturesMessage switches it off.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility;
using Connecter.Services;
using Connecter.Teamwork.CustomIcons;
using ErrorMessages = Connecter.ErrorMessages;
using Log = sybelio.Diagnostics.Log;

namespace Connecter.Teamwork.Components.CustomIconsInstaller
{
    internal class CustomIconsInstallerToolPlugin : ToolPluginBase
    {
        private const string Title = "(INT) Custom Icons Installer";

        private readonly ICustomIconsManager mCustomIconsManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;

        /// <summary>
        /// Availability is decided once, from the active workspace type at construction:
        /// HostedTeamwork gives Enabled, and any other type gives NotAvailable.
        /// </summary>
        [ImportingConstructor]
        public CustomIconsInstallerToolPlugin(IMessageDialog messageDialog, ITeamworkModuleState teamworkModuleState, ICustomIconsManager customIconsManager,
            IPopupNotificationsQueue popupNotificationsQueue, IMultiButtonDialog multiButtonDialog, ILoadingDialogPresenterService loadingDialogPresenterService)
            : base(Title, teamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork ? PluginAvailability.Enabled : PluginAvailability.NotAvailable, double.MaxValue)
        {
            mMessageDialog = messageDialog;
            mMultiButtonDialog = multiButtonDialog;
            mCustomIconsManager = customIconsManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mLoadingDialogPresenterService = loadingDialogPresenterService;
            // Registering here means a later HideInternalFeaturesMessage makes the plugin
            // unavailable for the rest of this instance's life.
            MessageBus.RegistedMessageHandler<HideInternalFeaturesMessage>(OnHideInternalFeaturesMessageHandler);
        }

        public override void Run()
        {
            var options = new MultiButtonDialogOptions()
            {
                Caption = Title,
                CloseOnButtonClick = true,
            };

            options.SetButtons(new[]
            {
                new ButtonInfo("Install Package", OnInstallPackagesButtonClicked),
                new ButtonInfo("Uninstall Package", OnUninstallPackagesButtonClicked)
            });
            // The dialog task is not awaited, so Run returns as soon as the menu is shown. The
            // work happens in the button callbacks.
            mMultiButtonDialog.ShowDialogAsync(options);
        }

        /// <summary>
        /// Declared async void because it is a button callback. The catch block handles every
        /// failure, since no caller can observe the exception.
        /// </summary>
        private async void OnInstallPackagesButtonClicked()
        {
            var dialog = await mLoadingDialogPresenterService.CreateLoadingDialogAsync("Downlaoding icon packages...");
            try
            {
                // This is not awaited, so the loading dialog stays up while the download below
                // proceeds.
                dialog.ShowDialogAsync();
                var packages = await CustomIconsDownloader.DownloadAvailableIconsPackagesAsync();
                var options = new MultiButtonDialogOptions()
                {
                    Caption = "SELECT PACKAGE",
                    CloseOnButtonClick = true
                };

                // Each button's lambda captures its own package, so clicking a button installs
                // exactly that package.
                options.SetButtons(packages.Select(p => new ButtonInfo(p.Name, () => InstallPackage(p))));
                // Loading is stopped before the selection dialog opens, so the two dialogs do not
                // overlap.
                await dialog.StopLoadingAsync();
                mMultiButtonDialog.ShowDialogAsync(options);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while running {0}", Title);
            }
            finally
            {
                // Runs on both paths, so the loading dialog is stopped even when the download
                // throws.
                dialog.StopLoadingAsync();
            }
        }

        private async void OnUninstallPackagesButtonClicked()
        {
            try
            {
                var packages = await mCustomIconsManager.GetInstalledPackagesAsync();
                // An empty result shows an info message instead of a selection dialog with no
                // buttons.
                if (packages.Any())
                {
                    var options = new MultiButtonDialogOptions()
                    {
                        Caption = "SELECT PACKAGE TO UNINSTALL",
                        CloseOnButtonClick = true
                    };

                    options.SetButtons(packages.Select(p => new ButtonInfo(p.Name, () => UninstallPackage(p))));

                    mMultiButtonDialog.ShowDialogAsync(options);
                }
                else
                {
                    mMessageDialog.ShowInfo("No packages are installed");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while installing package");
            }
        }

        private async void InstallPackage(CustomIconsPackageInfoDTO package)
        {
            try
            {
                // The "installing" notice is pushed before awaiting the install, so the user sees
                // activity during a slow install.
                mPopupNotificationsQueue.PushNotification(PopupNotificationMessages.CustomIconsInstaller.InstallingPackage(package.Name));
                var result = await mCustomIconsManager.InstallPackageAsync(package.Guid);
                // The success text is the default. The switch replaces it only for listed failure
                // results, and any result it does not list keeps the success text. For example,
                // PackageCorrupted yields "Installation failed. This Package is corrupted".
                var resultString = PopupNotificationMessages.CustomIconsInstaller.PackageInstalledSuccessfully(package.Name);
                switch (result)
                {
                    case IconsPackageInstallResult.Success:
                        break;
                    case IconsPackageInstallResult.Fail:
                        resultString = "Installation failed";
                        break;
                    case IconsPackageInstallResult.PackageCorrupted:
                        resultString = "Installation failed. This Package is corrupted";
                        break;
                    case IconsPackageInstallResult.PackageAlreadyInstalled:
                        resultString = "Icons Package is already installed";
                        break;
                    case IconsPackageInstallResult.PackageNotFound:
                        resultString = "Icons Package not found";
                        break;
                }
                mPopupNotificationsQueue.PushNotification(resultString);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while installing package");
                // A thrown exception gets its own notification naming the package, separate from
                // the result-based messages above.
                mPopupNotificationsQueue.PushNotification(ErrorMessages.CustomIconsInstaller.ErrorWhileInstallingPackageWithName(package.Name));
            }
        }

        private async void UninstallPackage(CustomIconsPackage package)
        {
            try
            {
                await mCustomIconsManager.UninstallPackageAsync(package.Guid);
                // The success notice is pushed only after UninstallPackageAsync completes without
                // throwing.
                mPopupNotificationsQueue.PushNotification(PopupNotificationMessages.CustomIconsInstaller.PackageUninstalledSuccessfully(package.Name));
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while installing package");
                mPopupNotificationsQueue.PushNotification(ErrorMessages.CustomIconsInstaller.UninstallPackageWithNameFailed(package.Name));
            }
        }

        private void OnHideInternalFeaturesMessageHandler(HideInternalFeaturesMessage m)
        {
            // No code in this class sets Availability back to enabled after this.
            Availability = PluginAvailability.NotAvailable;
        }
    }
}
