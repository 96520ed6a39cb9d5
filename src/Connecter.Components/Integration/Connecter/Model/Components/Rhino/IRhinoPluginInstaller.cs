/*
 * Synchronous contract for auto-installing the Rhino plugin or generating an install file.
 */
namespace Connecter.Model.Components.Rhino
{
  internal interface IRhinoPluginInstaller
  {
    void AutoInstall();

    void GenerateInstallFile();
  }
}
