/*
 * Supplies popup notifications for the plugin install, uninstall and update flows. Each flow has
 * an in-progress, a success, a full failure and an in-some-folders failure notification, and there
 * is also a message text for multiple found installations. Only the uninstall failure takes a
 * PluginInstallStatus.
 */
namespace Connecter.Components.Integration
{
  using Connecter;

  internal interface IPluginInstallationNotificationsProvider
  {
    string MultipleInstallationFoundMessage { get; }

    IPopupNotification InstallingFailed();

    IPopupNotification InstallingInSomeFoldersFailed();

    IPopupNotification InstallingPlugin();

    IPopupNotification InstallSuccessful();

    IPopupNotification UninstallFailed(PluginInstallStatus status);

    IPopupNotification UninstallingInSomeFoldersFailed();

    IPopupNotification UninstallingPluging();

    IPopupNotification UninstallSuccessful();

    IPopupNotification UpdatingFailed();

    IPopupNotification UpdatingInSomeFoldersFailed();

    IPopupNotification UpdatingPlugin();

    IPopupNotification UpdatingSuccessful();
  }
}
