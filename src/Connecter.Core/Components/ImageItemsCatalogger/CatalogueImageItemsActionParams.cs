/*
 * Bundles the inputs of one image-items cataloguing run: the repository folders to scan, a filter
 * for folders to leave out, a cancellation token and the cataloguing options. Each value is set
 * once by the constructor and cannot be changed afterwards.
 */
using Connecter.IO;
using sybelio.IO;
using System.Collections.Immutable;
using System.Threading;
using System.Windows;

namespace Connecter.Components.ImageItemsCatalogger
{
    public class CatalogueImageItemsActionParams
    {
        public ImmutableArray<DirectoryPath> RepositoryPaths { get; private set; }
        public CancellationToken Cancellation { get; private set; }
        public ImageItemsCatalogueOptions Options { get; private set; }

        public FilesFilter FoldersExcludeFilter { get; private set; }

        /// <summary>
        /// Arguments are stored as given, with no null or emptiness checks. The cancellation token
        /// comes before the options here, unlike the property order above.
        /// </summary>
        public CatalogueImageItemsActionParams(ImmutableArray<DirectoryPath> repositoryPaths,
            FilesFilter foldersExcludeFilter,
            CancellationToken cancellation, ImageItemsCatalogueOptions options)
        {
            this.RepositoryPaths = repositoryPaths;
            this.FoldersExcludeFilter = foldersExcludeFilter;
            this.Cancellation = cancellation;
            this.Options = options;
        }
    }
}
