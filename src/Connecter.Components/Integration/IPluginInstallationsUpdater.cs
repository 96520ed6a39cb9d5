/*
 * Contract for checking asynchronously whether installations are older than a given version, and
 * for updating outdated installations.
 */
namespace Connecter.Components.Integration
{
  using System.Threading.Tasks;

  using Connecter;

  internal interface IPluginInstallationsUpdater
  {
    Task<bool> HasOlderInstallationsAsync(VersionInfo relativeToVersion);

    Task UpdateOutdatedInstallationsAsync();
  }
}
