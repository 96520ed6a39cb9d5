/*
 * Supplies the items that belong to the selected collections and then keeps that set in step with
 * later changes. The descriptor builds a new action from the current collection selection on every
 * Create. OnSupplyItems merges the collections' item IDs, loads those items from the catalogued
 * container, keeps only files that pass the global file-type filter, and adds them to the base
 * class's container before ending the supply. After a supply finishes, handlers on each collection
 * and on the message bus add or remove items through the container tasks manager. OnDispose
 * detaches those handlers.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio.IO;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace Connecter.Model
{
    internal class ItemCollectionsSupplyAction : ItemsSupplyActionBase
    {
        #region - constructor: init object -

        /// <summary>
        /// The collections are kept as given. The same objects are read on every supply and have
        /// their ItemIDsChanged handlers attached and detached.
        /// </summary>
        public ItemCollectionsSupplyAction(IItemTypeSystem typeSystem, ISettingsManager settingsManager,
            ICataloguedItemsContainer cataloguedItemsContainer,
            IEnumerable<IItemsCollection> collections)
            : base(typeSystem, settingsManager)
        {
            mCollections = collections;
            mCataloguedItemsContainer = cataloguedItemsContainer;
        }

        #endregion

        #region - ItemsSupplyActionBase -

        public override bool CanSupplyItems(ICurrentStateService stateService)
        {
            // Returns false for an empty selection, even when the supply type is Collections.
            return stateService.ItemsSupplyType == ItemsSupplyType.Collections
                && stateService.CollectionsSelection.HasItems;
        }

        protected override async void OnSupplyItems(SupplySubscription<IItemsContainer> subscription)
        {
            // The filter is built once per supply from the current global file types list, so a
            // later change to the list does not affect this run.
            var globalFileTypesIncludeFilter = FilesFilter.FromString(mTypeSystem.GlobalFileTypesList);
            try
            {
                // An item that appears in several collections is looked up once: collections
                // holding IDs {1, 2} and {2, 3} give [1, 2, 3].
                long[] itemIDs = mCollections.SelectMany(c => c.ItemIDs)
                    .Distinct().ToArray();
                var items = await mCataloguedItemsContainer.GetItemsByIDsAsync(itemIDs);
                items = items.Where(i => globalFileTypesIncludeFilter.ContainsFile(i.FileName.Value)).ToArray();

                // The token is checked after the await, so a cancellation during the lookup ends
                // the supply as cancelled and adds no items.
                if (subscription.CancellationToken.IsCancellationRequested)
                    CancelSupply(subscription);
                else
                {
                    // StartSupply has already handed this container to the subscription, so adding
                    // here fills the object the subscriber holds.
                    AddItemsToContainer(items);
                    EndSupply(subscription);
                }
            }
            catch (OperationCanceledException)
            {
                CancelSupply(subscription);
            }
            catch (Exception ex)
            {
                // Any other failure, from the lookup or from the filter, ends the supply as
                // faulted and passes the exception to the subscription.
                SupplyError(ex, subscription);
            }
        }

        protected override void OnSupplyFinished()
        {
            // Handlers are attached only after a run ends, whether it completed, was cancelled or
            // faulted. By then SupplyFinished has re-enabled container tasks, so the modifications
            // they queue can run.
            base.OnSupplyFinished();
            // collections
            foreach (var c in mCollections)
                c.ItemIDsChanged += OnCollectionItemIDsChangedEventHandler;
            // global items
            MessageBus.RegisterEventHandler<ItemIsCataloguedChanged>(OnItemIsCataloguedChangedEventHandler);
        }

        private void AddItemsToContainer(IEnumerable<IBaseItem> items)
        {
            mItemsContainer.AddRange(items.CreateSupplyResults());
        }

        /// <summary>
        /// Returns false for every item, so the base class's extension-change handler never adds an
        /// item for this action. Additions come only from collection changes.
        /// </summary>
        protected override bool TryCreateResult(IBaseItem item, out ItemSupplyResult result)
        {
            result = null;
            return false;
        }

        private void OnItemIsCataloguedChangedEventHandler(ItemIsCataloguedChanged evnt)
        {
            // Only a change to not catalogued has an effect: the item is removed. An item that
            // becomes catalogued is left alone.
            mItemsContainerTasksManager.StartContainerTask((container, cancellation) =>
            {
                if (evnt.IsCatalogued == false)
                    container.Remove(evnt.Item);
            }, "Error while modifying ItemsContainer!");
        }

        private void OnCollectionItemIDsChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            mItemsContainerTasksManager.StartContainerTask((container, cancellation) =>
            {
                // Add looks the new IDs up in the catalogued container. Remove looks the old IDs
                // up in this action's own container, because only items already supplied can be
                // removed. Replace, Move and Reset are ignored.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // ToHashSet collapses duplicate IDs in the change before the lookup.
                    var items = mCataloguedItemsContainer.GetItemsByIDs(e.NewItems.Cast<long>().ToHashSet());
                    container.AddRange(items.CreateSupplyResults());
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    var items = container.GetItemsByIDs(e.OldItems.Cast<long>().ToHashSet());
                    container.RemoveRange(items);
                }
            }, "Error while modifying ItemsContainer!");
        }

        protected override void OnDispose()
        {
            // OnDispose runs at the end of the base Dispose, after the container has been cleared.
            // It detaches the handlers that OnSupplyFinished attached.
            base.OnDispose();
            // collections
            foreach (var c in mCollections)
                c.ItemIDsChanged -= OnCollectionItemIDsChangedEventHandler;
            // global items
            MessageBus.UnregisterEventHandler<ItemIsCataloguedChanged>(OnItemIsCataloguedChangedEventHandler);
        }

        #endregion

        #region - private -

        private readonly IEnumerable<IItemsCollection> mCollections;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;

        #endregion
    }

    #region - ItemsSupplyActionDescriptor -

    /// <summary>
    /// Exported once as a shared part that holds only the services. A fresh action is built for
    /// each request.
    /// </summary>
    [Export(typeof(IItemsSupplyActionDescriptor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemCollectionsSupplyActionDescriptor : IItemsSupplyActionDescriptor
    {
        #region - creation -

        [ImportingConstructor]
        public ItemCollectionsSupplyActionDescriptor(IItemTypeSystem typeSystem, ISettingsManager settingsManager,
            ICataloguedItemsContainer cataloguedItemsContainer)
        {
            mTypeSystem = typeSystem;
            mSettingsManager = settingsManager;
            mCataloguedItemsContainer = cataloguedItemsContainer;
        }

        #endregion

        #region - IItemsSupplyActionDescriptor -

        /// <summary>
        /// Reports the action as not cachable; each Create captures the selection as it is at that
        /// moment.
        /// </summary>
        public bool IsActionCachable
        {
            get { return false; }
        }

        public bool CanCreateAction(ItemsSupplyType supplyType)
        {
            return supplyType == ItemsSupplyType.Collections;
        }

        public IItemsSupplyAction Create(ICurrentStateService state)
        {
            // The action receives the selection's Items sequence and reads it whenever it
            // supplies, subscribes or disposes.
            return new ItemCollectionsSupplyAction(mTypeSystem, mSettingsManager, mCataloguedItemsContainer,
                state.CollectionsSelection.Items);
        }

        #endregion

        #region - private -

        private readonly IItemTypeSystem mTypeSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;

        #endregion
    }

    #endregion
}
