/*
 * Pairs a tag with a sequence of items. Both are set in the constructor and read-only from
 * outside.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public sealed class TagItemsPair
    {
        public ITag Tag { get; private set; }

        public IEnumerable<IBaseItem> Items { get; private set; }

        public TagItemsPair(ITag tag, IEnumerable<IBaseItem> items)
        {
            Tag = tag;
            Items = items;
        }
    }
}
