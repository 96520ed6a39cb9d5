/*
 * Plugin installation notifications provider bound to the "Cinema4D" name.
 */
namespace Connecter.Components.Integration.Cinema4D {
  internal class Cinema4DNotificationsProvider : PluginInstallationNotificatonsProvider {
    public Cinema4DNotificationsProvider() : base("Cinema4D") {
    }
  }
}
