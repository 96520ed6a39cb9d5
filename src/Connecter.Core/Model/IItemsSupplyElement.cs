/*
 * A typed element of an items supply, exposing its type and the item results it holds.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemsSupplyElement
    {
        ItemsSupplyElementType Type { get; }
        IEnumerable<ItemSupplyResult> Items { get; }
    }
}
