/*
 * Sets HasFeedback to true on each catalogued item whose ID has stored feedback contexts.
 * ExecuteAsync runs the whole job on the thread pool. A workspace query collects the IDs, which go
 * into a hash set. Every item in the container is then checked against that set. Any exception is
 * logged rather than rethrown, so the returned task still completes without a fault.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    internal class LoadHasFeedbackPropertiesForItemsAction : IExecutableAction
    {
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        public LoadHasFeedbackPropertiesForItemsAction(ICataloguedItemsContainer cataloguedItemsContainer,
            IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mWorkspaceServiceProvider = workspaceServiceProvider;
        }

        public Task ExecuteAsync()
        {
            return Task.Run(async () =>
            {
                try
                {
                    IEnumerable<long> itemIDsWithFeedback = null;
                    await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(
                        ctx =>
                        {
                            // The query lambda assigns the outer local, which is read only after
                            // the query has been awaited.
                            itemIDsWithFeedback = ctx.ItemFeedbackContextsDataProvider().GetItemIDsWithContexts();
                        })
                        .ConfigureAwait(false);

                    // A hash set gives constant-time lookups during the loop over every catalogued
                    // item.
                    SetHasFeedbackPropertiesForItems(itemIDsWithFeedback.ToHashSet());
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex, "Error while loading HasFeedback property of items");
                }
            });
        }

        private void SetHasFeedbackPropertiesForItems(HashSet<long> itemIDsWithFeedbackHashSet)
        {
            // The items are copied to an array before the loop starts. Each item must be a
            // BaseItem, because a cast failure throws and the catch above only logs it.
            foreach (BaseItem item in mCataloguedItemsContainer.EnumerateItems().ToArray())
            {
                if (itemIDsWithFeedbackHashSet.Contains(item.ID))
                {
                    // HasFeedback is only ever set to true here, never cleared, so an item whose
                    // feedback was removed keeps its current value.
                    item.HasFeedback = true;
                }
            }
        }
    }
}
