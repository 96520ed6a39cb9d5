/*
 * Shows one external file, referenced by a group of asset metadata entries, as a bindable row. It
 * holds the file's path, name, status and thumbnail state, and passes rename, status and directory
 * choices between the UI and its parent ManageExternalFilesMainViewModel. The first metadata entry
 * added sets Type, FileName and DirectoryFullPath. SyncWithAssets pulls values back from the first
 * entry, SyncAssets pushes them onto every entry, and the Set* methods queue per-entry changes
 * that CommitChanges hands out as one batch. Status strings arrive through CalculateStatus and
 * then ApplyStatus, and they decide which path the lightbox and the lazily loaded thumbnail use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF;
using sybelio.Presentation.WPF.Commands;
using static Connecter.IOExtensions;

namespace Connecter.ViewModels.ExternalFiles
{
    internal class ExternalFileViewModel:
        BaseViewModel,
        IExternalFileViewModel
    {
        /// <summary>
        /// Metadata entries that point at this file. Because it is a set, adding the same entry
        /// twice keeps one copy. Rename cancellation and SyncWithAssets read its first entry, so
        /// those paths need it to be non-empty.
        /// </summary>
        private readonly HashSet<IMaxAssetMetadata> mAssetsMetadata;
        /// <summary>
        /// Snapshots of entries taken out by MoveToExpandList, each stored with the found-in
        /// directories as they were at that moment. Only ClearExpandList empties it.
        /// </summary>
        private readonly HashSet<AssetMetadataInfo> mExpandList;
        /// <summary>
        /// Pending changes from the Set* methods. CommitChanges replaces the list instead of
        /// clearing it, so the batch it returned stays intact.
        /// </summary>
        private List<ExternalFileChange> mChanges;

        private ExternalFileContextMenuViewModel mContextMenuViewModel;
        private bool mIsSelected;
        private bool mIsInEditMode;
        private string mType;
        private string mFileName;
        private string mNewFileName;
        private string mFileStatus;
        private string mDirectoryFullPath;
        private string mDirectoryStatus;
        private bool mIsSetNewFilePathButtonVisible;
        private ImageStatus mThumbnailStatus;
        private BitmapSource mThumbnail;
        private string mAdditionalDirectoriesText;
        /// <summary>
        /// Empty means no alternative directory is chosen. The DirectoryFullPath setter resets it
        /// to empty when the two would coincide.
        /// </summary>
        private string mFoundInDirectoryFullPath = string.Empty;
        /// <summary>
        /// Extra directories besides the chosen one. The view sees them only through the collection
        /// view, and every change to them rewrites AdditionalDirectoriesText.
        /// </summary>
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

        /// <summary>
        /// Supplies the file system, previews generator, lightbox, message dialog and rename
        /// handling. The rename, lightbox, status and thumbnail paths all dereference it.
        /// </summary>
        public ManageExternalFilesMainViewModel Parent { get; private set; }

        public IEnumerable<IMaxAssetMetadata> AssetsMetadata
        {
            get
            {
                return mAssetsMetadata;
            }
        }

        public IEnumerable<IMaxAssets> Assets
        {
            get
            {
                // Builds a new set on each call, so when several metadata entries share the same
                // assets object, that object is yielded once.
                return new HashSet<IMaxAssets>(mAssetsMetadata.Select(m => m.Assets));
            }
        }

        public IEnumerable<AssetMetadataInfo> ExpandList
        {
            get
            {
                return mExpandList;
            }
        }

        internal string FullPath { get; private set; }

        internal FileExtension Extension
        {
            get
            {
                // Derived from FileName on every read, so it follows renames without extra
                // bookkeeping.
                return FileExtension.FromPath(FileName);
            }
        }

        internal bool IsMissingInFS
        {
            get
            {
                // Status values are plain strings, so this relies on string value equality with
                // the Missing constant.
                return FileStatus == ExternalFileStatus.Missing;
            }
        }

        public ExternalFileContextMenuViewModel ContextMenuViewModel
        {
            get
            {
                if (mContextMenuViewModel == null)
                {
                    // Created on first access and marked opened at that point. Later reads return
                    // the same instance and do not touch the flag again.
                    mContextMenuViewModel = new ExternalFileContextMenuViewModel(this);
                    mContextMenuViewModel.IsContextMenuOpened = true;
                }

                return mContextMenuViewModel;
            }
        }

        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                if (mIsSelected == value)
                {
                    return;
                }

                mIsSelected = value;
                OnPropertyChanged(() => IsSelected);
            }
        }

        public bool IsInEditMode
        {
            get
            {
                return mIsInEditMode;
            }
            set
            {
                if (mIsInEditMode == value)
                {
                    return;
                }

                mIsInEditMode = value;
                OnPropertyChanged(() => IsInEditMode);
            }
        }

        public string Type
        {
            get
            {
                return mType;
            }
            set
            {
                if (string.Equals(mType, value))
                {
                    return;
                }

                mType = value;
                OnPropertyChanged(() => Type);
            }
        }

        public string FileName
        {
            get
            {
                return mFileName;
            }
            set
            {
                if (string.Equals(mFileName, value))
                {
                    return;
                }

                mFileName = value;
                OnPropertyChanged(() => FileName);
            }
        }

        public string NewFileName
        {
            get
            {
                return mNewFileName;
            }
            set
            {
                if (string.Equals(mNewFileName, value))
                {
                    return;
                }

                mNewFileName = value;
                OnPropertyChanged(() => NewFileName);
            }
        }

        public string FileStatus
        {
            get
            {
                return mFileStatus;
            }
            private set
            {
                if (string.Equals(mFileStatus, value))
                {
                    return;
                }

                mFileStatus = value;
                OnPropertyChanged(() => FileStatus);
            }
        }

        public string DirectoryFullPath
        {
            get
            {
                return mDirectoryFullPath;
            }
            private set
            {
                // Paths are compared through DirectoryUtils, not by plain string equality. A value
                // it treats as the same path raises no notification and keeps the current
                // thumbnail state.
                if (DirectoryUtils.EqualPaths(mDirectoryFullPath, value, obeyRelativeCasing: false))
                {
                    return;
                }

                mDirectoryFullPath = value;
                OnPropertyChanged(() => DirectoryFullPath);

                // If the new directory equals the chosen alternative (exact, case-sensitive
                // compare), the alternative would be redundant, so it is cleared.
                if (string.Equals(mDirectoryFullPath, mFoundInDirectoryFullPath))
                {
                    FoundInDirectoryFullPath = string.Empty;
                }

                // Any directory change invalidates the thumbnail. Status Null makes the next hover
                // over the name load it again.
                ResetThumbnailStatus();
            }
        }

        public string DirectoryStatus
        {
            get
            {
                return mDirectoryStatus;
            }
            private set
            {
                if (string.Equals(mDirectoryStatus, value))
                {
                    return;
                }

                mDirectoryStatus = value;
                OnPropertyChanged(() => DirectoryStatus);
            }
        }

        public string FoundInDirectoryFullPath
        {
            get
            {
                return mFoundInDirectoryFullPath;
            }
            set
            {
                // Rejects, ignoring case, both the current value and the file's own directory, so
                // the alternative never duplicates DirectoryFullPath. A rejected value raises no
                // notification.
                if (string.Equals(mFoundInDirectoryFullPath, value, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(mDirectoryFullPath, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                mFoundInDirectoryFullPath = value;
                OnPropertyChanged(() => FoundInDirectoryFullPath);

                // A different source directory means a different preview file, so the thumbnail is
                // reset and reloads on the next hover.
                ResetThumbnailStatus();
            }
        }

        public bool IsSetNewFilePathButtonVisible
        {
            get
            {
                return mIsSetNewFilePathButtonVisible;
            }
            private set
            {
                if (mIsSetNewFilePathButtonVisible == value)
                {
                    return;
                }

                mIsSetNewFilePathButtonVisible = value;
                OnPropertyChanged(() => IsSetNewFilePathButtonVisible);
            }
        }

        public ImageStatus ThumbnailStatus
        {
            get
            {
                return mThumbnailStatus;
            }
            set
            {
                if (mThumbnailStatus == value)
                {
                    return;
                }

                mThumbnailStatus = value;
                OnPropertyChanged(() => ThumbnailStatus);
            }
        }

        public BitmapSource Thumbnail
        {
            get
            {
                return mThumbnail;
            }
            set
            {
                // There is no equality check, so assigning the same bitmap still raises a
                // notification.
                mThumbnail = value;
                OnPropertyChanged(() => Thumbnail);
            }
        }

        public string AdditionalDirectoriesText
        {
            get
            {
                return mAdditionalDirectoriesText;
            }
            set
            {
                if (string.Equals(mAdditionalDirectoriesText, value))
                {
                    return;
                }

                mAdditionalDirectoriesText = value;
                OnPropertyChanged(() => AdditionalDirectoriesText);
            }
        }

        public ICollectionView FoundInDirectories
        {
            get
            {
                return mFoundInDirectoriesCollectionView;
            }
        }

        public bool IsFoundInDirectoriesDropDownOpen
        {
            get
            {
                return mIsFoundInDirectoriesDropDownOpen;
            }
            set
            {
                if (mIsFoundInDirectoriesDropDownOpen == value)
                {
                    return;
                }

                mIsFoundInDirectoriesDropDownOpen = value;
                OnPropertyChanged(() => IsFoundInDirectoriesDropDownOpen);
            }
        }

        public bool IsMouseOverFileName
        {
            get
            {
                return mIsMouseOverFileName;
            }
            set
            {
                if (mIsMouseOverFileName == value)
                {
                    return;
                }

                mIsMouseOverFileName = value;
                OnPropertyChanged(() => IsMouseOverFileName);

                // Thumbnails load lazily on hover, and only while the status is Null. Loading,
                // Loaded, Failed and ImageFormatNotSupported each block another attempt until
                // ResetThumbnailStatus runs.
                if (mIsMouseOverFileName && mThumbnailStatus == ImageStatus.Null)
                {
                    ReloadThumbnail();
                }
            }
        }

        public ICommand ShowHideAdditionalDirectoriesDropDown
        {
            get
            {
                // The command is created on first access and reused afterwards. Each execution
                // flips the drop-down flag.
                return mShowHideAdditionalDirectoriesDropDown ??
                    (mShowHideAdditionalDirectoriesDropDown = new DelegateCommand(
                        () => IsFoundInDirectoriesDropDownOpen = !IsFoundInDirectoriesDropDownOpen));
            }
        }

        public ICommand OpenDirectoryInExplorerCommand
        {
            get
            {
                return mOpenDirectoryInExplorerCommand;
            }
        }

        private void OpenDirectoryInExplorerAction()
        {
            // An empty path is ignored. Otherwise the shell opens the folder with its default
            // handler.
            if (!string.IsNullOrEmpty(DirectoryFullPath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = DirectoryFullPath,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
        }

        public ICommand OpenFoundInDirectoryInExplorerCommand
        {
            get
            {
                return mOpenFoundInDirectoryInExplorerCommand;
            }
        }

        private void OpenFoundInDirectoryInExplorerAction()
        {
            if (!string.IsNullOrEmpty(FoundInDirectoryFullPath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = FoundInDirectoryFullPath,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
        }

        public ICommand OpenItemInLightboxCommand
        {
            get
            {
                return mOpenItemInLightboxCommand;
            }
        }

        private void OpenItemInLightboxAction()
        {
            // Only a file whose status is OK or Found has a preview path. Any other status makes
            // this a no-op.
            var previewFullPath = TryGetPreviewFullPath();
            if (previewFullPath.IsNotNullOrEmpty())
            {
                Parent.LightBox.Show(previewFullPath.ToFilePath());
            }
        }

        public ICommand ConfirmRenameCommand
        {
            get
            {
                return mConfirmRenameCommand;
            }
        }

        private void ConfirmRenameAction()
        {
            // Edit mode ends before validation, so both success and failure leave the row out of
            // editing.
            IsInEditMode = false;
            var name = Connecter.IO.FileName.Create(NewFileName);

            string error = null;
            // The checks run in order and the first failure wins. For example, 'texture' passes
            // the empty check but fails with 'Extension cannot be empty'.
            if (name.IsNullOrEmpty())
            {
                error = "Filename cannot be empty";
            }
            else if (!name.HasExtension)
            {
                error = "Extension cannot be empty";
            }
            else if (!name.HasNameWithoutExtension)
            {
                error = "Filename is invalid";
            }
            else if (name.ContainsInvalidChars())
            {
                error = "Filename cannot contain invalid characters";
            }

            if (error.IsNullOrEmpty())
            {
                // A valid name goes to the parent, which applies the rename.
                Parent.ConfirmRename(this, name);
            }
            else
            {
                // On failure, the edit box and displayed fields are restored from the first
                // metadata entry. The parent is then told the rename was cancelled, and only after
                // that is the error shown.
                NewFileName = mAssetsMetadata.First().FileName.Value;
                SyncWithAssets();
                Parent.CancelRename(this);

                Parent.MessageDialog.ShowError(
                    string.Format("{0}\n\nEnter valid filename and try again", error),
                    "OK");
            }
        }

        public ICommand CancelRenameCommand
        {
            get
            {
                return mCancelRenameCommand;
            }
        }

        private void CancelRenameCommandAction()
        {
            IsInEditMode = false;
            // Same restoring sequence as a failed confirmation, but without a message.
            NewFileName = mAssetsMetadata.First().FileName.Value;
            SyncWithAssets();
            Parent.CancelRename(this);
        }

        public ExternalFileViewModel(string fullPath, ManageExternalFilesMainViewModel parent)
        {
            // FileName and DirectoryFullPath go through their setters, so the directory setter
            // already resets the thumbnail status here. AddAssetMetadata later overwrites both
            // from the first metadata entry.
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            DirectoryFullPath = Path.GetDirectoryName(fullPath);

            mExpandList = new HashSet<AssetMetadataInfo>();
            mChanges = new List<ExternalFileChange>();
            Parent = parent;

            // Assigned to the field directly, so no change notification is raised.
            mNewFileName = Path.GetFileName(fullPath);

            mAssetsMetadata = new HashSet<IMaxAssetMetadata>();

            // Status stays Unknown until ApplyStatus runs. The thumbnail starts at Null so that
            // the first hover triggers a load.
            mFileStatus = ExternalFileStatus.Unknown;
            mDirectoryStatus = ExternalFileDirectoryStatus.Present;
            mThumbnailStatus = ImageStatus.Null;

            mFoundInDirectories = new ObservableCollectionEx<FoundInDirectoryViewModel>();
            mFoundInDirectoriesCollectionView = new ListCollectionView(mFoundInDirectories);
            // The subscription keeps the "+N more" label in step with every add, remove or clear.
            mFoundInDirectories.CollectionChanged += FoundInDirectoriesCollectionChangedEvetnHandler;

            mOpenDirectoryInExplorerCommand = new DelegateCommand(OpenDirectoryInExplorerAction);
            mOpenFoundInDirectoryInExplorerCommand = new DelegateCommand(OpenFoundInDirectoryInExplorerAction);

            mOpenItemInLightboxCommand = new DelegateCommand(OpenItemInLightboxAction);

            mConfirmRenameCommand = new DelegateCommand(ConfirmRenameAction);
            mCancelRenameCommand = new DelegateCommand(CancelRenameCommandAction);
        }

        public bool CanAddAssetMetadata(IMaxAssetMetadata assetMeta)
        {
            // A metadata entry belongs here when its full path names the same file under
            // DirectoryUtils path comparison.
            return DirectoryUtils.EqualPaths(FullPath, assetMeta.FullPath, obeyRelativeCasing: false);
        }

        public bool ContainsAssetMetadata(IMaxAssetMetadata assetMeta)
        {
            return mAssetsMetadata.Contains(assetMeta);
        }

        public void AddAssetMetadata(IMaxAssetMetadata assetMeta)
        {
            mAssetsMetadata.Add(assetMeta);
            // Only the first entry added sets the displayed values; later entries leave them
            // unchanged. Re-adding the sole entry reapplies the same values, which the setters
            // ignore.
            if (mAssetsMetadata.Count == 1)
            {
                Type = assetMeta.Type;
                FileName = assetMeta.FileName.Value;
                DirectoryFullPath = assetMeta.DirectoryPath.FullPath;
            }
        }

        public bool RemoveAssetMetadata(IMaxAssetMetadata assetMeta)
        {
            // Returns false when the entry was not present. Displayed values are left as they are
            // either way.
            return mAssetsMetadata.Remove(assetMeta);
        }

        public void MoveToExpandList(IMaxAssetMetadata assetMeta)
        {
            // Entries not held here are ignored. A moved entry is captured with the current chosen
            // directory and an array copy of the extra directories, so later changes to those
            // lists do not alter the snapshot.
            if (mAssetsMetadata.Contains(assetMeta))
            {
                mAssetsMetadata.Remove(assetMeta);
                var additionalDirectories = mFoundInDirectories.Select(vm => vm.FullPath).ToArray();
                var assetMetaInfo = new AssetMetadataInfo(assetMeta, FoundInDirectoryFullPath, additionalDirectories);
                mExpandList.Add(assetMetaInfo);
            }
        }

        public void ClearExpandList()
        {
            mExpandList.Clear();
        }

        public void SetAssetFileName(FileName fileName)
        {
            foreach (var assetMeta in mAssetsMetadata)
            {
                // Each metadata entry gets its own change object from ApplyOn, queued until
                // CommitChanges. SetAssetFilePath and SetAssetDirectoryPath follow the same
                // pattern.
                mChanges.Add(ExrnalFileFileNameChange.ApplyOn(assetMeta, fileName));
            }
        }

        public void SetAssetFilePath(FilePath filePath)
        {
            foreach (var assetMeta in mAssetsMetadata)
            {
                mChanges.Add(ExrnalFileFilePathChange.ApplyOn(assetMeta, filePath));
            }
        }

        public void SetAssetDirectoryPath(DirectoryPath directoryPath)
        {
            foreach (var assetMeta in mAssetsMetadata)
            {
                mChanges.Add(ExrnalFileDirectoryPathChange.ApplyOn(assetMeta, directoryPath));
            }
        }

        public ExternalFileViewModelStatusData CalculateStatus()
        {
            // Computing and applying are separate steps. The helper reads this model and the
            // parent's file system and returns an immutable snapshot, which ApplyStatus copies
            // into the bound properties.
            return ExternalFileViewModelStatusHelper.CalculateStatus(this, Parent.FileSystem);
        }

        public void ApplyStatus(ExternalFileViewModelStatusData status)
        {
            FileStatus = status.FileStatus;
            DirectoryStatus = status.DirectoryStatus;
            IsSetNewFilePathButtonVisible = status.IsSetNewFilePathButtonVisible;
        }

        public void SyncWithAssets()
        {
            // Pulls from the first entry only, and throws when no metadata has been added, as
            // First does on an empty set.
            var assetMeta = mAssetsMetadata.First();

            FullPath = assetMeta.FullPath;
            FileName = assetMeta.FileName.Value;
            NewFileName = assetMeta.FileName.Value;
            DirectoryFullPath = assetMeta.DirectoryPath.FullPath;
        }

        public void SyncAssets()
        {
            // Works in the opposite direction to SyncWithAssets: it pushes the current FileName
            // and DirectoryFullPath onto every entry.
            foreach (var assetMeta in mAssetsMetadata)
            {
                assetMeta.ChangeFileName(Connecter.IO.FileName.Create(FileName));
                assetMeta.ChangeDirectoryPath(DirectoryPath.Create(DirectoryFullPath));
            }
        }

        public IReadOnlyList<ExternalFileChange> CommitChanges()
        {
            // Hands the current list to the caller and starts a fresh one, so changes recorded
            // afterwards are not mixed into the returned batch.
            var commitedChanges = mChanges;
            mChanges = new List<ExternalFileChange>();
            return commitedChanges;
        }

        public IEnumerable<FoundInDirectoryViewModel> GetFoundInDirectories()
        {
            return mFoundInDirectories;
        }

        public void ClearFoundInDirectories()
        {
            mFoundInDirectories.Clear();
        }

        public void AddFoundInDirectory(string directoryFullPath)
        {
            // Each entry keeps a back reference to this model so its commands can swap values with
            // FoundInDirectoryFullPath.
            mFoundInDirectories.Add(new FoundInDirectoryViewModel(this, directoryFullPath));
        }

        private void ResetThumbnailStatus()
        {
            ThumbnailStatus = ImageStatus.Null;
        }

        /// <summary>
        /// Started as async void from the IsMouseOverFileName setter, so every failure has to be
        /// absorbed here. The status moves from Null to Loading and then to Loaded or Failed.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification = "Don't crash the app if thumbnail generation fails")]
        private async void ReloadThumbnail()
        {
            if (Parent.PreviewsGenerator.IsImageFormatSupported(Extension))
            {
                var previewFullPath = TryGetPreviewFullPath();
                // With no preview path (status neither OK nor Found), the thumbnail status stays
                // Null, so a later hover tries again.
                if (previewFullPath.IsNotNullOrEmpty())
                {
                    ThumbnailStatus = ImageStatus.Loading;

                    try
                    {
                        var thumbnailTask = Parent.PreviewsGenerator.GenerateThumbnailPreviewForAsync(
                            previewFullPath.ToFilePath(), CancellationToken.None, ThumbnailGenerationFlags.LoadFromCacheFile);
                        // The chained continuation logs any failure together with FullPath. The
                        // await below observes the same task, and the catch turns a failure into
                        // Failed.
                        thumbnailTask
                            .ContinueOnDefaultContext()
                            .OnError(ex =>
                                Log.Error(
                                    ex, 
                                    "Error while generating preview for {0}", 
                                    FullPath));

                        var thumbnailData = await thumbnailTask;

                        // A result counts as loaded only when it is readable and carries a bitmap.
                        // Anything else ends as Failed.
                        if (!thumbnailData.IsNotReadable && thumbnailData.Bitmap != null)
                        {
                            Thumbnail = thumbnailData.Bitmap;
                            ThumbnailStatus = ImageStatus.Loaded;
                        }
                        else
                        {
                            ThumbnailStatus = ImageStatus.Failed;
                        }
                    }
                    catch (Exception)
                    {
                        ThumbnailStatus = ImageStatus.Failed;
                    }
                }
            }
            else
            {
                // Unsupported formats get their own status, which also stops further attempts on
                // hover until the status is reset.
                ThumbnailStatus = ImageStatus.ImageFormatNotSupported;
            }
        }

        private string TryGetPreviewFullPath()
        {
            string previewFullPath = null;
            // Example: status Found, FoundInDirectoryFullPath 'D:\maps' and FileName 'wood.png'
            // give 'D:\maps\wood.png'. Missing or Unknown give null.
            if (FileStatus == ExternalFileStatus.OK)
            {
                previewFullPath = FullPath;
            }
            else if (FileStatus == ExternalFileStatus.Found)
            {
                previewFullPath = Path.Combine(FoundInDirectoryFullPath, FileName);
            }

            return previewFullPath;
        }

        private void FoundInDirectoriesCollectionChangedEvetnHandler(
            object sender, 
            NotifyCollectionChangedEventArgs e)
        {
            // Counts every extra directory and is recomputed on each collection change, including
            // Clear. For example, three entries give '+3 more'.
            AdditionalDirectoriesText = 
                string.Format(
                    "+{0} more", mFoundInDirectories.Count);
        }
    }

    /// <summary>
    /// Immutable result of a status calculation, applied as a unit by ApplyStatus.
    /// </summary>
    internal sealed class ExternalFileViewModelStatusData
    {
        public readonly string FileStatus;
        public readonly string DirectoryStatus;
        public readonly bool IsSetNewFilePathButtonVisible;

        public ExternalFileViewModelStatusData(
            string fileStatus, 
            string directoryStatus, 
            bool isSetNewFilePathButtonVisible)
        {
            FileStatus = fileStatus;
            DirectoryStatus = directoryStatus;
            IsSetNewFilePathButtonVisible = isSetNewFilePathButtonVisible;
        }
    }

    /// <summary>
    /// Snapshot of one metadata entry together with the found-in choice and the extra directories
    /// as they were at capture time.
    /// </summary>
    internal sealed class AssetMetadataInfo
    {
        public readonly IMaxAssetMetadata AssetMetadata;
        public readonly string FoundInDirectory;
        public readonly string[] AdditionalDirectories;

        public static AssetMetadataInfo FromViewModel(ExternalFileViewModel file, IMaxAssetMetadata assetMeta)
        {
            // Reads through the collection view, so it yields the view's items. Cast is needed
            // because ICollectionView is not generic.
            var additionalDirectories = 
                file.FoundInDirectories.Cast<FoundInDirectoryViewModel>().Select(vm => vm.FullPath).ToArray();
            
            return new AssetMetadataInfo(assetMeta, file.FoundInDirectoryFullPath, additionalDirectories);
        }

        public AssetMetadataInfo(IMaxAssetMetadata assetMeta, string foundInDirectory, string[] additionalDirectories)
        {
            AssetMetadata = assetMeta;
            FoundInDirectory = foundInDirectory;
            AdditionalDirectories = additionalDirectories;
        }
    }

    /// <summary>
    /// String constants compared by value. TryGetPreviewFullPath treats Found as the file being
    /// under FoundInDirectoryFullPath instead of under its own directory.
    /// </summary>
    internal static class ExternalFileStatus
    {
        public static readonly string Unknown = "Unknown";
        public static readonly string Missing = "Missing";
        public static readonly string Found = "Found";
        public static readonly string OK = "OK";
    }

    /// <summary>
    /// Status texts for the file's own directory, assigned only through ApplyStatus.
    /// </summary>
    internal static class ExternalFileDirectoryStatus
    {
        public static readonly string Present = "Present";
        public static readonly string NotAccessible = "Not accessible";
        public static readonly string Stripped = "Stripped";
        public static readonly string Missing = "Missing";
    }
}
