/*
 * Turns a fixed set of item paths into items and keeps that set in step with later changes. The
 * constructor copies the paths into a set and subscribes to the state service's path-removed
 * event. OnSupplyItems builds the items on a background task, keeping only those allowed by the
 * global file-type list, then adds them to the container on the captured context and ends the
 * subscription. A separate long-running task then flags items whose files no longer exist; it
 * stops only when OnDispose cancels its token source. Both change handlers edit the container
 * through the container task manager, and OnDispose detaches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using sybelio;
using sybelio.IO;

using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Model
{
    class ItemPathsSupplyAction : ItemsSupplyActionBase
    {
        readonly IFileSystem mFileSystem;
        readonly IItemsManager mItemsManager;
        readonly ICurrentStateService mCurrentStateService;

        /// <summary>
        /// CanSupplyItems and TryCreateResult match against this set, and the path-removed handler
        /// shrinks it, so it defines what this action currently supplies.
        /// </summary>
        readonly HashSet<FilePath> mItemPaths;

        /// <summary>
        /// Kept apart from the subscription token, so the file-existence checks keep running after
        /// a supply finishes.
        /// </summary>
        CancellationTokenSource mFSChecksCancellationTokenSource;
  
        public ItemPathsSupplyAction(IFileSystem fileSystem, IItemTypeSystem typeSystem,
            IItemsManager itemsManager, ICurrentStateService currentStateService,
            ISettingsManager settingsManager, IEnumerable<FilePath> itemPaths)
            : base(typeSystem, settingsManager)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mCurrentStateService = currentStateService;

            // ToHashSet drops duplicate paths, so the count compared in CanSupplyItems is the
            // number of distinct paths.
            mItemPaths = itemPaths.ToHashSet();

            mFSChecksCancellationTokenSource = new CancellationTokenSource();

            mCurrentStateService.ItemPathsRemoved += OnStateServiceItemPathsRemovedEventHandler;
        }

        public override bool CanSupplyItems(ICurrentStateService stateService)
        {
            // Needs a non-empty current path list of the same length with every entry in the set;
            // e.g. current {a,b} against set {a,b,c} fails because 2 != 3.
            if ((stateService.ItemsMode == ItemsSupplyMode.Normal ||
                stateService.ItemsMode == ItemsSupplyMode.IsolatedView ||
                stateService.ItemsMode == ItemsSupplyMode.StackView) &&
                stateService.CurrentItemPaths.Any() && stateService.CurrentItemPaths.Count() == mItemPaths.Count)
            {
                return stateService.CurrentItemPaths.All(itemPath => mItemPaths.Contains(itemPath));
            }

            return false;
        }

        protected override void OnSupplyItems(SupplySubscription<IItemsContainer> subscription)
        {
            var ct = subscription.CancellationToken;
            // The filter is built on the calling thread before the task starts.
            var globalFileTypesIncludeFilter = FilesFilter.FromString(mTypeSystem.GlobalFileTypesList);            

            Task.Run(() =>
                {
                    var items = new List<BaseItem>();

                    foreach (FilePath itemPath in mItemPaths)
                    {
                        // Checked for each path, so a cancel stops the work between GetItemFor
                        // calls.
                        ct.ThrowIfCancellationRequested();

                        // Paths whose file name fails the global file-type filter are skipped, so
                        // there can be fewer items than paths.
                        if (globalFileTypesIncludeFilter.ContainsFile(itemPath.FileName.Value))
                        {
                            var item = (BaseItem)mItemsManager.GetItemFor(itemPath);

                            items.Add(item);                            
                        }
                    }

                    ct.ThrowIfCancellationRequested();

                    // Not awaited: the items are returned at once, and IsFileMissingInFS is set
                    // later on another thread.
                    CheckIsMissingInFSAsync(items, mFSChecksCancellationTokenSource.Token);

                    return items;
                }, ct)
                .CaptureContext()
                .OnError((Exception ex) =>
                {
                    SupplyError(ex, subscription);
                })
                .OnCanceled(() =>
                {
                    CancelSupply(subscription);
                })
                .WhenDone((List<BaseItem> items) =>
                {
                    // Cancellation can arrive after the task has finished, so the token is checked
                    // again here and nothing is added.
                    if (ct.IsCancellationRequested)
                    {
                        CancelSupply(subscription);
                        return;
                    }

                    mItemsContainer.AddRange(items.CreateSupplyResults());

                    EndSupply(subscription);
                });
        }


        protected override void OnSupplyFinished()
        {
            base.OnSupplyFinished();

            // Registered only after the supply finishes, so a deletion that happens during the
            // supply is not handled here.
            MessageBus.RegisterEventHandler<ItemDeletedFromFS>(OnItemDeletedInFSEventHandler,
                EventRegistrationOptions.None);
        }


        protected override bool TryCreateResult(IBaseItem item, out ItemSupplyResult result)
        {
            if (mItemPaths.Contains(item.FilePath))
            {
                result = new ItemSupplyResult(item);
                return true;
            }

            result = null;
            return false;
        }


        Task CheckIsMissingInFSAsync(IEnumerable<BaseItem> items, CancellationToken cancellation)
        {
            return Task.Factory.StartNew(() =>
            {
                foreach (var item in items)
                {
                    cancellation.ThrowIfCancellationRequested();

                    // Set to true when the file does not exist on disk.
                    item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
                }
            },
            cancellation, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

    
        void OnItemDeletedInFSEventHandler(ItemDeletedFromFS message)
        {
            mItemsContainerTasksManager.StartContainerTask(
                (ItemsContainer container, CancellationToken ct) =>
                {
                    // A container that holds a single item is left as it is.
                    if (container.Count == 1)
                        return;

                    var item = container.GetItem(message.ItemFilePath);

                    if (item != null)
                    {
                        // The path is removed through the state service's work queue, and
                        // CanSupplyItems is checked again there because the state may have
                        // changed.
                        mCurrentStateService.SendWorkAsync(() =>
                            {
                                if (CanSupplyItems(mCurrentStateService))
                                    mCurrentStateService.RemoveItemPathFromIsolatedView(item.FilePath);
                            });
                    }
                },
                "Error while modifying ItemsContainer!");
        }


        void OnStateServiceItemPathsRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<FilePath>> e)
        {
            mItemsContainerTasksManager.StartContainerTask(
                (ItemsContainer container, CancellationToken ct) =>
                {
                    foreach (var itemPath in e.Value)
                    {
                        // Checked before each path, so once one item is left, the remaining paths
                        // stay in both the container and the set.
                        if (container.Count == 1)
                            return;

                        var item = container.GetItem(itemPath);
                        container.Remove(item);

                        // Removing the path here as well keeps CanSupplyItems and TryCreateResult
                        // matching the reduced set.
                        mItemPaths.Remove(itemPath);
                    }
                },
                "Error while modifying ItemsContainer!");
        }


        protected override void OnDispose()
        {
            mCurrentStateService.ItemPathsRemoved -= OnStateServiceItemPathsRemovedEventHandler;
            MessageBus.UnregisterEventHandler<ItemDeletedFromFS>(OnItemDeletedInFSEventHandler);

            // The null check and the null assignment make a second dispose do nothing.
            if (mFSChecksCancellationTokenSource != null)
            {
                mFSChecksCancellationTokenSource.Cancel();
                mFSChecksCancellationTokenSource.Dispose();
                mFSChecksCancellationTokenSource = null;
            }
        }        

    }
}
