/*
 * Holds the items for UnstarItemsAction, keeping the given sequence without copying or casting it.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    internal class UnstarItemsActionParams
    {
        
        public UnstarItemsActionParams(IEnumerable<IBaseItem> items)
        {
            Items = items;
        }

        
        
        public IEnumerable<IBaseItem> Items { get; private set; }
    }
}
