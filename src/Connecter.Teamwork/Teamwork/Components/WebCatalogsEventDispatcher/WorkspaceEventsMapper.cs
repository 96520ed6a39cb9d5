/*
 * Translates workspace change events into web catalog events, each wrapped in an EventMapResult.
 * The constructor builds an immutable table that maps an event's runtime type to a handler, and
 * MapEventAsync looks up that handler and awaits it. Each handler casts the event to the type it
 * was registered for, resolves catalogued items by guid where it needs the item itself, and builds
 * the outgoing event with WebCatalogEventFactory. The item-added and previews-added handlers first
 * upload preview images through the shared ItemPreviewsUploader. Unregistered event types and
 * unhandled property changes yield an empty sequence.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.Items;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using sybelio.IO;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class WorkspaceEventsMapper
    {
        private readonly IItemTypeSystem mTypeSystem;
        private readonly IImageFilesUploader mImageFilesUploader;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly ItemPreviewsUploader mItemPreviewsUploader;
        /// <summary>
        /// Keyed by the exact runtime type of the event, so a subclass of a registered event type
        /// finds no handler.
        /// </summary>
        private readonly ImmutableDictionary<Type, Func<IWorkspaceEvent, Task<IEnumerable<EventMapResult>>>> mHandlers;


        public WorkspaceEventsMapper(IFileSystem fileSystem, IItemTypeSystem itemTypeSystem, IImageFilesUploader imageFilesUploader, 
            IItemPreviewsManager itemPreviewsManager, ICataloguedItemsContainer cataloguedItemsContainer)
        {
            mTypeSystem = itemTypeSystem;
            mImageFilesUploader = imageFilesUploader;
            mItemPreviewsManager = itemPreviewsManager;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            // A single uploader is shared by the item-added and previews-added handlers, built
            // from the same uploader and previews manager held in the fields above.
            mItemPreviewsUploader = new ItemPreviewsUploader(fileSystem, mImageFilesUploader, mItemPreviewsManager);
            // The table holds delegates bound to this instance, so handlers read the fields above
            // whenever they run.
            mHandlers = InitializeHandlers();
        }

        public async Task<IEnumerable<EventMapResult>> MapEventAsync(IWorkspaceEvent evnt)
        {
            Func<IWorkspaceEvent, Task<IEnumerable<EventMapResult>>> handler;
            // The lookup uses GetType(), an exact match rather than an assignability check.
            if (!mHandlers.TryGetValue(evnt.GetType(), out handler))
            {
                return Enumerable.Empty<EventMapResult>();
            }

            // ConfigureAwait(false) means the continuation does not resume on the caller's
            // captured synchronization context.
            return await handler(evnt).ConfigureAwait(false);
        }

        private ImmutableDictionary<Type, Func<IWorkspaceEvent, Task<IEnumerable<EventMapResult>>>> InitializeHandlers()
        {
            // Builder.Add throws on a duplicate key, so registering the same event type twice
            // fails at construction.
            var builder = ImmutableDictionary.CreateBuilder<Type, Func<IWorkspaceEvent, Task<IEnumerable<EventMapResult>>>>();
            builder.Add(typeof(CategoryAddedWorkspaceEvent), HandleTagAddedAsync);
            builder.Add(typeof(CategoryRemovedWorkspaceEvent), HandleTagRemovedAsync);
            builder.Add(typeof(CategoryChangedWorkspaceEvent), HandleTagChangedAsync);
            builder.Add(typeof(CategoryMovedWorkspaceEvent), HandleTagMovedAsync);
            builder.Add(typeof(ItemsAddedWorkspaceEvent), HandleItemsAddedAsync);
            builder.Add(typeof(ItemChangedWorkspaceEvent), HandleItemChangedAsync);
            builder.Add(typeof(ItemPreviewsAddedWorkspaceEvent), HandleItemPreviewsAddedAsync);
            builder.Add(typeof(ItemPreviewsRemovedWorkspaceEvent), HandleItemPreviewsRemovedAsync);
            builder.Add(typeof(ItemPreviewsOrderingChangedWorkspaceEvent), HandleItemPreviewOrderingChangedAsync);
            builder.Add(typeof(ItemsAddedToCategoryWorkspaceEvent), HandleItemsTaggedAsync);
            builder.Add(typeof(ItemsRemovedFromCategoryWorkspaceEvent), HandleItemsUntaggedAsync);
            return builder.ToImmutable();
        }

        /// <summary>
        /// The handler has no await, so it completes synchronously and returns an already finished
        /// task.
        /// </summary>
        private async Task<IEnumerable<EventMapResult>> HandleTagAddedAsync(IWorkspaceEvent evnt)
        {
            var e = (CategoryAddedWorkspaceEvent)evnt;
            return EventMapResult.Create(WebCatalogEventFactory.CreateTagAddedEvent(e.CategoryGuid, e.ParentGuid, e.Name));
        }

        private async Task<IEnumerable<EventMapResult>> HandleTagChangedAsync(IWorkspaceEvent evnt)
        {
            var e = (CategoryChangedWorkspaceEvent)evnt;

            // Only a "Name" change yields a catalog event. A change to any other property, for
            // example a description, maps to an empty sequence.
            switch (e.PropertyName)
            {
                case "Name":
                    return EventMapResult.Create(WebCatalogEventFactory.CreateTagNameChangedEvent(e.CategoryGuid, e.PropertyValue));

                default:
                    return Enumerable.Empty<EventMapResult>();
            }
        }

        private async Task<IEnumerable<EventMapResult>> HandleTagRemovedAsync(IWorkspaceEvent evnt)
        {
            var e = (CategoryRemovedWorkspaceEvent)evnt;
            return EventMapResult.Create(WebCatalogEventFactory.CreateTagRemovedEvent(e.CategoryGuid));
        }

        private async Task<IEnumerable<EventMapResult>> HandleTagMovedAsync(IWorkspaceEvent evnt)
        {
            var e = (CategoryMovedWorkspaceEvent)evnt;
            var result = WebCatalogEventFactory.CreateTagMovedEvent(e.CategoryGuid, e.ParentGuid);
            return EventMapResult.Create(result);
        }

        private async Task<IEnumerable<EventMapResult>> HandleItemsAddedAsync(IWorkspaceEvent evnt)
        {
            var e = (ItemsAddedWorkspaceEvent)evnt;
            var result = new List<EventMapResult>();
            // ToArray resolves every item through the container once, before the ordering below is
            // applied.
            var items = e.Items.Select(GetModelItemByGuid).ToArray();

            // Make the items provide a deterministic order for the import
            foreach (var item in items.OrderBy(n => n.ID))
            {
                // The item type is computed once per item and passed to both the preview upload
                // and the event factory.
                var type = mTypeSystem.GetItemType(item);
                // Items are uploaded one at a time in ID order, and the next item starts only
                // after the previous upload finishes. CancellationToken.None means the upload
                // cannot be cancelled from here.
                var uploadResult = await mItemPreviewsUploader.UploadPreviewsAsync(item, type, CancellationToken.None).ConfigureAwait(false);
                var uploadData = uploadResult.GetPreviewsData();
                var createdEvent = WebCatalogEventFactory.CreateItemAddedEvent(item, type, uploadData);
                // The upload result travels with the created event, so callers receive both the
                // catalog event and the outcome of its uploads.
                result.Add(new EventMapResult(createdEvent, uploadResult));
            }

            return result;
        }

        /// <summary>
        /// Converts the event's guid representation with ToGuid before asking the catalogued items
        /// container for the model item.
        /// </summary>
        private Connecter.Model.BusinessObjects.IBaseItem GetModelItemByGuid(WorkspaceEventItemInfo i)
        {
            return mCataloguedItemsContainer.GetItemByGuid(i.Guid.ToGuid());
        }

        private async Task<IEnumerable<EventMapResult>> HandleItemChangedAsync(IWorkspaceEvent evnt)
        {
            var e = (ItemChangedWorkspaceEvent)evnt;
            // The item is looked up before the switch, so the lookup also happens for property
            // changes that produce no event.
            var item = mCataloguedItemsContainer.GetItemByGuid(e.ItemGuid.ToGuid());

            switch (e.PropertyName)
            {
                case "FileName":
                    return EventMapResult.Create(WebCatalogEventFactory.CreateItemFileNameChagedEvent(item));

                default:
                    return Enumerable.Empty<EventMapResult>();
            }
        }

        private async Task<IEnumerable<EventMapResult>> HandleItemPreviewsAddedAsync(IWorkspaceEvent evnt)
        {
            var e = (ItemPreviewsAddedWorkspaceEvent)evnt;
            var item = mCataloguedItemsContainer.GetItemByGuid(e.ItemGuid.ToGuid());
            // Only the item's custom previews are uploaded, and the PreviewData of each upload
            // result is passed to the factory.
            var results = await mItemPreviewsUploader.UploadCustomPreviewsAsync(item, CancellationToken.None).ConfigureAwait(false);
            return EventMapResult.Create(WebCatalogEventFactory.CreateItemPreviewAddedEvent(item, results.Select(r => r.PreviewData)));
        }

        private async Task<IEnumerable<EventMapResult>> HandleItemPreviewsRemovedAsync(IWorkspaceEvent evnt)
        {
            var e = (ItemPreviewsRemovedWorkspaceEvent)evnt;
            // No item lookup or upload is done. The event's guid and preview list go straight to
            // the factory.
            return EventMapResult.Create(WebCatalogEventFactory.CreateItemPreviewRemovedEvent(e.ItemGuid, e.Previews));
        }

        private async Task<IEnumerable<EventMapResult>> HandleItemPreviewOrderingChangedAsync(IWorkspaceEvent evnt)
        {
            var e = (ItemPreviewsOrderingChangedWorkspaceEvent)evnt;
            return EventMapResult.Create(WebCatalogEventFactory.CreateItemPreviewOrderingChangedEvent(e.ItemGuid, e.Changes));
        }

        private async Task<IEnumerable<EventMapResult>> HandleItemsTaggedAsync(IWorkspaceEvent evnt)
        {
            var e = (ItemsAddedToCategoryWorkspaceEvent)evnt;
            // Item guids are passed as strings from ToString rather than resolved to model items.
            // Three tagged items become a three-element string array for the category.
            var itemIds = e.Items.Select(i => i.Guid.ToString()).ToArray();
            var createdEvent = WebCatalogEventFactory.CreateItemsTaggedEvent(e.CategoryGuid, itemIds);
            return EventMapResult.Create(createdEvent);
        }

        private async Task<IEnumerable<EventMapResult>> HandleItemsUntaggedAsync(IWorkspaceEvent evnt)
        {
            var e = (ItemsRemovedFromCategoryWorkspaceEvent)evnt;
            // Mirrors the tagging handler, with the same guid-to-string conversion, but builds an
            // untag event.
            var itemIds = e.Items.Select(i => i.Guid.ToString()).ToArray();
            var createdEvent = WebCatalogEventFactory.CreateItemsUntaggedEvent(e.CategoryGuid, itemIds);
            return EventMapResult.Create(createdEvent);
        }
    }

}
