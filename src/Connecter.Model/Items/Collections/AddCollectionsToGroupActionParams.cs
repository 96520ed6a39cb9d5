/*
 * Immutable input for AddCollectionsToGroupAction: the target group and the collections to put in
 * it, both set only through the constructor.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Collections
{
    internal class AddCollectionsToGroupActionParams
    {
        public ItemsCollectionGroup Group { get; private set; }
        public IEnumerable<ItemsCollection> Collections { get; private set; }

        public AddCollectionsToGroupActionParams(ItemsCollectionGroup group, IEnumerable<ItemsCollection> collections)
        {
            Group = group;
            Collections = collections;
        }
    }
}
