/*
 * Moves one dynamic subset to a new position and saves every subset whose index changed.
 * ExecuteAsync loads the container's subsets into a DynamicSubsetsSequence and lets ChangePosition
 * reorder them and renumber the in-memory objects. It passes the returned changes to a single
 * workspace command run with SaveChanges. That command reloads each changed subset's entity by ID
 * and replaces its Data with freshly serialized subset data, so the stored JSON takes on the
 * current index. The subset and target index come from the params object and are fixed at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.DynamicSubsets
{
    class ChangeDynamicSubsetIndexAction
    {
        private readonly DynamicSubsetsContainer mDynamicSubsetsContainer;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly ChangeDynamicSubsetIndexActionParams mParams;

        public ChangeDynamicSubsetIndexAction(DynamicSubsetsContainer dynamicSubsetsContainer, IWorkspaceServiceProvider workspaceServiceProvider, ChangeDynamicSubsetIndexActionParams prms)
        {
            mDynamicSubsetsContainer = dynamicSubsetsContainer;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        internal async Task ExecuteAsync()
        {
            DynamicSubsetsSequence sequence = new DynamicSubsetsSequence(mDynamicSubsetsContainer.Cast<DynamicSubset>());
            IEnumerable<DynamicSubsetsPositionChange> changes = sequence.ChangePosition(mParams.DynamicSubset, mParams.Index);

            // If the target equals the subset's current index, the order stays the same and the
            // list is empty, so no workspace command starts. Any and the later foreach both read
            // the List that FixupIndices built, so the renumbering is not run twice.
            if (changes.Any())
            {
                await UpdateIndicedInWorkspaceAsync(changes).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// All changes are written in one command. The Index stored in each change is the old
        /// position and is not used here, because Data is serialized from the subset as it now
        /// stands. A change whose entity GetByID does not find is skipped without error.
        /// </summary>
        private Task UpdateIndicedInWorkspaceAsync(IEnumerable<DynamicSubsetsPositionChange> changes)
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                                                                        ctx =>
                                                                        {
                                                                            foreach (DynamicSubsetsPositionChange change in changes)
                                                                            {
                                                                                DynamicSubsetEntity downSubset
                                                                                    = ctx.DynamicSubsetsDataProvider()
                                                                                        .GetByID(change.DynamicSubset.ID);

                                                                                if (downSubset != null)
                                                                                {
                                                                                    downSubset.Data = JSONSerializer.Instance
                                                                                        .SerializeToString(
                                                                              change.DynamicSubset
                                                                                  .GetDynamicSubsetData());
                                                                                }
                                                                            }
                                                                        });
        }
    }

    class ChangeDynamicSubsetIndexActionParams
    {
        public DynamicSubset DynamicSubset { get; private set; }
        /// <summary>
        /// Target position, which ChangePosition clamps to the range 0 to the subset count.
        /// </summary>
        public int Index { get; private set; }

        public ChangeDynamicSubsetIndexActionParams(DynamicSubset dynamicSubset, int index)
        {
            DynamicSubset = dynamicSubset;
            Index = index;
        }
    }
}
