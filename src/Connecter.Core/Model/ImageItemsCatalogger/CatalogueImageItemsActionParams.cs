using Connecter.IO;
using System.Collections.Immutable;
using System.Threading;

namespace Connecter.Model.ImageItemsCatalogger
{
    /// <summary>Contains all parameters for an image item catalogue action.</summary>
    public class CatalogueImageItemsActionParams
    {
        /// <summary>Gets parent tag name.</summary>
        public string ParentTagName { get; private set; }

        /// <summary>Gets repository paths.</summary>
        public ImmutableArray<DirectoryPath> RepositoryPaths { get; private set; }

        /// <summary>Gets cancellation token for canceling the catalogue operation.</summary>
        public CancellationToken Cancellation { get; private set; }

        /// <summary>Gets catalogue options.</summary>
        public ImageItemsCatalogueOptions Options { get; private set; }

        /// <summary>Gets directories exclude filter (used to exclude synchronized directories).</summary>
        public sybelio.IO.FilesFilter FoldersExcludeFilter { get; private set; }

        /// <summary>Initializes instance of <see cref="CatalogueImageItemsActionParams"/> class.</summary>
        /// <param name="parentTagName">Parent tag name.</param>
        /// <param name="repositoryPaths">Repository paths.</param>
        /// <param name="cancellation">Cancellation token.</param>
        /// <param name="options">Catalogue options.</param>
        /// <param name="foldersExcludeFilter">Folders exclude filter (used to exclude synchronized folders).</param>
        public CatalogueImageItemsActionParams(string parentTagName, ImmutableArray<DirectoryPath> repositoryPaths, sybelio.IO.FilesFilter foldersExcludeFilter, 
            CancellationToken cancellation, ImageItemsCatalogueOptions options)
        {
            // The constructor takes the exclude filter before the cancellation token, which is not
            // the order the properties are declared in, so positional callers must follow the
            // signature. ImmutableArray is a struct; a default instance has no backing array and
            // throws when it is enumerated.
            ParentTagName = parentTagName;
            RepositoryPaths = repositoryPaths;
            FoldersExcludeFilter = foldersExcludeFilter;
            Cancellation = cancellation;
            Options = options;
        }
    }
}
