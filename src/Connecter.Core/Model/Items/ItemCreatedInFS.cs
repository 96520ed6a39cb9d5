/*
 * Domain event that carries a FilePath for the item. The string constructor builds that FilePath
 * through FilePath.Create.
 */
using Connecter.IO;
using Connecter.Model.Items;

namespace Connecter.Model.Items
{
    public sealed class ItemCreatedInFS : IDomainEvent
    {
        public FilePath ItemPath { get; private set; }

        public ItemCreatedInFS(string itemFullPath)
        {
            ItemPath = FilePath.Create(itemFullPath);
        }

        public ItemCreatedInFS(FilePath itemPath)
        {
            ItemPath = itemPath;
        }
    }
}
