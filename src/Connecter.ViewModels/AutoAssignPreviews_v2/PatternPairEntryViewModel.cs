/*
 * Backs one slot of a pattern pair: the asset, the first preview or the second preview, chosen by
 * the entry type passed in. Three of these slots share a single FileWithImagesPair object; each
 * reads its own path out of the pair in RefreshData and writes it back in UpdatePair, which the
 * Filename setter triggers. Picking a file goes through an extension filter and a directory check
 * against the other paths already in the pair. It then sets FilePath and Filename in that order
 * and tells the owning auto-assign view model that the selection changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Connecter.Components.AutoAssignPreviews;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.AutoAssignPreviews_v2
{
    internal class PatternPairEntryViewModel : BaseViewModel
    {
        private readonly AutoAssignPreviewsViewModel_v2 mAutoAssignViewModel;
        private readonly IMessageDialog mMessageDialog;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        private readonly PatternPairEntryType mPatternPairEntryType;
        private FileWithImagesPair mFilenameWithImagesPair;
        private FileName mFilename;
        private FilePath mFilePath;
        private bool mIsVisible = true;
        private bool mIsFileSelected;
        private DelegateCommand mSelectFileCommand;
        private DelegateCommand mRemoveFileCommand;

        public bool IsVisible
        {
            get { return mIsVisible; }
            set
            {
                if (mIsVisible == value) return;
                mIsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Replacing the pair re-reads this slot's path and label from it. Assigning the same
        /// instance again returns early and refreshes nothing.
        /// </summary>
        public FileWithImagesPair FilenameWithImagesPair
        {
            get { return mFilenameWithImagesPair; }
            private set
            {
                if (mFilenameWithImagesPair == value) return;
                mFilenameWithImagesPair = value;
                OnPropertyChanged("FilenameWithImagesPair");
                RefreshData();
            }
        }

        public FileName Filename
        {
            get { return mFilename; }
            set
            {
                // UpdatePair runs before the equality check, so every assignment, even one that
                // repeats the current name, copies the current FilePath into this slot of the
                // shared pair. Callers therefore set FilePath first and Filename second; in the
                // reverse order the pair would receive the previous path.
                UpdatePair();
                if (mFilename == value) return;
                mFilename = value;
                OnPropertyChanged("Filename");
                // IsFileSelected is recomputed only when the name actually changes.
                RefreshIsFileSelected();
            }
        }

        public FilePath FilePath
        {
            get { return mFilePath; }
            private set
            {
                if (mFilePath == value) return;
                mFilePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        public bool IsFileSelected
        {
            get { return mIsFileSelected; }
            set
            {
                if (mIsFileSelected == value) return;
                mIsFileSelected = value;
                OnPropertyChanged("IsFileSelected");
            }
        }

        /// <summary>
        /// Set by RefreshData from the entry type: asset, preview 1, or optional preview 2.
        /// </summary>
        public string BrowseFileLabelText { get; private set; }

        public PatternPairMode PatternPairMode { get; private set; }

        public ICommand SelectFileCommand { get { return mSelectFileCommand; } }

        private async void SelectFileAction()
        {
            var patternPairEntryFileSelectFilter = DialogFilesFilter.ForExtensions(GetExtensions());
            var path = await mFileBrowserDialog.BrowseForFileAsync(patternPairEntryFileSelectFilter);
            // A null or empty result leaves the slot as it was.
            if (path.IsNotNullOrEmpty())
            {
                var validateResult = ValidateFolder(path);
                // On a failed check the error is shown and nothing is assigned, so the pair keeps
                // its previous path.
                if (validateResult.Status != ResultStatus.OK)
                {
                    await mMessageDialog.ShowErrorAsync(validateResult.ErrorMessage);
                    return;
                }

                // FilePath is set before Filename so that the Filename setter writes the new path
                // into the pair. The parent is notified only afterwards, when the pair already
                // holds the new path.
                FilePath = path;
                Filename = path.FileName;
                mAutoAssignViewModel.SelectedFileChanged();
            }
        }

        /// <summary>
        /// Checks the chosen path against the other slots' paths already in the pair. A check is
        /// skipped when that counterpart path is empty, so the first file picked into an empty pair
        /// always passes.
        /// </summary>
        private ValidateFolderResult ValidateFolder(FilePath filePath)
        {
            var validateResult = new ValidateFolderResult();

            switch (mPatternPairEntryType)
            {
                case PatternPairEntryType.Item:
                    // For the asset, each preview that is set must share a common parent directory
                    // with it. Because of the else-if, only the first failing preview's message is
                    // reported.
                    if (FilenameWithImagesPair.ImageFilePath1.IsNotNullOrEmpty()
                        && !filePath.HasCommonParentWith(FilenameWithImagesPair.ImageFilePath1))
                    {
                        validateResult.Status = ResultStatus.Failed;
                        validateResult.ErrorMessage =
                            "Select asset which has common directory with the preview";
                    }
                    else if (FilenameWithImagesPair.ImageFilePath2.IsNotNullOrEmpty()
                             && !filePath.HasCommonParentWith(FilenameWithImagesPair.ImageFilePath2))
                    {
                        validateResult.Status = ResultStatus.Failed;
                        validateResult.ErrorMessage =
                            "Select asset which has common directory with the preview";
                    }
                    break;

                case PatternPairEntryType.Preview1:
                    // A preview needs a common parent with the asset and the exact folder of the
                    // other preview. The two checks are separate ifs, so when both fail, the later
                    // same-folder message overwrites the first one.
                    if (FilenameWithImagesPair.FilePath.IsNotNullOrEmpty()
                        && !filePath.HasCommonParentWith(FilenameWithImagesPair.FilePath))
                    {
                        validateResult.Status = ResultStatus.Failed;
                        validateResult.ErrorMessage =
                            "Select preview which has common directory with the asset";
                    }
                    if (FilenameWithImagesPair.ImageFilePath2.IsNotNullOrEmpty()
                        && !filePath.IsFromSameDirectoryAs(FilenameWithImagesPair.ImageFilePath2))
                    {
                        validateResult.Status = ResultStatus.Failed;
                        validateResult.ErrorMessage =
                            "Select preview from the same folder as the other preview";
                    }
                    break;

                case PatternPairEntryType.Preview2:
                    // Mirrors the first preview's rules with the roles of the two previews
                    // swapped.
                    if (FilenameWithImagesPair.FilePath.IsNotNullOrEmpty()
                        && !filePath.HasCommonParentWith(FilenameWithImagesPair.FilePath))
                    {
                        validateResult.Status = ResultStatus.Failed;
                        validateResult.ErrorMessage =
                            "Select preview which has common directory with the asset";
                    }
                    if (FilenameWithImagesPair.ImageFilePath1.IsNotNullOrEmpty()
                        && !filePath.IsFromSameDirectoryAs(FilenameWithImagesPair.ImageFilePath1))
                    {
                        validateResult.Status = ResultStatus.Failed;
                        validateResult.ErrorMessage =
                            "Select preview from the same folder as the other preview";
                    }
                    break;
            }
            return validateResult;
        }

        /// <summary>
        /// The asset slot accepts the extensions of every item type except Unknown and Image, plus
        /// EXR, HDR, HDRI, PSD and AI added explicitly. Both preview slots accept only the image
        /// item type's extensions.
        /// </summary>
        private IReadOnlyList<FileExtension> GetExtensions()
        {
            if (mPatternPairEntryType == PatternPairEntryType.Item)
                return
                    mItemTypeSystem.ItemTypes.Where(t => t.TypeID != ItemTypeID.Unknown && t.TypeID != ItemTypeID.Image)
                        .SelectMany(t => t.AllExtensions)
                        .Concat(new[]
                        {
                            FileExtensions.EXR,
                            FileExtensions.HDR,
                            FileExtensions.HDRI,
                            FileExtensions.PSD,
                            FileExtensions.AI
                        })
                        .ToArray();

            return mItemTypeSystem.ImageItemType.AllExtensions.ToArray();
        }

        public ICommand RemoveFileCommand { get { return mRemoveFileCommand; } }

        /// <summary>
        /// Clears FilePath first so that the Filename setter writes null into this slot of the
        /// pair, then notifies the parent.
        /// </summary>
        private void RemoveFileAction()
        {
            FilePath = null;
            Filename = null;
            mAutoAssignViewModel.SelectedFileChanged();
        }

        public PatternPairEntryViewModel(
            AutoAssignPreviewsViewModel_v2 autoAssignViewModel,
            IItemTypeSystem itemTypeSystem,
            IFileBrowserDialog fileBrowserDialog,
            PatternPairMode patternPairMode,
            FileWithImagesPair filenameWithImagesPair,
            PatternPairEntryType patternPairEntryType,
            IMessageDialog messageDialog)
        {
            mAutoAssignViewModel = autoAssignViewModel;
            mItemTypeSystem = itemTypeSystem;
            mFileBrowserDialog = fileBrowserDialog;
            PatternPairMode = patternPairMode;
            FilenameWithImagesPair = filenameWithImagesPair;
            mPatternPairEntryType = patternPairEntryType;
            mMessageDialog = messageDialog;
            mSelectFileCommand = new DelegateCommand(SelectFileAction);
            mRemoveFileCommand = new DelegateCommand(RemoveFileAction);
            // Called again here, after the entry type is stored, because the pair assignment above
            // already ran RefreshData before that field was set.
            RefreshData();
        }

        /// <summary>
        /// Passing the pair already held does nothing, because the property setter returns early on
        /// the same reference.
        /// </summary>
        public void Refresh(FileWithImagesPair filenameWithImagesPair)
        {
            FilenameWithImagesPair = filenameWithImagesPair;
        }

        /// <summary>
        /// Pulls this slot's path out of the pair. When the path is empty, Filename is cleared.
        /// </summary>
        private void RefreshData()
        {
            switch (mPatternPairEntryType)
            {
                case PatternPairEntryType.Item:
                    FilePath = FilenameWithImagesPair.FilePath;
                    BrowseFileLabelText = "Browse asset";
                    break;

                case PatternPairEntryType.Preview1:
                    FilePath = FilenameWithImagesPair.ImageFilePath1;
                    BrowseFileLabelText = "Browse preview file 1";
                    break;

                case PatternPairEntryType.Preview2:
                    FilePath = FilenameWithImagesPair.ImageFilePath2;
                    BrowseFileLabelText = "Browse preview file 2 (optional)";
                    break;
            }

            if (FilePath.IsNotNullOrEmpty())
            {
                // Setting Filename here also runs UpdatePair, which writes the path just read back
                // into the same field of the pair.
                Filename = FilePath.FileName;
            }
            else
            {
                Filename = null;
            }
        }

        /// <summary>
        /// Copies FilePath into whichever field of the shared pair this slot owns, so sibling slots
        /// holding the same pair object see the change.
        /// </summary>
        private void UpdatePair()
        {
            switch (mPatternPairEntryType)
            {
                case PatternPairEntryType.Item:
                    FilenameWithImagesPair.FilePath = FilePath;
                    break;

                case PatternPairEntryType.Preview1:
                    FilenameWithImagesPair.ImageFilePath1 = FilePath;
                    break;

                case PatternPairEntryType.Preview2:
                    FilenameWithImagesPair.ImageFilePath2 = FilePath;
                    break;
            }
        }

        private void RefreshIsFileSelected()
        {
            // True when Filename is non-empty. It follows the name, not FilePath.
            IsFileSelected = Filename.IsNotNullOrEmpty();
        }
    }

    /// <summary>
    /// Outcome of ValidateFolder: starts as OK and switches to Failed, with a message, when a
    /// directory rule is broken.
    /// </summary>
    internal class ValidateFolderResult
    {
        public ResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }

        public ValidateFolderResult()
        {
            Status = ResultStatus.OK;
        }
    }
}
