/*
 * Result of a plugin extraction, holding the plugin root folders that were produced; success
 * depends only on whether that list has any items, and cancellation is its negation.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration
{
    internal class PluginExtractionResult
    {
        public static PluginExtractionResult Canceled() => new PluginExtractionResult();

        public static PluginExtractionResult Successful(IEnumerable<IO.DirectoryPath> pluginRootFolderPaths) =>
            new PluginExtractionResult {PluginRootFolderPaths = pluginRootFolderPaths};

        private PluginExtractionResult()
        {
            this.PluginRootFolderPaths = Enumerable.Empty<IO.DirectoryPath>();
        }

        public bool IsCanceled => !IsSuccessful;

        /// <summary>
        /// Successful with an empty sequence therefore reports IsCanceled as true.
        /// </summary>
        public bool IsSuccessful => PluginRootFolderPaths.Any();

        public IEnumerable<IO.DirectoryPath> PluginRootFolderPaths { get; private set; }
    }
}
