namespace Connecter.Integration
{
    /// <summary>
    /// Result associated with the update process for one plugin.
    /// </summary>
    class UpdatePluginResult
    {
        /// <summary>
        /// One factory per UpdatePluginStatus value. Name and status are set only in the
        /// constructor and never change afterwards.
        /// </summary>
        public static UpdatePluginResult UpToDate(string pluginName)
        {
            return new UpdatePluginResult(pluginName, UpdatePluginStatus.AlreadyUpToDate);
        }

        public static UpdatePluginResult Updated(string pluginName)
        {
            return new UpdatePluginResult(pluginName, UpdatePluginStatus.Updated);
        }

        public static UpdatePluginResult Failed(string pluginName)
        {
            return new UpdatePluginResult(pluginName, UpdatePluginStatus.UpdateFailed);
        }

        /// <summary>
        /// Name of plugin, e.g. "Publish to Sketchfab".
        /// </summary>
        public string PluginName { get; private set; }

        /// <summary>
        /// Final update status of this plugin.
        /// </summary>
        public UpdatePluginStatus Status { get; private set; }

        public UpdatePluginResult(string pluginName, UpdatePluginStatus status)
        {
            this.PluginName = pluginName;
            this.Status = status;
        }
    }
}
