/*
 * Domain event raised with the item whose hidden state changed; the item is all it holds.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    public class ItemIsHiddenChanged : IDomainEvent
    {
        public ItemIsHiddenChanged(IBaseItem item)
        {
            Item = item;
        }

        public IBaseItem Item { get; private set; }
    }
}
