using Connecter.IO;
using System.Collections.Immutable;
using System.Threading;

namespace Connecter.Model.ItemsCatalogger
{
    /// <summary>Contains all parameters for a catalogue action.</summary>
    public class CatalogueItemsActionParams
    {
        /// <summary>Gets parent tag name.</summary>
        public string ParentTagName { get; private set; }

        /// <summary>Gets repository path.</summary>
        public DirectoryPath RepositoryPath { get; private set; }

        /// <summary>Gets catalogue options.</summary>
        public ItemsCatalogueOptions Options { get; private set; }

        /// <summary>Gets cancellation token.</summary>
        public CancellationToken Cancellation { get; private set; }

        /// <summary>Initializes instance of <see cref="CatalogueItemsActionParams"/> class.</summary>
        /// <param name="parentTagName">Parent tag name.</param>
        /// <param name="repositoryPath">Repository path.</param>
        /// <param name="cancellation">Cancellation token used for cancelling the catalogue operation.</param>
        /// <param name="options">Catalogue options.</param>
        public CatalogueItemsActionParams(string parentTagName, DirectoryPath repositoryPath, CancellationToken cancellation, ItemsCatalogueOptions options)
        {
            // The constructor takes the cancellation token before the options, and both are stored
            // unchanged. CancellationToken is a struct, so a default value means the operation can
            // never be cancelled.
            ParentTagName = parentTagName;
            RepositoryPath = repositoryPath;
            Options = options;
            Cancellation = cancellation;
        }
    }
}
