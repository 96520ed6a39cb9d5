/*
 * Message that lists items by database ID, file path or both, built from IBaseItem instances
 * through FromItems and FromItem.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    class IsolateViewMessage
    {
        internal static IsolateViewMessage FromItems(IReadOnlyList<IBaseItem> items)
        {
            var arr = items.Select(i => IsolateViewItemInfo.FromItem(i)).ToArray();
            return new IsolateViewMessage(arr);
        }

        public IsolateViewItemInfo[] Items { get; set; }

        public IsolateViewMessage() { }
        public IsolateViewMessage(IsolateViewItemInfo[] items)
        {
            this.Items = items;
        }
    }

    class IsolateViewItemInfo
    {
        /// <summary>
        /// ID is set only when it is positive, and Path only for items that are not catalogued, so
        /// an item may carry both, one or neither; any unset field stays null.
        /// </summary>
        public static IsolateViewItemInfo FromItem(IBaseItem item)
        {
            var ii = new IsolateViewItemInfo();
            if (item.ID > 0)
                ii.ID = item.ID;
            if (!item.IsCatalogued)
                ii.Path = item.FilePath.FullPath;
            return ii;
        }

        public long? ID { get; set; }
        public string Path { get; set; }
    }
}
