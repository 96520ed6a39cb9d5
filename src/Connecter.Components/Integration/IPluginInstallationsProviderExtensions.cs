/*
 * Adds a whole sequence of plugin installations to a provider by passing each one, in order, to
 * its single-item AddOrUpdateInstallation method.
 */
using System.Collections.Generic;

namespace Connecter.Components.Integration {
    internal static class IPluginInstallationsProviderExtensions {
        public static void AddOrUpdateInstallations(this IPluginInstallationsProvider provider, IEnumerable<PluginInstallationInfo> pluginInstallations) {
            foreach (var installation in pluginInstallations) {
                provider.AddOrUpdateInstallation(installation);
            }
        }
    }
}
