using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    /// <summary>
    /// What one background pass of an additional filter found: the change of the number of items
    /// the filter counts, for the inversion the filter had when the pass started.
    /// </summary>
    internal class AdditionalFilterContainerChange
    {
        public readonly bool IsFilterInverted;
        public int ItemsDelta;
        /// <summary>
        /// Set when the pass changed what the filter lets through, so the items are filtered again.
        /// </summary>
        public bool ItemsAvailableForFiltering;

        public AdditionalFilterContainerChange(bool isFilterInverted)
        {
            IsFilterInverted = isFilterInverted;
        }
    }

    /// <summary>
    /// Base of the filters of the additional filters group. While attached to an items container
    /// it follows the container on the background (items added and removed, changes of the item
    /// property named by ItemPropertyName) and applies what it found on the main thread. By
    /// default it counts the items TargetsItemCore takes (the other items when inverted) and an
    /// item passes when it is such an item.
    /// </summary>
    internal abstract class AdditionalItemsFilterBase<TEntry, TChange> : ItemsFilterPluginBase, IDynamicItemsFilterPlugin
        where TEntry : IDynamicFilterPluginEntry
        where TChange : AdditionalFilterContainerChange
    {
        protected readonly IDispatcherService mDispatcher;
        protected readonly bool mUseGeneratedImages;
        protected ItemsContainerTracker<TChange> mContainerTracker;

        private readonly string mTooltip;
        private readonly ConcurrentDictionary<IBaseItem, bool> mCountedItems = new ConcurrentDictionary<IBaseItem, bool>();

        protected AdditionalItemsFilterBase(ItemsFiltersPluginGroupBase group, IDispatcherService dispatcher, string id, string displayName, string tooltip, bool useGeneratedImages = true)
            : base(group, id)
        {
            mDispatcher = dispatcher;
            mTooltip = tooltip;
            mUseGeneratedImages = useGeneratedImages;
            DisplayName = displayName;
        }

        /// <summary>
        /// The item property whose changes the filter follows.
        /// </summary>
        protected abstract string ItemPropertyName { get; }

        public override FilterPluginType FilterPluginType
        {
            get { return FilterPluginType.Additional; }
        }

        public override TooltipConfiguration TooltipConfiguration
        {
            get { return new TooltipConfiguration(mTooltip); }
        }

        #region IDynamicItemsFilterPlugin

        public bool IsSubfilter
        {
            get { return false; }
        }

        public virtual string DynamicEntriesDisplayName
        {
            get { return string.Empty; }
        }

        public virtual IEnumerable<IDynamicFilterPluginEntry> DynamicEntries
        {
            get { return Enumerable.Empty<IDynamicFilterPluginEntry>(); }
        }

        public event NotifyCollectionChangedEventHandler EntriesChanged;

        public event NotifyCollectionChangedEventHandler ActiveEntriesChanged;

        public bool IsSubfilterOf(IDynamicItemsFilterPlugin dynamicFilter)
        {
            return false;
        }

        public void ActivateAllEntries()
        {
            foreach (var entry in DynamicEntries.Where(e => e.IsValid && !e.IsActive).ToArray())
                entry.Activate();
        }

        public void ActivateSingleEntry(IDynamicFilterPluginEntry entry)
        {
            foreach (var other in DynamicEntries.Where(e => !ReferenceEquals(e, entry) && e.IsActive).ToArray())
                other.Deactivate();

            if (!entry.IsActive)
                entry.Activate();
        }

        public virtual void RemoveEntry(TEntry entry)
        {
            RaiseEntriesChanged(NotifyCollectionChangedAction.Remove, new[] { entry });
        }

        protected void RaiseEntriesChanged(NotifyCollectionChangedAction action, IEnumerable<TEntry> entries)
        {
            EntriesChanged?.Invoke(this, CreateArgs(action, entries));
        }

        protected void RaiseActiveEntriesChanged(NotifyCollectionChangedAction action, IEnumerable<TEntry> entries)
        {
            ActiveEntriesChanged?.Invoke(this, CreateArgs(action, entries));
        }

        #endregion

        #region ItemsFilterPluginBase

        public override void Reset()
        {
            IsInverted = false;

            foreach (var entry in DynamicEntries.Where(e => e.IsActive).ToArray())
                entry.Deactivate();

            Deactivate();
        }

        public override void AttachToContainer(IItemsContainer container)
        {
            DetachFromContainer();

            if (container == null)
                return;

            mCountedItems.Clear();
            mContainerTracker = new ItemsContainerTracker<TChange>(mDispatcher, container, OnProcessItems, OnUpdate,
                trackItemsChanging: true, trackItemsChange: true, state: CreateSessionState());
        }

        public override void DetachFromContainer()
        {
            if (mContainerTracker == null)
                return;

            OnDetachFromContainer();

            mContainerTracker.Dispose();
            mContainerTracker = null;
            mCountedItems.Clear();
            ItemsCount = 0;
        }

        #endregion

        #region Overridables

        /// <summary>
        /// Runs while the tracker is still attached, before it is dropped.
        /// </summary>
        protected virtual void OnDetachFromContainer()
        {
        }

        /// <summary>
        /// The state handed to every background pass of one attachment.
        /// </summary>
        protected virtual object CreateSessionState()
        {
            return null;
        }

        protected virtual TChange CreateChangeData()
        {
            return (TChange)new AdditionalFilterContainerChange(IsInverted);
        }

        protected virtual void ProcessItemAddedOnBackground(ItemsContainerTrackerContext<TChange> ctx, IBaseItem item)
        {
            if (IsCounted(ctx.Result, item) && mCountedItems.TryAdd(item, true))
                ctx.Result.ItemsDelta += 1;

            OnItemsAddedOnBackground(ctx, item);
        }

        protected virtual void ProcessItemRemovedOnBackground(ItemsContainerTrackerContext<TChange> ctx, IBaseItem item)
        {
            bool counted;
            if (mCountedItems.TryRemove(item, out counted))
                ctx.Result.ItemsDelta -= 1;

            OnItemsRemovedOnBackground(ctx, item);
        }

        protected virtual void ProcessItemPropertyChangingOnBackground(ItemsContainerTrackerContext<TChange> ctx, ObjectChangeEventArgs<IBaseItem> changingEventArgs)
        {
        }

        /// <summary>
        /// The item is counted again from its state after the change.
        /// </summary>
        protected virtual void ProcessItemPropertyChangedOnBackground(ItemsContainerTrackerContext<TChange> ctx, ObjectChangeEventArgs<IBaseItem> changedEventArgs)
        {
            var item = changedEventArgs.Object;
            var isCounted = IsCounted(ctx.Result, item);
            bool wasCounted;

            if (isCounted && mCountedItems.TryAdd(item, true))
                ctx.Result.ItemsDelta += 1;
            else if (!isCounted && mCountedItems.TryRemove(item, out wasCounted))
                ctx.Result.ItemsDelta -= 1;
        }

        protected virtual void OnItemsAddedOnBackground(ItemsContainerTrackerContext<TChange> ctx, IBaseItem item)
        {
        }

        protected virtual void OnItemsRemovedOnBackground(ItemsContainerTrackerContext<TChange> ctx, IBaseItem item)
        {
        }

        protected virtual void OnProcessingItemsOnBackgroundFinished(ItemsContainerTrackerContext<TChange> ctx)
        {
        }

        /// <summary>
        /// By default nothing is applied when the count did not change.
        /// </summary>
        protected virtual bool ShouldCancelUpdateOnMainThread(ItemsContainerTrackerContext<TChange> ctx)
        {
            return ctx.Result.ItemsDelta == 0 && !ctx.IsProcessingForced;
        }

        protected virtual void UpdateOnMainThread(ItemsContainerTrackerContext<TChange> ctx)
        {
            // A pass made for the other inversion is dropped; changing IsInverted starts over.
            if (ctx.Result.IsFilterInverted != IsInverted)
                return;

            ItemsCount += ctx.Result.ItemsDelta;
            OnItemsAvailableForFiltering();
        }

        protected override void OnIsInvertedChanged()
        {
            if (mContainerTracker == null)
                return;

            mCountedItems.Clear();
            ItemsCount = 0;
            mContainerTracker.ForceProcessItems();
        }

        #endregion

        #region Private

        private bool IsCounted(AdditionalFilterContainerChange change, IBaseItem item)
        {
            var targets = TargetsItemCore(item);
            return change.IsFilterInverted ? !targets : targets;
        }

        private void OnProcessItems(ItemsContainerTrackerContext<TChange> ctx)
        {
            ctx.Result = CreateChangeData();

            if (ctx.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in ctx.Items)
                {
                    ctx.CancellationToken.ThrowIfCancellationRequested();
                    ProcessItemAddedOnBackground(ctx, item);
                }
            }
            else if (ctx.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in ctx.Items)
                {
                    ctx.CancellationToken.ThrowIfCancellationRequested();
                    ProcessItemRemovedOnBackground(ctx, item);
                }
            }

            var changing = ctx.ItemsChangingEventArgs;
            if (changing != null && string.Equals(changing.PropertyName, ItemPropertyName))
                ProcessItemPropertyChangingOnBackground(ctx, changing);

            var changed = ctx.ItemsChangedEventArgs;
            if (changed != null && string.Equals(changed.PropertyName, ItemPropertyName))
                ProcessItemPropertyChangedOnBackground(ctx, changed);

            OnProcessingItemsOnBackgroundFinished(ctx);

            ctx.CancelUpdate = ShouldCancelUpdateOnMainThread(ctx);
        }

        private void OnUpdate(ItemsContainerTrackerContext<TChange> ctx)
        {
            UpdateOnMainThread(ctx);
        }

        private static NotifyCollectionChangedEventArgs CreateArgs(NotifyCollectionChangedAction action, IEnumerable<TEntry> entries)
        {
            if (action == NotifyCollectionChangedAction.Reset || entries == null)
                return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

            return new NotifyCollectionChangedEventArgs(action, entries.Cast<object>().ToList());
        }

        #endregion
    }
}
