/*
 * Builds the action that requests a plugin's removal, with the plugin name as its data and a new
 * GUID from ActionInfo.
 */
namespace Connecter.Extensibility.PluginManagement
{
    internal static class PluginActions
    {
        public const string RemovePluginActionName = "RemovePlugin";

        public static ActionInfo CreateRemovePluginAction(string pluginName)
        {
            return new ActionInfo(RemovePluginActionName, pluginName);
        }
    }
}
