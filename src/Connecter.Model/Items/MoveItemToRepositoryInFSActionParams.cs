/*
 * Carries the item, the target repository directory and the options for the move action. The item
 * is cast to BaseItem, so construction throws for a non-null IBaseItem of another type.
 */
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Model.Items
{
    class MoveItemToRepositoryInFSActionParams 
    {
        public BaseItem Item { get; private set; }
        public DirectoryPath RepositoryPath { get; private set; }
        public MoveItemToRepositoryOptions Options { get; private set; }

        public MoveItemToRepositoryInFSActionParams(
            IBaseItem item,
            DirectoryPath repositoryPath,
            MoveItemToRepositoryOptions options)
        {
            Item = (BaseItem)item;
            RepositoryPath = repositoryPath;
            Options = options;
        }


    }
}
