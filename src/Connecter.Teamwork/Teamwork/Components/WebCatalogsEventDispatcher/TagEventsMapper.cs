/*
 * Turns tag (category) workspace events into integration events and sends them to the web catalogs
 * API for one catalog. A dictionary keyed by the event's exact runtime type picks the handler.
 * SendAsync first marks the progress as syncing changes and saves it, then runs the handler and
 * sends the result unless it is null. The handled types are category added, removed, changed and
 * moved.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class TagEventsMapper
    {
        /// <summary>
        /// Keyed by exact type, so neither CanHandle nor SendAsync matches a subclass of a
        /// registered event type.
        /// </summary>
        private readonly ImmutableDictionary<Type, Func<IWorkspaceEvent, WebCatalogSyncProgress, Task<IIntegrationEvent>>> mHandlers;
        private readonly IWebCatalogsApi mWebCatalogsApi;
        private readonly IProgressStorage mProgressStorage;
        private readonly Guid mWebCatalogGuid;

        public TagEventsMapper(IWebCatalogsApi webCatalogsApi, IProgressStorage progressStorage, Guid webCatalogGuid)
        {
            mWebCatalogsApi = webCatalogsApi;
            mProgressStorage = progressStorage;
            mWebCatalogGuid = webCatalogGuid;
            mHandlers = InitializeHandlers();
        }

        public bool CanHandle(IWorkspaceEvent evnt)
        {
            // Uses the same exact GetType() lookup as SendAsync, so true here means SendAsync will
            // run a handler for this event.
            return mHandlers.ContainsKey(evnt.GetType());
        }

        public async Task SendAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress)
        {
            Func<IWorkspaceEvent, WebCatalogSyncProgress, Task<IIntegrationEvent>> handler;

            // An unhandled event type returns without touching the progress or sending anything.
            if (mHandlers.TryGetValue(evnt.GetType(), out handler))
            {
                // Progress is saved before the handler runs, so even an event whose handler
                // returns null, such as a change to a property other than the name, still marks
                // the sync as syncing changes.
                await UpdateProgressStatusAsync(progress).ConfigureAwait(false);

                var integrationEvent = await handler.Invoke(evnt, progress).ConfigureAwait(false);

                // A null result means there is nothing to tell the catalog, so nothing is sent.
                if (integrationEvent != null)
                {
                    await mWebCatalogsApi.SendEventAsync(mWebCatalogGuid, integrationEvent).ConfigureAwait(false);
                }
            }
        }
        private ImmutableDictionary<Type, Func<IWorkspaceEvent, WebCatalogSyncProgress, Task<IIntegrationEvent>>> InitializeHandlers()
        {
            var builder = ImmutableDictionary.CreateBuilder<Type, Func<IWorkspaceEvent, WebCatalogSyncProgress, Task<IIntegrationEvent>>>();

            // Each event type can be registered only once, because Add on the builder throws on a
            // duplicate key.
            builder.Add(typeof(CategoryAddedWorkspaceEvent), HandleTagAddedAsync);
            builder.Add(typeof(CategoryRemovedWorkspaceEvent), HandleTagRemovedAsync);
            builder.Add(typeof(CategoryChangedWorkspaceEvent), HandleTagChangedAsync);
            builder.Add(typeof(CategoryMovedWorkspaceEvent), HandleTagMovedAsync);

            return builder.ToImmutable();
        }

        private async Task<IIntegrationEvent> HandleTagAddedAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress)
        {
            var workspaceEvent = (CategoryAddedWorkspaceEvent)evnt;

            return TagAddedIntegrationEvent.FromEvent(mWebCatalogGuid, workspaceEvent);
        }

        private async Task<IIntegrationEvent> HandleTagChangedAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress)
        {
            var workspaceEvent = (CategoryChangedWorkspaceEvent)evnt;

            // Only a change to the Name property is forwarded; any other property change returns
            // null, and SendAsync then sends nothing.
            if (workspaceEvent.PropertyName == "Name")
            {
                return TagNameChangedIntegrationEvent.FromEvent(mWebCatalogGuid, workspaceEvent);
            }

            return null;
        }

        private async Task<IIntegrationEvent> HandleTagRemovedAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress)
        {
            var workspaceEvent = (CategoryRemovedWorkspaceEvent)evnt;

            IIntegrationEvent integrationEvent = TagRemovedIntegrationEvent.FromEvent(mWebCatalogGuid, workspaceEvent);

            return integrationEvent;
        }

        private async Task<IIntegrationEvent> HandleTagMovedAsync(IWorkspaceEvent evnt, WebCatalogSyncProgress progress)
        {
            var workspaceEvent = (CategoryMovedWorkspaceEvent)evnt;

            IIntegrationEvent integrationEvent = TagMovedIntegrationEvent.FromEvent(mWebCatalogGuid, workspaceEvent);

            return integrationEvent;
        }

        private async Task UpdateProgressStatusAsync(WebCatalogSyncProgress progress)
        {
            // Changes the flag and the message on the caller's own progress object and then saves
            // it, so later readers of the storage see the update.
            progress.IsSyncingChanges = true;
            progress.OperationInfo.StatusMessage = "Now syncing updated metadata";
            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
        }
    }
}
