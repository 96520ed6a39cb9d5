/*
 * Raised by UpdateConnecterCfgAction when the settings path is empty or no file exists there,
 * before anything is read.
 */
using System;

namespace Connecter.Workspace.Core
{
    [Serializable]
    public class SettingsFileNotFoundExecption : WorkspaceManagementException
    {
        public SettingsFileNotFoundExecption() { }
        public SettingsFileNotFoundExecption(string message) : base(message) { }
        public SettingsFileNotFoundExecption(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Restores an instance from serialized data, matching the Serializable attribute.
        /// </summary>
        protected SettingsFileNotFoundExecption(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
