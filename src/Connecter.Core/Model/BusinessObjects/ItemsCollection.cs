/*
 * Declares named groups of item collections and the collections themselves. Each collection holds
 * item IDs rather than items and points back to its group. Both interfaces raise
 * collection-changed events for their contents as well as property-change events, and the static
 * classes hold property-name keys for the two interfaces.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    public enum CollectionChangeType
    {
        Add,
        Remove
    }

    public interface IItemsCollectionGroup : INotifyPropertyChanged
    {
        string Name { get; }
        IEnumerable<IItemsCollection> Collections { get; }

        event NotifyCollectionChangedEventHandler CollectionsChanged;
    }

    public interface IItemsCollection : INotifyPropertyChanged
    {
        long ID { get; }
        string Name { get; }
        /// <summary>
        /// Holds IDs only, so getting the items themselves takes a separate lookup.
        /// </summary>
        IReadOnlyList<long> ItemIDs { get; }
        IItemsCollectionGroup Group { get; }

        event NotifyCollectionChangedEventHandler ItemIDsChanged;
    }

    public static class ItemsCollectionProperties
    {
        public const string Name = "Name";
        public const string Group = "Group";
        public const string ItemIDs = "ItemIDs";
    }

    public static class ItemsCollectionGroupProperties
    {
        public const string Name = "Name";
        public const string Collections = "Collections";
    }   
}
