/*
 * Carries the state that one event-processing pass needs: the target web catalog, its progress
 * tracker, the current syncer and a cancellation token, all fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Connecter.Components.WebCatalogsEventsDispatcher;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	class ProcessTransactionContext
	{
		public Guid WebCatalogGuid { get; private set; }
		public WebCatalogSyncProgress Progress { get; private set; }
		public IWorkspaceEvent Event { get; set; }
		public SyncerInfo CurrentSyncer { get; private set; }
		public CancellationToken Cancellation { get; private set; }
		/// <summary>
		/// Like Event, this is not set by the constructor, so it stays null until a caller assigns
		/// it.
		/// </summary>
		public HashSet<Guid> NewCatalogedItemsWithCustomPreviews { get; set; }

		public ProcessTransactionContext(
			Guid webCatalogGuid,
			WebCatalogSyncProgress progress,
			SyncerInfo currentSyncer,
			CancellationToken cancellation)
		{
			this.WebCatalogGuid = webCatalogGuid;
			this.Progress = progress;
			this.CurrentSyncer = currentSyncer;
			this.Cancellation = cancellation;
		}
	}
}
