/*
 * Carries the settings and directory paths that a catalogue run needs; both properties can still
 * be set after construction.
 */
using System.Collections.Immutable;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.IO;

namespace Connecter.ViewModels.ImageItemsCatalogger
{
    internal class CatalogueItemsActionParams
    {
        public ImageItemsCataloggerSettings Settings { get; set; }

        /// <summary>
        /// The paths are held in an ImmutableArray, so the collection itself cannot change; only
        /// the property can be reassigned.
        /// </summary>
        public ImmutableArray<DirectoryPath> DirectoryPaths { get; set; }

        public CatalogueItemsActionParams(
            ImageItemsCataloggerSettings settings,
            ImmutableArray<DirectoryPath> directoryPaths)
        {
            this.Settings = settings;
            this.DirectoryPaths = directoryPaths;
        }
    }
}
