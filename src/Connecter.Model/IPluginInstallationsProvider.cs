namespace Connecter.Model
{
    /// <summary>
    /// Abstracts the functionality of accessing Tools installations.
    /// </summary>
    interface IPluginInstallationsProvider
    {
        /// <summary>
        /// Adds the record when it is absent, or replaces the existing one.
        /// </summary>
        void AddOrUpdateInstallation(PluginInstallationInfo installation);
        void RemoveInstallation(PluginInstallationInfo installation);
    }
}
