/*
 * Bundles the item, target repository directory and copy options for
 * CopyItemToRepositoryInFSAction; the cast means the item passed in must be a BaseItem.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    internal class CopyItemToRepositoryInFSActionParams
    {
        public BaseItem Item { get; private set; }
        public DirectoryPath RepositoryPath { get; private set; }
        public CopyItemToRepositoryOptions Options { get; private set; }

        public CopyItemToRepositoryInFSActionParams(IBaseItem item, DirectoryPath repositoryPath, CopyItemToRepositoryOptions options)
        {
            Item = (BaseItem) item;
            RepositoryPath = repositoryPath;
            Options = options;
        }
    }
}
