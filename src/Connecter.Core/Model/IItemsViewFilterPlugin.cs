/*
 * A filter plugin that attaches to and detaches from an items container and creates one
 * IItemsFilter for a given supply type.
 */
using System;

namespace Connecter.Model
{
    public interface IItemsViewFilterPlugin
    {
        event EventHandler ItemsAvailableForFiltering;

        void AttachToContainer(IItemsContainer container);
        void DetachFromContainer();

        IItemsFilter CreateFilter(ItemsSupplyType supplyType);
    }
}
