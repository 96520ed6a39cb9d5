/*
 * Script install options, either None (0) or ForceInstall (1).
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  internal enum ScriptInstallOptions
  {
    None = 0,
    ForceInstall = 1,
  }
}
