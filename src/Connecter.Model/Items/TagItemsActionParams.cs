/*
 * Bundles the items and tag for TagItemsAction, casting them to BaseItem and Tag, so an object of
 * another type makes the constructor throw.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    internal class TagItemsActionParams
    {
        public Tag Tag { get; private set; }
        public IEnumerable<BaseItem> Items { get; private set; }

        public TagItemsActionParams(IEnumerable<IBaseItem> items, ITag tag)
        {
            Items = items.Cast<BaseItem>().ToArray();
            Tag = (Tag) tag;
        }
    }
}
