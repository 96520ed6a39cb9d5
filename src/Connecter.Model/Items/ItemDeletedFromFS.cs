using Connecter.IO;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Raised when the program itself deletes an item's file from disk.
    /// </summary>
    public sealed class ItemDeletedFromFS : IDomainEvent
    {
        public FilePath ItemFilePath { get; private set; }

        public ItemDeletedFromFS(FilePath itemFilePath)
        {
            ItemFilePath = itemFilePath;
        }
    }
}
