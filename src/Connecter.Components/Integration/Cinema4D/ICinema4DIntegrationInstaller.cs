/*
 * Contract for managing Cinema 4D plugin installations. It lists the known installations and
 * checks for outdated ones. It installs automatically or into a given folder, updates from raw
 * package bytes, and uninstalls. It also inherits the updater contract's version check and bulk
 * update.
 */
namespace Connecter.Components.Integration.Cinema4D
{
  using System.Collections.Generic;
  using System.Threading.Tasks;

  using Connecter.Extensibility.Integration;
  using Connecter.IO;

  internal interface ICinema4DIntegrationInstaller : IPluginInstallationsUpdater
  {
    IEnumerable<PluginInstallationInfo> Installations { get; }

    Task<bool> HasOutdatedInstallationsAsync();

    Task InstallAsync();

    Task InstallAsync(DirectoryPath folderPath);

    Task<IntegrationPluginUpdateResult> UpdatePackageAsync(byte[] packageBytes);

    Task UninstallPluginAsync();
  }
}
