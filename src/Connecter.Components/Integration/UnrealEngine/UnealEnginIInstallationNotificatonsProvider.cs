/*
 * Supplies Unreal Engine installation notifications by passing "Unreal Engine" as the application
 * name to the base provider and replacing its success popup.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  using System;

  internal class UnealEnginIInstallationNotificatonsProvider : PluginInstallationNotificatonsProvider
  {
    private const Int32 SuccessPopupNotificationDelayInSeconds = 15;

    public UnealEnginIInstallationNotificatonsProvider() : base("Unreal Engine")
    {
    }

    public override IPopupNotification InstallSuccessful()
    {
      // The success popup lasts 15 seconds and tells the user to restart the editor and enable the
      // plugin.
      return new PopupNotification(
        message: String.Format("{0} plugin installed successfully", ApplicationName),
        shortDescription: "Restart Unreal Editor if it's running and go to\nEdit -> Plugins and enable the 'Connecter Integration' plugin",
        duration: TimeSpan.FromSeconds(SuccessPopupNotificationDelayInSeconds));
    }
  }
}
