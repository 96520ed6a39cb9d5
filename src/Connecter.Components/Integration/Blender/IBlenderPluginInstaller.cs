/*
 * Contract for installing the Blender plugin and for updating it from raw package bytes, which
 * returns an update result.
 */
namespace Connecter.Components.Integration.Blender
{
  using System.Threading.Tasks;

  using Connecter.Extensibility.Integration;

  internal interface IBlenderPluginInstaller
  {
    Task InstallAsync();

    Task<IntegrationPluginUpdateResult> UpdatePackageAsync(byte[] packageData);
  }
}
