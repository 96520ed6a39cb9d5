/*
 * Returned by IToolPlugin.Initialize to say whether the plugin is kept or discarded.
 */
namespace Connecter.Extensibility
{
    public enum ToolPluginInitResult
    {
        Keep,
        Discard
    }
}
