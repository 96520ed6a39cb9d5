/*
 * Keeps one filter entry per tag, with an item count, for the items of a tracked container, and
 * filters items by the tags whose entries are active. Background passes record each item's tags
 * and their ancestors in a session state and collect per-tag count deltas in a change object.
 * OnProcessingItemsOnBackgroundFinished turns those deltas into new, updated or removed entries.
 * UpdateOnMainThread then publishes the state's entry map and raises the entry notifications.
 * Message bus handlers for tagging, untagging and re-parenting repeat the same register/unregister
 * steps through the tracker, and tag name, color and icon changes refresh the matching entry when
 * the dispatcher is idle.
 */
using Connecter.Common;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.ItemsFilters;
using Connecter.Model.Tags;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Linq;

namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    internal class TaggedItemsFilter : AdditionalItemsFilterBase<TagDynamicFilterEntry, TaggedItemsFilterContainerChange>
    {
        public const string FilterID = "Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup.TaggedItemsFilter";

        #region Private members

        /// <summary>
        /// IDs of tags whose entries are active. The set is immutable and is replaced on each
        /// change, so a filter built by CreateFilter keeps the set it captured.
        /// </summary>
        private ImmutableHashSet<long> mActiveTagIDs;
        /// <summary>
        /// Main-thread copy of the entry map, replaced from the session state in UpdateOnMainThread
        /// and read by DynamicEntries and the tag display handlers.
        /// </summary>
        private ImmutableDictionary<ITag, TagDynamicFilterEntry> mTagEntiryMap;

        #endregion

        #region IItemsFilter members
        public override string IconResourceName
        {
            get
            {
                return "DefaultTagIconGeometry";
            }
        }
        #endregion

        #region AdditionalItemsFilterBase<TaggedItemsFilterContainerChange> members

        protected override String ItemPropertyName
        {
            get
            {
                return "Tags";
            }
        }

        #endregion

        #region AdditionalItemsFilterBase<TagDynamicFilterEntry, TaggedItemsFilterContainerChange> members

        public override String DynamicEntriesDisplayName
        {
            get
            {
                return "TAGS";
            }
        }

        /// <summary>
        /// Returns the entries last published on the main thread, not the ones still being built in
        /// the session state.
        /// </summary>
        public override IEnumerable<IDynamicFilterPluginEntry> DynamicEntries
        {
            get
            {
                return mTagEntiryMap.Values;
            }
        }

        #endregion

        #region Internals

       internal IIconsProvider IconsProvider { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Subscribes to six message bus events: three refresh entry display data, and three change
        /// tag counts through the container tracker.
        /// </summary>
        public TaggedItemsFilter(ItemsFiltersPluginGroupBase group, IIconsProvider iconsProvider, IDispatcherService dispatcher)
            : base(group, dispatcher, FilterID, "Tagged", "Filter tagged assets", useGeneratedImages: false)
        {
            IconsProvider = iconsProvider;
            OrderingPriority = 60;

            mTagEntiryMap = ImmutableDictionary<ITag, TagDynamicFilterEntry>.Empty;
            mActiveTagIDs = ImmutableHashSet<long>.Empty;

            MessageBus.RegisterEventHandler<TagIconChanged>(OnTagIconChangedDomainEventHandler);
            MessageBus.RegisterEventHandler<TagColorChanged>(OnTagColorChangedDomainEventHandler);
            MessageBus.RegisterEventHandler<TagNameChanged>(OnTagNameChangedDomainEventHandler);

            MessageBus.RegisterEventHandler<ItemsTagged>(OnItemsTaggedDomainEventHandler);
            MessageBus.RegisterEventHandler<ItemsUntagged>(OnItemsUntaggedDomainEventHandler);
            MessageBus.RegisterEventHandler<TagParentChanged>(OnTagParentChangedDomainEventHandler);
        }

        #endregion

        #region AdditionalItemsFilterBase<TaggedItemsFilterContainerChange> protected members

        protected override Boolean TargetsItemCore(IBaseItem item)
        {
            return item.HasTags;
        }

        #endregion

        #region AdditionalItemsFilterBase<TaggedItemsFilterContainerChange> public members

        /// <summary>
        /// When not inverted, an item passes if it has tags and either no entry is active or one of
        /// its tags, or an ancestor of one, is active. For example, with the tag A active, an item
        /// tagged only A/B passes because A is an ancestor of B.
        /// </summary>
        public override ItemsFilter CreateFilter()
        {
            if (IsInverted)
            {
                return base.CreateFilter();
            }
            else
            {
                // Copy to a local so the lambda keeps this snapshot. Later activations replace the
                // field with a new set and do not change filters that were already created.
                var activeTagIds = mActiveTagIDs;
                return new ItemsFilter(this, IsInverted,
                    (item, filter) => TargetsItemCore(item) && (activeTagIds.IsEmpty() || item.GetTags().AncestorsAndSelf().Any(t => activeTagIds.Contains(t.ID))),
                    (item, filter) => TargetsItemCore(item));
            }
        }

        /// <summary>
        /// Adds only IDs that are not already active and raises Add for just those entries, so a
        /// repeated entry or one already active causes no event. IsActive is not set here;
        /// TagDynamicFilterEntry.Activate sets it before calling.
        /// </summary>
        internal void ActivateEntries(IEnumerable<TagDynamicFilterEntry> entries)
        {
            var actualEntries = new List<TagDynamicFilterEntry>();
            foreach (var entry in entries)
            {
                if (!mActiveTagIDs.Contains(entry.Tag.ID))
                {
                    mActiveTagIDs = mActiveTagIDs.Add(entry.Tag.ID);
                    actualEntries.Add(entry);
                }
            }

            if (actualEntries.Any())
            {
                RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Add, actualEntries);
            }
        }

        /// <summary>
        /// Removes IDs that are active, clears IsActive on each removed entry, and raises Remove
        /// only when at least one ID was actually removed.
        /// </summary>
        internal void DeactivateEntries(IEnumerable<TagDynamicFilterEntry> entries)
        {
            var actualEntries = new List<TagDynamicFilterEntry>();
            foreach (var entry in entries)
            {
                if (mActiveTagIDs.Contains(entry.Tag.ID))
                {
                    mActiveTagIDs = mActiveTagIDs.Remove(entry.Tag.ID);
                    actualEntries.Add(entry);
                    entry.IsActive = false;
                }
            }

            if (actualEntries.Any())
            {
                RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Remove, actualEntries);
            }
        }

        #endregion

        #region ItemsFilterBase<TaggedItemsFilterContainerChange> protected members

        protected override Object CreateSessionState()
        {
            return new TaggedItemsFilterSessionState();
        }

        protected override TaggedItemsFilterContainerChange CreateChangeData()
        {
            return new TaggedItemsFilterContainerChange(IsInverted);
        }

        /// <summary>
        /// Active IDs are cleared without raising ActiveEntriesChanged. The entries are copied to a
        /// list before the map is emptied so that Remove can report them.
        /// </summary>
        protected override void OnDetachFromContainer()
        {
            mActiveTagIDs = ImmutableHashSet<long>.Empty;
            if (mTagEntiryMap.IsNotEmpty())
            {
                var entriesToRemove = mTagEntiryMap.Values.ToList();
                mTagEntiryMap = ImmutableDictionary<ITag, TagDynamicFilterEntry>.Empty;
                RaiseEntriesChanged(NotifyCollectionChangedAction.Remove, entriesToRemove);
            }
        }

        /// <summary>
        /// ItemsCount is computed differently when inverted (see UpdateOnMainThread), so items are
        /// reprocessed whenever a tracker exists.
        /// </summary>
        protected override void OnIsInvertedChanged()
        {
            if (mContainerTracker != null)
            {
                mContainerTracker.ForceProcessItems();
            }
        }

        /// <summary>
        /// Each tag and its ancestors are registered for the item. A count is increased only when
        /// the item-tag pair is new, so an item tagged A/B and A/C adds one to A, not two.
        /// </summary>
        protected override void ProcessItemAddedOnBackground(ItemsContainerTrackerContext<TaggedItemsFilterContainerChange> ctx, IBaseItem item)
        {
            if (item.HasTags)
            {
                var state = (TaggedItemsFilterSessionState)ctx.State;
                foreach (var tag in item.GetTags().AncestorsAndSelf())
                {
                    if (state.RegisterTagForItem(item, tag))
                    {
                        ctx.Result.IncrementCountDelta(tag);
                        // Any new pair means the item set for filtering changed, which later stops
                        // ShouldCancelUpdateOnMainThread from cancelling.
                        ctx.Result.ItemsAvailableForFiltering = true;
                    }
                }
            }
        }

        /// <summary>
        /// Like the added path, this decrements a tag only when the pair was registered. A parent
        /// shared by two child tags is therefore decremented once.
        /// </summary>
        protected override void ProcessItemRemovedOnBackground(ItemsContainerTrackerContext<TaggedItemsFilterContainerChange> ctx, IBaseItem item)
        {
            var state = (TaggedItemsFilterSessionState)ctx.State;
            foreach (var tag in item.GetTags().AncestorsAndSelf())
            {
                if (state.UnregisterTagForItem(item, tag))
                {
                    ctx.Result.DecrementCountDelta(tag);
                }
            }
        }

        /// <summary>
        /// Folds the accumulated deltas into the session state's entries. An existing entry with
        /// count 3 and delta -3 reaches 0 and is removed; with delta +2 it becomes 5 and is queued
        /// for update. A tag without an entry gets a new entry whose count is the delta.
        /// </summary>
        protected override void OnProcessingItemsOnBackgroundFinished(ItemsContainerTrackerContext<TaggedItemsFilterContainerChange> ctx)
        {
            var state = (TaggedItemsFilterSessionState)ctx.State;
            var containerChange = ctx.Result;

            foreach (var kvPair in containerChange.TagChanges)
            {
                var tag = kvPair.Key;
                var change = kvPair.Value;

                TagDynamicFilterEntry entry = null;
                if (state.TagEntryMap.TryGetValue(tag, out entry))
                {
                    // The BackgroundItemsCount setter clamps negatives, so a delta of -5 on a
                    // count of 3 also gives 0 and removes the entry.
                    entry.BackgroundItemsCount += change.ItemsCountDelta;
                    if (entry.BackgroundItemsCount == 0)
                    {
                        state.RemoveEntryForTag(tag);
                        containerChange.RemovedEntries.Add(entry);
                    }
                    else
                    {
                        // Only the background count changes here. The visible ItemsCount is copied
                        // from it later in UpdateOnMainThread.
                        containerChange.EntriesToUpdate.Add(entry);
                    }
                }
                else
                {
                    entry = new TagDynamicFilterEntry(this, tag, isValid: true, isActive: false, itemsCount: change.ItemsCountDelta);
                    state.AddEntryForTag(tag, entry);
                    containerChange.NewEntries.Add(entry);
                }
            }
        }

        /// <summary>
        /// Cancels only when nothing changed: no added, updated or removed entries, ItemsCount
        /// equal to the state's tagged-item count, no forced pass, and no new filterable items.
        /// </summary>
        protected override Boolean ShouldCancelUpdateOnMainThread(ItemsContainerTrackerContext<TaggedItemsFilterContainerChange> ctx)
        {
            TaggedItemsFilterContainerChange result = ctx.Result;
            TaggedItemsFilterSessionState state = (TaggedItemsFilterSessionState)ctx.State;

            return !result.NewEntries.Any() &&
                   !result.EntriesToUpdate.Any() &&
                   !result.RemovedEntries.Any() &&
                   ItemsCount == state.ItemsWithTagsCount &&
                   !ctx.IsProcessingForced &&
                   !result.ItemsAvailableForFiltering;
        }

        /// <summary>
        /// Publishes the state's entry map first, so that handlers running afterwards find the new
        /// entries. When inverted, ItemsCount is the number of untagged items: for 10 items in the
        /// container with 4 tagged, it is |10 - 4| = 6.
        /// </summary>
        protected override void UpdateOnMainThread(ItemsContainerTrackerContext<TaggedItemsFilterContainerChange> ctx)
        {
            var result = ctx.Result;
            var state = (TaggedItemsFilterSessionState)ctx.State;

            mTagEntiryMap = state.TagEntryMap;
            ItemsCount = IsInverted ? Math.Abs(mContainerTracker.Container.Count - state.ItemsWithTagsCount) : state.ItemsWithTagsCount;

            if (result.RemovedEntries.IsNotEmpty())
            {
                // Removals are raised before additions.
                RaiseEntriesChanged(NotifyCollectionChangedAction.Remove, result.RemovedEntries);
            }

            if (result.NewEntries.IsNotEmpty())
            {
                RaiseEntriesChanged(NotifyCollectionChangedAction.Add, result.NewEntries);
            }

            if (result.EntriesToUpdate.IsNotEmpty())
            {
                // New entries already got ItemsCount from their constructor, so only updated
                // entries need the background count copied.
                foreach (var entry in result.EntriesToUpdate)
                {
                    entry.ItemsCount = entry.BackgroundItemsCount;
                }
            }

            if (result.ItemsAvailableForFiltering)
            {
                OnItemsAvailableForFiltering();
            }
        }

        #endregion

        #region Types event handlers

        private void OnTagIconChangedDomainEventHandler(TagIconChanged evnt)
        {
            // The lookup runs when the dispatcher is idle against the map current at that time.
            // Tags that have no entry are ignored.
            mDispatcher.OnSystemIdleAsync(() =>
            {
                TagDynamicFilterEntry entry = null;
                if (mTagEntiryMap.TryGetValue(evnt.Tag, out entry))
                {
                    entry.RefreshIconData();
                }
            });
        }

        private void OnTagColorChangedDomainEventHandler(TagColorChanged evnt)
        {
            mDispatcher.OnSystemIdleAsync(() =>
            {
                TagDynamicFilterEntry entry = null;
                if (mTagEntiryMap.TryGetValue(evnt.Tag, out entry))
                {
                    entry.RefreshIconData();
                }
            });
        }

        /// <summary>
        /// The display name is the tag's full path, so the name change is picked up by rebuilding
        /// that path.
        /// </summary>
        private void OnTagNameChangedDomainEventHandler(TagNameChanged evnt)
        {
            mDispatcher.OnSystemIdleAsync(() =>
            {
                TagDynamicFilterEntry entry = null;
                if (mTagEntiryMap.TryGetValue(evnt.Tag, out entry))
                {
                    entry.RefreshDisplayName();
                }
            });
        }

        #endregion

        #region Items event handlers

        private void OnItemsTaggedDomainEventHandler(ItemsTagged evnt)
        {
            // The tracker is read once into a local so the null check and the lambdas use the same
            // instance.
            var containerTracker = mContainerTracker;
            if (containerTracker == null)
            {
                return;
            }

            // The first delegate does for this event what ProcessItem*OnBackground does for
            // container changes, then reuses OnProcessingItemsOnBackgroundFinished to build the
            // entry changes. The second delegate publishes them.
            containerTracker.ExecuteAction(ctx =>
            {
                var containerChange = CreateChangeData();
                var container = containerTracker.Container;

                var state = (TaggedItemsFilterSessionState)ctx.State;
                var currentTag = evnt.Tag;

                // Pairs are unregistered before new ones are registered. If an item loses A/B and
                // gains A/C, A is first removed (-1) and then registered again (+1), so the pair
                // stays and the net delta is 0. In the reverse order, A would fail to register as
                // a duplicate and would then be removed.
                foreach (var untaggedData in evnt.UntaggedItemsData)
                {
                    // Only items in the tracked container are counted.
                    foreach (var item in untaggedData.Items.Where(i => container.Contains(i)))
                    {
                        foreach (var tag in untaggedData.Tag.AncestorsAndSelf())
                        {
                            if (state.UnregisterTagForItem(item, tag))
                            {
                                containerChange.DecrementCountDelta(tag);
                            }
                        }
                    }
                }

                foreach (var item in evnt.Items.Where(i => container.Contains(i)))
                {
                    foreach (var tag in currentTag.AncestorsAndSelf())
                    {
                        if (state.RegisterTagForItem(item, tag))
                        {
                            containerChange.IncrementCountDelta(tag);
                        }
                    }
                }

                // Set whenever any tag was touched, even if its net delta is 0.
                containerChange.ItemsAvailableForFiltering = containerChange.TagChanges.IsNotEmpty();
                ctx.Result = containerChange;
                OnProcessingItemsOnBackgroundFinished(ctx);

            }, ctx =>
            {
                UpdateOnMainThread(ctx);
            });
        }

        private void OnItemsUntaggedDomainEventHandler(ItemsUntagged evnt)
        {
            var containerTracker = mContainerTracker;
            if (containerTracker == null)
            {
                return;
            }

            containerTracker.ExecuteAction(ctx =>
            {
                var containerChange = CreateChangeData();
                var container = containerTracker.Container;

                var state = (TaggedItemsFilterSessionState)ctx.State;
                // Each untagged tag and all of its ancestors are unregistered for each item in the
                // container. A pair counts as a decrement only if it was registered.
                foreach (var item in evnt.Items.Where(i => container.Contains(i)))
                {
                    foreach (var tag in evnt.Tags.AncestorsAndSelf())
                    {
                        if (state.UnregisterTagForItem(item, tag))
                        {
                            containerChange.DecrementCountDelta(tag);
                        }
                    }
                }

                containerChange.ItemsAvailableForFiltering = containerChange.TagChanges.IsNotEmpty();
                ctx.Result = containerChange;
                OnProcessingItemsOnBackgroundFinished(ctx);

            }, ctx =>
            {
                UpdateOnMainThread(ctx);
            });
        }

        /// <summary>
        /// Re-parenting moves the tag's items from the old ancestor chain to the new one. The tag
        /// itself stays registered, because only OldParent's chain is removed and only Ancestors,
        /// without self, are added.
        /// </summary>
        private void OnTagParentChangedDomainEventHandler(TagParentChanged evnt)
        {
            var containerTracker = mContainerTracker;
            if (containerTracker == null)
            {
                return;
            }

            containerTracker.ExecuteAction(ctx =>
            {
                var containerChange = CreateChangeData();
                var container = containerTracker.Container;

                var state = (TaggedItemsFilterSessionState)ctx.State;
                var currentTag = evnt.Tag;
                // Items from GetTaggedItems are checked against the container here, like the
                // tagging handlers.
                var taggedItems = currentTag.GetTaggedItems().Where(i => container.Contains(i)).ToList();

                // The old chain is removed before the new one is added. Moving C from A/B to
                // directly under A gives B -1 and A -1 then +1, so A nets 0 and stays registered.
                if (evnt.OldParent != null)
                {
                    foreach (var untaggedAncestor in evnt.OldParent.AncestorsAndSelf())
                    {
                        foreach (var item in taggedItems)
                        {
                            if (state.UnregisterTagForItem(item, untaggedAncestor))
                            {
                                containerChange.DecrementCountDelta(untaggedAncestor);
                            }
                        }
                    }
                }

                foreach (var untaggedItemsData in evnt.UntaggedItemsData)
                {
                    foreach (var untaggedAncestor in untaggedItemsData.Tag.AncestorsAndSelf())
                    {
                        foreach (var item in untaggedItemsData.Items)
                        {
                            if (state.UnregisterTagForItem(item, untaggedAncestor))
                            {
                                containerChange.DecrementCountDelta(untaggedAncestor);
                            }
                        }
                    }
                }

                // A root tag has no ancestors to register.
                if (!currentTag.IsRoot)
                {
                    foreach (var ancestor in currentTag.Ancestors())
                    {
                        foreach (var item in taggedItems)
                        {
                            if (state.RegisterTagForItem(item, ancestor))
                            {
                                containerChange.IncrementCountDelta(ancestor);
                            }
                        }
                    }
                }

                containerChange.ItemsAvailableForFiltering = containerChange.TagChanges.IsNotEmpty();
                ctx.Result = containerChange;
                OnProcessingItemsOnBackgroundFinished(ctx);

            }, ctx =>
            {
                UpdateOnMainThread(ctx);
            });
        }

        #endregion
    }

    /// <summary>
    /// Per-tag accumulator for one processing pass. ItemsCountDelta may be negative.
    /// </summary>
    internal  class TagChangeData
    {
        public readonly ITag Tag;
        public int ItemsCountDelta;

        public TagChangeData(ITag tag)
        {
            Tag = tag;
        }
    }

    /// <summary>
    /// Result of one processing pass. The increment and decrement methods fill TagChanges, and
    /// OnProcessingItemsOnBackgroundFinished turns those into the three entry lists.
    /// </summary>
    internal class TaggedItemsFilterContainerChange : AdditionalFilterContainerChange
    {
        public readonly Dictionary<ITag, TagChangeData> TagChanges;

        public readonly List<TagDynamicFilterEntry> NewEntries = new List<TagDynamicFilterEntry>();
        public readonly List<TagDynamicFilterEntry> RemovedEntries = new List<TagDynamicFilterEntry>();
        public readonly List<TagDynamicFilterEntry> EntriesToUpdate = new List<TagDynamicFilterEntry>();

        public TaggedItemsFilterContainerChange(Boolean isFilterInverted)
            : base(isFilterInverted)
        {
            TagChanges = new Dictionary<ITag, TagChangeData>();
        }

        /// <summary>
        /// The first touch creates the record, so a tag that is incremented and then decremented
        /// stays in TagChanges with a delta of 0 and its entry is treated as updated.
        /// </summary>
        public void IncrementCountDelta(ITag tag, Int32 count = 1)
        {
            TagChangeData change = null;
            if (!TagChanges.TryGetValue(tag, out change))
            {
                change = new TagChangeData(tag);
                TagChanges.Add(tag, change);
            }

            change.ItemsCountDelta += count;
        }

        public void DecrementCountDelta(ITag tag, Int32 count = 1)
        {
            TagChangeData change = null;
            if (!TagChanges.TryGetValue(tag, out change))
            {
                change = new TagChangeData(tag);
                TagChanges.Add(tag, change);
            }

            change.ItemsCountDelta -= count;
        }
    }

    /// <summary>
    /// Background bookkeeping that maps item IDs to the IDs of their registered tags, ancestors
    /// included, together with the entry map being built for the next main-thread update.
    /// </summary>
    internal class TaggedItemsFilterSessionState
    {
        private readonly DictionaryOfHashSet<Int64, Int64> mItemIDTagIDsMap = new DictionaryOfHashSet<Int64, Int64>();

        /// <summary>
        /// Immutable and replaced on each change, so the instance handed to the filter in
        /// UpdateOnMainThread is not altered by later background work. ImmutableDictionary.Add
        /// throws if the key is already present with a different value, which is why callers add
        /// only after a failed TryGetValue.
        /// </summary>
        public ImmutableDictionary<ITag, TagDynamicFilterEntry> TagEntryMap = ImmutableDictionary<ITag, TagDynamicFilterEntry>.Empty;

        /// <summary>
        /// Number of item IDs that have at least one registered tag, because UnregisterTagForItem
        /// drops an item once its set is empty.
        /// </summary>
        public Int32 ItemsWithTagsCount
        {
            get
            {
                return mItemIDTagIDsMap.Count;
            }
        }

        /// <summary>
        /// Callers treat true as a newly registered pair and only then increase the tag's count.
        /// </summary>
        public Boolean RegisterTagForItem(IBaseItem item, ITag tag)
        {
            return mItemIDTagIDsMap.AddOrUpdate(item.ID, tag.ID);
        }

        /// <summary>
        /// Returns true only when the pair existed. An unknown item or tag returns false and leaves
        /// the counts untouched.
        /// </summary>
        public Boolean UnregisterTagForItem(IBaseItem item, ITag tag)
        {
            HashSet<Int64> tagIDs = null;
            if (mItemIDTagIDsMap.TryGetValue(item.ID, out tagIDs))
            {
                if (tagIDs.Remove(tag.ID))
                {
                    if (tagIDs.Count == 0)
                    {
                        // Removing the empty set keeps ItemsWithTagsCount equal to the number of
                        // items that still have tags.
                        mItemIDTagIDsMap.Remove(item.ID);
                    }

                    return true;
                }
            }

            return false;
        }

        public void AddEntryForTag(ITag tag, TagDynamicFilterEntry entry)
        {
            TagEntryMap = TagEntryMap.Add(tag, entry);
        }

        public void RemoveEntryForTag(ITag tag)
        {
            TagEntryMap = TagEntryMap.Remove(tag);
        }
    }

    /// <summary>
    /// Dynamic filter entry for one tag. BackgroundItemsCount is written during background
    /// processing, and ItemsCount is set from it on the main thread.
    /// </summary>
    internal class TagDynamicFilterEntry : AdditonalItemsFilterDynamicEntryBase
    {
        #region Private/Internal members

        private readonly TaggedItemsFilter mFilter;
        internal int mBackgroundItemsCount;
        
        internal ITag Tag { get; private set; }

        /// <summary>
        /// Negative values are stored as 0, so -2 becomes 0. The constructor writes the field
        /// directly, so this clamp only applies to later assignments.
        /// </summary>
        internal Int32 BackgroundItemsCount
        {
            get
            {
                return mBackgroundItemsCount;
            }

            set
            {
                if (value < 0)
                {
                    mBackgroundItemsCount = 0;
                }
                else
                {
                    mBackgroundItemsCount = value;
                }               
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// mFilter is assigned before RefreshIconData runs, because that method reads the filter's
        /// IconsProvider.
        /// </summary>
        public TagDynamicFilterEntry(TaggedItemsFilter filter, ITag tag, bool isValid, bool isActive, Int32 itemsCount)
            : base(isValid, isActive)
        {
            Tag = tag;
            mFilter = filter;
            mItemsCount = itemsCount;
            mBackgroundItemsCount = itemsCount;
            mDisplayName = tag.Path.FullPath;
            RefreshIconData();
        }

        #endregion

        #region AdditonalItemsFilterDynamicEntryBase members

        /// <summary>
        /// IsActive is set before the filter is told. If the tag ID is already active,
        /// ActivateEntries raises no event.
        /// </summary>
        public override void Activate()
        {
            IsActive = true;
            mFilter.ActivateEntries(new TagDynamicFilterEntry[] { this });
        }

        /// <summary>
        /// Returns false and does nothing when the entry is not active.
        /// </summary>
        public override Boolean Deactivate()
        {
            if (IsActive)
            {
                IsActive = false;
                mFilter.DeactivateEntries(new TagDynamicFilterEntry[] { this });
                return true;
            }

            return false;
        }

        #endregion

        #region Internal members

        internal void RefreshDisplayName()
        {
            DisplayName = Tag.Path.FullPath;
        }

        /// <summary>
        /// A missing color falls back to the default tag color. A missing, unassigned or unresolved
        /// icon falls back to the provider's default tag icon, because a null result from
        /// TryGetIconByID is replaced as well.
        /// </summary>
        internal void RefreshIconData()
        {
            var displayData = Tag.DisplayData;
            var color = displayData.Color != null ? displayData.Color.Color : TagsSettings.DefaultTagColor;
            var geometry = displayData.Icon != null && displayData.Icon.HasAssignedIcon ? mFilter.IconsProvider.TryGetIconByID(displayData.Icon.IconID) : mFilter.IconsProvider.DefaultTagIcon;

            if (geometry == null)
            {
                geometry = mFilter.IconsProvider.DefaultTagIcon;
            }

            IconData = new DynamicFilterIconData(geometry, color, System.Windows.Media.Colors.Transparent);
        }

        #endregion
    }
}
