/*
 * Turns workspace item events into web catalog integration events and sends them to one web
 * catalog. A handler table keyed by event type is built once in the constructor, and both
 * CanHandle and SendAsync look up the event's exact runtime type in it. SendAsync marks the shared
 * progress object as syncing and saves it, then runs the handler. A handler may delete stored
 * previews and returns the events to send plus an optional follow-up action. The events are sent
 * one by one in order, and the follow-up action runs only after every send has completed; its
 * errors are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using sybelio;
using Connecter;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.Items;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class ItemEventsMapper
    {
        /// <summary>
        /// Every integration event this mapper emits is sent to the catalog identified by
        /// mWebCatalogGuid, through this API.
        /// </summary>
        private readonly IWebCatalogsApi mWebCatalogsApi;
        private readonly IProgressStorage mProgressStorage;
        private readonly IPreviewsStorage mPreviewsStorage;
        /// <summary>
        /// Keys are exact runtime types, so an event whose type derives from a registered type
        /// finds no handler.
        /// </summary>
        private readonly ImmutableDictionary<Type, Func<IWorkspaceEvent, WebCatalogSyncProgress, CancellationToken, Task<MapResult>>> mHandlers;
        private readonly Guid mWebCatalogGuid;

        public ItemEventsMapper(IWebCatalogsApi webCatalogsApi, IProgressStorage progressStorage, IPreviewsStorage previewsStorage, Guid webCatalogGuid)
        {
            mWebCatalogsApi = webCatalogsApi;
            mProgressStorage = progressStorage;
            mPreviewsStorage = previewsStorage;
            mWebCatalogGuid = webCatalogGuid;
            // The handler delegates are bound to this instance, so they read the storage fields
            // and catalog Guid assigned above.
            mHandlers = InitializeHandlers();
        }

        public bool CanHandle(IWorkspaceEvent evnt)
        {
            // Uses the same exact-type lookup as SendAsync, so true here means SendAsync will run
            // a handler for this event.
            return mHandlers.ContainsKey(evnt.GetType());
        }

        public async Task SendAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress, CancellationToken cancellation)
        {
            Func<IWorkspaceEvent, WebCatalogSyncProgress, CancellationToken, Task<MapResult>> handler;
            // An event type with no handler returns at once, without touching progress or sending
            // anything.
            if (!mHandlers.TryGetValue(evnt.GetType(), out handler))
                return;

            // Progress is saved before mapping, so the syncing status is stored even if the
            // handler or a send later throws.
            await UpdateProgressStatusAsync(progress).ConfigureAwait(false);
            MapResult result = await handler(evnt, progress, cancellation).ConfigureAwait(false);
            // The token is checked once here, after mapping; the sends and the follow-up action
            // below do not receive it.
            cancellation.ThrowIfCancellationRequested();
            await SendEventsAsync(result.IntegrationEvents).ConfigureAwait(false);
            if (result.OnSuccessActionAsync != null)
            {
                try
                {
                    await result.OnSuccessActionAsync().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while execuint onSuccessAction");
                }
            }
        }

        private ImmutableDictionary<Type, Func<IWorkspaceEvent, WebCatalogSyncProgress, CancellationToken, Task<MapResult>>> InitializeHandlers()
        {
            ImmutableDictionary<Type, Func<IWorkspaceEvent, WebCatalogSyncProgress, CancellationToken, Task<MapResult>>>.Builder handlersBuilder = ImmutableDictionary.CreateBuilder<Type, Func<IWorkspaceEvent, WebCatalogSyncProgress, CancellationToken, Task<MapResult>>>();

            // Builder.Add throws on a duplicate key, so each event type can be registered only
            // once.
            handlersBuilder.Add(typeof(ItemsRemovedWorkspaceEvent), HandleItemsRemovedAsync);
            handlersBuilder.Add(typeof(ItemChangedWorkspaceEvent), HandleItemChangedAsync);
            handlersBuilder.Add(typeof(ItemPreviewsRemovedWorkspaceEvent), HandleItemPreviewsRemovedAsync);
            handlersBuilder.Add(typeof(ItemPreviewsOrderingChangedWorkspaceEvent), HandleItemPreviewOrderingChangedAsync);
            handlersBuilder.Add(typeof(ItemsAddedToCategoryWorkspaceEvent), HandleItemsTaggedAsync);
            handlersBuilder.Add(typeof(ItemsRemovedFromCategoryWorkspaceEvent), HandleItemsUntaggedAsync);

            return handlersBuilder.ToImmutable();
        }

        private async Task<MapResult> HandleItemsRemovedAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress, CancellationToken cancellation)
        {
            ItemsRemovedWorkspaceEvent itemsRemovedEvent = (ItemsRemovedWorkspaceEvent) evnt;
            // Previews are deleted one item at a time before any event is created; a cancel
            // mid-loop leaves the earlier items' previews deleted and sends no events.
            foreach (WorkspaceEventItemInfo item in itemsRemovedEvent.Items)
            {
                cancellation.ThrowIfCancellationRequested();
                await mPreviewsStorage.DeleteAllAssetPreviewsAsync(mWebCatalogGuid, item.Guid.ToGuid()).ConfigureAwait(false);
            }
            
            // Produces one uncatalogued event per removed item, in the same order as the items.
            AssetUncataloguedIntegrationEvent[] integrationEvents = itemsRemovedEvent.Items.Select(i => AssetUncataloguedIntegrationEvent.Create(i.Guid)).ToArray();

            // The count decrease is deferred until every event has been sent; with three removed
            // items and a SyncedAssetsCount of 10, the count becomes 7.
            return MapResult.ForEvents(integrationEvents, () => DecreaseAssetsCountsInProgressAsync(progress, itemsRemovedEvent.Items.Count()));
        }

        private async Task<MapResult> HandleItemChangedAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress, CancellationToken cancellation)
        {
            List<IIntegrationEvent> integrationEvents = new List<IIntegrationEvent>();
            ItemChangedWorkspaceEvent itemChangedEvent = (ItemChangedWorkspaceEvent)evnt;

            // Only these property names can produce a rename event; a change to any other property
            // except Description yields an empty list, so nothing is sent.
            if (itemChangedEvent.PropertyName == "FullPath" || itemChangedEvent.PropertyName == "FileName")
            {
                FilePath oldPath = itemChangedEvent.OldPropertyValue.ToFilePath();
                FilePath newPath = itemChangedEvent.PropertyValue.ToFilePath();

                // A move that keeps the name, such as a/x.jpg to b/x.jpg, changes FullPath but not
                // FileName, so no event is added.
                if (newPath.FileName != oldPath.FileName)
                {
                    AssetFileNameChangedIntegrationEvent integrationEevent = AssetFileNameChangedIntegrationEvent.ForAsset(mWebCatalogGuid, itemChangedEvent.ItemGuid.ToGuid(), newPath.FileName);
                    integrationEvents.Add(integrationEevent);
                }
            }
            else if (itemChangedEvent.PropertyName == "Description")
            {
                AssetDescriptionChangedIntegrationEvent integrationEvent = AssetDescriptionChangedIntegrationEvent.ForAsset(mWebCatalogGuid, itemChangedEvent.ItemGuid.ToGuid(), itemChangedEvent.PropertyValue);
                integrationEvents.Add(integrationEvent);
            }

            return (MapResult.ForEvents(integrationEvents));
        }

        private async Task<MapResult> HandleItemPreviewsRemovedAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress, CancellationToken cancellation)
        {
            ItemPreviewsRemovedWorkspaceEvent previewsRemovedEvent = (ItemPreviewsRemovedWorkspaceEvent)evnt;
            // The event is created before the previews are deleted, but it is sent only after
            // every deletion below has finished.
            AssetPreviewsRemovedIntegrationEvent integrationEvent = AssetPreviewsRemovedIntegrationEvent.FromEvent(mWebCatalogGuid, previewsRemovedEvent);
            Guid assetGuid = previewsRemovedEvent.ItemGuid.ToGuid();
            string fileName = previewsRemovedEvent.ItemFullPath.ToFilePath().FileName.Value;

            foreach (PreviewInfo previewInfo in previewsRemovedEvent.Previews)
            {
                cancellation.ThrowIfCancellationRequested();
                // Each removed preview is described as a custom preview built from its own Guid
                // and path.
                ItemPreviewDetails previewDetails = ItemPreviewDetails.CustomPreview(previewInfo.Guid.ToGuid(), previewInfo.FullPath.ToFilePath());
                await mPreviewsStorage.DeletePreviewAsync(mWebCatalogGuid, assetGuid, previewDetails).ConfigureAwait(false);
            }

            return (MapResult.ForEvent(integrationEvent));
        }

        private async Task<MapResult> HandleItemPreviewOrderingChangedAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress, CancellationToken cancellation)
        {
            ItemPreviewsOrderingChangedWorkspaceEvent @event = (ItemPreviewsOrderingChangedWorkspaceEvent)evnt;
            AssetPreviewsOrderingChangedIntegrationEvent integrationEvent = AssetPreviewsOrderingChangedIntegrationEvent.Create(mWebCatalogGuid, @event);
            return (MapResult.ForEvent(integrationEvent));
        }

        private async Task<MapResult> HandleItemsTaggedAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress, CancellationToken cancellation)
        {
            ItemsAddedToCategoryWorkspaceEvent @event = (ItemsAddedToCategoryWorkspaceEvent)evnt;
            // Item Guids are passed to the tagging event as strings; no storage is touched for
            // tagging.
            string[] itemGuids = @event.Items.Select(i => i.Guid.ToString()).ToArray();
            AssetsTaggedIntegrationEvent integrationEvent = AssetsTaggedIntegrationEvent.Create(mWebCatalogGuid, @event.CategoryGuid, itemGuids);

            return MapResult.ForEvent(integrationEvent);
        }

        private async Task<MapResult> HandleItemsUntaggedAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress, CancellationToken cancellation)
        {
            ItemsRemovedFromCategoryWorkspaceEvent @event = (ItemsRemovedFromCategoryWorkspaceEvent)evnt;

            // Mirrors the tagging handler, producing an untag event for the same category and item
            // list shape.
            string[] itemGuids = @event.Items.Select(i => i.Guid.ToString()).ToArray();
            AssetsUntaggedIntegrationEvent integrationEvent = AssetsUntaggedIntegrationEvent.Create(mWebCatalogGuid, @event.CategoryGuid, itemGuids);

            return MapResult.ForEvent(integrationEvent);
        }

        private async Task UpdateProgressStatusAsync(WebCatalogSyncProgress progress)
        {
            // The caller's progress object is changed in place before being saved.
            progress.IsSyncingChanges = true;
            progress.OperationInfo.StatusMessage = "Now syncing updated metadata";
            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
        }

        private async Task SendEventsAsync(IEnumerable<IIntegrationEvent> events)
        {
            // Sends run one after another; a failing send throws, so later events stay unsent and
            // the follow-up action never runs.
            foreach (IIntegrationEvent integrationEvent in events)
            {
                await mWebCatalogsApi.SendEventAsync(mWebCatalogGuid, integrationEvent).ConfigureAwait(false);
            }
        }

        private async Task DecreaseAssetsCountsInProgressAsync(WebCatalogSyncProgress progress, int removedAssetsCount)
        {
            // The subtraction has no lower bound, so the stored count drops by exactly the number
            // of removed items.
            progress.SyncedAssetsCount -= removedAssetsCount;
            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
        }

        /// <summary>
        /// Pairs the events a handler produced with an optional action that runs only after all of
        /// them were sent.
        /// </summary>
        private class MapResult
        {
            public IEnumerable<IIntegrationEvent> IntegrationEvents;
            public Func<Task> OnSuccessActionAsync;

            /// <summary>
            /// Wraps the single event in a one-element array so SendEventsAsync can treat every
            /// result as a sequence.
            /// </summary>
            public static MapResult ForEvent(IIntegrationEvent integrationEvent, Func<Task> onSuccessAction = null)
            {
                return new MapResult
                {
                    IntegrationEvents = new[] { integrationEvent },
                    OnSuccessActionAsync = onSuccessAction
                };
            }

            /// <summary>
            /// The sequence is stored as given, so a lazy sequence is enumerated only when
            /// SendEventsAsync iterates it.
            /// </summary>
            public static MapResult ForEvents(IEnumerable<IIntegrationEvent> integrationEvents, Func<Task> onSuccessAction = null)
            {
                return new MapResult
                {
                    IntegrationEvents = integrationEvents,
                    OnSuccessActionAsync = onSuccessAction
                };
            }
        }
    }
}
