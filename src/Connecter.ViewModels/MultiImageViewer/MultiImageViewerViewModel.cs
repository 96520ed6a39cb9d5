/*
 * Shows several images side by side in one window and manages how they are laid out. Initialize
 * works from the source type: archive entries become zip-entry image view models, file paths are
 * resolved asynchronously through the items manager, and items are used as given. Each image is
 * then loaded and the grid is sized. Any change to the image collection renumbers the images.
 * Removing an image disposes it and recalculates the grid and whether images may still be closed.
 * Message-bus events for path changes and file deletions are handled at application idle. Disposal
 * unregisters those handlers, cancels pending lookups and disposes every image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.ComponentModel.Composition;
using System.ComponentModel;
using sybelio.Diagnostics;
using sybelio.Collections;
using Connecter.Composition;
using Connecter.Input;
using Connecter.Services;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using JetBrains.Annotations;
using Connecter.ViewModels.MultiImageViewer.Items;

namespace Connecter.ViewModels.MultiImageViewer
{
    [ExportViewModel("MultiImageViewerViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MultiImageViewerViewModel : WindowAwareViewModelBase, IMultiImageViewerViewModel, ISupportFullscreen, IKeyDownInputHandler
    {
        readonly IItemsManager mItemsManager;
        readonly IDispatcherService mDispatcherService;
        /// <summary>
        /// Images can be closed only while their count is strictly greater than this value, which
        /// Initialize sets.
        /// </summary>
        int mMinImagesCount;
        /// <summary>
        /// Token from mCancellationTokenSource, passed to the file-path lookup; the source is
        /// cancelled in OnDispose.
        /// </summary>
        readonly System.Threading.CancellationToken mCancellation;
        readonly System.Threading.CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// Backing list for Images; its CollectionChanged handler renumbers the images after every
        /// add or remove.
        /// </summary>
        readonly ObservableCollectionEx<ImageViewModelBase> mImages;
        ListCollectionView mImagesCollectionView;
        int mRowsCount;
        int mColumnsCount;
        bool mIsInFullscreen;

        internal IPreviewsGenerator PreviewsGenerator { get; private set; }
        internal ItemsContextSpecificCommands ContextSpecificCommands { get; private set; }
        internal IReadOnlyList<ImageViewModelBase> ImagesInternal
        {
            get { return mImages; }
        }

        public System.ComponentModel.ICollectionView Images
        {
            get { return mImagesCollectionView; }
        }

        public int RowsCount
        {
            get { return mRowsCount; }
            set
            {
                if (mRowsCount == value) return;
                mRowsCount = value;
                OnPropertyChanged("RowsCount");
            }
        }

        public int ColumnsCount
        {
            get { return mColumnsCount; }
            set
            {
                if (mColumnsCount == value) return;
                mColumnsCount = value;
                OnPropertyChanged("ColumnsCount");
            }
        }

        public bool IsInFullscreen
        {
            get { return mIsInFullscreen; }
            set
            {
                if (mIsInFullscreen == value) return;
                mIsInFullscreen = value;
                OnPropertyChanged("IsInFullscreen");
                // Entering or leaving fullscreen also renumbers every image through
                // RefreshImageIndices.
                OnIsInFullScreenChanged();
            }
        }

        void OnIsInFullScreenChanged()
        {
            RefreshImageIndices();
        }

        [ImportingConstructor]
        public MultiImageViewerViewModel(IItemsManager itemsManager,
            IDispatcherService dispatcherService,
            IPreviewsGenerator previewsProvider)
        {
            this.mItemsManager = itemsManager;
            this.mDispatcherService = dispatcherService;

            PreviewsGenerator = previewsProvider;

            mImages = new ObservableCollectionEx<ImageViewModelBase>();
            mImagesCollectionView = new ListCollectionView(mImages);
            mImages.CollectionChanged += OnImagesCollectionChangedEventHandler;

            this.ContextSpecificCommands = ItemsContextSpecificCommands.Create(new EnterExitFullScreenModeContextMenuCommand(this));

            mCancellationTokenSource = new System.Threading.CancellationTokenSource();
            mCancellation = mCancellationTokenSource.Token;
        }

        /// <summary>
        /// Because the method is async void, exceptions are caught here: cancellation is ignored
        /// and any other error is logged. For archive entries initialItems stays null, so only the
        /// item and file-path sources reach InitializeWithItems.
        /// </summary>
        public async void Initialize([NotNull] MultipleFilesContentSource source, int minImagesCount)
        {
            try
            {
                mMinImagesCount = minImagesCount;
                //-1. get initial state
                IEnumerable<IBaseItem> initialItems = null;
                switch (source.Type)
                {
                    case FileContentSourceType.ArchiveEntry:
                        {
                            InitializeWithArchiveEntries(source.ArchiveEntries);
                            break;
                        }
                    case FileContentSourceType.FilePath:
                        {
                            //strategy: assume they will reply relatively fast
                            initialItems = await mItemsManager.GetByFilePathsAsync(source.FilePaths, mCancellation);
                            break;
                        }
                    case FileContentSourceType.Item:
                        {
                            initialItems = source.Items;
                            break;
                        }
                }

                // The awaited lookup can finish after the window was disposed, so a disposed view
                // model is not populated or registered on the message bus.
                if (!mIsDisposed && initialItems != null)
                {
                    InitializeWithItems(initialItems);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception x)
            {
                Log.Error(x, "Error while initializing");
            }
        }

        /// <summary>
        /// Escape leaves fullscreen first and closes the window only when not in fullscreen. F
        /// toggles fullscreen. The result is true only for these two keys, marking the key as
        /// handled.
        /// </summary>
        public bool KeyDown(KeyInputEvent keyInputEvent)
        {
            if (keyInputEvent.Key == System.Windows.Input.Key.Escape)
            {
                if (IsInFullscreen) IsInFullscreen = false;
                else CloseWindow();
                return true;
            }

            if (keyInputEvent.Key == System.Windows.Input.Key.F)
            {
                ToggleFullscreen();
                return true;
            }

            return false;
        }

        public void ToggleFullscreen()
        {
            IsInFullscreen = !IsInFullscreen;
        }

        internal void CloseMe(ImageViewModelBase imageViewModel)
        {
            RemoveViewModel(imageViewModel);
        }


        /// <summary>
        /// Items are added first (each add renumbers), then the bus handlers are registered.
        /// Loading, closeability and the grid follow once the full set is present. Only this item
        /// path registers handlers; archive entries do not.
        /// </summary>
        void InitializeWithItems([NotNull]IEnumerable<IBaseItem> items)
        {
            foreach (var item in items)
            {
                mImages.Add(new ImageViewModel(this, item));
            }

            MessageBus.RegisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedEventHandler);
            MessageBus.RegisterEventHandler<ItemDeletedFromFS>(OnItemDeletedFromFSDomainEventHandler);

            LoadImages();
            RefreshCanCloseImages();
            RecalculateRowsAndColumnsCount();
        }

        void InitializeWithArchiveEntries(IEnumerable<ArchiveEntryPath> archiveEntries)
        {
            foreach (var archiveEntry in archiveEntries)
            {
                mImages.Add(new ZipArchiveEntryImageViewModel(this, archiveEntry));
            }

            LoadImages();
            RefreshCanCloseImages();
            RecalculateRowsAndColumnsCount();
        }

        /// <summary>
        /// The image is removed before it is disposed, so the collection never holds a disposed
        /// image. The grid and closeability are then recomputed for the smaller count.
        /// </summary>
        void RemoveViewModel(ImageViewModelBase imageViewModel)
        {
            mImages.Remove(imageViewModel);
            imageViewModel.Dispose();
            RecalculateRowsAndColumnsCount();
            RefreshCanCloseImages();
        }

        void RefreshImageIndices()
        {
            // Indices follow collection order, 0 to Count-1. For example, removing the second of
            // three images gives the remaining two indices 0 and 1.
            int index = 0;
            foreach (var image in mImages)
            {
                image.ChangeIndex(index++);
            }
        }

        void LoadImages()
        {
            foreach (var image in mImages)
            {
                image.LoadImage();
            }
        }

        void RefreshCanCloseImages()
        {
            // With mMinImagesCount = 1 and two images, 2 > 1 so both are closable. After one is
            // closed, 1 > 1 is false, so the last image cannot be closed.
            var canClose = mImages.Count > mMinImagesCount;
            foreach (var image in mImages)
            {
                image.CanCloseImage = canClose;
            }
        }

        void RecalculateRowsAndColumnsCount()
        {
            // Fewer than four images go in one row, one column each; three images give 1×3 and
            // zero gives 1×0. Four or more always get a fixed 2×2 grid, even with five images.
            if (mImages.Count < 4)
            {
                RowsCount = 1;
                ColumnsCount = mImages.Count;
                return;
            }

            RowsCount = 2;
            ColumnsCount = 2;
        }

        void OnItemFullPathChangedEventHandler(ItemFullPathChanged evnt)
        {
            // The work is deferred to application idle through the dispatcher service before the
            // collection is touched.
            mDispatcherService.OnApplicationIdle(() =>
            {
                // Matches by reference identity of the item object, not by path; only the first
                // match is refreshed.
                var imageViewModel = mImages.OfType<ImageViewModel>().FirstOrDefault(i => object.ReferenceEquals(i.Item, evnt.Item));
                if (imageViewModel != null)
                {
                    imageViewModel.RefresItemInfo();
                }
            });
        }

        void OnItemDeletedFromFSDomainEventHandler(ItemDeletedFromFS evnt)
        {
            mDispatcherService.OnApplicationIdle(() =>
            {
                // Matches by file-path equality; only the first matching image is removed per
                // event.
                var imageViewModel = mImages.OfType<ImageViewModel>().FirstOrDefault(i => i.Item.FilePath == evnt.ItemFilePath);
                if (imageViewModel != null)
                {
                    RemoveViewModel(imageViewModel);
                    // Once the last image is gone, the window asks to close instead of staying
                    // empty.
                    if (mImages.Count == 0)
                    {
                        RaiseCloseRequest();
                    }
                }
            });
        }

        void OnImagesCollectionChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RefreshImageIndices();
        }

        protected override void OnDispose()
        {
            // Handlers are unregistered before cancelling, so later path or delete events no
            // longer reach this instance. The token source is disposed right after Cancel, and
            // then each remaining image is disposed.
            base.OnDispose();

            MessageBus.UnregisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedEventHandler);
            MessageBus.UnregisterEventHandler<ItemDeletedFromFS>(OnItemDeletedFromFSDomainEventHandler);

            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();

            foreach (var image in mImages)
            {
                image.Dispose();
            }
        }
    }
}
