/*
 * A countable, enumerable collection of ItemSupplyResult values with collection change
 * notification, paired changing and changed events per item, and events for file description and
 * format data changes.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemsContainer : IEnumerable<ItemSupplyResult>, INotifyCollectionChanged
    {
        int Count { get; }

        event ObjectChangeEventHandler<IBaseItem> ItemChanging;
        event ObjectChangeEventHandler<IBaseItem> ItemChanged;
        event ObjectChangeEventHandler<FileDescription> FileDescriptionChanged;
        event ObjectChangeEventHandler<FileFormatData> FileFormatDataChanged;

        /// <summary>
        /// Membership is tested by IBaseItem, even though enumeration yields ItemSupplyResult
        /// values.
        /// </summary>
        bool Contains(IBaseItem item);
    }
}
