/*
 * Outcome of a plugin uninstall: either PluginNotInstalled or Success.
 */
namespace Connecter.Extensibility
{
    public enum PluginUninstallCommandResult
    {
        PluginNotInstalled,
        Success
    }
}
