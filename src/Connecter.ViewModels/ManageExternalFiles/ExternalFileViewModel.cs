/*
 * Presents one external file path, referenced by one or more asset metadata entries, as a row in
 * the external-files manager, with rename, status, thumbnail and "found in" directory state. The
 * first metadata added fixes the row's type, name and directory. Later edits either pull values
 * back from the first metadata (SyncWithAssets) or push the row's name and directory to every
 * metadata (SyncAssets). Set* calls queue change records until CommitChanges hands them over and
 * starts a fresh list. Status is computed by CalculateStatus and applied separately by
 * ApplyStatus, and that status decides which path TryGetPreviewFullPath offers to the thumbnail
 * loader and the lightbox.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;

using Connecter.Components.Lightbox;
using Connecter.Model;
using Connecter.IO;
using Connecter.Services;

namespace Connecter.ViewModels.ManageExternalFiles
{
	internal class ExternalFileViewModel :
		BaseViewModel, IExternalFileViewModel
	{
		/// <summary>
		/// FileName and DirectoryFullPath are first taken from the raw path, then replaced by the
		/// first metadata passed to AddAssetMetadata. Statuses are written to the backing fields,
		/// so none of them raises a change notification here.
		/// </summary>
		public ExternalFileViewModel(string path, ManageExternalFilesMainViewModel parent)
		{
			this.Path = path;
			this.FileName = StringUtil.ToFileName(System.IO.Path.GetFileName(path));
			this.DirectoryFullPath = StringUtil.ToDirectoryPath(System.IO.Path.GetDirectoryName(path));

			this.mExpandList = new HashSet<AssetMetadataInfo>();
			this.mChanges = new List<ExternalFileChange>();
			this.Parent = parent;
			this.mNewFileName = System.IO.Path.GetFileName(path);
			this.mAssetsMetadata = new HashSet<IMaxAssetMetadata>();
			this.mFileStatus = ExternalFileStatus.Unknown;
			// Written to the field, so the Stripped initializer is replaced without calling
			// RefreshDisplayText; DirectoryStatusDisplayText stays null until ApplyStatus sets a
			// different status.
			this.mDirectoryStatus = ExternalFileDirectoryStatus.Present;
			this.mThumbnailStatus = ImageStatus.NotLoaded;
			this.mFoundInDirectories = new ObservableCollectionEx<FoundInDirectoryViewModel>();
			this.mFoundInDirectoriesCollectionView = new ListCollectionView(this.mFoundInDirectories);
			// Keeps AdditionalDirectoriesText in step with the number of found-in directories on
			// every add, remove or clear.
			mFoundInDirectories.CollectionChanged += FoundInDirectoriesCollectionChangedEvetnHandler;

			this.mOpenDirectoryInExplorerCommand = new DelegateCommand(OpenDirectoryInExplorerAction);
			this.mOpenFoundInDirectoryInExplorerCommand = new DelegateCommand(OpenFoundInDirectoryInExplorerAction);
			this.mOpenItemInLightboxCommand = new DelegateCommand(OpenItemInLightboxAction);
			this.mConfirmRenameCommand = new DelegateCommand(ConfirmRenameAction);
			this.mCancelRenameCommand = new DelegateCommand(CancelRenameCommandAction);
		}

		internal string Path { get; private set; }
		internal FileExtension Extension { get { return FileName.Extension; } }
		internal bool IsMissingInFS { get { return this.FileStatus == ExternalFileStatus.Missing; } }

		public ManageExternalFilesMainViewModel Parent { get; private set; }

		/// <summary>
		/// Several metadata entries can belong to the same assets object, so the HashSet leaves
		/// each assets object in the result once.
		/// </summary>
		public IEnumerable<IMaxAssets> Assets { get { return new HashSet<IMaxAssets>(mAssetsMetadata.Select(m => m.Assets)); } }
		public IEnumerable<IMaxAssetMetadata> AssetsMetadata { get { return this.mAssetsMetadata; } }
		public IEnumerable<AssetMetadataInfo> ExpandList { get { return this.mExpandList; } }

		/// <summary>
		/// Created on first access and then reused; OnDispose disposes it only if it was ever
		/// created.
		/// </summary>
		public ExternalFileContextMenuViewModel ContextMenuViewModel
		{
			get
			{
				if (this.mContextMenuViewModel == null)
				{
					this.mContextMenuViewModel = new ExternalFileContextMenuViewModel(this.Parent.Dispatcher, this);
					this.mContextMenuViewModel.IsContextMenuOpened = true;
				}
				return this.mContextMenuViewModel;
			}
		}

		public bool IsSelected
		{
			get { return this.mIsSelected; }
			set
			{
				if (this.mIsSelected != value)
				{
					this.mIsSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}
		public bool IsInEditMode
		{
			get { return this.mIsInEditMode; }
			set
			{
				if (this.mIsInEditMode != value)
				{
					this.mIsInEditMode = value;
					OnPropertyChanged("IsInEditMode");
				}
			}
		}

		/// <summary>
		/// When the view becomes loaded, a thumbnail is requested if none has been loaded yet;
		/// becoming unloaded does not drop the thumbnail.
		/// </summary>
		public bool IsViewLoaded {
			get { return this.mIsViewLoaded; }
			set
			{
				if (this.mIsViewLoaded == value)
				{
					return;
				}
				this.mIsViewLoaded = value;
				OnPropertyChanged("IsViewLoaded");
				OnViewLoadedChanged();
			}
		}
		public void OnViewLoadedChanged()
		{
			if (this.mIsViewLoaded)
			{
				LoalThumbnailIfNotLoaded();
			}
		}

        public MaxAssetType Type
        {
            get { return mType; }
            set
            {
                if (mType == value)
                {
                    return;
                }
                mType = value;
                OnPropertyChanged("Type");
            }
        }
        public FileName FileName
        {
            get { return mFileName; }
            set
            {
                if (mFileName == value)
                {
                    return;
                }
                mFileName = value;
                OnPropertyChanged("FileName");
            }
        }
        public string NewFileName
        {
            get { return this.mNewFileName; }
            set
            {
                if (string.Equals(this.mNewFileName, value))
                {
                    return;
                }
                this.mNewFileName = value;
                OnPropertyChanged("NewFileName");
            }
        }

        public ExternalFileStatus FileStatus
        {
            get { return this.mFileStatus; }
            private set
            {
                if (this.mFileStatus == value)
                {
                    return;
                }
                this.mFileStatus = value;
                OnPropertyChanged("FileStatus");
            }
        }

        /// <summary>
        /// Setting the row's own directory clears FoundInDirectoryFullPath when both become equal,
        /// so a file is never reported as found in its own directory.
        /// </summary>
        public DirectoryPath DirectoryFullPath
        {
            get { return this.mDirectoryFullPath; }
            private set
            {
                if (mDirectoryFullPath == value)
                {
                    return;
                }
                mDirectoryFullPath = value;
                OnPropertyChanged("DirectoryFullPath");

                if (mDirectoryFullPath == mFoundInDirectoryFullPath)
                {
                    FoundInDirectoryFullPath = DirectoryPath.Empty;
                }
            }
        }
        /// <summary>
        /// Each real change also rebuilds DirectoryStatusDisplayText, which gives NotAccessible a
        /// readable label and uses the enum name for every other value.
        /// </summary>
        public ExternalFileDirectoryStatus DirectoryStatus
        {
            get { return this.mDirectoryStatus; }
            private set
            {
                if (this.mDirectoryStatus == value)
                {
                    return;
                }
                this.mDirectoryStatus = value;
                OnPropertyChanged("DirectoryStatus");

                RefreshDisplayText();
            }
        }
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the text is unchanged.
        /// </summary>
        public string DirectoryStatusDisplayText { get { return this.mDirectoryStatusDisplayText; } set { this.mDirectoryStatusDisplayText = value; OnPropertyChanged("DirectoryStatusDisplayText"); } }
        private void RefreshDisplayText()
        {
            if (this.mDirectoryStatus == ExternalFileDirectoryStatus.NotAccessible)
            {
                DirectoryStatusDisplayText = ("Not accessible");
            }
            else
            {
                DirectoryStatusDisplayText = (mDirectoryStatus.ToString());
            }
        }

        /// <summary>
        /// A value equal to the row's own directory is ignored, which mirrors the reset in the
        /// DirectoryFullPath setter.
        /// </summary>
        public DirectoryPath FoundInDirectoryFullPath
        {
            get { return this.mFoundInDirectoryFullPath; }
            set
            {
                if (mFoundInDirectoryFullPath == value || mDirectoryFullPath == value)
                {
                    return;
                }
                mFoundInDirectoryFullPath = value;
                OnPropertyChanged("FoundInDirectoryFullPath");
            }
        }

        public bool IsSetNewFilePathButtonVisible
        {
            get { return this.mIsSetNewFilePathButtonVisible; }
            private set
            {
                if (this.mIsSetNewFilePathButtonVisible == value)
                {
                    return;
                }
                this.mIsSetNewFilePathButtonVisible = value;
                OnPropertyChanged("IsSetNewFilePathButtonVisible");
            }
        }

        public ImageStatus ThumbnailStatus
        {
            get { return this.mThumbnailStatus; }
            set
            {
                if (this.mThumbnailStatus == value)
                {
                    return;
                }
                this.mThumbnailStatus = value;
                OnPropertyChanged("ThumbnailStatus");
            }
        }
        public string ThumbnailStatusText { get { return this.mThumbnailStatusText; } set { if (string.Equals(mThumbnailStatusText, value)) { return; } mThumbnailStatusText = value; OnPropertyChanged("ThumbnailStatusText"); } }
        /// <summary>
        /// Recomputed on each Thumbnail assignment: a null bitmap shows "N / A", a loaded one shows
        /// no text.
        /// </summary>
        private void RefreshThumbnailStatus()
        {
            ThumbnailStatusText = ((Thumbnail == null) ? ("N / A") : (string.Empty));
        }

        public BitmapSource Thumbnail { get { return this.mThumbnail; } set { this.mThumbnail = value; OnPropertyChanged("Thumbnail"); RefreshThumbnailStatus(); } }

        public string AdditionalDirectoriesText { get { return mAdditionalDirectoriesText; } set { if (string.Equals(mAdditionalDirectoriesText, value)) { return; } mAdditionalDirectoriesText = value; OnPropertyChanged("AdditionalDirectoriesText"); } }
        public ICollectionView FoundInDirectories { get { return this.mFoundInDirectoriesCollectionView; } }
        public bool IsFoundInDirectoriesDropDownOpen { get { return this.mIsFoundInDirectoriesDropDownOpen; } set { if (this.mIsFoundInDirectoriesDropDownOpen == value) { return; } this.mIsFoundInDirectoriesDropDownOpen = value; OnPropertyChanged("IsFoundInDirectoriesDropDownOpen"); } }

        public bool IsMouseOverFileName
        {
            get { return this.mIsMouseOverFileName; }
            set
            {
                if (this.mIsMouseOverFileName == value)
                {
                    return;
                }
                this.mIsMouseOverFileName = value;
                OnPropertyChanged("IsMouseOverFileName");
                OnIsmouseOverFileNameChanged();
            }
        }
        /// <summary>
        /// Passes forceReload so hovering can request a thumbnail even when previews are switched
        /// off, though still only while ThumbnailStatus is NotLoaded.
        /// </summary>
        private void OnIsmouseOverFileNameChanged()
        {
            this.LoalThumbnailIfNotLoaded(forceReload: true);
        }

        public ICommand ShowHideAdditionalDirectoriesDropDown
        {
            get
            {
                if (this.mShowHideAdditionalDirectoriesDropDown == null)
                {
                    // Toggles the drop-down flag; the view binds IsFoundInDirectoriesDropDownOpen
                    // and opens or closes the list from it.
                    this.mShowHideAdditionalDirectoriesDropDown = new DelegateCommand(() => { this.IsFoundInDirectoriesDropDownOpen = !this.IsFoundInDirectoriesDropDownOpen; });
                }
                return this.mShowHideAdditionalDirectoriesDropDown;
            }
        }
        public ICommand OpenDirectoryInExplorerCommand { get { return this.mOpenDirectoryInExplorerCommand; } }
        /// <summary>
        /// Empty or null directories are skipped, so the command does nothing for a file without a
        /// known directory.
        /// </summary>
        private void OpenDirectoryInExplorerAction()
        {
            if (DirectoryFullPath.IsNotNullOrEmpty())
            {
                WindowsUtils.OpenDirectoryInExplorer(DirectoryFullPath);
            }
        }
        public ICommand OpenFoundInDirectoryInExplorerCommand { get { return this.mOpenFoundInDirectoryInExplorerCommand; } }
        private void OpenFoundInDirectoryInExplorerAction()
        {
            if (FoundInDirectoryFullPath.IsNotNullOrEmpty())
            {
                WindowsUtils.OpenDirectoryInExplorer(FoundInDirectoryFullPath);
            }
        }
        public ICommand OpenItemInLightboxCommand { get { return this.mOpenItemInLightboxCommand; } }
        /// <summary>
        /// Every file in the parent list contributes its preview path; files whose status is
        /// neither OK nor Found yield no path and are filtered out. The lightbox opens on this
        /// file's preview. If it has none, it opens on the first available one; with no previews at
        /// all, startupItem is the default FilePath. Any exception is logged, and no lightbox is
        /// shown.
        /// </summary>
        private void OpenItemInLightboxAction()
        {
            try
            {
                ImmutableArray<FilePath> imagePathsSources = Parent.ExternalFilesInternal
                    .Select(f => f.TryGetPreviewFullPath().ToFilePath())
                    .Where(f => f.IsNotNullOrEmpty())
                    .ToImmutableArray();

                FilePath startupItem = this.TryGetPreviewFullPath().ToFilePath();
                if (startupItem.IsNullOrEmpty())
                {
                    startupItem = imagePathsSources.FirstOrDefault();
                }

                LightboxFilesSequence files = new LightboxFilesSequence(imagePathsSources, startupItem, false);

                Parent.LightBox.Show(files);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while opening lightbox");
            }
        }
        public ICommand ConfirmRenameCommand { get { return this.mConfirmRenameCommand; } }
        /// <summary>
        /// Edit mode is closed first, so the editor leaves the screen whether the rename is
        /// accepted or rejected.
        /// </summary>
        private void ConfirmRenameAction()
        {
            this.IsInEditMode = false;

            FileName fileNameButWithNewValue = FileName.Create(NewFileName);

            string error = null;

            // Rules are checked in order and only the first failure is reported; for example, a
            // name that FileName.Create parses without an extension stops at "Extension cannot be
            // empty" and never reaches the invalid-character check.
            if (fileNameButWithNewValue.IsNullOrEmpty())
            {
                error = ("Filename cannot be empty");
            }
            else if (!fileNameButWithNewValue.HasExtension)
            {
                error = ("Extension cannot be empty");
            }
            else if (!fileNameButWithNewValue.HasNameWithoutExtension)
            {
                error = ("Filename is invalid");
            }
            else if (fileNameButWithNewValue.ContainsInvalidChars())
            {
                error = ("Filename cannot contain invalid characters");
            }
            if (string.IsNullOrEmpty(error))
            {
                this.Parent.ConfirmRename(this, fileNameButWithNewValue);
            }
            else
            {
                // On rejection the typed text is replaced by the first metadata's name and the row
                // is resynced before the parent cancels and the dialog shows. This needs at least
                // one metadata entry, otherwise First throws.
                NewFileName = mAssetsMetadata.First().FileName.Value;
                SyncWithAssets();
                this.Parent.CancelRename(this);
                this.Parent.MessageDialog.ShowError(String.Format(("{0}\n\nEnter valid filename and try again"), error), ("OK"));
            }
        }

        public ICommand CancelRenameCommand { get { return this.mCancelRenameCommand; } }
        /// <summary>
        /// Throws if the row holds no metadata, because the restored name is read from the first
        /// entry.
        /// </summary>
        private void CancelRenameCommandAction()
        {
            this.IsInEditMode = false;

            NewFileName = mAssetsMetadata.First().FileName.Value;
            SyncWithAssets();
            this.Parent.CancelRename(this);
        }

        /// <summary>
        /// Membership is decided by path equality through DirectoryUtils.EqualPaths, not by the
        /// metadata's identity.
        /// </summary>
        public bool CanAddAssetMetadata(IMaxAssetMetadata assetMeta)
        {
            return DirectoryUtils.EqualPaths(this.Path, assetMeta.Path);
        }
        public bool ContainsAssetMetadata(IMaxAssetMetadata assetMeta)
        {
            return this.mAssetsMetadata.Contains(assetMeta);
        }
        /// <summary>
        /// Only the first entry added sets Type, FileName and DirectoryFullPath; later entries
        /// leave them alone, and a duplicate is not added a second time.
        /// </summary>
        public void AddAssetMetadata(IMaxAssetMetadata assetMeta)
        {
            this.mAssetsMetadata.Add(assetMeta);
            if (this.mAssetsMetadata.Count == 1)
            {
                this.Type = assetMeta.Type;
                this.FileName = assetMeta.FileName;
                this.DirectoryFullPath = assetMeta.DirectoryPath;
            }
        }
        
        public bool RemoveAssetMetadata(IMaxAssetMetadata assetMeta)
        {
            return this.mAssetsMetadata.Remove(assetMeta);
        }

        /// <summary>
        /// Does nothing for metadata this row does not hold. The expand entry stores a snapshot of
        /// the current found-in directory and of every found-in path, so later changes to the list
        /// do not alter it.
        /// </summary>
        public void MoveToExpandList(IMaxAssetMetadata assetMeta)
        {
            if (this.mAssetsMetadata.Contains(assetMeta))
            {
                this.mAssetsMetadata.Remove(assetMeta);

                DirectoryPath[] foundInDirs = mFoundInDirectories.Select(vm => vm.FullPath).ToArray();

                AssetMetadataInfo assetMeta_ = new AssetMetadataInfo(assetMeta, FoundInDirectoryFullPath, foundInDirs);

                this.mExpandList.Add(assetMeta_);
            }
        }
        public void ClearExpandList()
        {
            this.mExpandList.Clear();
        }

        /// <summary>
        /// Queues one change per metadata entry; with two entries, a single call adds two records
        /// for CommitChanges to return.
        /// </summary>
        public void SetAssetFileName(FileName fileName)
        {
            foreach (var assetMeta in this.mAssetsMetadata)
            {
                mChanges.Add(ExrnalFileFileNameChange.ApplyOn(assetMeta, fileName));
            }
        }
        public void SetAssetFilePath(FilePath filePath)
        {
            foreach (var assetMeta in this.mAssetsMetadata)
            {
                mChanges.Add(ExrnalFileFilePathChange.ApplyOn(assetMeta, filePath));
            }
        }
        public void SetAssetDirectoryPath(DirectoryPath directoryPath)
        {
            foreach (var assetMeta in this.mAssetsMetadata)
            {
                mChanges.Add(ExrnalFileDirectoryPathChange.ApplyOn(assetMeta, directoryPath));
            }
        }
        /// <summary>
        /// Only computes the status from this row and the parent's file system; nothing changes on
        /// the row until the result is passed to ApplyStatus.
        /// </summary>
        public ExternalFileViewModelStatusData CalculateStatus()
        {
            return ExternalFileViewModelStatusCalculator.CalculateStatus(this, Parent.FileSystem);
        }
        /// <summary>
        /// Each setter raises PropertyChanged only for a value that differs; a new DirectoryStatus
        /// also refreshes its display text.
        /// </summary>
        public void ApplyStatus(ExternalFileViewModelStatusData status)
        {
            this.FileStatus = status.FileStatus;
            this.DirectoryStatus = status.DirectoryStatus;
            this.IsSetNewFilePathButtonVisible = status.IsSetNewFilePathButtonVisible;
        }
        /// <summary>
        /// Pulls the row's values from the first metadata entry, discarding any unconfirmed rename
        /// text; throws when the row holds no metadata.
        /// </summary>
        public void SyncWithAssets()
        {
            IMaxAssetMetadata assetMeta = mAssetsMetadata.First();

            Path = (assetMeta.Path);
            this.FileName = assetMeta.FileName;
            this.NewFileName = assetMeta.FileName.Value;
            DirectoryFullPath = (assetMeta.DirectoryPath);
        }
        /// <summary>
        /// Pushes the row's current name and directory into every metadata entry, the reverse
        /// direction of SyncWithAssets.
        /// </summary>
        public void SyncAssets()
        {
            foreach (var assetMeta in mAssetsMetadata)
            {
                assetMeta.ChangeFileName(FileName);
                assetMeta.ChangeDirectoryPath(DirectoryFullPath);
            }
        }

        /// <summary>
        /// Swaps in a new list instead of clearing the old one, so the returned list keeps the
        /// queued changes and later Set* calls start from empty.
        /// </summary>
        public IReadOnlyList<ExternalFileChange> CommitChanges()
        {
            var changes = this.mChanges;
            this.mChanges = new List<ExternalFileChange>();
            return changes;
        }

        public IEnumerable<FoundInDirectoryViewModel> GetFoundInDirectories()
        {
            return this.mFoundInDirectories;
        }
        public void ClearFoundInDirectories()
        {
            this.mFoundInDirectories.Clear();
        }

        /// <summary>
        /// Each call adds a new entry, even for a directory that is already listed.
        /// </summary>
        public void AddFoundInDirectory(DirectoryPath directoryPath)
        {
            this.mFoundInDirectories.Add(new FoundInDirectoryViewModel(this, directoryPath));
        }

        /// <summary>
        /// Steps run in order: a preview setting check unless forced, then format support, then a
        /// usable preview path, and only then Loading and the async generation. Unsupported formats
        /// and missing paths end as NotAvailable. A null bitmap or any exception ends as Failed, so
        /// the status never stays at Loading after the await.
        /// </summary>
        public async void ReloadThumbnail(bool forceReload = false)
        {
            if (!forceReload && !Parent.StateViewModel.ShowPreviews)
            {
                return;
            }

            if (!this.Parent.PreviewsGenerator.IsImageFormatSupported(this.Extension))
            {
                this.Thumbnail = null;
                this.ThumbnailStatus = ImageStatus.NotAvailable;
                return;
            }

            string previewFullPath = TryGetPreviewFullPath();
            if (previewFullPath.IsNullOrEmpty())
            {
                this.Thumbnail = null;
                this.ThumbnailStatus = ImageStatus.NotAvailable;
                return;
            }

            this.ThumbnailStatus = ImageStatus.Loading;

            try
            {
                ThumbnailData thumbnailData = await this.Parent.PreviewsGenerator
                    .GenerateThumbnailPreviewForAsync(previewFullPath.ToFilePath());
                if (thumbnailData.Bitmap != null)
                {
                    this.Thumbnail = thumbnailData.Bitmap;
                    this.ThumbnailStatus = ImageStatus.Loaded;
                }
                else
                {
                    this.Thumbnail = null;
                    this.ThumbnailStatus = ImageStatus.Failed;
                }
            }
            catch (Exception)
            {
                this.Thumbnail = null;
                this.ThumbnailStatus = ImageStatus.Failed;
            }
        }
        /// <summary>
        /// Returns the row to NotLoaded, so the next view load or hover requests the thumbnail
        /// again.
        /// </summary>
        public void UnloadThumbnail()
        {
            this.Thumbnail = null;
            this.ThumbnailStatus = ImageStatus.NotLoaded;
        }
        private void ResetThumbnailStatus()
        {
            this.ThumbnailStatus = ImageStatus.NotLoaded;
        }

        /// <summary>
        /// Only a NotLoaded status starts a load; Loading, Loaded, Failed and NotAvailable are all
        /// left as they are.
        /// </summary>
        private void LoalThumbnailIfNotLoaded(bool forceReload = false)
        {
            if (ThumbnailStatus == ImageStatus.NotLoaded && ThumbnailStatus != ImageStatus.Loading)
            {
                ReloadThumbnail(forceReload);
            }
        }

        /// <summary>
        /// The file's own path is used when its status is OK. When it is Found, the path is built
        /// from FoundInDirectoryFullPath and FileName; for example, a found directory "D:\tex" and
        /// name "wood.png" give "D:\tex\wood.png". Any other status returns null.
        /// </summary>
        private string TryGetPreviewFullPath()
        {
            string result = null;
            if (this.FileStatus == ExternalFileStatus.OK)
            {
                result = Path;
            }
            else if (this.FileStatus == ExternalFileStatus.Found)
            {
                result = FoundInDirectoryFullPath.GetFilePath(FileName).FullPath;
            }
            return result;
        }

        private void FoundInDirectoriesCollectionChangedEvetnHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Shows the whole collection count, so three found-in directories give "+3 more" and
            // an empty list gives "+0 more".
            this.AdditionalDirectoriesText = string.Format(("+{0} more"), this.mFoundInDirectories.Count);
        }

        /// <summary>
        /// Not readonly, because CommitChanges replaces the list each time it returns the queued
        /// changes.
        /// </summary>
        private List<ExternalFileChange> mChanges;
        /// <summary>
        /// The first entry in this set is the source for the row's values in SyncWithAssets and in
        /// both rename paths.
        /// </summary>
        private readonly HashSet<IMaxAssetMetadata> mAssetsMetadata;
        private readonly HashSet<AssetMetadataInfo> mExpandList;
        private ExternalFileContextMenuViewModel mContextMenuViewModel;
        private bool mIsSelected;
        private bool mIsInEditMode;
        private bool mIsViewLoaded;
        private string mNewFileName;
        private ExternalFileStatus mFileStatus;
        private string mDirectoryStatusDisplayText;
        private bool mIsSetNewFilePathButtonVisible;
        private ImageStatus mThumbnailStatus;
        private BitmapSource mThumbnail;
        private string mAdditionalDirectoriesText;
        private readonly ObservableCollectionEx<FoundInDirectoryViewModel> mFoundInDirectories;
        private readonly ListCollectionView mFoundInDirectoriesCollectionView;
        private bool mIsFoundInDirectoriesDropDownOpen;
        private bool mIsMouseOverFileName;
        private DelegateCommand mShowHideAdditionalDirectoriesDropDown;
        private readonly DelegateCommand mOpenDirectoryInExplorerCommand;
        private DelegateCommand mOpenFoundInDirectoryInExplorerCommand;
        private readonly DelegateCommand mOpenItemInLightboxCommand;
        private DelegateCommand mConfirmRenameCommand;
        private readonly DelegateCommand mCancelRenameCommand;

        private MaxAssetType mType = MaxAssetType.Other;
        private FileName mFileName = FileName.Empty;
        private DirectoryPath mDirectoryFullPath = DirectoryPath.Empty;
        private ExternalFileDirectoryStatus mDirectoryStatus = ExternalFileDirectoryStatus.Stripped;
        private DirectoryPath mFoundInDirectoryFullPath = DirectoryPath.Empty;
        private string mThumbnailStatusText = "N / A";

        /// <summary>
        /// The row does not create its commands or collection views through anything that needs
        /// disposing, so the lazily created context menu model is the only one released here.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            if (this.mContextMenuViewModel != null)
            {
                this.mContextMenuViewModel.Dispose();
            }
        }
    }
}
