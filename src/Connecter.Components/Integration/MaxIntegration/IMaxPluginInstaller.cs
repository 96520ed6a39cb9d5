/*
 * Contract that exposes the Max integration version and can install a new version from a file or
 * reinstall the plugin.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  using System.Threading.Tasks;

  using Connecter;
  using Connecter.IO;

  internal interface IMaxPluginInstaller
  {
    VersionInfo IntegrationVersion { get; }

    Task InstallNewVersionAsync(FilePath filePath);

    Task ReinstallPluginAsync();
  }
}
