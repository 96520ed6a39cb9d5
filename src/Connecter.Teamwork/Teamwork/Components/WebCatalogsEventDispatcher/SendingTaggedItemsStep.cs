/*
 * Sends one items-tagged event for each tag that has tagged items, walking the root tags and all
 * their descendants in ascending ID order, then moves on to SyncFromEventsStep. Proceed starts
 * this loop as a background task, and Stop cancels it and waits for it to end. Progress is kept as
 * the last sent tag ID in the persisted step state, so a resumed run skips tags already sent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class SendingTaggedItemsStep : StepBase
    {
        protected override Type NextStepType { get { return typeof(SyncFromEventsStep); } }

        private readonly ILocker mLocker;
        private readonly IStateStorage mStateStorage;
        private readonly IRootTagsContainer mRootTagsContainer;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IWebCatalogsEventsApi mWebCatalogsEventsApi;
        private Task mTask;

        public SendingTaggedItemsStep(WebCatalogsEventDispatcher webCatalogsEventDispatcher) : base(webCatalogsEventDispatcher)
        {
            mLocker = webCatalogsEventDispatcher.Locker;
            mStateStorage = webCatalogsEventDispatcher.StepStateStorage;
            mRootTagsContainer = webCatalogsEventDispatcher.RootTagsContainer;
            mTeamworkModuleState = webCatalogsEventDispatcher.TeamworkModuleState;
            mWebCatalogsEventsApi = webCatalogsEventDispatcher.WebCatalogsEventsApi;
        }

        public override void Proceed()
        {
            // Copying to an immutable array fixes the set of roots for this run, even if the
            // container changes while the task is running.
            var rootTags = mRootTagsContainer.ToImmutableArray();
            mTask = SendItemsTaggedEventsForTagsAsync(rootTags);
        }

        public override void Stop()
        {
            Cancel();
            if (mTask != null)
            {
                // Stop returns only after the running send has finished.
                mTask.Wait();
                mTask = null;
            }
        }

        private async Task SendItemsTaggedEventsForTagsAsync(IEnumerable<ITag> tags)
        {
            await LoopAsync(async (stepState, cancellation) =>
            {
                // Filtering on ID greater than LastID, together with ordering by ID, is what lets
                // a run resume. For example, with LastID 5, tags 3 and 5 are skipped and tag 7 is
                // sent next.
                var tagsToProceed = from t in tags.DescendantsAndSelf()
                                    where t.ID > stepState.LastID
                                    && t.HasTaggedItems()
                                    orderby t.ID
                                    select t;

                foreach (var tag in tagsToProceed)
                {
                    cancellation.ThrowIfCancellationRequested();

                    var itemIds = tag.GetTaggedItems().Select(i => i.Guid.ToString()).ToArray();

                    var event_ = WebCatalogEventFactory.CreateItemsTaggedEvent(tag.Guid.ToString(), itemIds);
                    await mWebCatalogsEventsApi.SendEventAsync(event_).ConfigureAwait(false);

                    // LastID is saved only after the send completes, so a failed send repeats that
                    // tag instead of skipping it.
                    stepState.LastID = tag.ID;
                    await mStateStorage.SaveStepStateAsync(stepState).ConfigureAwait(false);

                    await mStateStorage.ClearStepErrorAsync().ConfigureAwait(false);
                }

                return StepAction.SwithToNextStep;
            }).ConfigureAwait(false);
        }
    }
}
