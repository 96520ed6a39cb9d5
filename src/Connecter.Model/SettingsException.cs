using System;

namespace Connecter.Model
{
    /// <summary>
    /// Raised when a settings file cannot be loaded, updated or saved.
    /// </summary>
    [Serializable]
    public class SettingsException : Exception
    {
        public SettingsException(string message)
            : base(message)
        {
        }

        public SettingsException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
