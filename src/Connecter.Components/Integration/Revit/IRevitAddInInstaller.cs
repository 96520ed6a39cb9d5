/*
 * Revit add-in installer contract that adds an outdated-installation check and an install step to
 * the updater contract.
 */
namespace Connecter.Components.Integration.Revit
{
  using System.Threading.Tasks;

  internal interface IRevitAddInInstaller : IPluginInstallationsUpdater
  {
    Task<bool> HasOutdatedInstallationsAsync();

    Task InstallAsync();
  }
}
