/*
 * Runs every operation on dynamic subsets (loading, creating from the current state, deleting,
 * updating the source, reordering, renaming and activating) through one shared async lock. Each
 * public method acquires the lock, builds a single-use action object from the injected services
 * plus a parameters object, awaits its ExecuteAsync, and disposes the lock handle when the using
 * block ends. Because the type is exported as a shared part, importers of IDynamicSubsetsManager
 * from the same container get one instance, so they also share the same lock, subsets container
 * and data factory.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Threading;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Model.Items.DynamicSubsets
{
    /// <summary>
    /// The shared creation policy matters here, since a second instance would have its own lock and
    /// would not serialize against this one.
    /// </summary>
    [Export(typeof(IDynamicSubsetsManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class DynamicSubsetsManager : IDynamicSubsetsManager
    {
        readonly IRootTagsContainer mRootTagsContainer;
        readonly IItemsSortingManager mItemsSortersManager;
        readonly IItemsFiltersManager mItemsFiltersManager;
        readonly ICurrentStateService mCurrentStateService;
        readonly IRepositoriesManager mRepositoriesManager;
        readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        readonly IAdditionalItemsFiltersSettings mAdditionalItemsFiltersSettings;
        /// <summary>
        /// Passed to the load, create, delete and reorder actions, which are the ones that receive
        /// the subsets collection.
        /// </summary>
        readonly DynamicSubsetsContainer mDynamicSubsetsContainer;
        readonly DynamicSubsetDataFactory mDynamicSubsetDataFactory;
        /// <summary>
        /// One lock guards all seven operations, so a slow operation such as activation delays
        /// every other queued request.
        /// </summary>
        readonly AsyncLock mOperationsLock = new AsyncLock();

        [ImportingConstructor]
        public DynamicSubsetsManager(IRootTagsContainer rootTagsContainer
                                    , IItemsFiltersManager itemsFiltersManager
                                    , ICurrentStateService currentStateService
                                    , IRepositoriesManager repositoriesManager
                                    , IItemsSortingManager itemsSortersManager
                                    , IWorkspaceServiceProvider workspaceServiceProvider
                                    , IAdditionalItemsFiltersSettings additionalItemsFiltersSettings
                                    , DynamicSubsetsContainer dynamicSubsetsContainer)
        {
            mRootTagsContainer = rootTagsContainer;
            mItemsSortersManager = itemsSortersManager;
            mItemsFiltersManager = itemsFiltersManager;
            mCurrentStateService = currentStateService;
            mDynamicSubsetsContainer = dynamicSubsetsContainer;
            mRepositoriesManager = repositoriesManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mAdditionalItemsFiltersSettings = additionalItemsFiltersSettings;

            // Built here rather than imported, from the filters, current state, sorting and
            // additional filter settings services, and reused by the create and update-source
            // actions.
            mDynamicSubsetDataFactory = new DynamicSubsetDataFactory(itemsFiltersManager, currentStateService, itemsSortersManager, additionalItemsFiltersSettings);
        }

        public async Task LoadDynamicSubsetsAsync()
        {
            // ConfigureAwait(false) means code after each await may continue on a thread-pool
            // thread rather than the caller's context.
            using(var operationLock = await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                LoadDynamicSubsetsAction loadDynamicSubsetsAction = new LoadDynamicSubsetsAction(mDynamicSubsetsContainer, mWorkspaceServiceProvider);
                await loadDynamicSubsetsAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public async Task<CreateDynamicSubsetFromCurrentStateResult> CreateFromCurrentStateAsync()
        {
            using (var operationLock = await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var createDynamicSubsetAction = new CreateDynamicSubsetAction(mDynamicSubsetsContainer, mDynamicSubsetDataFactory, mWorkspaceServiceProvider);
                // The result is awaited inside the using block, so the lock is held until the
                // action has finished, not merely started.
                return await createDynamicSubsetAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public async Task DeleteSubsetAsync(IDynamicSubset dynamicSubset)
        {
            using (var operationLock = await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // The cast to DynamicSubset throws InvalidCastException for any other
                // IDynamicSubset implementation; it happens after the lock is taken, and the using
                // block still disposes the handle.
                var deleteDynamicSubsetAction = new DeleteDynamicSubsetAction(mDynamicSubsetsContainer, mWorkspaceServiceProvider
                                                                        , new DeleteDynamicSubsetActionParams((DynamicSubset)dynamicSubset));
                await deleteDynamicSubsetAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public async Task<CreateUpdateDynamicSubsetFromCurrentStateStatus> UpdateSubsetSourceAsync(IDynamicSubset dynamicSubset)
        {
            using (var operationLock = await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Unlike create, this action is not given the subsets container, only the factory
                // and workspace provider.
                var updateSubsetSourceAction = new UpdateSubsetSourceAction(mDynamicSubsetDataFactory, mWorkspaceServiceProvider,
                    new UpdateSubsetSourceActionParams((DynamicSubset)dynamicSubset));

                return await updateSubsetSourceAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public async Task ChangeDynamicSubsetIndexPriorityAsync(IDynamicSubset dynamicSubset, int index)
        {
            using (var operationLock = await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // The index is forwarded unchecked; any range handling is left to the action.
                var changeDynamicSubsetIndexAction = new ChangeDynamicSubsetIndexAction(mDynamicSubsetsContainer, mWorkspaceServiceProvider,
                    new ChangeDynamicSubsetIndexActionParams((DynamicSubset)dynamicSubset, index));

                await changeDynamicSubsetIndexAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public async Task RenameSubsetAsync(IDynamicSubset dynamicSubset, string name)
        {
            using (var operationLock = await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Rename needs only the workspace provider and the parameters, not the container
                // or factory.
                var renameDynamicSubsetAction = new RenameDynamicSubsetAction(mWorkspaceServiceProvider,
                 new RenameDynamicSubsetActionParams((DynamicSubset)dynamicSubset, name));
                await renameDynamicSubsetAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public async Task<bool> ActivateSubsetAsync(IDynamicSubset dynamicSubset)
        {
            using (var operationLock = await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Activation is the only action given the root tags, sorting, filters, current
                // state, repositories and additional filter settings services, and it returns a
                // bool result to the caller.
                var activateDynamicSubsetAction = new ActivateDynamicSubsetAction(mRootTagsContainer, mItemsSortersManager, mItemsFiltersManager,
                                                                                mCurrentStateService, mRepositoriesManager, mAdditionalItemsFiltersSettings,
                                                                                new ActivateDynamicSubsetActionParams((DynamicSubset)dynamicSubset));

                return await activateDynamicSubsetAction.ExecuteAsync().ConfigureAwait(false);
            }
        }
    }
}
