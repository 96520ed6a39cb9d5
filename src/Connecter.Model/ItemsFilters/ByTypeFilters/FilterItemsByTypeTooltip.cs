/*
 * Decides on a background task whether to offer a by-type filter tooltip, and shows or hides it
 * through messages. ProcessAsync counts the container's items per resolved item type along with
 * the distinct extensions seen. It drops types seen with fewer than two extensions and picks the
 * first type in the type system's order that has more than one item; that type's filter ID goes
 * into the result. Show stores that ID, visibility changes send open or close messages tagged with
 * it, and Start registers for the closed message, which stops the tooltip when it names the stored
 * filter.
 */
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model.BusinessObjects;
using Connecter.Tooltips;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.ItemsFilters.ByTypeFilters
{
    class FilterItemsByTypeTooltip : TooltipBase, IByTypeFilterTooltip
    {
        /// <summary>
        /// Per-type tally: how many items resolved to the type and which distinct extensions they
        /// had.
        /// </summary>
        internal class ItemTypeInfo
        {
            public int ItemsCount;
            public readonly HashSet<FileExtension> Extensions = new HashSet<FileExtension>();
        }

        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IMessageMediator mMessageMediator;
        private readonly IItemTypeResolver mItemTypeResolver;
        /// <summary>
        /// Set by Show and cleared by Reset; visibility messages are sent only while it is
        /// non-empty.
        /// </summary>
        private string mFilterID;
        
        public override ushort SettingKey
        {
            get
            {
                return 8;
            }
        }
        
        public FilterItemsByTypeTooltip(IItemTypeSystem typeSystem, IMessageMediator messageMediator)
        {
            this.mItemTypeSystem = typeSystem;
            this.mMessageMediator = messageMediator;
            this.mItemTypeResolver = typeSystem.CreateTypeResolver();
        }

        void IByTypeFilterTooltip.Reset()
        {
            // Cancels any pending visibility change before hiding, then forgets the filter ID.
            CancelSetVisibility();
            Hide();
            this.mFilterID = null;
        }

        void IByTypeFilterTooltip.Show(string filterID)
        {
            this.mFilterID = filterID;
            TryShowWithDelay();
        }

        Task<ByTypeFilterTooltipProcessResult> IByTypeFilterTooltip.ProcessAsync(IItemsContainer itemsContainer, CancellationToken cancellation)
        {
            // Runs Process on the thread pool. The token cancels the task if it is already set
            // before start, and CountItems also checks it for each item.
            return Task.Run(() => Process(itemsContainer, cancellation), cancellation);
        }

        public override void Start()
        {
            this.mMessageMediator.RegisterHandler<MainFiltersTooltipClosedMessage>(this.OnMainFilterTooltipClosedMessageHandler);
        }

        protected override void OnStop()
        {
            this.mMessageMediator.UnregisterHandler<MainFiltersTooltipClosedMessage>(this.OnMainFilterTooltipClosedMessageHandler);
        }

        protected override void OnIsVisibleChanged()
        {
            // Hiding sends a close message and showing sends the message with the tooltip text;
            // both carry the stored filter ID and are skipped without one.
            if (!IsVisible)
            {
                if (this.mFilterID.IsNotNullOrEmpty())
                {
                    this.mMessageMediator.SendMessageAsync(new CloseFilterTooltipMessage(this.mFilterID));
                }                
            }
            else
            {
                if (this.mFilterID.IsNotNullOrEmpty())
                {
                    this.mMessageMediator.SendMessageAsync(new ShowMainFilterTooltipMessage("https://www.youtube.com/watch?v=5medpboi7NE", "Use the asset type dropdown to filter assets by\nfile format", this.mFilterID));
                }
            }
        }

        #region [  Processing  ]

        private ByTypeFilterTooltipProcessResult Process(IItemsContainer itemsContainer, CancellationToken cancellation)
        {
            var itemIdItemCountDictionary = CountItems(itemsContainer, cancellation);
            // Types whose items all share one extension are dropped before choosing. Example:
            // three items with one extension drop out; two items with two different extensions
            // stay.
            RemoveEntriesWithSingleExtension(itemIdItemCountDictionary);

            ItemType itemTypeID = null;
            if (TryChooseItemTypeToShow(itemIdItemCountDictionary, out itemTypeID))
            {
                var id = ByTypeFilterInfoProvider.GetIDByItemType(itemTypeID);
                return ByTypeFilterTooltipProcessResult.ShouldShowTooltip(this, id);
            }

            return ByTypeFilterTooltipProcessResult.ShouldNotShowTooltip(this);
        }

        private Dictionary<ItemType, ItemTypeInfo> CountItems(IItemsContainer itemsContainer, CancellationToken cancellation)
        {
            var itemIdItemCountDictionary = new Dictionary<ItemType, ItemTypeInfo>();
            
            // Each container element's Result is the item. Cancellation is checked before each
            // item and throws OperationCanceledException.
            foreach (var item in itemsContainer.Select(r => r.Result))
            {
                cancellation.ThrowIfCancellationRequested();

                var itemTypeID = this.mItemTypeResolver.ResolveType(item);
                ProcessItem(item, itemTypeID, itemIdItemCountDictionary);
            }

            return itemIdItemCountDictionary;
        }

        private void ProcessItem(IBaseItem item, ItemType itemTypeID, Dictionary<ItemType, ItemTypeInfo> itemIdItemCountDictionary)
        {
            ItemTypeInfo itemInfo = null;

            if (!itemIdItemCountDictionary.TryGetValue(itemTypeID, out itemInfo))
            {
                itemInfo = new ItemTypeInfo();
                itemIdItemCountDictionary.Add(itemTypeID, itemInfo);
            }

            itemInfo.ItemsCount++;
            itemInfo.Extensions.Add(item.Extension);
        }

        private void RemoveEntriesWithSingleExtension(Dictionary<ItemType, ItemTypeInfo> itemIdItemCountDictionary)
        {
            var keysToRemove = new List<ItemType>();

            foreach (var kvp in itemIdItemCountDictionary)
            {
                if (kvp.Value.Extensions.Count < 2)
                {
                    keysToRemove.Add(kvp.Key);
                }
            }

            foreach (var key in keysToRemove)
            {
                itemIdItemCountDictionary.Remove(key);
            }
        }

        /// <summary>
        /// Walks ItemTypes in the type system's order and returns the first remaining type with
        /// more than one item; the out value is null when none qualifies.
        /// </summary>
        private bool TryChooseItemTypeToShow(Dictionary<ItemType, ItemTypeInfo> itemIdItemCountDictionary, out ItemType itemTypeID)
        {
            ItemTypeInfo itemIfno = null;
            
            foreach (var item in this.mItemTypeSystem.ItemTypes)
            {
                if (itemIdItemCountDictionary.TryGetValue(item, out itemIfno) && itemIfno.ItemsCount > 1)
                {
                    itemTypeID = item;
                    return true;
                }
            }
            
            itemTypeID = null;
            return false;
        }

        #endregion

        private void OnMainFilterTooltipClosedMessageHandler(MainFiltersTooltipClosedMessage message)
        {
            // Stops only on the closed message for the filter this tooltip was shown for;
            // string.Equals treats two nulls as equal.
            if (string.Equals(message.FilterID, this.mFilterID))
            {
                Stop();
            }
        }
    }
}
