namespace Connecter.Extensibility.PluginManagement
{
    internal static class PluginActions
    {
        public const string RemovePluginActionName = "RemovePlugin";

        /// <summary>
        /// Creates action info for RemovePlugin action.
        /// </summary>
        /// <param name="pluginName">name of a plugin to remove</param>
        /// <returns>created action info</returns>
        public static ActionInfo CreateRemovePluginAction(string pluginName)
        {
            // The action's data is the name of the plugin to remove.
            return new ActionInfo(RemovePluginActionName, pluginName);
        }
    }
}
