namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;


    /// <summary>
    /// Per-session map from item ID to the infos it is registered for, plus the entries that have
    /// been built.
    /// </summary>
    internal abstract class CommonFilterSessionState<TItem, TEntity>
    {
        /// <summary>
        /// Each list may hold the same info more than once; RegisterForItem appends even when it is
        /// already there.
        /// </summary>
        protected readonly DictionaryOfList<long, TItem> mItemIDtoDataMap = new DictionaryOfList<long, TItem>(false);
        protected ImmutableDictionary<TItem, TEntity> mEntityDictionary = ImmutableDictionary<TItem, TEntity>.Empty;

        public IReadOnlyDictionary<TItem, TEntity> EntityDictionary { get { return mEntityDictionary; } }
        /// <summary>
        /// Counts distinct item IDs holding at least one registration, not the number of
        /// registrations.
        /// </summary>
        public int ItemsCount { get { return mItemIDtoDataMap.Count; } }

        /// <summary>
        /// Scans every item ID, so the cost grows with the number of tracked items.
        /// </summary>
        public HashSet<long> GetItemIDsFor(TItem item)
        {
            HashSet<long> result = new HashSet<long>();
            foreach (KeyValuePair<long, List<TItem>> pair in mItemIDtoDataMap)
            {
                long id = pair.Key;
                List<TItem> itemsList = pair.Value;
                if (itemsList.Contains(item))
                {
                    result.Add(id);
                }
            }

            return result;
        }

        public void AddEntryFor(TItem propertyInfo, TEntity entry)
        {
            this.mEntityDictionary = this.mEntityDictionary.Add(propertyInfo, entry);
        }

        public abstract void RemoveEntry(TEntity entry);

        /// <summary>
        /// Registers the item for the given info.
        /// Returns true if registration occurs the first time.
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool RegisterForItem(long itemID, TItem info)
        {
            bool added = false;

            List<TItem> idList = null;
            if (!mItemIDtoDataMap.TryGetValue(itemID, out idList))
            {
                idList = new List<TItem>();
                mItemIDtoDataMap.Add(itemID, idList);
                idList.Add(info);
                added = false;
            }
            else
            {
                // True here means a duplicate, which turns into a false return; the info is
                // appended either way.
                added = idList.Contains(info);
                idList.Add(info);
            }
            return !added;
        }

        /// <summary>
        /// Unregisters the item from the given info.
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="info"></param>
        public bool UnregisterForItem(long itemID, TItem info)
        {
            bool removed = false;

            List<TItem> idList = null;
            if (mItemIDtoDataMap.TryGetValue(itemID, out idList))
            {
                // Removes only one occurrence, so after double registration the item stays listed
                // until a second unregister. An info that was not registered is not counted.
                if (!idList.Remove(info))
                {
                    return false;
                }
                if (idList.Count == 0)
                {
                    mItemIDtoDataMap.Remove(itemID);
                    removed = false;
                }
                else
                {
                    removed = idList.Contains(info);
                }
            }
            else
            {
                return false;
            }

            // True when the last occurrence of info is gone; false while duplicates remain or
            // when the info was never registered for the ID.
            return !removed;
        }
    }
}
