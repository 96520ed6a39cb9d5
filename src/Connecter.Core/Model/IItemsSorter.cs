/*
 * A named, orderable comparer of ISortableItem values, usable wherever an IComparer of that type
 * is taken.
 */
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface IItemsSorter : IOrderable, IComparer<ISortableItem>
    {
        string ID { get; }

        string DisplayName { get; }
    }
}
