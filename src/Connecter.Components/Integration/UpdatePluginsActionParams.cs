/*
 * Carries the installations to update, each paired with its plugin data, plus the extraction
 * options for a plugin update action.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration
{
    internal class UpdatePluginsActionParams
    {
        /// <summary>
        /// Pairs one plugin package with every given installation. The Select is lazy, so new
        /// PluginUpdateData objects are created each time Installations is enumerated.
        /// </summary>
        public static UpdatePluginsActionParams SinglePluginToMultipleInstalls(PluginData pluginData, IEnumerable<PluginInstallationInfo> installations, PluginExtractionOptions extractionOptions)
        {
            return new UpdatePluginsActionParams(installations.Select(i => new PluginUpdateData(i, pluginData)), extractionOptions);
        }

        public IEnumerable<PluginUpdateData> Installations { get; private set; }

        public PluginExtractionOptions ExtractionOptions { get; private set; }

        public UpdatePluginsActionParams(IEnumerable<PluginUpdateData> installations, PluginExtractionOptions extractionOptions)
        {
            Installations = installations;
            ExtractionOptions = extractionOptions;
        }
    }
}
