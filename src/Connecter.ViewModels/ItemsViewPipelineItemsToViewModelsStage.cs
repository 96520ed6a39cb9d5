/*
 * Turns the stacking stage's changes into gallery tiles and keeps them in the observable Items
 * collection, sorted by the gallery's items comparer. Each change is split into removals and
 * additions on a worker thread, and then applied to Items in one dispatcher call that also
 * restores a saved selection and raises ItemsChanged once. Settings, preview-image and file-system
 * events reload only the thumbnails whose status is still NotLoaded, and file-system events also
 * tell the matching tiles that their file changed. Initialize must be called to subscribe to the
 * message bus, and OnDispose undoes each subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using JetBrains.Annotations;
using sybelio.Collections;

namespace Connecter.ViewModels
{
    internal class ItemsViewPipelineItemsToViewModelsStage : ItemsViewPipelineStageBase, IDisposable
    {
        /// <summary>
        /// Holds either an IBaseItem or a stack title string; RestoreItemsSelection treats anything
        /// that is not an IBaseItem as a string. It is cleared once its tile is found and marked,
        /// and it stays null when no selection was passed in.
        /// </summary>
        private object mLastSelectedObject;
        /// <summary>
        /// Set to true only after focus has been restored once, and never cleared, so focus is
        /// restored at most once for each stage.
        /// </summary>
        private bool mHasFocusOnLastSelectedItem;
        /// <summary>
        /// Titles are taken out of this array as their stacks get selected, so each saved stack
        /// title is restored at most once, even across several changes.
        /// </summary>
        private ImmutableArray<string> mSelectedStackTitlesToRestore;
        /// <summary>
        /// Unlike the stack titles, this array never shrinks, so every later change is checked
        /// against the full saved item set.
        /// </summary>
        private ImmutableArray<IBaseItem> mSelectedItemsToRestore;

        private readonly IDispatcherService mDispatcher;
        private readonly ISettingsManager mSettingsManager;
        private readonly GalleryViewModel mGalleryViewModel;
        private readonly ItemsViewPipelineItemsStackingStage mStackingStage;
        private readonly ItemsComparer mItemsComparer;

        public ItemsViewPipelineItemsToViewModelsStage(
            [NotNull] GalleryViewModel galleryViewModel,
            [NotNull] ItemsViewPipelineItemsStackingStage stackingStage,
            ItemsSelectionState selectionToRestore)
        {
            // A null selection leaves both arrays empty and the last selected object null, which
            // turns off all restore and focus work in RestoreItemsSelection.
            if (selectionToRestore == null)
            {
                this.mSelectedStackTitlesToRestore = ImmutableArray<string>.Empty;
                this.mSelectedItemsToRestore = ImmutableArray<IBaseItem>.Empty;
            }
            else
            {
                this.mLastSelectedObject = selectionToRestore.LastSelectedObject;
                this.mSelectedStackTitlesToRestore = selectionToRestore.SelectedStackTitles;
                this.mSelectedItemsToRestore = selectionToRestore.SelectedItems;
            }

            this.mSettingsManager = galleryViewModel.SettingsManager;
            this.mDispatcher = galleryViewModel.Dispatcher;
            // The tiles made here post their item's changes to the UI through it.
            GalleryItemViewModel.Dispatcher = this.mDispatcher;
            GalleryItemsStackViewModel.Dispatcher = this.mDispatcher;
            this.mGalleryViewModel = galleryViewModel;
            this.mStackingStage = stackingStage;
            // Every change the stacking stage reports reaches ProcessChange through this handler,
            // unless the stage has been cancelled.
            this.mStackingStage.Changed += OnStackingStageChangedEventHandler;

            // The tiles are kept in the order of the gallery's comparer (the sorter chosen in the
            // header, grouped by type when asked); a new sorter or direction sorts them again.
            this.mItemsComparer = galleryViewModel.ItemsComparer;
            this.mItemsComparer.RefreshNeeded += OnItemsComparerRefreshNeededEventHandler;

            // Starts empty; tiles arrive only through ProcessChange, which inserts each one in
            // sorted order.
            this.Items = new ObservableCollectionEx<GalleryItemViewModelBase>();
        }

        public ObservableCollectionEx<GalleryItemViewModelBase> Items { get; private set; }

        /// <summary>
        /// Occurs when the content of the Items collection has changed.
        /// </summary>
        public event EventHandler ItemsChanged;

        public void Initialize()
        {
            // The file-system handlers are registered only in LinkOnly mode, and OnDispose repeats
            // this same check to unregister them.
            if (this.mSettingsManager.ImageStorageMode == ImageStorageMode.LinkOnly)
            {
                MessageBus.RegisterEventHandler<DirectoryCreatedInFS>(OnRepositoryCreatedInFSDomainEventHandler);
                MessageBus.RegisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
                MessageBus.RegisterEventHandler<FileLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedInFSDomainEventHandler);
            }

            MessageBus.RegisterEventHandler<PreviewImagesChanged>(OnPreviewImagesChangedDomainEventHandler);
            this.mSettingsManager.SettingChanged += OnSettingsManagerSettingChangedEventHandler;
        }

        private void ReloadAllPreviewThumbnails()
        {
            // The loop runs inside a single dispatcher call, so Items is read on the UI thread,
            // and cancellation can stop the loop between tiles.
            this.ExecuteOperationAsync(async cancellation =>
            {
                await this.mDispatcher.SendWorkAsync(() =>
                {
                    foreach (var viewModel in this.Items)
                    {
                        cancellation.ThrowIfCancellationRequested();

                        // Only tiles whose thumbnail is not loaded are asked to load it, so tiles
                        // that already show their thumbnail are left alone.
                        if (viewModel.PreviewThumbnailStatus == ImageStatus.NotLoaded)
                        {
                            viewModel.LoadThumbnail();
                        }
                    }
                }, cancellation);
            });
        }

        private void ReloadMainPreviewThumbnailAndRefresh(FilePath filePath)
        {
            this.ExecuteOperationAsync(async cancellation =>
            {
                // One tile can land in both lists: the first holds tiles whose own file is the
                // path that changed, and the second holds tiles whose main preview image is that
                // file.
                var viewModelsToNotify = new List<GalleryItemViewModelBase>();
                var viewModelstoRefreshThumbnails = new List<GalleryItemViewModelBase>();

                await Task.Run(() =>
                {
                    foreach (var viewModel in this.Items)
                    {
                        cancellation.ThrowIfCancellationRequested();

                        // Only the first supply result of each tile is checked, and its Result is
                        // read as the tile's item.
                        var item = viewModel.GetSupplyResults().First().Result;

                        if (item.FilePath == filePath)
                        {
                            viewModelsToNotify.Add(viewModel);
                        }

                        var previewImage = item.MainImagePreview as IItemPreview;
                        if (previewImage != null && previewImage.FilePath == filePath)
                        {
                            viewModelstoRefreshThumbnails.Add(viewModel);
                        }
                    }
                }, cancellation).ConfigureAwait(false);

                // Thumbnails are queued for reload before the tiles are told that their file
                // changed.
                if (viewModelstoRefreshThumbnails.Any())
                {
                    await this.ReloadThumbnailsOnMainThreadAsync(viewModelstoRefreshThumbnails, cancellation).ConfigureAwait(false);
                }

                if (viewModelsToNotify.Any())
                {
                    this.mDispatcher.SendWorkAsync(() =>
                    {
                        foreach (var viewModel in viewModelsToNotify)
                        {
                            cancellation.ThrowIfCancellationRequested();
                            // Tiles in this list are the ones whose own file path equals the
                            // changed path.
                            viewModel.HandleChangedInFS();
                        }
                    }, cancellation);
                }
            });
        }

        private void ReloadMainPreviewThumbnailsFromRepository(DirectoryPath repositoryPath)
        {
            this.ExecuteOperationAsync(async cancellation =>
            {
                // Tiles are chosen when their main preview image is an IItemPreview whose file
                // lies inside the newly created directory.
                var viewModels = new List<GalleryItemViewModelBase>();

                await Task.Run(() =>
                {
                    foreach (var viewModel in this.Items)
                    {
                        cancellation.ThrowIfCancellationRequested();

                        var item = viewModel.GetSupplyResults().First().Result;
                        var previewImage = item.MainImagePreview as IItemPreview;
                        if (previewImage != null && previewImage.FilePath.IsContainedInDirectory(repositoryPath, true))
                        {
                            viewModels.Add(viewModel);
                        }
                    }
                }, cancellation).ConfigureAwait(false);

                if (viewModels.Any())
                {
                    await this.ReloadThumbnailsOnMainThreadAsync(viewModels, cancellation).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// Runs in a single dispatcher call. The status is checked again here because a thumbnail
        /// may have loaded between the worker-thread scan and this call.
        /// </summary>
        private Task ReloadThumbnailsOnMainThreadAsync(List<GalleryItemViewModelBase> viewModels, CancellationToken cancellation)
        {
            return this.mDispatcher.SendWorkAsync(() =>
            {
                foreach (var viewModel in viewModels)
                {
                    cancellation.ThrowIfCancellationRequested();
                    if (viewModel.PreviewThumbnailStatus == ImageStatus.NotLoaded)
                    {
                        viewModel.LoadThumbnail();
                    }
                }
            }, cancellation);
        }

        private void ProcessChange(StackingStateChange change)
        {
            this.ExecuteOperationAsync(async cancellation =>
            {
                // Both results are filled on the worker thread. If cancellation is thrown there,
                // the await rethrows it, so a null addResult is never read.
                Tuple<List<GalleryItemViewModelBase>, HashSet<IBaseItem>> addResult = null;
                var viewModelsToRemove = Enumerable.Empty<GalleryItemViewModelBase>();
                await Task.Run(() =>
                {
                    viewModelsToRemove = this.ProcessRemovedItems(change, cancellation);
                    addResult = this.ProcessAddedItems(change, cancellation);
                }, cancellation).ConfigureAwait(false);
                var viewModelsToAdd = addResult.Item1;
                var itemsToSelect = addResult.Item2;

                // A change that neither adds nor removes tiles makes no dispatcher call, so no
                // selection is restored and ItemsChanged is not raised.
                if (viewModelsToAdd.Any() || viewModelsToRemove.Any())
                {
                    await this.mDispatcher.SendWorkAsync(() =>
                    {
                        if (viewModelsToRemove.Any())
                        {
                            foreach (var viewModel in viewModelsToRemove)
                            {
                                // Removals come first, so the binary search in InsertSorted runs
                                // over the remaining, still sorted, tiles.
                                this.Items.Remove(viewModel);
                            }

                            // Removed tiles are taken out of the selection before they are
                            // disposed, so the selection never holds a disposed tile.
                            this.mGalleryViewModel.SelectionViewModel.RemoveItemsFromSelection(viewModelsToRemove);
                            this.DisposeViewModels(viewModelsToRemove);
                        }

                        foreach (var viewModel in viewModelsToAdd)
                        {
                            this.InsertSorted(viewModel);
                        }

                        // On cancellation the tiles are still inserted, but no selection is
                        // restored; ItemsChanged is still raised.
                        if (!cancellation.IsCancellationRequested)
                        {
                            this.RestoreItemsSelection(itemsToSelect);
                        }

                        this.RaiseItemsChangedEvent();
                    }, cancellation).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// Inserts the tile after the last one that does not sort after it, so tiles that compare
        /// equal stay in the order they arrived.
        /// </summary>
        private void InsertSorted(GalleryItemViewModelBase viewModel)
        {
            // The comparer is used through its non-generic IComparer interface. The search is
            // correct only while Items is already sorted by it, which this method and SortItems
            // both maintain.
            IComparer comparer = this.mItemsComparer;
            int low = 0;
            int high = this.Items.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                // For example, with existing keys 1, 2, 2, 3 and a new key of 2: the first middle
                // is 2, which compares equal, so low becomes 3; the next middle is 3, which sorts
                // after, so high becomes 3; the tile is inserted at 3, after both 2s.
                if (comparer.Compare(this.Items[middle], viewModel) <= 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }

            this.Items.Insert(low, viewModel);
        }

        /// <summary>
        /// Sorts the tiles again with one Reset, as a collection view's Refresh does; the tiles and
        /// their selection stay. Runs as an operation of the stage, so it never falls between the
        /// two halves of a change.
        /// </summary>
        private void SortItems()
        {
            this.ExecuteOperationAsync(async cancellation =>
            {
                await this.mDispatcher.SendWorkAsync(() =>
                {
                    IComparer comparer = this.mItemsComparer;
                    // OrderBy is a stable sort, so tiles that compare equal keep their present
                    // relative order, matching the ties rule of InsertSorted.
                    var sorted = this.Items.OrderBy(vm => vm, Comparer<GalleryItemViewModelBase>.Create(comparer.Compare)).ToList();
                    // When the order is already right, nothing is reset and ItemsChanged is not
                    // raised, so a refresh request that changes no order costs only the
                    // comparison.
                    if (!sorted.SequenceEqual(this.Items))
                    {
                        this.Items.AddRemoveRange(sorted, this.Items);
                        this.RaiseItemsChangedEvent();
                    }
                }, cancellation).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Raised by the comparer when its sorter or direction changes.
        /// </summary>
        private void OnItemsComparerRefreshNeededEventHandler(object sender, EventArgs e)
        {
            this.SortItems();
        }

        private Tuple<List<GalleryItemViewModelBase>, HashSet<IBaseItem>> ProcessAddedItems(StackingStateChange change, CancellationToken cancellation)
        {
            // A set, so an item reached through both an added stack and the added items is counted
            // once.
            var result = new HashSet<IBaseItem>();
            var viewModels = new List<GalleryItemViewModelBase>();

            if (change.AddedStacks.Any())
            {
                cancellation.ThrowIfCancellationRequested();

                // Stack tiles are created before item tiles, and ProcessChange inserts them in
                // that order, which decides their place among tiles that compare equal.
                viewModels.AddRange(change.AddedStacks.Select(s => new GalleryItemsStackViewModel(this.mGalleryViewModel, s)));

                if (this.mSelectedItemsToRestore.Any())
                {
                    // Items inside added stacks are also checked against the saved items, though
                    // RestoreItemsSelection then selects only item tiles whose Item is in the set.
                    foreach (var itemResult in change.AddedStacks.SelectMany(s => s.Items))
                    {
                        // Contains on the immutable array is a linear search for each added item.
                        if (this.mSelectedItemsToRestore.Contains(itemResult.Result))
                        {
                            result.Add(itemResult.Result);
                        }
                    }
                }
            }

            if (change.AddedItems.Any())
            {
                cancellation.ThrowIfCancellationRequested();

                viewModels.AddRange(change.AddedItems.Select(r => new GalleryItemViewModel(r, this.mGalleryViewModel)));

                if (this.mSelectedItemsToRestore.Any())
                {
                    foreach (var itemResult in change.AddedItems)
                    {
                        if (this.mSelectedItemsToRestore.Contains(itemResult.Result))
                        {
                            result.Add(itemResult.Result);
                        }
                    }
                }
            }

            return Tuple.Create(viewModels, result);
        }

        private IEnumerable<GalleryItemViewModelBase> ProcessRemovedItems(StackingStateChange change, CancellationToken cancellation)
        {
            var viewModelsToRemove = new List<GalleryItemViewModelBase>();

            if (change.RemovedItems.Any())
            {
                cancellation.ThrowIfCancellationRequested();

                // Item tiles are matched by their SupplyResult and stack tiles by their Stack,
                // each through a hash set built from the change, so equality follows those types'
                // own Equals.
                var itemResultsHashset = change.RemovedItems.ToHashSet();
                viewModelsToRemove.AddRange(this.Items.OfType<GalleryItemViewModel>().Where(vm => itemResultsHashset.Contains(vm.SupplyResult)));
            }

            if (change.RemovedStacks.Any())
            {
                cancellation.ThrowIfCancellationRequested();

                var itemStacksHashset = change.RemovedStacks.ToHashSet();
                viewModelsToRemove.AddRange(this.Items.OfType<GalleryItemsStackViewModel>().Where(vm => itemStacksHashset.Contains(vm.Stack)));
            }

            return viewModelsToRemove;
        }

        private void RaiseItemsChangedEvent()
        {
            // Copying the delegate into a local first means that a handler removed between the
            // null check and the call cannot cause a null reference.
            var handler = this.ItemsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RestoreItemsSelection(HashSet<IBaseItem> selectedItems)
        {
            //
            // restore item vm selection
            //
            if (selectedItems.Count > 0)
            {
                var selectedItemViewModels =
                    this.Items
                    .OfType<GalleryItemViewModel>()
                    .Where(i => selectedItems.Contains(i.Item))
                    .ToArray();

                this.mGalleryViewModel.SelectionViewModel.RestoreSelectedItems(selectedItemViewModels);
            }

            //
            // restore stack vm selection
            //
            if (this.mSelectedStackTitlesToRestore.Length > 0)
            {
                var selectedStackViewModels =
                    this.Items
                    .OfType<GalleryItemsStackViewModel>()
                    .Where(i => this.mSelectedStackTitlesToRestore.Contains(i.Title, StringComparer.OrdinalIgnoreCase))
                    .ToArray();

                this.mGalleryViewModel.SelectionViewModel.RestoreSelectedStacks(selectedStackViewModels);
                // The titles of stacks just selected are removed with the same comparer, so a
                // later change cannot select them again.
                this.mSelectedStackTitlesToRestore = this.mSelectedStackTitlesToRestore.RemoveRange(selectedStackViewModels.Select(vm => vm.Title), StringComparer.OrdinalIgnoreCase);
            }

            //
            // restore focus
            //
            if (this.mGalleryViewModel.SelectedItems.Any() && !this.mHasFocusOnLastSelectedItem)
            {
                IGalleryItemViewModel lastItem = null;

                if (this.mLastSelectedObject != null)
                {
                    // Item tiles are matched by reference to the saved item, not by Equals.
                    if (this.mLastSelectedObject is IBaseItem)
                    {
                        var lastSelectedItem = (IBaseItem)this.mLastSelectedObject;
                        GalleryItemViewModel viewModel = this.mGalleryViewModel.SelectedItems.OfType<GalleryItemViewModel>().FirstOrDefault(v => ReferenceEquals(v.Item, lastSelectedItem));
                        if (viewModel != null)
                        {
                            viewModel.IsLastSelected = true;
                            // The saved object is cleared only when its tile was found, although
                            // focus is marked as done below either way.
                            this.mLastSelectedObject = null;
                        }

                        lastItem = viewModel;
                    }
                    else
                    {
                        var stackTitle = (string)this.mLastSelectedObject;
                        // Stack tiles are matched through the stack's HasTitle with the saved
                        // title.
                        var viewModel = this.mGalleryViewModel.SelectedItems.OfType<GalleryItemsStackViewModel>().FirstOrDefault(s => s.Stack.HasTitle(stackTitle));

                        if (viewModel != null)
                        {
                            viewModel.IsLastSelected = true;
                            this.mLastSelectedObject = null;
                        }

                        lastItem = viewModel;
                    }
                }

                if (lastItem != null)
                {
                    this.mGalleryViewModel.EnsureViewModelIsVisible(lastItem);
                }
                else
                {
                    // With no saved object, or when its tile is not among the selected ones, the
                    // last selected tile is scrolled into view instead.
                    this.mGalleryViewModel.EnsureViewModelIsVisible(this.mGalleryViewModel.SelectedItems.Last());
                }

                // Set even when the fallback tile was used, so a matching tile that arrives in a
                // later change does not take focus.
                this.mHasFocusOnLastSelectedItem = true;
            }
        }

        private void DisposeViewModels(IEnumerable<GalleryItemViewModelBase> viewModels)
        {
            // let's give some more time on the main thread to render
            // any scheduled UI updates

            this.mDispatcher.BeginInvoke(() =>
            {
                // The list comes from ProcessRemovedItems and is not changed after it is returned,
                // so running it later at SystemIdle sees the same tiles that were removed.
                foreach (var viewModel in viewModels)
                {
                    viewModel.Dispose();
                }
            }, System.Windows.Threading.DispatcherPriority.SystemIdle);
        }

        private void OnStackingStageChangedEventHandler(object sender, sybelio.SingleValueEventArgs<StackingStateChange> e)
        {
            // mCancellation comes from the base stage; once it is cancelled, new changes are
            // dropped instead of being started as operations.
            if (mCancellation.IsCancellationRequested)
            {
                return;
            }

            this.ProcessChange(e.Value);
        }

        private void OnSettingsManagerSettingChangedEventHandler(object sender, SettingChangedEventArgs e)
        {
            // Of all settings, only a change to the thumbnail maximum size reloads thumbnails.
            if (e.Value == SettingsKeys.ItemThumbnailsMaxSize)
            {
                this.ReloadAllPreviewThumbnails();
            }
        }

        private void OnPreviewImagesChangedDomainEventHandler(PreviewImagesChanged evnt)
        {
            // The reload waits for ApplicationIdle and checks cancellation again when it runs,
            // since the stage may have been disposed between posting and running.
            this.mDispatcher.BeginInvoke(() =>
            {
                if (!this.mCancellation.IsCancellationRequested)
                {
                    this.ReloadAllPreviewThumbnails();
                }
            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void OnRepositoryCreatedInFSDomainEventHandler(DirectoryCreatedInFS evnt)
        {
            this.ReloadMainPreviewThumbnailsFromRepository(evnt.DirectoryPath);
        }

        /// <summary>
        /// A created file and a changed last-write time go through the same reload and refresh
        /// path.
        /// </summary>
        private void OnItemCreatedInFSDomainEventHandler(FileCreatedInFS evnt)
        {
            this.ReloadMainPreviewThumbnailAndRefresh(evnt.FilePath);
        }

        private void OnItemLastWriteTimeChangedInFSDomainEventHandler(FileLastWriteTimeChangedInFS evnt)
        {
            this.ReloadMainPreviewThumbnailAndRefresh(evnt.FilePath);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            this.mStackingStage.Changed -= OnStackingStageChangedEventHandler;
            this.mItemsComparer.RefreshNeeded -= OnItemsComparerRefreshNeededEventHandler;

            // The remaining tiles are disposed at once rather than at SystemIdle as
            // DisposeViewModels does, and Items itself is not cleared.
            foreach (var viewModel in this.Items)
            {
                viewModel.Dispose();
            }

            // This matches the check in Initialize, so each handler is unregistered only in the
            // mode where it was registered.
            if (this.mSettingsManager.ImageStorageMode == ImageStorageMode.LinkOnly)
            {
                MessageBus.UnregisterEventHandler<DirectoryCreatedInFS>(OnRepositoryCreatedInFSDomainEventHandler);
                MessageBus.UnregisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
                MessageBus.UnregisterEventHandler<FileLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedInFSDomainEventHandler);
            }

            MessageBus.UnregisterEventHandler<PreviewImagesChanged>(OnPreviewImagesChangedDomainEventHandler);
            this.mSettingsManager.SettingChanged -= OnSettingsManagerSettingChangedEventHandler;
        }
    }
}
