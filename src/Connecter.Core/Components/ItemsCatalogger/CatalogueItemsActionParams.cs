/*
 * Bundles the inputs of one items cataloguing run over a single repository folder: the parent tag
 * name, the folder path, the options and a cancellation token. The constructor sets them once.
 */
using Connecter.IO;
using System.Threading;

namespace Connecter.Components.ItemsCatalogger
{
    public class CatalogueItemsActionParams
    {
        public string ParentTagName { get; private set; }
        public DirectoryPath RepositoryPath { get; private set; }
        public ItemsCatalogueOptions Options { get; private set; }
        public CancellationToken Cancellation { get; private set; }

        public CatalogueItemsActionParams(string parentTagName, DirectoryPath repositoryPath,
            CancellationToken cancellation, ItemsCatalogueOptions options)
        {
            this.ParentTagName = parentTagName;
            this.RepositoryPath = repositoryPath;
            this.Options = options;
            this.Cancellation = cancellation;            
        }
    }
}
