/*
 * Supplies items whose last version carries any of the selected workflow statuses. A supply
 * fetches catalogued items with those statuses, keeps those whose file names pass the global file
 * types filter, and adds them unless cancellation was requested. Four message bus events then keep
 * the container current by running container tasks. Version additions, version removals and status
 * changes can add or remove an item, while a status removal can only remove one. The handlers
 * registered in the constructor are unregistered in OnDispose.
 */
using sybelio;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Connecter.Model.Items;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    internal class SelectedWorkflowStatusesSupplyAction : ItemsSupplyActionBase
    {
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        /// <summary>
        /// The stored sequence is enumerated again for the query, for each event check and for each
        /// TryCreateResult call.
        /// </summary>
        private readonly IEnumerable<Status> mStatuses;

        public SelectedWorkflowStatusesSupplyAction(
            IItemTypeSystem typeSystem,
            ISettingsManager settingsManager,
            ICataloguedItemsContainer cataloguedItemsContainer,
            IEnumerable<Status> statuses) : base(typeSystem, settingsManager)
        {
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mStatuses = statuses;

            MessageBus.RegisterEventHandler<ItemVerionsAdded>(OnItemVerionsAddedEventHandler);
            MessageBus.RegisterEventHandler<ItemVersionsRemoved>(OnItemVersionsRemovedEventHandler);
            MessageBus.RegisterEventHandler<ItemVersionStatusRemoved>(OnItemVersionStatusRemovedEventHandler);
            MessageBus.RegisterEventHandler<ItemVersionStatusesChanged>(OnItemVersionStatusesChangedEventHandler);
        }

        /// <summary>
        /// Supply is possible only in Statuses mode with a non-empty status selection.
        /// </summary>
        public override bool CanSupplyItems(ICurrentStateService stateService) =>
            stateService.ItemsSupplyType == ItemsSupplyType.Statuses &&
            stateService.StatusesSelection.HasItems;

        /// <summary>
        /// Being async void, nothing can await this method, so every failure is routed here to
        /// CancelSupply or SupplyError instead of propagating.
        /// </summary>
        protected override async void OnSupplyItems(SupplySubscription<IItemsContainer> subscription)
        {
            // The filter is built once per supply from the type system's global file types list
            // and applied after the catalogued query.
            var globalFileTypesIncludeFilter = FilesFilter.FromString(mTypeSystem.GlobalFileTypesList);
            try
            {
                var items = (await mCataloguedItemsContainer.GetItemsWithLastVersionStatusesAsync(mStatuses));
                items = items.Where(i => globalFileTypesIncludeFilter.ContainsFile(i.FileName.Value)).ToArray();

                // Cancellation is checked once, after fetching and filtering; if it was requested,
                // nothing is added. An OperationCanceledException raised during the fetch takes
                // the same CancelSupply path.
                if (subscription.CancellationToken.IsCancellationRequested)
                    CancelSupply(subscription);
                else
                {
                    AddItemsToContainer(items);
                    EndSupply(subscription);
                }
            }
            catch (OperationCanceledException)
            {
                CancelSupply(subscription);
            }
            catch (Exception e)
            {
                SupplyError(e, subscription);
            }
        }

        private void AddItemsToContainer(IEnumerable<IBaseItem> items)
        {
            mItemsContainer.AddRange(items.CreateSupplyResults());
        }

        /// <summary>
        /// Removes a listed item when it has no last version, or when none of that version's
        /// statuses is among the selected ones.
        /// </summary>
        private void RemoveItemIfNecessary(IBaseItem item, ItemsContainer container)
        {
            var lastVersion = item.GetLastVersion();
            if (lastVersion == null || !lastVersion.HasAnyStatusOf(mStatuses))
            {
                container.Remove(item);
            }
        }

        /// <summary>
        /// Adding also requires the file name to pass the global file types filter, which is
        /// rebuilt from the string on each call. The check runs inside the callback handed to
        /// OnLastVersion.
        /// </summary>
        private void AddItemIfHasMatchingStatuses(IBaseItem item, ItemsContainer container)
        {
            item.OnLastVersion(lastVersion =>
            {
                if (lastVersion.HasAnyStatusOf(mStatuses) &&
                    FilesFilter.FromString(mTypeSystem.GlobalFileTypesList).ContainsFile(item.FileName.Value))
                {
                    container.Add(new ItemSupplyResult(item));
                }
            });
        }

        private void AddOrRemoveItem(IBaseItem item)
        {
            // Contains decides the direction: a listed item can only be removed and an unlisted
            // one only added. For example, an unlisted item whose last version gains a selected
            // status is added if its file type passes.
            mItemsContainerTasksManager.StartContainerTask((container, ct) =>
            {
                if (container.Contains(item))
                    RemoveItemIfNecessary(item, container);
                else
                    AddItemIfHasMatchingStatuses(item, container);

            }, errorMessage: "Error while modifying ItemsContainer!");
        }

        /// <summary>
        /// Status removal events can never make an item match, so unlisted items are
        /// left alone.
        /// </summary>
        private void RemoveItemIfContained(IBaseItem item)
        {
            mItemsContainerTasksManager.StartContainerTask((container, ct) =>
            {
                if (container.Contains(item))
                    RemoveItemIfNecessary(item, container);

            }, errorMessage: "Error while modifying ItemsContainer!");
        }

        /// <summary>
        /// Matches on the last version's statuses alone; an item with no last version gives false
        /// and a null result.
        /// </summary>
        protected override bool TryCreateResult(IBaseItem item, out ItemSupplyResult result)
        {
            var lastVersion = item.GetLastVersion();
            if (lastVersion != null && lastVersion.HasAnyStatusOf(mStatuses))
            {
                result = new ItemSupplyResult(item);
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Version additions, version removals and status changes all go through AddOrRemoveItem,
        /// because each can make an item start or stop matching.
        /// </summary>
        private void OnItemVerionsAddedEventHandler(ItemVerionsAdded evnt) => AddOrRemoveItem(evnt.Item);
        private void OnItemVersionsRemovedEventHandler(ItemVersionsRemoved evnt) => AddOrRemoveItem(evnt.Item);
        private void OnItemVersionStatusRemovedEventHandler(ItemVersionStatusRemoved evnt) => RemoveItemIfContained(evnt.Item);
        private void OnItemVersionStatusesChangedEventHandler(ItemVersionStatusesChanged evnt) => AddOrRemoveItem(evnt.Item); protected override void OnDispose()
        {
            base.OnDispose();
            // Unregisters the same four handlers the constructor registered, so a disposed action
            // stops editing the container.
            MessageBus.UnregisterEventHandler<ItemVerionsAdded>(OnItemVerionsAddedEventHandler);
            MessageBus.UnregisterEventHandler<ItemVersionsRemoved>(OnItemVersionsRemovedEventHandler);
            MessageBus.UnregisterEventHandler<ItemVersionStatusRemoved>(OnItemVersionStatusRemovedEventHandler);
            MessageBus.UnregisterEventHandler<ItemVersionStatusesChanged>(OnItemVersionStatusesChangedEventHandler);
        }
    }
}
