using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	// Class for supporting sending Tags using "Web Catalogs API" in synchronization process
	internal class SendingTagsStep : StepBase
	{
		/* Initialization */

		private readonly IProgressStorage mStateStorage;

		private readonly IRootTagsContainer mRootTagsContainer;

		private readonly IWebCatalogsApi mWebCatalogsApi;

		public SendingTagsStep(WebCatalogsEventDispatcher webCatalogsEventDispatcher) : base(webCatalogsEventDispatcher)
		{
			mStateStorage          = webCatalogsEventDispatcher.ProgressStorage;
			mRootTagsContainer     = webCatalogsEventDispatcher.RootTagsContainer;
			mWebCatalogsApi        = webCatalogsEventDispatcher.WebCatalogsApi;
		}

		public override StepType Type { get { return StepType.SendTags; } }

		/* Starting/Stopping */

		protected override void ProceedCore()
		{
			mTask = ProceedAsync();
		}

		protected override void StopCore ()
		{
			Cancel();

			if (mTask != null)
			{
				mTask.Wait();
				mTask = null;
			}
		}

		/* Tasks */

		private Task mTask;

		private async Task ProceedAsync()
		{
			/* Initial synchronization */

			await LoopAsync(async (progress, cancellation) =>
			{
				// Create tags snapshot if isn't exist
				await CreateTagsSnapshotIfNotExistAsync(progress, cancellation).ConfigureAwait(false);

				// Send tags added events from snapshot
				return await SendTagsAddedEventsFromSnapshotAsync(progress, cancellation).ConfigureAwait(false);
			})
			.ConfigureAwait(false);
		}

		private async Task CreateTagsSnapshotIfNotExistAsync(WebCatalogSyncProgress progress, CancellationToken cancellation)
		{
			if (progress.Data.HasTagEventsSnapshot())
				return;

			// Breadth-first order puts each parent tag before its descendants, and the snapshot
			// keeps that order for sending.
			var tags = mRootTagsContainer.DescendantsAndSelfBreadthFirst().ToArray();
			if (tags.Any())
			{
				progress.IsSyncingChanges = true;
				progress.OperationInfo    = new OperationInfo("Now syncing updated metadata");

				// Save syncing flag into storage
				await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);

				// Create snapshot with 'Tag Added' events
				var tagEventsSnapshot = new IIntegrationEvent[tags.Length];
				for (var index = 0; index < tags.Length; index++)
				{
					// Cancelling here leaves no snapshot saved, so the next run rebuilds it from
					// the current tags.
					cancellation.ThrowIfCancellationRequested();
					tagEventsSnapshot[index] = TagAddedIntegrationEvent.ForTag(WebCatalogGuid, tags[index]);
				}

				// Reset last error
				progress.ClearError();

				// Set snapshot into progress storage
				progress.Data.SetTagEventsSnapshot(SerializeEventsSnapshot(tagEventsSnapshot));

				// Saving the snapshot before any event is sent lets an interrupted run resume from
				// the same list.
				await mStateStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
			}
		}

		private IIntegrationEvent[] GetTagEventsSnapshot(WebCatalogSyncProgress progress)
		{
			if (!progress.Data.HasTagEventsSnapshot())
				return new IIntegrationEvent[0];

			var snapshotText = progress.Data.GetTagEventsSnapshot();

			// TypeNameHandling.All stores concrete type names, which lets the interface array
			// deserialize into the original event types.
			return JSONSerializer.Instance.DeserializeFromString<IIntegrationEvent[]>(snapshotText, TypeNameHandling.All);
		}

		// Returns serialized string snapshot with 'Tag Added' events
		private string SerializeEventsSnapshot(IIntegrationEvent[] events)
		{
			return JSONSerializer.Instance.SerializeToString(events, TypeNameHandling.All);
		}

		private async Task<StepAction> SendTagsAddedEventsFromSnapshotAsync(WebCatalogSyncProgress progress, CancellationToken cancellation)
		{
			// Get snapshot of 'tag added' events
			var tagEvents = GetTagEventsSnapshot(progress);

			// Send all tag events
			if (tagEvents.Any())
			{
				// Setup sync progress status
				var tagEventSnapshotLastIndex = progress.Data.TryGetLastTagEventIndexInSnapshot(-1L);
				progress.IsSyncingChanges = true;
				progress.OperationInfo    = new OperationInfo("Now syncing updated metadata");

				// Save syncing flag into storage
				await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);

				// A stored index of 2 means events 0 to 2 were sent, so sending resumes at 3;
				// without a stored index, -1 makes it start at 0.
				var tagEventIndex = tagEventSnapshotLastIndex + 1;

				// Walk and send all tag events from snapshot
				while (tagEventIndex < tagEvents.Length)
				{
					// Check if cancel requested
					cancellation.ThrowIfCancellationRequested();

					// Update states due to possible changes outside the process 
					var shouldContinue = await ShouldContinueExecutionAsync(cancellation).ConfigureAwait(false);
					// Stopping here keeps the snapshot and index, so the next run continues from
					// the same event.
					if (!shouldContinue)
						return StepAction.StopProcessing;

					// Send tag added event
					var tagEvent = tagEvents[tagEventIndex];
					await mWebCatalogsApi.SendEventAsync(WebCatalogGuid, tagEvent).ConfigureAwait(false);

					// Save state after each item have been synced
					// (Note: Reset last error because events are sending without errors)
					progress.ClearError();
					// The index is saved only after the send succeeds; a failure between send and
					// save makes that event go out again on resume.
					progress.Data.SetLastTagEventIndexInSnapshot(tagEventIndex);
					await mStateStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);

					// Set next event index
					tagEventIndex++;
				}

				// Remove snapshot from sync progress data
				progress.Data.RemoveTagEventsSnapshot();
				// The snapshot and index are removed together, so a new snapshot always starts
				// from index 0.
				progress.Data.RemoveLastTagEventIndexInSnapshot();
				await mStateStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
			}
			// An empty or missing snapshot moves straight to the next step.
			return StepAction.SwithToNextStep;
		}
	}
}
