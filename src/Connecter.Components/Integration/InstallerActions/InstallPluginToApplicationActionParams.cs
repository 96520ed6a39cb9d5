/*
 * Carries the inputs of the install action: the plugin data, the extraction options and the
 * application plugin folders to install into.
 */
using Connecter.IO;
using System.Collections.Generic;

namespace Connecter.Components.Integration.InstallerActions
{
    internal class InstallPluginToApplicationActionParams
    {
        public PluginData PluginData { get; private set; }

        public PluginExtractionOptions ExtractionOptions { get; private set; }

        public IEnumerable<DirectoryPath> AppPluginsFolderPaths { get; private set; }

        /// <summary>
        /// The single-folder form wraps its path in a one-element array, so the action always works
        /// with a sequence of target folders.
        /// </summary>
        public InstallPluginToApplicationActionParams(PluginData pluginData, DirectoryPath appPluginsFolderPath, PluginExtractionOptions extractionOptions)
            : this(pluginData, new[] { appPluginsFolderPath }, extractionOptions)
        {
        }

        public InstallPluginToApplicationActionParams(PluginData pluginData, IEnumerable<DirectoryPath> appPluginsFolderPath, PluginExtractionOptions extractionOptions)
        {
            PluginData = pluginData;
            AppPluginsFolderPaths = appPluginsFolderPath;
            ExtractionOptions = extractionOptions;
        }
    }
}
