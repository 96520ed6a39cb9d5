using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// Result of removing plugin installations from plugin roots.
    /// </summary>
    internal class PluginInstallationRemoveResult
    {
        /// <summary>
        /// Has IsSuccessful false and, because of the private constructor, an empty result list.
        /// </summary>
        public static PluginInstallationRemoveResult Canceled()
        {
            return new PluginInstallationRemoveResult();
        }

        public static PluginInstallationRemoveResult Successful(IEnumerable<PluginInstallResult> removePluginResults)
        {
            return new PluginInstallationRemoveResult
            {
                IsSuccessful = true,
                RemovePluginResults = removePluginResults
            };
        }

        /// <summary>
        /// Removal was canceled. This can happen when admin privilages are required for removal
        /// and the user cancelled the UAC prompt. Also, this can happen if the uninstaller is not installed.
        /// </summary>
        public bool IsCanceled => !IsSuccessful;

        /// <summary>
        /// Removal was successfully performed.
        /// </summary>
        public bool IsSuccessful { get; private set; }

        /// <summary>
        /// Results of removing all plugins which were not already missing in the plugin root folder.
        /// </summary>
        public IEnumerable<PluginInstallResult> RemovePluginResults { get; private set; }

        /// <summary>
        /// Instances come only from the factory methods, and a canceled result never returns null
        /// here.
        /// </summary>
        private PluginInstallationRemoveResult()
        {
            RemovePluginResults = Enumerable.Empty<PluginInstallResult>();
        }
    }
}
