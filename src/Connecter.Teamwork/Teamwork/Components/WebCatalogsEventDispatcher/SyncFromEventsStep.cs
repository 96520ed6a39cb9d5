/*
 * Pushes workspace changes to a web catalog by reading workspace events after the last processed
 * event ID, grouping them into transactions and sending each event to a tag mapper, an item mapper
 * or an actions manager. Progress is saved after each event that succeeds, so a restart resumes at
 * the first event that did not. ProceedCore runs a one-time progress reset, starts a sending pass
 * and then repeats it whenever workspace events arrive. StopCore cancels and then waits for the
 * work in progress. A shared async lock keeps sending passes, the reset and tagged-item resyncs
 * from overlapping, and a separate synchronizer handles preview images while the step is started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Immutable;
using Connecter;
using Connecter.Model.BusinessObjects;
using Connecter.Model;
using Connecter.Threading;
using Connecter.DataAccess;
using Connecter.Teamwork.DataAccess;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	class SyncFromEventsStep
		: StepBase
	{
		/// <summary>
		/// Stored as the last fix version by OnSwitchedToAsync and ResetIfNecessaryAsync; the reset
		/// only acts while the stored version is below 2.
		/// </summary>
		private const int CurrentVersion = 2;

		/// <summary>
		/// Batch size for tagged-item resync: each AssetsTaggedIntegrationEvent carries the GUIDs
		/// of at most this many items of one tag.
		/// </summary>
		private const int MaxItemsInTagCount = 30;

		private readonly IWebCatalogsApi							mWebCatalogsApi;
		private readonly IRootTagsContainer						mRootTagsContainer;
		private readonly ICataloguedItemsContainer				mCataloguedItemsContainer;
		private readonly IWorkspaceServiceProvider				mWorkspaceServiceProvider;
		private readonly TagEventsMapper							mTagEventsHandler;
		private readonly ItemEventsMapper						mItemEventsHandler;
		private readonly SyncFromEventsStepActionsManager		mActionsManager;
		/// <summary>
		/// Held for every sending pass, the reset and ResyncTaggedItems, so only one of them
		/// touches progress and the web catalog at a time; StopCore acquires it to wait for the
		/// running one to exit.
		/// </summary>
		readonly AsyncLock										mOperationsAsyncLock = new AsyncLock();

		private WebCatalogsBackgroundProgress		mProcessReporter;
		private ItemPreviewsImagesSynchronizer	mItemPreviewsImagesSynchronizer;
		/// <summary>
		/// Copied from the source in ProceedCore; StopCore replaces the source but not this token,
		/// so it stays cancelled and the event handler ignores events until the next ProceedCore.
		/// </summary>
		private CancellationToken						mOperationsCancellation;
		private CancellationTokenSource				mOperationsCancellationTokenSource;

		public SyncFromEventsStep(WebCatalogsEventDispatcher webCatalogsEventDispatcher)
			: base(webCatalogsEventDispatcher)
		{
			mProcessReporter			= webCatalogsEventDispatcher.BackgroundProcessReporter;
			mWebCatalogsApi				= webCatalogsEventDispatcher.WebCatalogsApi;
			mRootTagsContainer			= webCatalogsEventDispatcher.RootTagsContainer;
			mCataloguedItemsContainer	= webCatalogsEventDispatcher.CataloguedItemsContainer;
			mWorkspaceServiceProvider	= webCatalogsEventDispatcher.WorkspaceServiceProvider;
			mTagEventsHandler			= new TagEventsMapper(mWebCatalogsEventDispatcher.WebCatalogsApi,
				mWebCatalogsEventDispatcher.ProgressStorage,
				mWebCatalogsEventDispatcher.WebCatalogGuid);
			mItemEventsHandler			= new ItemEventsMapper(mWebCatalogsEventDispatcher.WebCatalogsApi,
				webCatalogsEventDispatcher.ProgressStorage,
				webCatalogsEventDispatcher.PreviewsStorage,
				mWebCatalogsEventDispatcher.WebCatalogGuid);
			mActionsManager				= new SyncFromEventsStepActionsManager(webCatalogsEventDispatcher);
		}

		public override StepType Type
		{
			get
			{ return StepType.SyncFromEvents; }
		}

		/// <summary>
		/// False whenever no synchronizer exists, that is before the step reaches Started or after
		/// StopCore.
		/// </summary>
		public bool IsReuploadingPreviews
		{
			get { return mItemPreviewsImagesSynchronizer != null && mItemPreviewsImagesSynchronizer.IsReuploadingPreviews; }
		}

		public bool IsDeletingPreviews
		{
			get { return mItemPreviewsImagesSynchronizer != null && mItemPreviewsImagesSynchronizer.IsDeletingPreviews; }
		}

		/// <summary>
		/// Rebuilds the tag-to-items links in the catalog by sending one event per batch of tagged
		/// items, for every root tag. The flag makes a second call while one is running return at
		/// once. Cancellation ends the resync silently, while other errors are logged and reported,
		/// and the flag is always cleared.
		/// </summary>
		public async void ResyncTaggedItems()
		{
			if (IsResyncingTaggedItems) return;
			IsResyncingTaggedItems = true;
			try
			{
				try
				{
					using (await mOperationsAsyncLock.AcquireLockAsync(mOperationsCancellation).ConfigureAwait(false))
					{
						var cancellationToken = GetCancellationToken();
						Func<ITag, IEnumerable<AssetsTaggedIntegrationEvent>> createAssetsTaggedEventsForTag = (t) => CreateAssetsTaggedEventsForTag(t, cancellationToken);
						if (await ShouldContinueExecutionAsync(cancellationToken).ConfigureAwait(false))
						{

							mProcessReporter.RegisterActivity("Syncing tagged assets started");
							// All events are built before any is sent, so the tag containers are
							// walked once without waiting on the network between tags.
							var taggedEvents = mRootTagsContainer.SelectMany(createAssetsTaggedEventsForTag)
																  .ToArray();

							foreach (var taggedEvent in taggedEvents)
							{
								cancellationToken.ThrowIfCancellationRequested();

								await mWebCatalogsApi.SendEventAsync(WebCatalogGuid, taggedEvent).ConfigureAwait(false);
							}
							mProcessReporter.RegisterActivity("Syncing tagged assets finished");
						}
					}
				}
				catch (OperationCanceledException)
				{ }
				catch (Exception ex)
				{
					Log.Error(ex, "Error while resyncing items");
					mProcessReporter.AddError("Error while syncing tagged assets: {0}", ex.Message);
				}
			}
			finally
			{
				IsResyncingTaggedItems = false;
			}
		}

		/// <summary>
		/// Feeds the tag's items to a batch processor created with size MaxItemsInTagCount; its
		/// callback appends one event per batch to result, and the using block ends before result
		/// is returned.
		/// </summary>
		IEnumerable<AssetsTaggedIntegrationEvent> CreateAssetsTaggedEventsForTag(ITag tag, CancellationToken cancellationToken)
		{
			var result = new List<AssetsTaggedIntegrationEvent>();
			var tagGuid = tag.Guid.ToString();

			using (var batchProcessor = BatchProcessor.Create<IBaseItem>(MaxItemsInTagCount, (items, ct) => CreateAssetsTaggedIntegrationEvent(result, tagGuid, items, ct), cancellationToken))
			{
				foreach (var item in tag.GetTaggedItems())
				{
					batchProcessor.Add(item);
				}
			}
			return result;
		}

		private void CreateAssetsTaggedIntegrationEvent(List<AssetsTaggedIntegrationEvent> events, string tagGuid, IReadOnlyList<IBaseItem> items, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			events.Add(AssetsTaggedIntegrationEvent.Create(WebCatalogGuid, tagGuid, items.Select(i => i.Guid.ToString()).ToArray()));
		}

		/// <summary>
		/// Does nothing when the preview synchronizer is not running.
		/// </summary>
		public void ReuploadAllPreviews()
		{
			if (mItemPreviewsImagesSynchronizer != null)
				mItemPreviewsImagesSynchronizer.StartResyncAllPreviews();
		}

		public void DeleteAllPreviews()
		{
			if (mItemPreviewsImagesSynchronizer != null)
				mItemPreviewsImagesSynchronizer.DeleteAllPreviews();
		}

		public bool IsResyncingTaggedItems
		{
			get;
			private set;
		}

		/// <summary>
		/// Stamping the current version here means a freshly switched-to step finds no reset work
		/// in ResetIfNecessaryAsync.
		/// </summary>
		public async override Task OnSwitchedToAsync()
		{
			await mProgressStorage.SetLastFixVersionAsync(CurrentVersion).ConfigureAwait(false);
		}

		/// <summary>
		/// The first pass is started without being awaited, so the handler is registered right
		/// away; events arriving meanwhile start more passes that queue on the operations lock.
		/// </summary>
		protected override async void ProceedCore()
		{
			try
			{
				mOperationsCancellationTokenSource = new CancellationTokenSource();
				mOperationsCancellation = mOperationsCancellationTokenSource.Token;
				await ResetIfNecessaryAsync().ConfigureAwait(false);

				SendEventsAsync();
				MessageBus.RegisterEventHandler<WorkspaceEventsReceivedDomainEvent>(OnWorkspaceEventReceivedDomainEventHandler);				
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while starting");
			}
		}

		private void OnWorkspaceEventReceivedDomainEventHandler(WorkspaceEventsReceivedDomainEvent evnt)
		{
			if (!mOperationsCancellation.IsCancellationRequested)
				SendEventsAsync();
		}

		protected override void StopCore()
		{
			// Cancelling first makes running passes stop at their next check before the previews
			// are stopped and the handler is removed.
			mOperationsCancellationTokenSource.Cancel();
			mOperationsCancellationTokenSource = new CancellationTokenSource();
			Cancel();
			StopPreviewsSynchronization();
			MessageBus.UnregisterEventHandler<WorkspaceEventsReceivedDomainEvent>(OnWorkspaceEventReceivedDomainEventHandler);

			// Acquired without a token and released at once, only to block until any pass or
			// resync holding the lock has finished.
			using (mOperationsAsyncLock.AcquireLockAsync().Result) { }
		}

		private void StartPreviewSynchronization()
		{
			// A new synchronizer is created on every transition to Started;
			// StopPreviewsSynchronization waits for it and drops it.
			mItemPreviewsImagesSynchronizer = new ItemPreviewsImagesSynchronizer(mWebCatalogsEventDispatcher.Locker,
				mWebCatalogsEventDispatcher.WebCatalogsApi, 
				mWebCatalogsEventDispatcher.PreviewsStorage, 
				mWebCatalogsEventDispatcher.ProgressStorage, 
				mWebCatalogsEventDispatcher.ItemPreviewsManager, 
				mWebCatalogsEventDispatcher.CataloguedItemsContainer, 
				mWebCatalogsEventDispatcher.BackgroundProcessManager,
				mWebCatalogsEventDispatcher.PreviewMetadataGenerator,
				mWebCatalogsEventDispatcher.WebCatalogGuid);
			mItemPreviewsImagesSynchronizer.Start();
		}

		private void StopPreviewsSynchronization()
		{
			if (mItemPreviewsImagesSynchronizer != null)
			{
				mItemPreviewsImagesSynchronizer.StopAndWaitForCompletion();
				mItemPreviewsImagesSynchronizer = null;
			}
		}

		private async Task SendEventsAsync()
		{
			using (await mOperationsAsyncLock.AcquireLockAsync(mOperationsCancellation).ConfigureAwait(false))
			{
				await LoopAsync(ProcessNextTransactionsAsync).ConfigureAwait(false);
			}
		}

		protected override void OnStatusChanged(StepStatus oldValue, StepStatus value)
		{
			if (value == StepStatus.Started)
				StartPreviewSynchronization();
		}

		/// <summary>
		/// For stored fix versions below 2, moves LastWorkspaceEventID to the first event returned
		/// by the query from the catalog's creation time, then stamps the version. Both locks are
		/// held so no pass reads progress mid-change. Failures are retried up to three times, 5
		/// seconds apart; after the third the step continues without the reset.
		/// </summary>
		private async Task ResetIfNecessaryAsync()
		{
			using (await mOperationsAsyncLock.AcquireLockAsync(mOperationsCancellation).ConfigureAwait(false))
			using (await mLocker.AcquireLockAsync(mOperationsCancellation).ConfigureAwait(false))
			{
				for (int i = 0; i < 3; i++)
				{
					try
					{
						var lastFixVersion = await mProgressStorage.GetLastFixVersionAsync().ConfigureAwait(false);
						if (lastFixVersion < 2)
						{
							var events = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.GetDataProvider<IReadOnlyWorkspaceEventsDataProvider>().GetEvents(WebCatalogDetails.CreatedAt, 1))
							                                            .ConfigureAwait(false);
							if (events.Any())
							{
								var progress = await mProgressStorage.GetSyncProgressAsync().ConfigureAwait(false);
								progress.LastWorkspaceEventID = events.First()
								                                      .ID;
								await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
							}

							await mProgressStorage.SetLastFixVersionAsync(CurrentVersion).ConfigureAwait(false);
						}
						break;
					}
					catch (Exception)
					{
						Thread.Sleep(TimeSpan.FromSeconds(5));
					}
				}
			}
		}

		/// <summary>
		/// Records items both added and given a custom preview within the same transaction. For
		/// example, added items A and B with previews added for B and C give {B}.
		/// </summary>
		private void PreprocessingTransactionStarted(WorkspaceTransaction tx, ProcessTransactionContext ctx)
		{
			var newItemsGuids = tx.EventEntries
								  .Select(e => e.Event)
								  .OfType<ItemsAddedWorkspaceEvent>()
								  .SelectMany(e => e.Items.Select(i => i.Guid.ToGuid()))
								  .ToHashSet();

			var previewsAdded = tx.EventEntries
								  .Select(e => e.Event)
								  .OfType<ItemPreviewsAddedWorkspaceEvent>()
								  .Select(i => i.ItemGuid.ToGuid())
								  .ToHashSet();

			ctx.NewCatalogedItemsWithCustomPreviews = newItemsGuids.Intersect(previewsAdded)
																   .ToHashSet();
		}

		/// <summary>
		/// Handlers are tried in order: tag mapper, item mapper, actions manager. Events none of
		/// them claim count as Success so progress moves past them. A result other than Success,
		/// Stop or Failed neither stops the loop nor saves progress. An empty transaction returns
		/// None.
		/// </summary>
		private async Task<ActionResult> ProcessTransactionAsync(WorkspaceTransaction tx, ProcessTransactionContext ctx)
		{
			ActionResult result = ActionResult.None;

			foreach (var eventEntry in tx.EventEntries)
			{
				ctx.Cancellation.ThrowIfCancellationRequested();

				ctx.Event = eventEntry.Event;

				if (mTagEventsHandler.CanHandle(eventEntry.Event))
					result = await SendTagEventAsync(ctx).ConfigureAwait(false);
				else if (mItemEventsHandler.CanHandle(eventEntry.Event))
					result = await SendItemEventsAsync(ctx).ConfigureAwait(false);
				else if (mActionsManager.CanExecute(eventEntry.Event))
					result = await mActionsManager.ExecuteAsync(ctx).ConfigureAwait(false);
				else
					result = ActionResult.Success;

				// On Stop or Failed the event is not recorded as processed, so it is read again on
				// the next pass.
				if (result == ActionResult.Stop || result == ActionResult.Failed)
					break;

				if (result == ActionResult.Success)
					await EventProcessedAsync(eventEntry, ctx).ConfigureAwait(false);
			}
			return result;
		}

		/// <summary>
		/// Always Success; a failing send throws out of the pass instead of returning Failed.
		/// </summary>
		private async Task<ActionResult> SendTagEventAsync(ProcessTransactionContext ctx)
		{
			await mTagEventsHandler.SendAsync(ctx.Event, ctx.Progress).ConfigureAwait(false);

			return ActionResult.Success;
		}

		private async Task<ActionResult> SendItemEventsAsync(ProcessTransactionContext ctx)
		{			
			await mItemEventsHandler.SendAsync(ctx.Event, ctx.Progress, ctx.Cancellation).ConfigureAwait(false);

			return ActionResult.Success;
		}

		/// <summary>
		/// Reads from the event after the last processed one, e.g. last ID 41 queries from 42.
		/// </summary>
		private async Task<IEnumerable<WorkspaceTransaction>> GetNextTransactionsAsync(long lastEventID)
		{
			var	entries = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.WorkspaceEventsDataProvider()
																						   .GetEvents(lastEventID + 1, 0))
				                                            .ConfigureAwait(false);

			return WorkspaceTransaction.CreateTransactionsFromEntries(entries);
		}

		/// <summary>
		/// Saving after every single event means a pass that stops mid-transaction resumes at the
		/// next unprocessed event, with per-event error and attempt data cleared.
		/// </summary>
		private async Task EventProcessedAsync(WorkspaceEventEntry workspaceEventEntry, ProcessTransactionContext ctx)
		{
			var progress = ctx.Progress;
			progress.ClearError();
			progress.ClearAttempsCount();
			progress.Data.ClearProcessedAssetDataList();
			progress.LastWorkspaceEventID = workspaceEventEntry.ID;
			await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
		}

		/// <summary>
		/// One pass over all pending transactions, sharing one context. Stop, or
		/// ShouldContinueExecutionAsync returning false, gives StopProcessing. Failed gives
		/// ContinueLoop, with progress left on the failed event so the next pass reads it again.
		/// Success or None goes on to the next transaction.
		/// </summary>
		private async Task<StepAction> ProcessNextTransactionsAsync(WebCatalogSyncProgress progress, CancellationToken cancellation)
		{
			var lastEventID = progress.LastWorkspaceEventID;
			cancellation.ThrowIfCancellationRequested();

			var transactions = await GetNextTransactionsAsync(lastEventID).ConfigureAwait(false);

			var ctx = new ProcessTransactionContext(WebCatalogGuid, progress, SyncerInfo, cancellation);
			foreach (var tx in transactions)
			{
				if (!await ShouldContinueExecutionAsync(cancellation).ConfigureAwait(false))
					return StepAction.StopProcessing;

				PreprocessingTransactionStarted(tx, ctx);

				var actionResult = await ProcessTransactionAsync(tx, ctx).ConfigureAwait(false);
				if (actionResult == ActionResult.Stop)
					return StepAction.StopProcessing;

				if (actionResult == ActionResult.Success)
					continue;

				if (actionResult == ActionResult.Failed)
					return StepAction.ContinueLoop;
			}

			// Reached only when every transaction was handled, including when none were pending,
			// so the progress is marked idle and the synced count is refreshed from the catalogued
			// items.
			progress.ClearError();
			progress.IsSyncingChanges			= false;
			progress.OperationInfo				= new OperationInfo("All synced for now");
			progress.SyncedAssetsCount			= mCataloguedItemsContainer.EnumerateItems().Count();
			await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false); 

			return StepAction.StopLoop;
		}
	}
}
