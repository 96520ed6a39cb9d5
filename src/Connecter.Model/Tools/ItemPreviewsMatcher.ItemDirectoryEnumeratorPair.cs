/*
 * Pairs an item with the MatchPreviewsDirectoryEnumerator of the directory it was found in; both
 * values are set once in the constructor and are read-only afterwards.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tools
{
    internal class ItemDirectoryEnumeratorPair
    {
        public IBaseItem Item { get; private set; }
        public MatchPreviewsDirectoryEnumerator ItemDirectoryEnumerator { get; private set; }

        public ItemDirectoryEnumeratorPair(IBaseItem item, MatchPreviewsDirectoryEnumerator directoryEnumerator)
        {
            this.Item= item;
            this.ItemDirectoryEnumerator= directoryEnumerator;
        }
    }
}
