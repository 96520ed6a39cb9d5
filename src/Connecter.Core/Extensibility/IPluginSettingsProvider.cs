using System;

namespace Connecter.Extensibility
{
    /// <summary>
    /// It is considered a settings provider too but additionally it has the NAME of the plugin it is
    /// associated with
    /// </summary>
    public interface IPluginSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Binds the provider to the named plugin's settings, so it must be called before settings
        /// are read.
        /// </summary>
        void Initialize(String pluginName);
    }
}
