using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Raised when items enter the catalogued items container.
    /// </summary>
    public class CataloguedItemsAdded : IDomainEvent
    {
        public IEnumerable<IBaseItem> Items { get; private set; }

        public CataloguedItemsAdded(IEnumerable<IBaseItem> items)
        {
            Items = items;
        }

        public CataloguedItemsAdded(IBaseItem item)
            : this(new[] { item })
        {
        }
    }

    /// <summary>
    /// Raised when items leave the catalogued items container.
    /// </summary>
    public class CataloguedItemsRemoved : IDomainEvent
    {
        public IEnumerable<IBaseItem> Items { get; private set; }

        public CataloguedItemsRemoved(IEnumerable<IBaseItem> items)
        {
            Items = items;
        }

        public CataloguedItemsRemoved(IBaseItem item)
            : this(new[] { item })
        {
        }
    }
}
