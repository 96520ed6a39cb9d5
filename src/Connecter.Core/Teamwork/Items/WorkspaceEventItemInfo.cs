using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Teamwork.Items
{
    /// <summary>Contains workspace item information for workspace events.</summary>
    public class WorkspaceEventItemInfo
    {
        /// <summary>Initializes instance of <see cref="WorkspaceEventItemInfo"/> class from an item.</summary>
        /// <param name="item">The item.</param>
        public static WorkspaceEventItemInfo FromItem(ItemEntity item)
        {
            // The guid and full path are copied at this moment. A later rename of the item is not
            // reflected in the info.
            return new WorkspaceEventItemInfo(item.Guid, item.FullPath);
        }

        /// <summary>Initializes array of <see cref="WorkspaceEventItemInfo"/> class from items.</summary>
        /// <param name="items">Items.</param>
        public static IEnumerable<WorkspaceEventItemInfo> FromItems(IEnumerable<ItemEntity> items)
        {
            // ToArray takes a snapshot of the paths now. A null sequence throws
            // ArgumentNullException.
            return items.Select(i => new WorkspaceEventItemInfo(i.Guid, i.FullPath)).ToArray();
        }

        /// <summary>Item guid.</summary>
        public string Guid { get; set; }

        /// <summary>Item full path.</summary>
        public string FullPath { get; set; }

        /// <summary>Initializes instance of <see cref="WorkspaceEventItemInfo"/> class with default values (used when deserializing).</summary>
        public WorkspaceEventItemInfo() { }

        /// <summary>Initializes instance of <see cref="WorkspaceEventItemInfo"/> class.</summary>
        /// <param name="guid">Item guid.</param>
        /// <param name="fullPath">Item path.</param>
        public WorkspaceEventItemInfo(string guid, string fullPath)
        {
            Guid = guid;
            FullPath = fullPath;
        }
    }
}
