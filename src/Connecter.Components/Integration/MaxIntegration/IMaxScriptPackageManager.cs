/*
 * Manages one Max script package identified by a Guid and a name. It reports package info,
 * installs through InstallFromBuildInVersionAsync with options and returns a result, or installs
 * from raw package bytes.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  using System;
  using System.Threading.Tasks;

  using Connecter.Extensibility.Integration;

  internal interface IMaxScriptPackageManager
  {
    Guid PackageGuid { get; }

    string PackageName { get; }

    IntegrationPluginPackageInfo GetPackageInfo();

    Task<InstallScriptResult> InstallFromBuildInVersionAsync(ScriptInstallOptions options);

    Task InstallFromPackageAsync(byte[] packageBytes);
  }
}
