/*
 * Backs a lightbox window that shows the image previews of a file path, an item or a web product
 * as a collection of thumbnail view models with a current position. One of the three Initialize
 * overloads must run first, because they build mItems and mItemsCollectionView and set
 * mIsInitialized, which gates Title, the visibility flags and the preview-stepping commands.
 * ChangeItem swaps the shown entity: InitializeItems disposes the old thumbnails, builds new ones
 * and moves the ImagePreviewsChanged subscription to the new entity. Later additions and removals
 * arrive through that event and patch mItems in place on the dispatcher. When a sequence is
 * supplied, the item commands step through it and feed the new current object back into
 * ChangeItem, and closing the window unsubscribes and disposes the thumbnails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;
using sybelio.Diagnostics;
using GongSolutions.Wpf.DragDrop;

namespace Connecter.ViewModels
{
    /// <summary>
    /// NonShared makes each composition request return a new instance, so every lightbox window
    /// keeps its own entity, thumbnails and subscription.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("LightboxViewModel")]
    internal class LightboxViewModel : BaseViewModel, ILightboxViewModel, IDropTarget
    {
        #region Services
        private readonly IPreviewsProvider mPreviewsProvider;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IWebProductPreviewsManager mWebProductPreviewsManager;
        private readonly IWindowLifetimeService mWindowLifetimeService;
        private readonly IMessageDialog mMessageDialog;
        private readonly IItemTypeSystem mTypeSystem;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        private readonly ISettingsManager mSettingsManager;
        private readonly IImagePreviewsApplicationService mImagePreviewsApplicationService;
        #endregion

        #region Fields
        private IBaseItem mItem;
        /// <summary>
        /// The object currently shown; mItem and mWebProduct are casts of it and each is null when
        /// mEntity is not of that type.
        /// </summary>
        private IContainsPreviews mEntity;
        private IWebProduct mWebProduct;
        private ILightboxSequence mSequence;
        /// <summary>
        /// Set only by Initialize(FilePath); it stays FilePath.Empty when the lightbox shows an
        /// item or a web product.
        /// </summary>
        private FilePath mFilePath;
        private bool mIsInitialized;

        private LightboxContextMenuViewModel mContextMenuViewModel;
        #endregion

        #region Properties
        internal IDispatcherService Dispatcher { get; private set; }
        public IBaseItem Item {
            get { return mItem; }
        }
        public IItemTypeSystem TypeSystem {
            get { return this.mTypeSystem; }
        }
        /// <summary>
        /// Created on first read and handed this instance, so the context menu can call back into
        /// this view model.
        /// </summary>
        public LightboxContextMenuViewModel ContextMenuViewModel
        {
            get {
                if (mContextMenuViewModel == null)
                {
                    mContextMenuViewModel = new LightboxContextMenuViewModel(this);
                }
                return mContextMenuViewModel;
            }
        }
        #endregion

        #region Collection of items (thumbnails)

        /// <summary>
        /// Both are replaced with new instances on every initialization rather than cleared, which
        /// is why Items is re-announced through PropertyChanged afterwards; the view's current item
        /// is the preview shown full size.
        /// </summary>
        private ObservableCollection<BaseViewModel> mItems;
        private ListCollectionView mItemsCollectionView;
        public ICollectionView Items { get { return mItemsCollectionView; } }

        public string Title
        {
            // Checked in order item, web product, file path: an initialized lightbox with no item
            // and no web product falls back to the file name from Initialize(FilePath).
            get
            {
                if (!mIsInitialized)
                {
                    return string.Empty;
                } else if (mItem != null)
                {
                    return mItem.FileName.Value;
                }
                else if (mWebProduct != null)
                {
                    return mWebProduct.Name;
                }
                else
                {
                    return mFilePath.FileName.Value;
                }
            }
        }

        public bool IsPreviewAddingSupported {
            // True only for an item whose type in the type system reports preview support; web
            // products and bare files always give false.
            get { return mItem != null && TypeSystem.GetItemType(mItem).SupportsPreviews(mItem); }
        }
        
        #endregion


        #region ShowLightboxTooltip

        private bool mShowLightboxTooltip;
        public bool ShowLightboxTooltip {
            get { return mShowLightboxTooltip; }
            set
            {
                if (mShowLightboxTooltip == value) return;
                mShowLightboxTooltip = value;
                OnPropertyChanged("ShowLightboxTooltip");
            }
        }
        #endregion

        #region AddPreviewsCommand
        private DelegateCommand mAddPreviewsCommand;
        public ICommand AddPreviewsCommand { get { return mAddPreviewsCommand; } }

        /// <summary>
        /// Opens a multi-select file dialog starting in the item's directory and limited to the
        /// previews manager's supported formats; only an accepted choice is tracked and passed on.
        /// </summary>
        private void AddPreviewsAction()
        {
            if (!IsPreviewAddingSupported) return;

            var options = new FileBrowserDialogOptions("select images to add") {
                CanSelectMultipleFiles = true,
                InitialDirectory = mItem.DirectoryPath,
                Filter = new DialogFilesFilter("Image files", mItemPreviewsManager.SupportedImageFormats)
            };

            var result = mFileBrowserDialog.ShowDialog(options);
            if (result.UserChoice == DialogUserChoice.Accepted)
            {
                Analytics.TrackFeature(Analytics.Features.Files_AddImagePreviewsFromLightbox);
                // Nothing is added to mItems here; new thumbnails enter the list only through
                // OnEntityPreviewsChangedEventHandler when the entity reports an Add.
                AddImagePreviews(result.FilePaths);
            }
        }

        private bool CanAddPreviews()
        {
            return IsPreviewAddingSupported;
        }
        #endregion

        #region Commands

        #region NextItemCommand
        public ICommand NextItemCommand { get { return mNextItemCommand; } }
        private DelegateCommand mNextItemCommand;
        /// <summary>
        /// Does nothing without a sequence; the move is asynchronous and the continuation runs on
        /// the captured context, and ChangeItem runs only when the sequence reports that it moved.
        /// </summary>
        private void NextItemAction()
        {
            if (mSequence != null)
            {
                mSequence.MoveToNextObjectAsync().CaptureContext().WhenDone(hasMoved => {
                    if (hasMoved) ChangeItem(mSequence.CurrentObject);
                });
            }
        }

        /// <summary>
        /// Always enabled, even without a sequence, since the action itself ignores that case.
        /// </summary>
        private bool CanNextItem()
        {
            return true;
        }
        #endregion

        #region PreviousItemCommand
        public ICommand PreviousItemCommand { get { return mPreviousItemCommand; } }
        private DelegateCommand mPreviousItemCommand;
        private void PreviousItemAction()
        {
            if (mSequence != null)
            {
                mSequence.MoveToPreviousObjectAsync().CaptureContext().WhenDone(hasMoved => {
                    if (hasMoved) ChangeItem(mSequence.CurrentObject);
                });
            }
        }
        #endregion

        #region NextSameTypeItemCommand
        public ICommand NextSameTypeItemCommand { get { return mNextSameTypeItemCommand; } }
        private DelegateCommand mNextSameTypeItemCommand;
        private void NextSameTypeItemAction()
        {
            if (mSequence != null)
            {
                mSequence.MoveToNextObjectOfTheSameTypeAsync().CaptureContext().WhenDone(hasMoved => {
                    if (hasMoved) ChangeItem(mSequence.CurrentObject);
                });
            }
        }

        private bool CanNextSameTypeItem() {
            return true;
        }
        #endregion

        #region PreviousSameTypeItemCommand
        public ICommand PreviousSameTypeItemCommand { get { return mPreviousSameTypeItemCommand; } }
        private DelegateCommand mPreviousSameTypeItemCommand;
        private void PreviousSameTypeItemAction()
        {
            if (mSequence != null)
            {
                mSequence.MoveToPreviousObjectOfTheSameTypeAsync().CaptureContext().WhenDone(hasMoved => {
                    if (hasMoved) ChangeItem(mSequence.CurrentObject);
                });
            }
        }

        private bool CanPreviousSameTypeItem()
        {
            return true;
        }
        #endregion

        #region NextPreviewCommand
        public ICommand NextPreviewCommand { get { return mNextPreviewCommand; } }
        private DelegateCommand mNextPreviewCommand;
        /// <summary>
        /// Wraps around: with three thumbnails at position 2, 2 is not below Count - 1 = 2, so the
        /// selection goes back to position 0.
        /// </summary>
        private void NextPreviewAction()
        {
            if (mItemsCollectionView.CurrentPosition < mItemsCollectionView.Count - 1)
            {
                mItemsCollectionView.MoveCurrentToNext();
            }
            else
            {
                mItemsCollectionView.MoveCurrentToFirst();
            }
        }

        /// <summary>
        /// Before any Initialize call mItemsCollectionView is null, so the command stays disabled
        /// until then.
        /// </summary>
        private bool CanNextPreview()
        {
            return mIsInitialized;
        }
        #endregion

        #region PreviousPreviewCommand
        public ICommand PreviousPreviewCommand { get { return mPreviousPreviewCommand; } }
        private DelegateCommand mPreviousPreviewCommand;
        private void PreviousPreviewAction()
        {
            // Wraps the other way: at position 0 the selection jumps to the last thumbnail.
            if (mItemsCollectionView.CurrentPosition > 0)
            {
                mItemsCollectionView.MoveCurrentToPrevious();
            }
            else
            {
                mItemsCollectionView.MoveCurrentToLast();
            }
        }

        private bool CanPreviousPreview()
        {
            return mIsInitialized;
        }
        #endregion

        #region DeletePreviewCommand
        public ICommand DeletePreviewCommand { get { return mDeletePreviewCommand; } }
        private DelegateCommand mDeletePreviewCommand;
        /// <summary>
        /// Acts only when the current thumbnail is a LightboxThumbnailForItemViewModel that allows
        /// removal; file and web product thumbnails are ignored, and no confirmation dialog is
        /// shown.
        /// </summary>
        private void DeletePreviewAction()
        {
            LightboxThumbnailForItemViewModel vm = mItemsCollectionView.CurrentItem as LightboxThumbnailForItemViewModel;
            if (vm != null && vm.IsRemovingPreviewSupported)
            {
                RemovePreview(vm, RemovePreviewsFromItemOptions.DefaultNoDialog);
            }
        }

        private bool CanDeletePreview() {
            return true;
        }
        #endregion

        #region CloseLightboxTooltipCommand
        public ICommand CloseLightboxTooltipCommand { get { return mCloseLightboxTooltipCommand; } }
        private DelegateCommand mCloseLightboxTooltipCommand;
        /// <summary>
        /// The dismissal is written to settings, which the constructor reads, so later lightbox
        /// windows start with the tooltip hidden.
        /// </summary>
        private void CloseLightboxTooltipAction()
        {
            ShowLightboxTooltip = false;
            mSettingsManager.ShowLightboxTooltip = ShowLightboxTooltip;
        }

        private bool CanCloseLightboxTooltip()
        {
            return true;
        }
        #endregion

        #endregion

        #region ShouldShowThumbsArea
        /// <summary>
        /// Web products always show the strip; an item shows it only with more than one preview or
        /// with none, so an item with exactly one preview hides it, and a bare file path always
        /// hides it.
        /// </summary>
        public bool ShouldShowThumbsArea
        {
            get {
                if (!mIsInitialized) return false;
                if (mWebProduct != null) return true;

                return mItem != null && (mItem.ImagePreviewsCount > 1 || mEntity.GetImagePreviews().Count() == 0);
            }
        }

        public bool ShouldShowChangeCurrentPreviewButtons
        {
            // mItems is non-null once initialized, so the flag is safe to evaluate before
            // Initialize only because of the mIsInitialized check coming first.
            get { return mIsInitialized && mItems.Count > 1; }
        }

        #endregion

        #region Constructor
        [ImportingConstructor]
        public LightboxViewModel(IPreviewsProvider previewsProvider,
                                IDispatcherService dispatcherService,
                                IItemPreviewsManager itemsPreviewsMngr,
                                IWebProductPreviewsManager webproductsPreviewsMngr,
                                IWindowLifetimeService lifetimeService,
                                IMessageDialog messageDialog,
                                IItemTypeSystem typeSystem,
                                IFileBrowserDialog fileBrowserDialog,
                                ISettingsManager settingsManager,
                                IImagePreviewsApplicationService imagePreviewsApplicationService)
        {
            mPreviewsProvider = previewsProvider;
            this.Dispatcher = dispatcherService;
            mItemPreviewsManager = itemsPreviewsMngr;
            mWebProductPreviewsManager = webproductsPreviewsMngr;
            mWindowLifetimeService = lifetimeService;
            mMessageDialog = messageDialog;
            mTypeSystem = typeSystem;
            mFileBrowserDialog = fileBrowserDialog;
            mSettingsManager = settingsManager;
            mImagePreviewsApplicationService = imagePreviewsApplicationService;

            // Assigning the callback replaces any previous one on that lifetime service, and it is
            // how the window close reaches OnLightboxWindowClosed.
            mWindowLifetimeService.OnWindowClosedAction = OnLightboxWindowClosed;
            
            mAddPreviewsCommand = new DelegateCommand(AddPreviewsAction, CanAddPreviews);
            mNextPreviewCommand = new DelegateCommand(NextPreviewAction, CanNextPreview);
            mPreviousPreviewCommand = new DelegateCommand(PreviousPreviewAction, CanPreviousPreview);
            // These two are built without a can-execute check, so they stay enabled at all times.
            mNextItemCommand = new DelegateCommand(NextItemAction);
            mPreviousItemCommand = new DelegateCommand(PreviousItemAction);
            mNextSameTypeItemCommand = new DelegateCommand(NextSameTypeItemAction, CanNextSameTypeItem);
            mPreviousSameTypeItemCommand = new DelegateCommand(PreviousSameTypeItemAction, CanPreviousSameTypeItem);
            mDeletePreviewCommand = new DelegateCommand(DeletePreviewAction, CanDeletePreview);
            mCloseLightboxTooltipCommand = new DelegateCommand(CloseLightboxTooltipAction, CanCloseLightboxTooltip);

            // Takes the initial tooltip visibility from the persisted setting dismissed by
            // CloseLightboxTooltipAction.
            ShowLightboxTooltip = mSettingsManager.ShowLightboxTooltip;
            mFilePath = FilePath.Empty;
        }
        #endregion

        #region Initializing
        /// <summary>
        /// Shows one loose image file: a single thumbnail, no entity, no sequence and no
        /// ImagePreviewsChanged subscription, so the list never changes afterwards.
        /// </summary>
        public void Initialize(FilePath filePath)
        {
            mIsInitialized = true;
            mFilePath = filePath;

            LightboxImageFileViewModel LightboxTmb = new LightboxImageFileViewModel(filePath, mPreviewsProvider);
            mItems = new ObservableCollection<BaseViewModel>(new LightboxImageFileViewModel[1] { LightboxTmb });
            mItemsCollectionView = new ListCollectionView(mItems);
            
            OnPropertyChanged("Items");
            OnPropertyChanged("Title");
            OnPropertyChanged("IsPreviewAddingSupported");
            OnPropertyChanged("ShouldShowThumbsArea");
            OnPropertyChanged("ShouldShowChangeCurrentPreviewButtons");

            // The only thumbnail becomes current after the bindings were notified, then its small
            // and full-size images start loading.
            mItemsCollectionView.MoveCurrentTo(LightboxTmb);
            LightboxTmb.LoadPreviewThumbnail();
            LightboxTmb.LoadPreviewFullSize();
        }

        /// <summary>
        /// Without a sequence the item-stepping commands do nothing for this lightbox.
        /// </summary>
        public void Initialize(IContainsPreviews obj)
        {
            mIsInitialized = true;
            ChangeItem(obj);
        }

        /// <summary>
        /// The sequence's current object is shown first and the sequence is kept for the Next and
        /// Previous item commands.
        /// </summary>
        public void Initialize(ILightboxSequence sequence)
        {
            mIsInitialized = true;
            mSequence = sequence;
            ChangeItem(sequence.CurrentObject);
        }
        #endregion

        /// <summary>
        /// Out-of-range indexes give false without touching the view; with three thumbnails, 3 or
        /// -1 returns false. Positions follow the sorted view, not mItems.
        /// </summary>
        public bool MoveCurrentPreviewTo(int idx)
        {
            if (idx < 0 || idx >= mItemsCollectionView.Count)
            {
                return false;
            }
            return mItemsCollectionView.MoveCurrentToPosition(idx);
        }

        internal void RefreshCollectionView()
        {
            // Re-applies the view's CustomSort, so thumbnails are ordered again by their
            // MainImagePreview.Index.
            mItemsCollectionView.Refresh();
        }

        #region Items
        private void ChangeItem(IContainsPreviews item)
        {
            // The old entity is unsubscribed before being replaced, so its later changes no longer
            // patch the new list; InitializeItems subscribes to the new one.
            if (mEntity != null)
            {
                mEntity.ImagePreviewsChanged -= OnEntityPreviewsChangedEventHandler;
            }
            mEntity = item;
            mItem = mEntity as IBaseItem;
            mWebProduct = mEntity as IWebProduct;

            InitializeItems();
        }

        private void InitializeItems()
        {
            // Old thumbnails are cleared and disposed before the replacement list is built.
            DisposeItems();

            List<LightboxThumbnailBaseViewModel> itemsList = new List<LightboxThumbnailBaseViewModel>();

            // Items get their previews sorted by Index and built through the GIF-aware factory;
            // any other entity is treated as a web product and every preview becomes a web product
            // thumbnail.
            if (mItem != null)
            {
                IOrderedEnumerable<IImagePreview> previews = mEntity.GetImagePreviews().OrderBy(p => p.Index);
                IEnumerable<LightboxThumbnailBaseViewModel> viewmodels = previews.Select(CreateThumbnailForItemViewModel);
                itemsList.AddRange(viewmodels);
            }
            else
            {
                IEnumerable<LightboxThumbnailForWebProductViewModel> viewmodels = mEntity.GetImagePreviews()
                    .Select(img => new LightboxThumbnailForWebProductViewModel(img, this, mWebProductPreviewsManager));
                itemsList.AddRange(viewmodels);
            }

            mItems = new ObservableCollection<BaseViewModel>(itemsList);
            mItemsCollectionView = new ListCollectionView(mItems);
            // ThumbnailsComparer keeps the view in Index order, including thumbnails appended
            // later by the change handler.
            mItemsCollectionView.CustomSort = new ThumbnailsComparer();

            // All small thumbnails are started in one pass before any full-size image, so the
            // strip fills before the large loads begin.
            foreach (LightboxThumbnailBaseViewModel vm in mItems)
            {
                vm.LoadPreviewThumbnail();
            }
            foreach (LightboxThumbnailBaseViewModel vm in mItems)
            {
                vm.LoadPreviewFullSize();
            }
            
            OnPropertyChanged("Items");
            OnPropertyChanged("Title");
            OnPropertyChanged("IsPreviewAddingSupported");
            OnPropertyChanged("ShouldShowThumbsArea");
            OnPropertyChanged("ShouldShowChangeCurrentPreviewButtons");

            // Command states depend on mIsInitialized and on the new item, so bound controls are
            // told to re-query them.
            mAddPreviewsCommand.RaiseCanExecuteChanged();
            mPreviousPreviewCommand.RaiseCanExecuteChanged();
            mNextPreviewCommand.RaiseCanExecuteChanged();
            mNextItemCommand.RaiseCanExecuteChanged();
            mPreviousItemCommand.RaiseCanExecuteChanged();
            mNextSameTypeItemCommand.RaiseCanExecuteChanged();
            mPreviousSameTypeItemCommand.RaiseCanExecuteChanged();
            mDeletePreviewCommand.RaiseCanExecuteChanged();

            // Subscribing only after the rebuild means change events apply to the list that was
            // just built.
            mEntity.ImagePreviewsChanged += OnEntityPreviewsChangedEventHandler;
        }

        /// <summary>
        /// Custom and native previews whose file extension is GIF get the GIF thumbnail view model;
        /// every other preview, including non-GIF ones, gets the plain item thumbnail.
        /// </summary>
        private LightboxThumbnailBaseViewModel CreateThumbnailForItemViewModel(IImagePreview preview)
        {
            if (preview is ICustomImagePreview)
            {
                ICustomImagePreview tmp = (ICustomImagePreview)preview;
                if(tmp.FilePath.FileExtension.IsGIF())
                {
                    return new LightboxGifThumbnailForItemViewModel(tmp.FilePath, tmp, mItem, this, mItemPreviewsManager);
                }
            }
            else if (preview is INativeImagePreview)
            {
                INativeImagePreview tmp = (INativeImagePreview)preview;
                if (tmp.FilePath.FileExtension.IsGIF())
                {
                    return new LightboxGifThumbnailForItemViewModel(tmp.FilePath, preview, mItem, this, mItemPreviewsManager);
                }
            }
            return new LightboxThumbnailForItemViewModel(preview, mItem, this, mItemPreviewsManager);
        }
        #endregion
        
        private void AddImagePreviews(IEnumerable<FilePath> imageFilePaths)
        {
            // Hands the item and the chosen files to the application service; the returned task is
            // not observed here.
            mImagePreviewsApplicationService.AddImagePreviewsAsync(new AddImagePreviewsToItemsParams(mItem, imageFilePaths));
        }

        #region RemovePreview

        /// <summary>
        /// Whether this is the last thumbnail is read before removal starts; in that case the
        /// window closes at once and neither the error dialog nor OnPreviewRemoved runs.
        /// </summary>
        internal void RemovePreview(LightboxThumbnailForItemViewModelBase requestingVM, RemovePreviewsFromItemOptions options)
        {
            bool lastPreview = mItems.Count == 1;

            var param = new RemovePreviewsFromItemParams(mItem, requestingVM.MainImagePreview, options);
            var removeTask = mImagePreviewsApplicationService.RemoveImagePreviewsFromItemAsync(param);

            if (lastPreview)
            {
                mWindowLifetimeService.CloseWindow();
                return;
            }

            // Otherwise the continuation runs on the captured context: a failure shows an error
            // dialog and completion moves the selection away from the removed thumbnail.
            removeTask
                .CaptureContext()
                .OnError(ex => {
                    mMessageDialog.ShowError("Could not delete preview :/");
                })
                .WhenDone(() => OnPreviewRemoved(requestingVM));
        }

        /// <summary>
        /// Returns early before any initialization; the list is copied so it can be cleared first,
        /// letting bound views drop the thumbnails, and each one is then disposed.
        /// </summary>
        private void DisposeItems()
        {
            if (mItems == null) return;

            List<BaseViewModel> oldItems = new List<BaseViewModel>(mItems);
            mItems.Clear();
            foreach (BaseViewModel vm in oldItems)
            {
                vm.Dispose();
            }
        }

        /// <summary>
        /// Moves the selection only if the removed thumbnail is current: with three thumbnails and
        /// position 2 removed it steps back to 1, otherwise it steps forward.
        /// </summary>
        private void OnPreviewRemoved(LightboxThumbnailForItemViewModelBase requestingVM)
        {
            if (requestingVM == mItemsCollectionView.CurrentItem)
            {
                if (mItemsCollectionView.CurrentPosition == mItemsCollectionView.Count - 1)
                {
                    mItemsCollectionView.MoveCurrentToPrevious();
                }
                else
                {
                    mItemsCollectionView.MoveCurrentToNext();
                }
            }
            OnPropertyChanged("ShouldShowChangeCurrentPreviewButtons");
        }
        #endregion

        /// <summary>
        /// Window close unsubscribes from the entity and disposes all thumbnails.
        /// </summary>
        private void OnLightboxWindowClosed()
        {
            if (mEntity != null)
            {
                mEntity.ImagePreviewsChanged -= OnEntityPreviewsChangedEventHandler;
            }
            DisposeItems();
        }

        #region EntityPreviewsChanged

        private void OnEntityPreviewsChangedEventHandler(object sender, ImagePreviewsChangedEventArgs e)
        {
            // The list is changed only inside BeginInvoke, so updates run on the dispatcher thread
            // that the bound view uses.
            Dispatcher.BeginInvoke(() => {
                if (e.Action == ImagePreviewsChangeAction.Add)
                {
                    // Each added preview becomes a plain item thumbnail, starts loading and is
                    // appended; the CustomSort places it by Index in the view.
                    IEnumerable<LightboxThumbnailForItemViewModel> viewmodels = e.Previews.Select(img => new LightboxThumbnailForItemViewModel(img, mItem, this, mItemPreviewsManager));
                    foreach (LightboxThumbnailForItemViewModel vm in viewmodels)
                    {
                        vm.LoadPreviewThumbnail();
                        vm.LoadPreviewFullSize();
                        mItems.Add(vm);
                    }
                }
                else if (e.Action == ImagePreviewsChangeAction.Remove)
                {
                    foreach (IImagePreview prv in e.Previews)
                    {
                        // Removed previews are matched by Equals on MainImagePreview; a preview
                        // with no matching thumbnail is skipped, and a matched one is removed
                        // before it is disposed.
                        PreviewContainingViewModelBase vm = mItems.OfType<PreviewContainingViewModelBase>().FirstOrDefault(vm2 => vm2.MainImagePreview.Equals(prv));
                        if (vm != null)
                        {
                            mItems.Remove(vm);
                            vm.Dispose();
                        }
                    }
                }
                // Preview counts changed, so both visibility flags are re-announced.
                OnPropertyChanged("ShouldShowChangeCurrentPreviewButtons");
                OnPropertyChanged("ShouldShowThumbsArea");
            });
        }

        #endregion
       

        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            // Only item thumbnails take part; any other dragged data returns without setting drop
            // effects.
            var previewVM = dropInfo.Data as LightboxThumbnailForItemViewModel;
            if (previewVM == null) return;

            // The previews manager decides per preview whether it may move; if so GongSolutions'
            // default handler computes the effects, otherwise the drop is refused.
            var policy = mItemPreviewsManager.GetPolicy(previewVM.MainImagePreview);
            if (policy.CanBeReordered)
            {
                DragDrop.DefaultDropHandler.DragOver(dropInfo);
            }
            else
            {
                dropInfo.Effects = System.Windows.DragDropEffects.None;
            }
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            var previewVM = dropInfo.Data as LightboxThumbnailForItemViewModel;
            // A drop at the preview's own Index is ignored, since moving it there would change
            // nothing.
            if (previewVM == null || previewVM.MainImagePreview.Index == dropInfo.InsertIndex)
                return;

            // Only the manager is asked to move the preview, and mItems is not reordered here;
            // failures are logged and reported in a dialog.
            mItemPreviewsManager.ChangeCustomPreviewPositionAsync(previewVM.Item, previewVM.MainImagePreview, dropInfo.InsertIndex)
                .CaptureContext()
                .OnError(ex =>
                {
                    Log.Error(ex, "Error while changing item position");
                    mMessageDialog.ShowError("Could not change preview position.\nSomething went wrong ...");
                });
        }

        /// <summary>
        /// Orders thumbnails by ascending MainImagePreview.Index: Index 2 against 5 gives -3, so
        /// the first sorts earlier. Both arguments are cast, so every element of the view must be a
        /// LightboxThumbnailBaseViewModel.
        /// </summary>
        private class ThumbnailsComparer : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                LightboxThumbnailBaseViewModel item1 = (LightboxThumbnailBaseViewModel)x;
                LightboxThumbnailBaseViewModel item2 = (LightboxThumbnailBaseViewModel)y;

                return item1.MainImagePreview.Index - item2.MainImagePreview.Index;
            }
        }
    }
}
