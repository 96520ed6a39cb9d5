/*
 * Decides whether to point the user to the asset type filter. It counts the items in a container
 * per resolved type and collects the distinct file extensions for each type, on a worker thread.
 * It then picks one type in a fixed priority order. When the tooltip is shown, the filter ID
 * passed to Show is kept and used to send show and close messages through the mediator. A closed
 * message for that same ID stops the tooltip. Start registers the message handler and OnStop
 * unregisters it, so Start must run before a closed message can stop anything.
 */
using Connecter.Messaging;
using Connecter.Model.BusinessObjects;
using System;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using System.Collections.Generic;
using System.Linq;
using Connecter.Tooltips;

namespace Connecter.Model.ItemsFilters
{
    internal class FilterItemsByTypeTooltip : TooltipBase, IByTypeFilterTooltip
    {
        /// <summary>
        /// Tally for one item type. Extensions is a set, so ten items sharing one extension still
        /// count as a single format.
        /// </summary>
        internal class ItemTypeInfo
        {
            public int ItemsCount;
            public readonly HashSet<FileExtension> Extensions = new HashSet<FileExtension>();
        }

        private const string TooltipMessage = "Use the asset type dropdown to filter assets by\nfile format";
        private readonly ItemTypeResolver mItemTypeResolver;
        private readonly IMessageMediator mMessageMediator;
        /// <summary>
        /// Set by Show and cleared by Reset. While it is null or empty, visibility changes send no
        /// messages.
        /// </summary>
        private string mFilterID;

        public override ushort SettingKey => 8;

        public FilterItemsByTypeTooltip(IItemTypeSystem typeSystem, IMessageMediator messageMediator)
        {
            mItemTypeResolver = new ItemTypeResolver(typeSystem);
            mMessageMediator = messageMediator;
        }

        void IByTypeFilterTooltip.Reset()
        {
            CancelSetVisibility();
            Hide();
            // The ID is cleared only after Hide, so if hiding raises OnIsVisibleChanged, the close
            // message can still name the filter.
            mFilterID = null;
        }

        void IByTypeFilterTooltip.Show(string data)
        {
            // Stored before the delayed show so that OnIsVisibleChanged has an ID to put in its
            // message.
            mFilterID = data;
            TryShowWithDelay();
        }

        Task<ByTypeFilterTooltipProcessResult> IByTypeFilterTooltip.ProcessAsync(IItemsContainer itemsContainer, CancellationToken cancellation)
        {
            // The token passed to Task.Run cancels the task if it has not started yet. Once
            // running, the loop in CountItems throws on cancellation, which also ends the task as
            // cancelled.
            return Task.Run(() => Process(itemsContainer, cancellation), cancellation);
        }

        public override void Start()
        {
            mMessageMediator.RegisterHandler<MainFiltersTooltipClosedMessage>(OnMainFilterTooltipClosedMessageHandler);
        }

        protected override void OnStop()
        {
            mMessageMediator.UnregisterHandler<MainFiltersTooltipClosedMessage>(OnMainFilterTooltipClosedMessageHandler);
        }

        protected override void OnIsVisibleChanged()
        {
            if (IsVisible == false)
            {
                // The send is not awaited, so the visibility change does not wait for the message
                // to be handled.
                if (mFilterID.IsNotNullOrEmpty())
                    mMessageMediator.SendMessageAsync(new CloseFilterTooltipMessage(mFilterID));
            }
            else
            {
                if (mFilterID.IsNotNullOrEmpty())
                    mMessageMediator.SendMessageAsync(new ShowMainFilterTooltipMessage(TooltipMessage, mFilterID));
            }
        }

        private ByTypeFilterTooltipProcessResult Process(IItemsContainer itemsContainer, CancellationToken cancellation)
        {
            var itemIdItemCountDictionary = CountItems(itemsContainer, cancellation);

            // Example: Image has 3 items with png and jpg, and Pdf has 2 items both pdf. Pdf is
            // dropped here, leaving only Image as a candidate.
            RemoveEntriesWithSingleExtension(itemIdItemCountDictionary);

            ItemTypeID itemTypeID;

            if (TryChooseItemTypeToShow(itemIdItemCountDictionary, out itemTypeID))
            {
                var filterID = ByTypeFilterInfoProvider.GetIDByItemTypeID(itemTypeID);

                return ByTypeFilterTooltipProcessResult.ShouldShowTooltip(this, filterID);
            }

            return ByTypeFilterTooltipProcessResult.ShouldNotShowTooltip(this);
        }

        private Dictionary<ItemTypeID, ItemTypeInfo> CountItems(IItemsContainer itemsContainer, CancellationToken cancellation)
        {
            var result = new Dictionary<ItemTypeID, ItemTypeInfo>();

            foreach (var item in itemsContainer.Select(r => r.Result))
            {
                // Checked once per item, so a large container can be abandoned mid-scan.
                cancellation.ThrowIfCancellationRequested();
                var itemTypeID = mItemTypeResolver.ResolveTypeID(item);
                ProcessItem(item, itemTypeID, result);
            }

            return result;
        }

        private void ProcessItem(IBaseItem item, ItemTypeID itemTypeID, Dictionary<ItemTypeID, ItemTypeInfo> itemIdItemCountDictionary)
        {
            ItemTypeInfo itemTypeInfo = null;

            if (!itemIdItemCountDictionary.TryGetValue(itemTypeID, out itemTypeInfo))
            {
                itemTypeInfo = new ItemTypeInfo();
                itemIdItemCountDictionary.Add(itemTypeID, itemTypeInfo);
            }

            ++itemTypeInfo.ItemsCount;
            itemTypeInfo.Extensions.Add(item.Extension);
        }

        private void RemoveEntriesWithSingleExtension(Dictionary<ItemTypeID, ItemTypeInfo> itemIdItemCountDictionary)
        {
            var idsToRemove = new List<ItemTypeID>();

            foreach (var entry in itemIdItemCountDictionary)
            {
                // A type with only one format gains nothing from filtering by format, so it is
                // never offered.
                if (entry.Value.Extensions.Count < 2)
                    idsToRemove.Add(entry.Key);
            }

            foreach (var idToRemove in idsToRemove)
                itemIdItemCountDictionary.Remove(idToRemove);
        }

        private bool TryChooseItemTypeToShow(Dictionary<ItemTypeID, ItemTypeInfo> itemIdItemCountDictionary, out ItemTypeID itemTypeID)
        {
            ItemTypeInfo itemTypeInfo = null;

            // Types are tried in a fixed order and the first one still present wins. In the
            // example above, CheckUI is absent, so Image is chosen.
            if (itemIdItemCountDictionary.TryGetValue(ItemTypeID.CheckUI, out itemTypeInfo) && itemTypeInfo.ItemsCount > 1)
            {
                itemTypeID = ItemTypeID.CheckUI;
                return true;
            }

            if (itemIdItemCountDictionary.TryGetValue(ItemTypeID.Image, out itemTypeInfo) && itemTypeInfo.ItemsCount > 1)
            {
                itemTypeID = ItemTypeID.Image;
                return true;
            }

            if (itemIdItemCountDictionary.TryGetValue(ItemTypeID.Pdf, out itemTypeInfo) && itemTypeInfo.ItemsCount > 1)
            {
                itemTypeID = ItemTypeID.Pdf;
                return true;
            }

            if (itemIdItemCountDictionary.TryGetValue(ItemTypeID.DesignProvider, out itemTypeInfo) && itemTypeInfo.ItemsCount > 1)
            {
                itemTypeID = ItemTypeID.DesignProvider;
                return true;
            }

            if (itemIdItemCountDictionary.TryGetValue(ItemTypeID.Generic, out itemTypeInfo) && itemTypeInfo.ItemsCount > 1)
            {
                itemTypeID = ItemTypeID.Generic;
                return true;
            }

            // Null is the out value when no candidate remains, including for an empty container.
            itemTypeID = ItemTypeID.Null;
            return false;
        }

        private void OnMainFilterTooltipClosedMessageHandler(MainFiltersTooltipClosedMessage message)
        {
            // string.Equals compares ordinally, and two nulls count as equal.
            if (string.Equals(message.FilterID, mFilterID))
            {
                Stop();
            }
        }
    }
}
