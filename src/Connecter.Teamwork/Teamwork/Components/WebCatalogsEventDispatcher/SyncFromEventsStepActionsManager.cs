/*
 * Runs the sync-from-events handling for one event. A single preview uploader is built once from
 * the dispatcher's storage, preview manager, metadata generator and catalog id, then shared by
 * every action. ExecuteAsync picks the action by the event's runtime type, builds a fresh action
 * from the dispatcher's services and the context, and returns its result. Callers should check
 * CanExecute first, because any other event type throws.
 */
using System;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	class SyncFromEventsStepActionsManager
	{
		private readonly WebCatalogsEventDispatcher mEventDispatcher;
		private readonly ItemPreviewsUploader mItemPreviewsUploader;

		public SyncFromEventsStepActionsManager(WebCatalogsEventDispatcher webCatalogsEventDispatcher)
		{
			this.mEventDispatcher = webCatalogsEventDispatcher;
			this.mItemPreviewsUploader = new ItemPreviewsUploader(
				this.mEventDispatcher.PreviewsStorage,
				this.mEventDispatcher.ItemPreviewsManager,
				this.mEventDispatcher.PreviewMetadataGenerator,
				this.mEventDispatcher.WebCatalogGuid);
		}

		public bool CanExecute(IWorkspaceEvent workspaceEvent)
		{
			// Only item-added and preview-added events are accepted, so this check must match the
			// branches in ExecuteAsync.
			return workspaceEvent is ItemsAddedWorkspaceEvent ||
				workspaceEvent is ItemPreviewsAddedWorkspaceEvent;
		}

		public async Task<ActionResult> ExecuteAsync(ProcessTransactionContext ctx)
		{
			if (ctx.Event is ItemsAddedWorkspaceEvent)
			{
				HandleItemsAddedAction handleItemsAddedAction = new HandleItemsAddedAction(
					this.mEventDispatcher.ItemsManager,
					this.mEventDispatcher.WebCatalogsApi,
					this.mEventDispatcher.TypeSystem,
					this.mEventDispatcher.ProgressStorage,
					this.mEventDispatcher.TeamworkModuleState,
					this.mEventDispatcher.ExecutionChecker,
					this.mItemPreviewsUploader,
					ctx);

				return await handleItemsAddedAction.ExecuteAsync().ConfigureAwait(false);
			}

			if (ctx.Event is ItemPreviewsAddedWorkspaceEvent)
			{
				HandleItemPreviewsAddedAction handleCustomPreviewsAddedAction = new HandleItemPreviewsAddedAction(
					this.mEventDispatcher.WebCatalogsApi,
					this.mEventDispatcher.ProgressStorage,
					this.mEventDispatcher.ItemPreviewsManager,
					this.mItemPreviewsUploader,
					this.mEventDispatcher.TeamworkModuleState,
					ctx);

				return await handleCustomPreviewsAddedAction.ExecuteAsync().ConfigureAwait(false);
			}

			// Reached when ctx.Event is null or of any other type.
			throw new ArgumentException("workspace event is not supported");
		}
	}
}
