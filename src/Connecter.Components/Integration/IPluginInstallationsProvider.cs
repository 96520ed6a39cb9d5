/*
 * Contract for adding or updating, and for removing, plugin installation entries.
 */
namespace Connecter.Components.Integration
{
  internal interface IPluginInstallationsProvider
  {
    void AddOrUpdateInstallation(PluginInstallationInfo installation);

    void RemoveInstallation(PluginInstallationInfo installation);
  }
}
