/*
 * Supplies a references view for a fixed set of items. On supply, GetExternalReferencesAction runs
 * for each item on a background task, the inherited items container is filled with the collected
 * results, and each result's item is flagged when its file is absent on disk. After the first
 * supply ends, the action subscribes to asset update and removal events on MessageBus. When an
 * event touches one of the source items or a file referencing a container entry, RefreshAssets
 * rebuilds the container under an async lock. OnDispose unsubscribes and cancels the action-wide
 * token that refresh and file-check work observe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Threading;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model.ExternalReferencesSupply
{
    internal class ExternalReferencesSupplyAction : ItemsSupplyActionBase
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IMaxAssetsManager mMaxAssetsManager;
        private readonly IEnumerable<IBaseItem> mItems;

        /// <summary>
        /// Owned by this action and cancelled in OnDispose. Its token is cached in
        /// mOperationsCancellation, so refreshes and file checks stop on disposal regardless of any
        /// subscription's own token.
        /// </summary>
        private CancellationTokenSource mOperationsCancellationTokenSource;
        private CancellationToken mOperationsCancellation;

        /// <summary>
        /// Serializes RefreshAssets calls so that two asset events arriving close together rebuild
        /// the container one after the other.
        /// </summary>
        private readonly AsyncLock mRefreshLock = new AsyncLock();

        public ExternalReferencesSupplyAction(IFileSystem fileSystem, IItemTypeSystem typeSystem, IItemsManager itemsManager,
            ISettingsManager settingsManager, IMaxAssetsManager maxAssetsManager, IEnumerable<IBaseItem> items)
            : base(typeSystem, settingsManager)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mMaxAssetsManager = maxAssetsManager;
            mItems = items;

            mOperationsCancellationTokenSource = new CancellationTokenSource();
            mOperationsCancellation = mOperationsCancellationTokenSource.Token;
        }

        public override bool CanSupplyItems(ICurrentStateService stateService)
        {
            // Matches only when the view is in references mode and the current items are the same
            // set as mItems: equal count and every current item contained in mItems. For example,
            // {A, B} against {B, A} matches, while {A} against {A, B} fails the count check. An
            // empty current list never matches.
            return stateService.ItemsMode == ItemsSupplyMode.ReferencesView
                && stateService.CurrentItems.Any()
                && stateService.CurrentItems.Count() == mItems.Count()
                && stateService.CurrentItems.All(itemPath =>
                    mItems.Contains(itemPath));
        }

        protected override void OnSupplyItems(SupplySubscription<IItemsContainer> subscription)
        {
            var cancellation = subscription.CancellationToken;

            var typesList = FilesFilter.FromString(mTypeSystem.GlobalFileTypesList);

            // The continuations decide the outcome: an exception goes to SupplyError, a cancelled
            // task goes to CancelSupply, and on success the results are added only if the
            // subscription was not cancelled in the meantime.
            Task.Run(async () => await GetSupplyResultsAsync(cancellation).ConfigureAwait(false), cancellation).CaptureContext().OnError(ex =>
            {
                SupplyError(ex, subscription);
            }).OnCanceled(() =>
            {
                CancelSupply(subscription);
            }).WhenDone(supplyResults =>
            {
                // The task can finish successfully just as cancellation is requested, so the token
                // is checked again before any results reach the container.
                if (cancellation.IsCancellationRequested)
                {
                    CancelSupply(subscription);
                    return;
                }
                
                mItemsContainer.AddRange(supplyResults);

                EndSupply(subscription);
            });
        }

        protected override void OnEndSupply()
        {
            base.OnEndSupply();

            // Handlers are registered only after the initial supply ends, so asset events during
            // the first gathering cannot start a refresh of a container that is still being
            // filled.
            MessageBus.RegisterEventHandler<MaxAssetsRemoved>(OnMaxAssetsRemovedDomainEventHandler,
                EventRegistrationOptions.None);
            MessageBus.RegisterEventHandler<MaxAssetsUpdated>(OnMaxAssetsUpdatedDomainEventHandler,
                EventRegistrationOptions.None);
        }

        protected override bool TryCreateResult(IBaseItem item, out ItemSupplyResult result)
        {
            // Accepts only the items this action was created with; any other item yields false and
            // a null result.
            if (mItems.Contains(item))
            {
                result = new ItemSupplyResult(item);
                return true;
            }

            result = null;
            return false;
        }

        private async Task<IEnumerable<ItemSupplyResult>> GetSupplyResultsAsync(CancellationToken cancellation)
        {
            var supplyResults = new List<ItemSupplyResult>();

            // Results for all items go into one shared list that GetExternalReferencesAction
            // appends to. The token is checked before each item, so the loop stops between items.
            foreach (IBaseItem item in mItems)
            {
                cancellation.ThrowIfCancellationRequested();
                
                await FindReferencesForItemAsync(item, supplyResults, cancellation).ConfigureAwait(false);   
            }

            // The existence check is started without being awaited and uses the action-wide token
            // rather than the supply token, so the list is returned while the flags may still be
            // updating.
            CheckIsMissingInFSNonLockingAsync(supplyResults);

            return supplyResults;
        }

        /// <summary>
        /// Called from asset event handling. OperationCanceledException from disposal is swallowed,
        /// and other errors are logged because nothing awaits this method.
        /// </summary>
        private async void RefreshAssets()
        {
            try
            {
                using (IDisposable l = await mRefreshLock.AcquireLockAsync(mOperationsCancellation).ConfigureAwait(false))
                {
                    IEnumerable<ItemSupplyResult> supplyResults = await GetSupplyResultsAsync(mOperationsCancellation).ConfigureAwait(false);

                    // Clearing and refilling happen inside a container task, so the replacement
                    // runs through the tasks manager together with other container work.
                    await mItemsContainerTasksManager.StartContainerTask((container, ct) =>
                    {
                        container.Clear();
                        mItemsContainer.AddRange(supplyResults);
                    }, "Error while modifying ItemsContainer!").ConfigureAwait(false);

                    await CheckIsMissingInFSNonLockingAsync(supplyResults).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while refreshing items");
            }
        }

        private async Task FindReferencesForItemAsync(IBaseItem item, List<ItemSupplyResult> supplyResults, CancellationToken cancellation)
        {
            await new GetExternalReferencesAction(mItemsManager, mMaxAssetsManager, new GetExternalReferencesActionParams(item, supplyResults, cancellation)).ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Projects each result to its item and checks the file system on a long-running task,
        /// setting IsFileMissingInFS when FileExists returns false for the item's FilePath. The
        /// projection is lazy and is evaluated inside the task. A result whose item is not a
        /// BaseItem throws InvalidCastException in the loop.
        /// </summary>
        private Task CheckIsMissingInFSNonLockingAsync(IEnumerable<ItemSupplyResult> items)
        {
            var itemsList = items.Select(i => i.Result);
        
            return Task.Factory.StartNew(() =>
            {
                foreach (BaseItem item in itemsList)
                {
                    mOperationsCancellation.ThrowIfCancellationRequested();
        
                    item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
                }
            }, mOperationsCancellation, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void HandleAssetsUpdated(IMaxAssets maxFileAssets, IEnumerable<IMaxAssetMetadata> affectedAssetsMetadata)
        {
            // A refresh is needed when an affected asset lives in the file of one of mItems, or
            // when a container entry is referenced by an item whose file is the asset's containing
            // file. Otherwise the event is ignored.
            mItemsContainerTasksManager.StartContainerTask(delegate(ItemsContainer container, CancellationToken ct)
            {
                // Update the display only if a asset attached to a node has been added/removed.
                bool needsRefresh = false;

                if (mItems.Any(i => affectedAssetsMetadata.Any(m => m.ContainigFilePath == i.FilePath)))
                {
                    needsRefresh = true;
                }
                else if (container.Where(s=>s.ReferencingItems.Any(r=>r.FilePath == maxFileAssets.ContainigFilePath)).Any())
                {
                    needsRefresh = true;
                }
                
                if (needsRefresh)
                {
                    RefreshAssets();
                }
            }, "Error while modifying ItemsContainer!");
        }

        private void OnMaxAssetsUpdatedDomainEventHandler(MaxAssetsUpdated evnt)
        {
            HandleAssetsUpdated(evnt.MaxFileAssets, evnt.AffectedAssetsMetadata);
        }

        private void OnMaxAssetsRemovedDomainEventHandler(MaxAssetsRemoved evnt)
        {
            // Removal is handled exactly like an update, since both events carry the file's assets
            // and the affected metadata.
            HandleAssetsUpdated(evnt.MaxFileAssets, evnt.AffectedAssetsMetadata);
        }

        protected override void OnDispose()
        {
            MessageBus.UnregisterEventHandler<MaxAssetsRemoved>(OnMaxAssetsRemovedDomainEventHandler);
            MessageBus.UnregisterEventHandler<MaxAssetsUpdated>(OnMaxAssetsUpdatedDomainEventHandler);

            // The null check and the reset make a second dispose a no-op for the token source.
            // Cancelling before disposing stops any pending refresh or file check.
            if (mOperationsCancellationTokenSource != null)
            {
                mOperationsCancellationTokenSource.Cancel();
                mOperationsCancellationTokenSource.Dispose();
                mOperationsCancellationTokenSource = null;
            }
        }
    }
}
