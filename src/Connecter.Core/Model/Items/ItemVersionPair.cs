/*
 * Pairs an item with one of its versions so the two can be passed around together.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    public class ItemVersionPair
    {
        public IBaseItem Item { get; private set; }
        public IVersionDetails Version { get; private set; }

        public ItemVersionPair(IBaseItem item, IVersionDetails version)
        {
            Item = item;
            Version = version;
        }
    }
}
