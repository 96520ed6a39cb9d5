/*
 * Pairs an item with the source that its new version's content should come from, and hands both to
 * the base class. Static factories cover each source kind, and the no-source and item-source kinds
 * also have overloads that map a sequence of items.
 */
namespace Connecter.Model.Items
{
    using System.Collections.Generic;
    using System.Linq;

    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    public class ItemNewVersionContentSourcePair : NewVersionOrVariantContentSourcePairBase
    {
        public static ItemNewVersionContentSourcePair WithoutContentSource(IBaseItem item)
        {
            // Every pair made this way refers to the same shared None instance rather than a new
            // one.
            return new ItemNewVersionContentSourcePair(item, AddNewVersionContentSource.None);
        }

        public static IEnumerable<ItemNewVersionContentSourcePair> WithoutContentSource(IEnumerable<IBaseItem> items)
        {
            // ToArray builds all pairs at once, so enumerating the result again yields the same
            // objects instead of creating new ones; an empty input gives an empty array.
            return items.Select(i => WithoutContentSource(i)).ToArray();
        }

        public static ItemNewVersionContentSourcePair WithItemAsContentSource(IBaseItem item)
        {
            return new ItemNewVersionContentSourcePair(item, AddNewVersionContentSource.Item);
        }

        public static IEnumerable<ItemNewVersionContentSourcePair> WithItemAsContentSource(IEnumerable<IBaseItem> items)
        {
            // Like the no-source overload, this builds the pairs eagerly, and each pair shares the
            // single Item instance.
            return items.Select(i => WithItemAsContentSource(i)).ToArray();
        }

        public static ItemNewVersionContentSourcePair WithFileAsContentSource(IBaseItem item, FilePath filePath)
        {
            return new ItemNewVersionContentSourcePair(item, AddNewVersionContentSource.FromFile(filePath));
        }

        public static ItemNewVersionContentSourcePair WithVariantAsContentSource(IBaseItem item, IVersionVariant variant)
        {
            return new ItemNewVersionContentSourcePair(item, AddNewVersionContentSource.FromVariant(variant));
        }

        public ItemNewVersionContentSourcePair(IBaseItem item, AddNewVersionContentSource contentSource)
            : base(item, contentSource)
        {
        }
    }
}
