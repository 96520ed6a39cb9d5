/*
 * Row view model for one asset in a batch-rename grid: it holds a proposed new name, shows it with
 * the asset's current extension appended, and runs the rename on disk. The Status value drives the
 * icon, message, visibility flags and IsStatusOK, and those are recomputed whenever Status, the
 * proposal or the edit mode changes. Editing goes GoToEditMode, then ConfirmRename or cancel, and
 * only a confirm copies the edited text into NewFileName. RenameAssetAsync remembers the previous
 * file name so that UndoAsync can restore it once. The thumbnail loads lazily when the row's view
 * loads or the mouse moves over the file name.
 */
using Connecter.Components.BatchRenameAssets;
using Connecter.Components.Lightbox;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels.Previews;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Connecter.ViewModels.BatchRenameAssets
{
    internal class BatchRenameAssetsAssetToDisplayViewModel: VirtualizedDataGridRowViewModelBase, 
                                                             IBatchRenameAssetsAssetToDisplayViewModel
    {
        #region Variables

        /// <summary>
        /// Owning view model, read for the search string used by the filter and for the filtered
        /// collection view and lightbox service used when opening a preview.
        /// </summary>
        private readonly BatchRenameAssetsViewModel mParent;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IItemsManager mItemsManager;
        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Name the asset had before the last rename; a non-empty value is what enables UndoAsync.
        /// It is stored before the rename call runs, so it stays set even if that call throws.
        /// </summary>
        private FileName mFileNameBeforeRename;

        private bool mIsInEditMode;
        private string mNewFileName;
        private string mNewFileNameToDisplay;
        /// <summary>
        /// Scratch text for the editor while IsInEditMode is true; it reaches NewFileName only
        /// through ConfirmRename, so cancelling leaves the proposal untouched.
        /// </summary>
        private string mEditedNewFileName;
        private Geometry mStatusIcon;
        /// <summary>
        /// Starts as TransformationNotApplied, so a row with no proposal shows an empty new name
        /// and no extension.
        /// </summary>
        private BatchRenameAssetsResultType mStatus = BatchRenameAssetsResultType.TransformationNotApplied;
        private string mStatusMessage;
        private bool mIsNewFileNameVisible;
        private bool mIsEditNewFileNameVisible;
        private bool mIsStatusOK = true;

        private bool mIsMouseOverFileName;

        #endregion

        #region Properties

        /// <summary>
        /// The item being renamed; FileName, FilePath and DirectoryPath read through it on every
        /// access, so after a rename they show its current path with no copy cached here.
        /// </summary>
        public IBaseItem Asset { get; private set; }

        #region IsInEditMode

        /// <summary>
        /// The setter is private, so edit mode is entered only through GoToEditMode and left
        /// through confirm or cancel, each of which also swaps the read-only and edit cells.
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                return this.mIsInEditMode;
            }
            private set
            {
                if (this.mIsInEditMode == value)
                {
                    return;
                }

                this.mIsInEditMode = value;
                this.OnPropertyChanged("IsInEditMode"); // No C#6 syntax because we're targeting .NET 4.5
                this.RefreshNewFileNameVisibility();
            }
        }

        #endregion

        #region CanUndo

        /// <summary>
        /// True only between a rename attempt and the start of the next undo.
        /// </summary>
        public bool CanUndo
        {
            get
            {
                return this.mFileNameBeforeRename.IsNotNullOrEmpty();
            }
        }

        #endregion

        #region FileName

        public FileName FileName
        {
            get
            {
                return this.Asset.FilePath.FileName;
            }
        }

        #endregion

        #region FileNameToDisplay

        public string FileNameToDisplay
        {
            get
            {
                return this.FileName.Value;
            }
        }

        #endregion

        #region NewFileName

        /// <summary>
        /// Proposed name without extension; every change recomputes NewFileNameToDisplay, which is
        /// the name RenameAssetAsync actually uses.
        /// </summary>
        public string NewFileName
        {
            get { return this.mNewFileName; }
            set
            {
                if (this.mNewFileName == value)
                {
                    return;
                }

                this.mNewFileName = value;
                this.OnPropertyChanged("NewFileName"); // No C#6 syntax because we're targeting .NET 4.5
                this.RefreshNewFileNameToDisplay();
            }
        }

        #endregion

        #region NewFileNameToDisplay

        /// <summary>
        /// Derived value: RefreshNewFileNameToDisplay overwrites it whenever NewFileName, Status or
        /// selection changes, so a value set from outside lasts only until then.
        /// </summary>
        public string NewFileNameToDisplay
        {
            get { return this.mNewFileNameToDisplay; }
            set
            {
                if (this.NewFileNameToDisplay == value)
                {
                    return;
                }

                this.mNewFileNameToDisplay = value;
                this.OnPropertyChanged("NewFileNameToDisplay"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }

        #endregion

        #region EditedNewFileName

        public string EditedNewFileName
        {
            get
            {
                return this.mEditedNewFileName;
            }
            set
            {
                if (string.Equals(this.mEditedNewFileName, value))
                {
                    return;
                }

                this.mEditedNewFileName = value;
                this.OnPropertyChanged("EditedNewFileName"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }

        #endregion

        #region Thumbnail

        public PreviewThumbnailViewModel ThumbnailViewModel { get; private set; }

        public FilePath FilePath
        {
            get
            {
                return this.Asset.FilePath;
            }
        }

        public DirectoryPath DirectoryPath
        {
            get
            {
                return this.Asset.FilePath.DirectoryPath;
            }
        }

        #endregion

        #region Status

        /// <summary>
        /// Raises no notification of its own; the UI sees a status change through the icon,
        /// message, display name, visibility and IsStatusOK refreshed below, each of which reads
        /// the new mStatus.
        /// </summary>
        public BatchRenameAssetsResultType Status
        {
            get
            {
                return this.mStatus;
            }
            set
            {
                if (this.mStatus == value)
                {
                    return;
                }

                this.mStatus = value;
                this.RefreshStatusIcon();
                this.RefreshStatusMessage();
                this.RefreshNewFileNameToDisplay();
                this.RefreshNewFileNameVisibility();
                this.RefreshIsStatusOK();
            }
        }

        #endregion

        #region StatusIcon

        /// <summary>
        /// Null when the status is null or its icon resource is not found.
        /// </summary>
        public Geometry StatusIcon
        {
            get { return this.mStatusIcon; }
            set
            {
                if (this.mStatusIcon == value)
                {
                    return;
                }

                this.mStatusIcon = value;
                this.OnPropertyChanged("StatusIcon"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }

        #endregion

        #region StatusMessage

        public string StatusMessage
        {
            get { return this.mStatusMessage; }
            set
            {
                if (this.mStatusMessage == value)
                {
                    return;
                }

                this.mStatusMessage = value;
                this.OnPropertyChanged("StatusMessage"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }

        #endregion

        #region IsNewFileNameVisible

        public bool IsNewFileNameVisible
        {
            get { return this.mIsNewFileNameVisible; }
            set
            {
                if (this.mIsNewFileNameVisible == value)
                {
                    return;
                }

                this.mIsNewFileNameVisible = value;
                this.OnPropertyChanged("IsNewFileNameVisible"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }

        #endregion

        #region IsEditNewFileNameVisible

        public bool IsEditNewFileNameVisible
        {
            get { return this.mIsEditNewFileNameVisible; }
            set
            {
                if (this.mIsEditNewFileNameVisible == value)
                {
                    return;
                }

                this.mIsEditNewFileNameVisible = value;
                this.OnPropertyChanged("IsEditNewFileNameVisible"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }

        #endregion

        #region IsStatusOK

        public bool IsStatusOK
        {
            get { return this.mIsStatusOK; }
            set
            {
                if (this.mIsStatusOK == value)
                {
                    return;
                }

                this.mIsStatusOK = value;
                this.OnPropertyChanged("IsStatusOK"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }

        #endregion

        #region IsMouseOverFileName       
        /// <summary>
        /// Each change, whether entering or leaving, requests the thumbnail, so rows whose view
        /// never loaded still get one on hover.
        /// </summary>
        public bool IsMouseOverFileName
        {
            get
            {
                return this.mIsMouseOverFileName;
            }
            set
            {
                if (this.mIsMouseOverFileName == value)
                {
                    return;
                }

                this.mIsMouseOverFileName = value;
                this.OnPropertyChanged("IsMouseOverFileName"); // No C#6 syntax because we're targeting .NET 4.5
                this.OnIsMouseOverFileNameChanged();
            }
        }

        private void OnIsMouseOverFileNameChanged()
        {
            this.ThumbnailViewModel.LoadThumbnailIfNotLoaded();
        }
        #endregion

        #endregion
        #region Commands

        #region OpenDirectoryInExplorerCommand

        private readonly DelegateCommand mOpenDirectoryInExplorerCommand;

        public ICommand OpenDirectoryInExplorerCommand
        {
            get { return this.mOpenDirectoryInExplorerCommand; }
        }

        /// <summary>
        /// Does nothing when the asset has no directory path.
        /// </summary>
        private void OpenDirectoryInExplorerAction()
        {
            if (this.DirectoryPath.IsNotNullOrEmpty())
            {
                WindowsUtils.OpenDirectoryInExplorer(this.DirectoryPath);
            }            
        }
        #endregion

        #region ConfirmRenameCommand

        private DelegateCommand mConfirmRenameCommand;

        public ICommand ConfirmRenameCommand
        {
            get { return this.mConfirmRenameCommand; }
        }

        public void ConfirmRenameAction()
        {
            this.ConfirmRename();
        }
        #endregion

        #region CancelRenameCommand

        private readonly DelegateCommand mCancelRenameCommand;

        public ICommand CancelRenameCommand
        {
            get { return this.mCancelRenameCommand; }
        }

        private void CancelRenameCommandAction()
        {
            this.IsInEditMode = false;
            this.RefreshNewFileNameVisibility();
        }

        #endregion

        #endregion

        /// <summary>
        /// The thumbnail view model gets two delegates: it calls GetThumbnailAsync to fetch the
        /// image and OpenPreviewInLightbox when the preview is opened.
        /// </summary>
        public BatchRenameAssetsAssetToDisplayViewModel(BatchRenameAssetsViewModel parent,
                                                        IBaseItem asset,
                                                        IItemPreviewsManager itemPreviewsManager,
                                                        IItemsManager itemsManager,
                                                        IFileSystem fileSystem)
        {
            this.mParent = parent;
            this.Asset = asset;
            this.mItemPreviewsManager = itemPreviewsManager;
            this.mItemsManager = itemsManager;
            this.mFileSystem = fileSystem;

            // Commands
            this.mOpenDirectoryInExplorerCommand = new DelegateCommand(this.OpenDirectoryInExplorerAction);
            this.mConfirmRenameCommand = new DelegateCommand(this.ConfirmRenameAction);
            this.mCancelRenameCommand = new DelegateCommand(this.CancelRenameCommandAction);

            // Preview
            this.ThumbnailViewModel = new PreviewThumbnailViewModel(this.GetThumbnailAsync, this.OpenPreviewInLightbox);
        }
        
        protected override void OnViewLoaded()
        {            
            this.ThumbnailViewModel.LoadThumbnailIfNotLoaded();
        }

        protected override void OnIsSelectedChanged()
        {
            base.OnIsSelectedChanged();

            this.RefreshNewFileNameToDisplay();
        }

        /* CollectionView.Filter */
        public bool ShouldShowViewModel()
        {
            // Filter for the parent's collection view: a row stays visible when the search string
            // is empty or the row has no file name; otherwise it needs a case-insensitive
            // substring match, so search "img" keeps "IMG_0042".
            if (!this.mParent.SearchString.IsNotNullOrEmpty()) { return true; }
            if (!this.FileNameToDisplay.IsNotNullOrEmpty()) { return true; }

            return this.FileNameToDisplay.IndexOf(this.mParent.SearchString, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public void ShowPreviewsChanged(bool showPreviews)
        {
        }

        #region Renaming asset

        /// <summary>
        /// Seeds the editor with the current proposal, without extension, so editing starts from
        /// it.
        /// </summary>
        public void GoToEditMode()
        {
            this.EditedNewFileName = this.NewFileName;
            this.IsInEditMode = true;
        }

        /// <summary>
        /// Renames the file to NewFileNameToDisplay in the same directory; a collision or any
        /// exception ends in RenameFailed instead of propagating.
        /// </summary>
        public async Task RenameAssetAsync()
        {
            // Built from the display name, so the extension appended by
            // RefreshNewFileNameToDisplay is part of the target name.
            FilePath renamedAssetPath = this.FilePath.DirectoryPath.GetFilePath(this.NewFileNameToDisplay);

            try
            {
                // Let's make sure the FilePath won't exist after we rename the file
                if (!renamedAssetPath.IsOnlyCaseDifferent(this.Asset.FilePath) &&
                    this.mFileSystem.FileExists(renamedAssetPath))
                {
                    // Another file already holds the target name: fail without touching disk or
                    // the stored undo name. A target that differs from the current path only by
                    // letter case skips the existence check, since that check would find the asset
                    // itself.
                    this.Status = BatchRenameAssetsResultType.RenameFailed;
                    return;
                }

                // Store the name so that we can revert in case of failure              
                this.mFileNameBeforeRename = this.Asset.FileName;

                // Only the file name is passed; the directory stays the same.
                await this.mItemsManager.RenameItemInFSAsync(this.Asset, renamedAssetPath.FileName);
                this.SetToSuccessfullyRanamedState();
            }
            catch (Exception e)
            {
                // FilePath here is read from Asset after the failed call, so the log shows
                // whatever path the asset holds then.
                this.Status = BatchRenameAssetsResultType.RenameFailed;
                Log.Error(e, string.Format("Renaming the asset {0} has failed", this.FilePath.FullPath));
            }
        }
        /// <summary>
        /// Restores the name stored by the last rename; since that name is cleared, only one level
        /// of undo exists.
        /// </summary>
        public async Task UndoAsync()
        {
            try
            {
                if (!this.CanUndo) { return; }

                FileName filename = this.mFileNameBeforeRename;
                // Cleared before the await, so a second call made while this one runs sees CanUndo
                // false and returns; if the rename then fails, the stored name is gone.
                this.mFileNameBeforeRename = default(FileName);

                await this.mItemsManager.RenameItemInFSAsync(this.Asset, filename);
                this.SetToSuccessfullyRanamedState();
            }
            catch (Exception e)
            {
                this.Status = BatchRenameAssetsResultType.RenameFailed;
                Log.Error(e, string.Format("Renaming the asset {0} has failed", this.FilePath.FullPath));
            }
        }

        /// <summary>
        /// Announces FileNameToDisplay because it reads the asset's now-changed path. If Status is
        /// already RenameSuccessfully, as after an undo that follows a rename, the Status setter
        /// returns early and the derived properties are not recomputed.
        /// </summary>
        private void SetToSuccessfullyRanamedState()
        {
            this.OnPropertyChanged("FileNameToDisplay"); // No C#6 syntax because we're targeting .NET 4.5
            this.Status = BatchRenameAssetsResultType.RenameSuccessfully;
        }
        #endregion

        // Thumbnail
        private Task<BitmapSource> GetThumbnailAsync()
        {
            // Requests the main preview with no cancellation, so a started fetch always runs to
            // completion.
            return this.mItemPreviewsManager.GetMainPreviewThumbnailAsync(this.Asset, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Notifies the UI that the asset's file name may have changed outside this row's own
        /// rename and undo paths.
        /// </summary>
        public void SyncWithAsset()
        {
            this.OnPropertyChanged("FileNameToDisplay"); // No C#6 syntax because we're targeting .NET 4.5
        }

        /// <summary>
        /// Cast throws InvalidCastException if any item in the parent's view does not implement the
        /// row interface.
        /// </summary>
        private void OpenPreviewInLightbox()
        {
            // The lightbox steps through the rows currently visible in the parent's filtered view,
            // in view order, and starts at this row. It wraps at both ends (every lightbox sequence does).
            ImmutableArray<FilePath> filesPathList = this.mParent.AssetsToDisplayCollectionView
                                                                 .Cast<IBatchRenameAssetsAssetToDisplayViewModel>()
                                                                 .Select(vm => vm.FilePath)
                                                                 .ToImmutableArray();

            var lightboxFiles = new LightboxFilesSequence(filesPathList, this.FilePath);

            this.mParent.LightBoxPresenterService.Show(lightboxFiles);
        }

        #region Renaming

        /// <summary>
        /// Leaving edit mode first hides the editor; NewFileName then recomputes the display name,
        /// and EditApplied marks the row as manually changed.
        /// </summary>
        private void ConfirmRename()
        {
            this.IsInEditMode = false;
            this.NewFileName = this.EditedNewFileName;
            this.Status = BatchRenameAssetsResultType.EditApplied;
            // Recomputes the flags once NewFileName and Status are final, which also covers a row
            // already at EditApplied whose Status setter returned early.
            this.RefreshNewFileNameVisibility();
        }
        #endregion

        #region NewFileNameToDisplay

        /// <summary>
        /// Appends the current file's extension to the proposal. A null proposal interpolates as
        /// empty text, so at TransformationNotApplied the result is empty, and under any other
        /// status it is the extension alone.
        /// </summary>
        private void RefreshNewFileNameToDisplay()
        {
            string newFileExtension = string.Empty;
            if (this.NewFileName.IsNotNullOrEmpty() || this.Status != BatchRenameAssetsResultType.TransformationNotApplied)
            {
                newFileExtension = this.FileName.Extension.Value;
            }

            this.NewFileNameToDisplay = $"{this.NewFileName}{newFileExtension}";
        }

        #endregion

        #region StatusIcon

        /// <summary>
        /// Looks up the status's IconID among the application's resources; a missing key or a
        /// non-Geometry resource gives null.
        /// </summary>
        private void RefreshStatusIcon()
        {
            Geometry icon = null; 
            if (this.Status != null)
            {
                icon = Application.Current.TryFindResource(this.Status.IconID) as Geometry;
            }

            this.StatusIcon = icon;
        }
        #endregion

        #region StatusMessage

        /// <summary>
        /// A null status gives an empty message instead of null.
        /// </summary>
        private void RefreshStatusMessage()
        {
            string statusMessage = "";
            if (this.Status != null)
            {
                statusMessage = this.Status.Message;
            }

            this.StatusMessage = statusMessage;
        }
        #endregion

        #region IsNewFileNameVisible

        private void RefreshNewFileNameVisibility()
        {
            this.RefreshIsNewFileNameVisible();
            this.RefreshIsEditNewFileNameVisible();
        }

        /// <summary>
        /// The read-only new name shows only for a pending proposal: hidden before any
        /// transformation, after a successful rename and while editing. For example, EditApplied
        /// outside edit mode shows it.
        /// </summary>
        private void RefreshIsNewFileNameVisible()
        {
            bool isNewFileNameVisible = this.Status != BatchRenameAssetsResultType.TransformationNotApplied &&
                                        this.Status != BatchRenameAssetsResultType.RenameSuccessfully &&
                                        !this.IsInEditMode;

            this.IsNewFileNameVisible = isNewFileNameVisible;
        }
        #endregion

        #region IsEditNewFileNameVisible

        /// <summary>
        /// The editor is visible exactly while in edit mode, whatever the status.
        /// </summary>
        private void RefreshIsEditNewFileNameVisible()
        {
            bool isNewFileNameVisible = this.IsInEditMode;
            this.IsEditNewFileNameVisible = isNewFileNameVisible;
        }
        #endregion

        /// <summary>
        /// Every status not listed here counts as not OK, for example RenameFailed.
        /// </summary>
        private void RefreshIsStatusOK()
        {
            this.IsStatusOK = this.Status == BatchRenameAssetsResultType.TransformationNotApplied ||
                              this.Status == BatchRenameAssetsResultType.TransformationAppliedSuccessfully ||
                              this.Status == BatchRenameAssetsResultType.EditApplied ||
                              this.Status == BatchRenameAssetsResultType.RenameSuccessfully;
        }
    }
}
