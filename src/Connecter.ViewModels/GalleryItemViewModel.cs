/*
 * Backs one gallery tile that shows a single item taken from an ItemSupplyResult. The constructor
 * stores the item and builds an ItemPreviewsLoader that writes thumbnails and their status back
 * into base properties. It also subscribes to change events on the item, its file description and
 * its file-format data. Each event is looked up in one of three static name-to-handler maps, and
 * the matching handler posts its work through the shared static Dispatcher at SystemIdle priority.
 * Drops go to material, version-control or image-preview handling in a fixed order, and Shift plus
 * the mouse wheel cycles through the item's image previews. OnDispose removes the same
 * subscriptions and cancels the pending file-format update.
 */
using Connecter;
using Connecter.Composition;
using Connecter.Input;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI.Items;
using Connecter.ViewModels.Gallery;
using Connecter.ViewModels.Items;
using sybelio;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Connecter.ViewModels
{
    /// <summary>
    /// NonShared creation means each import gets its own instance, so each tile owns its own loader
    /// and event subscriptions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("GalleryItemViewModel", true)]
    internal class GalleryItemViewModel : GalleryItemViewModelBase, IGalleryItemViewModel, IPreviewContainingViewModel
    {
        /// <summary>
        /// Shared by every instance, and every static change handler below calls BeginInvoke on it,
        /// so it has to be assigned before any item raises a mapped property change.
        /// </summary>
        internal static IDispatcherService Dispatcher { get; set; }

        #region - Fields -

        #region - Private -

        /// <summary>
        /// Holds only the one supply result, built once, so GetSupplyResults returns the same list
        /// every time.
        /// </summary>
        private readonly ItemSupplyResult[] mResultArray;
        /// <summary>
        /// Owns thumbnail loading for this item and reports back through the two callbacks passed
        /// in the constructor.
        /// </summary>
        private readonly ItemPreviewsLoader mPreviewsLoader;
        /// <summary>
        /// Token for the file-format-data update started in the constructor; CancelFileInfoUpdate
        /// cancels and clears it during dispose.
        /// </summary>
        private CancellationTokenSource mUpdateFileInfoTokenSource;
        /// <summary>
        /// Worked out once in EnterDropMode, so GetDropFeedback does not have to inspect the drag
        /// data again each time the modifier keys change.
        /// </summary>
        private bool mIsDropMatergetForMaterial;
        /// <summary>
        /// Not null only while gallery preview mode is on (Shift plus wheel); while set it replaces
        /// the item's main preview in MainImagePreview.
        /// </summary>
        private IImagePreview mGalleryPreviewModeCurrentPreview;
        private bool mShowSubstanceLogo;
        /// <summary>
        /// Lazily formatted text; OnImagePreviewsCountChanged sets it back to null so it is
        /// rebuilt.
        /// </summary>
        private string mImagePreviewsCount;
        private Uri mGifUri;
        private Uri mMediaUri;

        #region Static
        /// <summary>
        /// Every deferred handler uses this priority, so refreshes run only after the dispatcher's
        /// higher-priority work.
        /// </summary>
        private static readonly DispatcherPriority mPriority = DispatcherPriority.SystemIdle;

        /// <summary>
        /// Keyed by property name; names with no entry are ignored by the matching event handler.
        /// </summary>
        private static readonly ImmutableDictionary<string, Action<GalleryItemViewModel>> msItemPropertyChangeHanlerMap;
        private static readonly ImmutableDictionary<string, Action<GalleryItemViewModel>> msFileDescrPropertyChangeHanlerMap;
        private static readonly ImmutableDictionary<string, Action<GalleryItemViewModel>> msFileFormatDataPropertyChangeHanlerMap;


        #endregion

        #endregion

        #endregion

        #region - Private properties -

        private IKeyboardService KeyboardService { get { return mContainingVM.KeyboardService; } }

        #endregion

        #region - Internal properties - 

        #region - Override -

        internal override string Extension { get { return Item.Extension.Value; } }
        internal override FilePath FilePath { get { return Item.FilePath; } }
        
        #endregion

        internal override bool ContainsMixedItemTypes => false;

        #endregion

        #region - Public properties - 

        #region - Override -

        public override float SearchRelevance { get { return SupplyResult.Weight; } }

        public override int ItemsCount => 1;

        public override long ItemSize { get { return Item.FileDescription.Size; } }
        public override DateTime CreationTime { get { return Item.FileDescription.CreationTime; } }
        public override DateTime LastWriteTime { get { return Item.FileDescription.LastWriteTime; } }
        public override DateTime LastAccessedTime { get { return Item.FileDescription.LastAccessedTime; } }
        public override IImagePreview MainImagePreview
        {
            // The preview picked in preview mode wins, so bindings show the cycled preview without
            // changing the item.
            get { return mGalleryPreviewModeCurrentPreview != null ? mGalleryPreviewModeCurrentPreview : Item.MainImagePreview; }
        }
        public override bool ShowSubstanceLogo { get { return mShowSubstanceLogo; } }
        public override GalleryItemViewType ViewType => GalleryItemViewType.Item;
        /// <summary>
        /// Dragging is disabled while media is playing (MediaUri set) or while drag-select across
        /// several items is enabled.
        /// </summary>
        public override bool CanDragDrop => MediaUri == null && !UIState.Instance.IsDragSelectOverMultipleItemsEnabled;

        #endregion

        public ItemSupplyResult SupplyResult { get; private set; }
        public IBaseItem Item { get; private set; }

        public bool HasTags { get { return Item.HasTags; } }

        public override string Title { get { return Item.FileName.NameWithoutExtension; } }
        public string Description { get { return Item.Description; } }
        public bool IsMissingInFS { get { return Item.IsFileMissingInFS; } }
        public bool IsStarred { get { return Item.IsStarred; } }
        public bool HasFeedback { get { return Item.HasFeedback; } }
        public bool IsHidden { get { return Item.IsHidden; } }
        public ItemRating ItemRating { get { return Item.ItemRating; } }

        /// <summary>
        /// Counts the previews beyond the first. For example, 0 or 1 preview gives an empty string
        /// and 4 previews give "+3". The result is cached until the count changes.
        /// </summary>
        public string ImagePreviewsCount { get { return mImagePreviewsCount ?? (mImagePreviewsCount = Item.ImagePreviewsCount < 2 ? string.Empty : string.Format("+{0}", Item.ImagePreviewsCount - 1)); } }

        public Uri GifUri
        {
            get { return mGifUri; }
            set
            {
                // Skips the notification when the value is unchanged; static Equals also handles
                // either side being null.
                if (Equals(mGifUri, value))
                    return;
                mGifUri = value;
                OnPropertyChanged(nameof(GifUri));
            }
        }
        public Uri MediaUri
        {
            get { return mMediaUri; }
            set
            {
                if (Equals(mMediaUri, value))
                    return;
                mMediaUri = value;
                OnPropertyChanged(nameof(MediaUri));
            }
        }

        /// <summary>
        /// Created on first access; CanCompleteDrop decides whether the drop is enabled at all.
        /// </summary>
        public ICommand CompleteDropCommand { get { return mCompleteDropCommand ?? (mCompleteDropCommand = new DelegateCommand<DataObject>(CompleteDropAction, CanCompleteDrop)); } } DelegateCommand<DataObject> mCompleteDropCommand;
        /// <summary>
        /// Order matters: a material drag onto a material item is handled as a material drop even
        /// if it would also qualify for version control, and images are the fallback. The image
        /// path filters again, so a drop with no usable images does nothing.
        /// </summary>
        private void CompleteDropAction(DataObject data)
        {

            if (CanCompleteDropForMaterials(data))
            {
                CompleteMaterialsDrop(data);
                return;
            }

            if (CanCompleteDropForVersionControl(data))
            {
                CompleteVersionControlDrop(data);
                return;
            }

            CompleteImagesDrop(data);
        }

        private void CompleteMaterialsDrop(DataObject data)
        {
            var action = new CompleteMaterialDropAction(this, mContainingVM.MessageDialog, mContainingVM.MatFilesManager, mContainingVM.PopupNotificationsQueue, mContainingVM.MatFilesDragObjectManager, data);
            // The returned work is not awaited here; the action object handles the drop itself.
            action.ExecuteAsync();
        }

        /// <summary>
        /// Checks permissions only after a drop list is found and before asking about revision
        /// type, so the user is never asked about a drop they cannot complete.
        /// </summary>
        private async void CompleteVersionControlDrop(DataObject data)
        {
            if (mContainingVM.DragDropDataObjectManager.TryGetDropList(data, out IDropList dropList))
            {
                if (!mContainingVM.VersionControlSystem.HasPermissionsToAddVersions())
                {
                    mContainingVM.MessageDialog.ShowInsufficientPermissionsAync();
                    return;
                }

                AddNewVersionDialogOptions vm = null;
                // One file may become a version or a variant. Several files always become variants
                // of the item's last version.
                if (dropList.ContainsSingleFile)
                {
                    var revisionType = await GetRevisionTypeToAddForSingleItemAsync();
                    vm = GetAddNewDialogOptionsForSingleItem(dropList.FilePaths.First(), revisionType);
                }
                else
                {
                    // Each dropped path becomes its own variant source, paired with the item and
                    // its last version.
                    var newVariantPairs = dropList.FilePaths.Select(f => ItemNewVariantContentSourcePair.WithFileAsContentSource(Item, Item.GetLastVersion(), f)).ToArray();
                    vm = AddNewVersionDialogOptions.ForNewVariant(newVariantPairs, AddNewVersionDialogNavigationOptions.None);
                }

                mContainingVM.AddNewVersionDialogPresenterService.ShowAsync(vm);
            }
        }

        /// <summary>
        /// When the prompt setting is on, the dialog decides. Otherwise Ctrl held at the moment
        /// this runs chooses Variant, and no modifier chooses Version.
        /// </summary>
        private async Task<RevisionType> GetRevisionTypeToAddForSingleItemAsync()
        {
            if (mContainingVM.AskUserToChooseBetweenVersionOrVariantOnDrop)
                return await GetRevisionTypeToAddForSingleItemWithDialogAsync();
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                return RevisionType.Variant;
            return RevisionType.Version;
        }

        private async Task<RevisionType> GetRevisionTypeToAddForSingleItemWithDialogAsync()
        {
            // Flag reports the don't-show-again choice. Once it is set, later drops skip the
            // dialog and fall back to the Ctrl rule. Any result other than Yes, including
            // dismissal, yields Variant.
            var options = MessageDialogOptions.YesNoInformation("Do you want to add a new version or a variant to the current version?\nUse drag & drop for adding new version or press and hold Ctrl and\ndrag & drop for adding variants.", MessageDialogFlagOptions.DontShowAgain());
            options.YesButtonCaption = "Add new version";
            options.NoButtonCaption = "Add variant";
            var result = await mContainingVM.MessageDialog.ShowAsync(options);
            if (result.Flag)
                mContainingVM.AskUserToChooseBetweenVersionOrVariantOnDrop = false;
            if (result == MessageDialogResult.Yes)
                return RevisionType.Version;
            return RevisionType.Variant;
        }

        private AddNewVersionDialogOptions GetAddNewDialogOptionsForSingleItem(FilePath filePath, RevisionType revisionType)
        {
            // A variant is based on the item's last version with the file as its content; a
            // version takes the file directly.
            if (revisionType == RevisionType.Variant)
                return AddNewVersionDialogOptions.ForNewVariant(Item, Item.GetLastVersion(), AddNewVersionContentSource.FromFile(filePath), AddNewVersionDialogNavigationOptions.None);
            return AddNewVersionDialogOptions.ForNewVersion(ItemNewVersionContentSourcePair.WithFileAsContentSource(Item, filePath), AddNewVersionDialogNavigationOptions.None);
        }

        private void CompleteImagesDrop(DataObject data)
        {
            // Drops the item's own file and unsupported formats. For example, dropping the item's
            // own file together with a.png (if PNG is supported) leaves just a.png.
            var imageFilePaths = data.GetFileDropList().Cast<string>().Where(path => !Item.FilePath.Equals(path) && CanUseImageFileForCustomPreview(path)).ToList();
            if (imageFilePaths.Count > 0)
            {
                // Tracked only when at least one usable image is about to be added.
                Analytics.TrackFeature(Analytics.Features.Files_AddImagePreviewsWithDragDrop);
                AddImagePreviews(imageFilePaths);
            }
        }

        private bool CanCompleteDrop(DataObject data)
        {
            // Enabled if any one of the three drop kinds would accept the data.
            return CanCompleteDropForImages(data) || CanCompleteDropForMaterials(data) || CanCompleteDropForVersionControl(data);
        }

        private bool CanCompleteDropForMaterials(DataObject data)
        {
            // Requires a material-file item, a dragged material found in the data, and a dragged
            // material whose source file is not the item itself.
            return Item.Extension.IsMat() && mContainingVM.MatFilesDragObjectManager.TryGetDraggedMaterial(data, out MaxMaterialsDropList dropList) && dropList.FilePath != Item.FilePath;
        }

        private bool CanCompleteDropForImages(DataObject data)
        {
            // Requires both an item type that supports previews and at least one usable image in
            // the file list.
            return mContainingVM.TypeSystem.GetItemType(Item).SupportsPreviews(Item) && ContainsSupportedImagesForPreviewsInFilesDropList(data);
        }

        private bool CanCompleteDropForVersionControl(DataObject data)
        {
            // Items without versions never accept a version-control drop, whatever is dragged.
            if (!Item.HasVersions())
                return false;

            if (!mContainingVM.DragDropDataObjectManager.TryGetDropList(data, out IDropList dropList))
                return false;

            if (!dropList.ContainsSingleFile)
                return CanCompleteMultiItemsDropForVersionControl(dropList);

            return CanCompleteSingeItemDropForVersionControl(dropList);
        }

        private bool CanCompleteSingeItemDropForVersionControl(IDropList dropList)
        {
            // A single file qualifies only if it is a different file with the same extension as
            // the item.
            return dropList.FilePaths.First() != Item.FilePath && dropList.FilePaths.First().FileExtension == Item.Extension;
        }

        private bool CanCompleteMultiItemsDropForVersionControl(IDropList dropList)
        {
            // Every file must pass the single-file rule, so one file with a different extension
            // rejects the whole drop.
            return dropList.FilePaths.All(f => f != Item.FilePath && f.FileExtension == Item.Extension);
        }

        private bool ContainsSupportedImagesForPreviewsInFilesDropList(DataObject data)
        {
            // Null data or data without a file list gives false rather than reaching
            // GetFileDropList.
            if (data == null)
                return false;

            if (!data.ContainsFileDropList())
                return false;

            var droppedFilePathsCollection = data.GetFileDropList();
            return droppedFilePathsCollection.Cast<string>().Any(path => !Item.FilePath.Equals(path) && CanUseImageFileForCustomPreview(path));
        }

        bool CanUseImageFileForCustomPreview(string imageFullPath)
        {
            // Support is decided only by the file's extension, as reported by the previews
            // manager.
            return mContainingVM.ItemPreviewsManager.IsImageFormatSupported(FileExtension.FromPath(imageFullPath));
        }

        /// <summary>
        /// IsProcessing stays true while the previews are added and is reset in finally, even on
        /// failure. A thumbnail load starts afterwards only if none is already loaded or loading,
        /// so an item that had no previews shows its new one. Any exception is logged on a
        /// thread-pool task and not rethrown.
        /// </summary>
        private async void AddImagePreviews(IEnumerable<string> imageFilePaths)
        {
            try
            {
                AddImagePreviewsToItemsParams addImagePreviewsParms = new AddImagePreviewsToItemsParams(Item, imageFilePaths.ToFilePaths(), CustomPreviewInsertPosition.First);
                IsProcessing = true;

                try
                {
                    await mContainingVM.ImagePreviewsApplicationService.AddImagePreviewsAsync(addImagePreviewsParms);
                }
                finally
                {
                    IsProcessing = false;
                }

                if (PreviewThumbnailStatus != ImageStatus.Loaded && PreviewThumbnailStatus != ImageStatus.Loading)
                    LoadThumbnail();
            }
            catch (Exception ex)
            {
                Task.Run(() => { Log.Error(ex, "Error while adding images"); });
            }
        }

        /// <summary>
        /// Item is assigned first because the loader, the subscriptions and the type id all read
        /// it.
        /// </summary>
        public GalleryItemViewModel(ItemSupplyResult supplyResult, GalleryViewModel parent) : base(parent, supplyResult)
        {
            SupplyResult = supplyResult;
            Item = supplyResult.Result;
            mResultArray = new ItemSupplyResult[] { supplyResult };

            IItemPreviewsCache imageCache = mContainingVM.ItemPreviewsCache;
            IItemPreviewsManager itemPreviewsManager = mContainingVM.ItemPreviewsManager;
            // The two callbacks write straight into the base PreviewThumbnail and
            // PreviewThumbnailStatus, which is how loader results reach the view.
            mPreviewsLoader = new ItemPreviewsLoader(imageCache, itemPreviewsManager, thumb => PreviewThumbnail = thumb, status => PreviewThumbnailStatus = status, supplyResult.Result);

            Item.PropertyChanged += OnItemPropertyChangedEventHandler;
            Item.FileDescription.PropertyChanged += OnFileDescriptionPropertyChangedEventHandler;

            mItemTypeId = (ushort)mContainingVM.TypeSystem.GetItemTypeID(Item);
            // Subscribes and starts an update only when file-format data exists; OnDispose repeats
            // the same check before unsubscribing.
            if (!Item.FileFormatData.IsNullOrEmpty())
            {
                Item.FileFormatData.PropertyChanged += OnFileFormatDataPropertyChangedEventHandler;
                UpdateFileFormatData();
            }


            // Computed once from the extension here; an extension change later does not recompute
            // it.
            mShowSubstanceLogo = Item.FilePath.FileExtension.IsSBSAR() || Item.FilePath.FileExtension.IsSBS();
        }

        /// <summary>
        /// Kept apart from the constructor so the base class decides when a tile is initialized. An
        /// item with no previews is marked NotAvailable right away, then renderer, format and
        /// version status are filled in.
        /// </summary>
        public override void Initialize()
        {
            IsInitialized = true;
            if (Item.PreviewsState == ItemPreviewsState.NoPreviews)
                PreviewThumbnailStatus = ImageStatus.NotAvailable;
            SetFileRenderer();
            SetFileFormat();
            RefreshVersionControStatus();
        }

        /// <summary>
        /// Returns the array built in the constructor, so the list always has exactly one entry.
        /// </summary>
        public override IReadOnlyList<ItemSupplyResult> GetSupplyResults() { return mResultArray; }

        public override bool ContainsItem(IBaseItem item) { return Item == item; }
        public override bool ContainsItemWithPath(FilePath filePath) { return Item.FilePath == filePath; }
        public override bool ContainsSupplyResult(ItemSupplyResult itemResult) { return SupplyResult == itemResult; }

        public override void EnterDropMode(IDataObject data)
        {
            base.EnterDropMode(data);
            // Decided once per drag session; the data is cast to DataObject, the type the drop
            // checks take.
            mIsDropMatergetForMaterial = CanCompleteDropForMaterials((DataObject)data);
        }

        /// <summary>
        /// Only material drops get custom feedback: Ctrl means copy and no Ctrl means move. Other
        /// drops return null.
        /// </summary>
        public override DropFeedbackInfo GetDropFeedback(ModifierKeys modifierKeys)
        {
            if (mIsDropMatergetForMaterial)
            {
                if (modifierKeys.HasFlag(ModifierKeys.Control))
                    return new DropFeedbackInfo("PlusIconGeometry", "Copy to", Item.FileName.Value);
                return new DropFeedbackInfo("RightArrowOnlyIconGeometry", "Move to", Item.FileName.Value);
            }

            return null;
        }

        public override void LoadThumbnail()
        {
            // Uses the loader option that loads metadata only if the preview is not loaded yet.
            mPreviewsLoader.LoadThumbnail(ItemPreviewsLoaderOptions.LoadMetaOnlyIfPreviewIsNotLoaded);
        }

        public override void LoadThumbnailFromCache()
        {
            mPreviewsLoader.LoadThumbnailFromCache();
        }

        public override void CancelUnfinishedThumbnailLoading()
        {
            mPreviewsLoader.CancelUnfinishedThumbnailLoading();
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            // Pressing Ctrl or Shift stops any media playback by clearing both URIs before the
            // containing view model handles the key.
            if (e.Key.IsControlOrShift())
                ResetMediaUris();
            return mContainingVM.HandleKeyDownOnItem(this, e);
        }

        public override bool OnKeyUp(KeyEventArgs e)
        {
            if (e.Key.IsControlOrShift())
                ResetMediaUris();
            return false;
        }

        public override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Only double clicks are handled and marked as handled; single clicks pass through.
            if (e.ClickCount == 2)
            {
                mContainingVM.HandleMouseLeftButtonDoubleClickOnItem(this);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Below two previews or without Shift, preview mode is left. The return value is whether
        /// Shift is held, so Shift plus wheel is consumed even for items with a single preview.
        /// </summary>
        public override bool OnMouseWheel(MouseWheelEventArgs e)
        {
            if (Item.ImagePreviewsCount < 2 || !KeyboardService.IsShiftActive())
            {
                ExitGalleryPreviewMode();
                return KeyboardService.IsShiftActive();
            }

            // Entering preview mode starts at index 1. Later wheel steps wrap around: with 3
            // previews, forward from 2 goes to 0 and backward from 0 goes to 2.
            int nextIndex = 1;
            if (mGalleryPreviewModeCurrentPreview != null)
            {
                int currIndex = mGalleryPreviewModeCurrentPreview.Index;
                if (e.Delta > 0)
                {
                    nextIndex = currIndex + 1;
                    if (nextIndex >= Item.ImagePreviewsCount)
                        nextIndex = 0;
                }
                else
                {
                    nextIndex = currIndex - 1;
                    if (nextIndex < 0)
                        nextIndex = Item.ImagePreviewsCount - 1;
                }
            }
            else
            {
                // The release handler is attached only when preview mode starts;
                // ExitGalleryPreviewMode detaches it, so releasing the modifier ends the mode.
                KeyboardService.ModifierKeyReleased += OnKeyboardServiceModifierKeyReleasedEventHandler;
            }

            // If no preview has that index, the field becomes null and MainImagePreview falls back
            // to the item's own preview.
            mGalleryPreviewModeCurrentPreview = Item.GetImagePreviews().FirstOrDefault(p => p.Index == nextIndex);
            if (mGalleryPreviewModeCurrentPreview != null)
            {
                OnPropertyChanged(nameof(MainImagePreview));
            }

            mPreviewsLoader.LoadPreviewThumbnailCore(mGalleryPreviewModeCurrentPreview);

            return true;
        }

        public override void OnMouseMiddleButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseMiddleButtonDown(e);
            // Media starts on middle click only while the pointer is over the tile and neither
            // Shift nor Ctrl is held.
            if (IsConditionMetToPlayMedia())
            {
                SetMediaUriIfMouseIsOver();
            }
        }

        public override void HandleChangedInFS()
        {
            mPreviewsLoader.HandleChangedInFS();
            RefreshVersionControStatus();
        }

        protected override void SendTooltipClosedMessage()
        {
            mContainingVM.MessageMediator.SendMessageAsync(new ItemTooltipClosedMessage(Item));
        }

        private void ExitGalleryPreviewMode()
        {
            // Does nothing outside preview mode. Otherwise it detaches the key handler, restores
            // the main preview and reloads its thumbnail.
            if (mGalleryPreviewModeCurrentPreview != null)
            {
                KeyboardService.ModifierKeyReleased -= OnKeyboardServiceModifierKeyReleasedEventHandler;
                mGalleryPreviewModeCurrentPreview = null;
                OnPropertyChanged(nameof(MainImagePreview));

                mPreviewsLoader.LoadPreviewThumbnailCore();
            }
        }

        private void CancelFileInfoUpdate()
        {
            // Clears the field after disposing it, so repeated calls do nothing.
            if (mUpdateFileInfoTokenSource != null)
            {
                mUpdateFileInfoTokenSource.Cancel();
                mUpdateFileInfoTokenSource.Dispose();
                mUpdateFileInfoTokenSource = null;
            }
        }

        protected override void RefreshVersionControStatus()
        {
            RefreshVersionControStatus(Item);
        }
        private void ResetMediaUris()
        {
            GifUri = null;
            MediaUri = null;
        }
        private bool IsConditionMetToPlayMedia()
        {
            return IsMouseOver && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        }
        private void SetMediaUriIfMouseIsOver()
        {
            if (IsMouseOver)
            {
                // A GIF preview is tried first. Only if there is none, and the item type id is 5
                // or 6, is the item's file itself used as the media URI.
                GifUri = Item.TryGetMainPreviewGifUri();
                if (GifUri == null && (ItemTypeId == 5 || ItemTypeId == 6))
                {
                    MediaUri = new Uri(Item.FilePath.FullPath);
                }
            }
            else
            {
                // Pointer no longer over the tile, so both URIs are cleared.
                ResetMediaUris();
            }
        }

        private void UpdateFileFormatData()
        {
            // The update's task is not awaited; stopping it relies only on the stored token.
            mUpdateFileInfoTokenSource = new CancellationTokenSource();
            base.mContainingVM.ItemsManager.UpdateFileFormatDataAsync(Item, mUpdateFileInfoTokenSource.Token);
        }

        private void SetFileFormat()
        {
            FileFormat = ItemInfoFormatter.GetFileFormat(Item);
        }

        private void SetFileRenderer()
        {
            // Renderer fields change only when the data holds a renderer entry; otherwise their
            // earlier values stay.
            if (!Item.FileFormatData.IsNullOrEmpty())
            {
                RendererInfo rendererInfo = null;
                if (Item.FileFormatData.TryGetPropertyValue(ModelFileFormatDataProperties.Renderer, out rendererInfo))
                {
                    FileRenderer = rendererInfo.Initials;
                    FileRendererToolTip = rendererInfo.Name;
                }
            }
        }

        /// <summary>
        /// Runs after an extension change; the type id is recomputed after format and renderer
        /// text.
        /// </summary>
        private void ChangeItemType()
        {
            SetFileFormat();
            SetFileRenderer();
            ItemTypeId = (ushort)mContainingVM.TypeSystem.GetItemTypeID(Item);
        }

        /// <summary>
        /// Both time changes go to the same base handler.
        /// </summary>
        private void OnCreationTimeChanged() { HandleFileDescriptiChanged(); }
        private void OnLastWriteTimeChanged() { HandleFileDescriptiChanged(); }

        private void OnVersionsChanged()
        {
            RefreshVersionControStatus();
        }
        private void OnVersionStatusesChanged()
        {
            RefreshVersionControStatus();
        }

        /// <summary>
        /// Leaving the tile stops media. Any change in mouse-over, entering or leaving, also leaves
        /// preview mode.
        /// </summary>
        protected override void OnIsMouseOverChanged()
        {
            if (!IsMouseOver)
                ResetMediaUris();

            ExitGalleryPreviewMode();
        }

        /// <summary>
        /// Looks up the handler by property name; a name missing from the map is ignored.
        /// </summary>
        private void OnItemPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            Action<GalleryItemViewModel> action = null;
            if (msItemPropertyChangeHanlerMap.TryGetValue(e.PropertyName, out action))
            {
                action(this);
            }
        }
        private void OnFileDescriptionPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            Action<GalleryItemViewModel> action = null;
            if (msFileDescrPropertyChangeHanlerMap.TryGetValue(e.PropertyName, out action))
            {
                action(this);
            }
        }
        private void OnFileFormatDataPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            Action<GalleryItemViewModel> action = null;
            if (msFileFormatDataPropertyChangeHanlerMap.TryGetValue(e.PropertyName, out action))
            {
                action(this);
            }
        }

        private void OnKeyboardServiceModifierKeyReleasedEventHandler(object sender, ModifierKeys e)
        {
            ExitGalleryPreviewMode();
        }

        /// <summary>
        /// Base cleanup runs first, then the three subscriptions made in the constructor are
        /// removed, using the same non-empty check for file-format data. Last, the loader is
        /// disposed, the pending update is cancelled and the thumbnail is cleared.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            Item.PropertyChanged -= OnItemPropertyChangedEventHandler;
            if (!Item.FileFormatData.IsNullOrEmpty())
            {
                Item.FileFormatData.PropertyChanged -= OnFileFormatDataPropertyChangedEventHandler;
            }
            Item.FileDescription.PropertyChanged -= OnFileDescriptionPropertyChangedEventHandler;

            mPreviewsLoader.Dispose();
            CancelFileInfoUpdate();
            PreviewThumbnail = null;
            PreviewThumbnailStatus = ImageStatus.NotLoaded;
        }

        public override string ToString()
        {
            return "GalleryItemViewModel for " + Item.ToString();
        }

        #region Static
        /// <summary>
        /// Runs once per type. The handlers are static and take the instance as an argument, so one
        /// set of maps serves every tile.
        /// </summary>
        static GalleryItemViewModel()
        {
            var itemHandlers = ImmutableDictionary.CreateBuilder<string, Action<GalleryItemViewModel>>();
            // Item keys are literal strings and must match the property names the item raises, or
            // the change is ignored.
            itemHandlers.Add("Name", OnNameChanged);
            itemHandlers.Add("IsFileMissingInFS", OnIsMissingInFsChanged);
            itemHandlers.Add("MainImagePreview", OnMainPreviewChanged);
            itemHandlers.Add("HasTags", OnHasTagsChanged);
            itemHandlers.Add("Description", OnDescriptionChanged);
            itemHandlers.Add("Extension", OnExtensionChanged);
            itemHandlers.Add("ImagePreviewsCount", OnImagePreviewsCountChanged);
            itemHandlers.Add("IsStarred", OnIsStarredChanged);
            itemHandlers.Add("IsHidden", OnIsHiddenChanged);
            itemHandlers.Add("ItemRating", OnItemRatingChanged);
            itemHandlers.Add("Versions", OnVersionsChanged);
            itemHandlers.Add("VersionStatuses", OnVersionStatusesChanged);
            itemHandlers.Add("HasFeedback", OnHasFeedbackhanged);
            msItemPropertyChangeHanlerMap = itemHandlers.ToImmutable();

            var fileDescrHandlers = ImmutableDictionary.CreateBuilder<string, Action<GalleryItemViewModel>>();
            fileDescrHandlers.Add(FileDescriptionProperties.CreationTime, OnFileDescrCreationTimeChanged);
            fileDescrHandlers.Add(FileDescriptionProperties.LastWriteTime, OnFileDescrLastWriteTimeChanged);
            msFileDescrPropertyChangeHanlerMap = fileDescrHandlers.ToImmutable();

            var fileFormatDataHandlers = ImmutableDictionary.CreateBuilder<string, Action<GalleryItemViewModel>>();
            fileFormatDataHandlers.Add(MaxFileFormatDataProperties.MaxVersion, OnMaxFileFormatDataMaxVersionChanged);
            fileFormatDataHandlers.Add(ModelFileFormatDataProperties.Renderer, OnFileFormatDataRendererChanged);
            fileFormatDataHandlers.Add(RevitFileFormatDataProperties.RevitVersion, OnRevitFileFormatDataChanged);
            msFileFormatDataPropertyChangeHanlerMap = fileFormatDataHandlers.ToImmutable();
        }

        public static void OnNameChanged(GalleryItemViewModel vm)
        {
            // Like every handler here, it only posts through Dispatcher at mPriority, so the
            // notification is raised later in the dispatcher's context, not in the caller's.
            Dispatcher.BeginInvoke(() => { vm.OnPropertyChanged(nameof(vm.Title)); }, mPriority);
        }

        public static void OnIsMissingInFsChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.OnPropertyChanged(nameof(vm.IsMissingInFS)); }, mPriority);
        }

        public static void OnMainPreviewChanged(GalleryItemViewModel vm)
        {
            // Skipped while the loader is initializing the native preview and that preview is the
            // main one, because the loader is already handling that load.
            if (vm.mPreviewsLoader.IsInitializingNativePreview && vm.Item.MainImagePreview == vm.Item.NativePreview)
                return;

            Dispatcher.BeginInvoke(() =>
            {
                // With no main preview the thumbnail is unloaded and media stopped; otherwise the
                // thumbnail is reloaded.
                if (vm.Item.MainImagePreview == null)
                {
                    vm.mPreviewsLoader.UnloadThubmnail();
                    vm.ResetMediaUris();
                }
                else
                {
                    vm.mPreviewsLoader.LoadPreviewThumbnailCore();
                }
            }, mPriority);
        }

        public static void OnHasTagsChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.OnPropertyChanged(nameof(vm.HasTags)); }, mPriority);
        }

        public static void OnDescriptionChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.OnPropertyChanged(nameof(vm.Description)); }, mPriority);
        }

        public static void OnExtensionChanged(GalleryItemViewModel vm)
        {
            // An extension change can change the item type, so format, renderer and type id are
            // all recomputed.
            Dispatcher.BeginInvoke(() => { vm.ChangeItemType(); }, mPriority);
        }

        public static void OnImagePreviewsCountChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Clears the cached text before notifying, so the getter rebuilds it from the new
                // count.
                vm.mImagePreviewsCount = null;
                vm.OnPropertyChanged(nameof(vm.ImagePreviewsCount));
            }, mPriority);
        }

        public static void OnIsStarredChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.OnPropertyChanged(nameof(vm.IsStarred)); }, mPriority);
        }

        public static void OnIsHiddenChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.OnPropertyChanged(nameof(vm.IsHidden)); }, mPriority);
        }

        public static void OnHasFeedbackhanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.OnPropertyChanged(nameof(vm.HasFeedback)); }, mPriority);
        }

        public static void OnItemRatingChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.OnPropertyChanged(nameof(vm.ItemRating)); }, mPriority);
        }

        public static void OnVersionsChanged(GalleryItemViewModel vm)
        {
            // Calls the parameterless instance method of the same name, which refreshes
            // version-control status.
            Dispatcher.BeginInvoke(() => { vm.OnVersionsChanged(); }, mPriority);
        }

        static void OnVersionStatusesChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.OnVersionStatusesChanged(); }, mPriority);
        }

        public static void OnFileDescrCreationTimeChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.OnCreationTimeChanged(); }, mPriority);
        }

        public static void OnFileDescrLastWriteTimeChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.OnLastWriteTimeChanged(); }, mPriority);
        }

        public static void OnMaxFileFormatDataMaxVersionChanged(GalleryItemViewModel vm)
        {
            // Both this key and the key handled in OnRevitFileFormatDataChanged only refresh the
            // file format text.
            Dispatcher.BeginInvoke(() => { vm.SetFileFormat(); }, mPriority);
        }

        public static void OnFileFormatDataRendererChanged(GalleryItemViewModel vm)
        {
            // Refreshes renderer initials and tooltip from the updated data.
            Dispatcher.BeginInvoke(() => { vm.SetFileRenderer(); }, mPriority);
        }

        public static void OnRevitFileFormatDataChanged(GalleryItemViewModel vm)
        {
            Dispatcher.BeginInvoke(() => { vm.SetFileFormat(); }, mPriority);
        }
        #endregion
        #endregion
    }
}
