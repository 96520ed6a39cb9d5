/*
 * Outcome of a plugin install: four specific reasons, Success, or a generic Fail.
 */
namespace Connecter.Extensibility
{
    public enum PluginInstallCommandResult
    {
        PluginNotFound,
        PluginAlreadyInstalled,
        PluginNotCompatible,
        PluginCorrupted,
        Success,
        Fail
    }
}
