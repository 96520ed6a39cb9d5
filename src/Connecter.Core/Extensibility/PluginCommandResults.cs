namespace Connecter.Extensibility
{
    /// <summary>
    /// Outcomes of a plugin install; Fail covers errors not listed by the other values.
    /// </summary>
    public enum PluginInstallCommandResult
    {
        PluginNotFound,
        PluginAlreadyInstalled,
        PluginNotCompatible,
        PluginCorrupted,
        Success,
        Fail
    }

    /// <summary>
    /// Outcomes of a plugin uninstall.
    /// </summary>
    public enum PluginUninstallCommandResult
    {
        PluginNotInstalled,
        Success
    }
}
