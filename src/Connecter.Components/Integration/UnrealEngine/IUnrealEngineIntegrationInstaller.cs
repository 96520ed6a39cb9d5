/*
 * Unreal Engine plugin installer that extends the updater contract. It exposes the current plugin
 * version, checks for outdated installations, installs automatically or manually, uninstalls, and
 * lists the available plugins.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  using Connecter;

  using System.Collections.Generic;
  using System.Threading.Tasks;

  internal interface IUnrealEngineIntegrationInstaller : IPluginInstallationsUpdater
  {
    VersionInfo CurrentPluginVersion { get; }

    Task<bool> HasOutdatedInstallationsAsync();

    Task InstallPluginAsync();

    Task ManuallyInstallPluginAsync();

    Task UninstallPluginAsync();

    Task<IEnumerable<UnrealEnginePluginData>> GetAvailablePluginsAsync();
  }
}
