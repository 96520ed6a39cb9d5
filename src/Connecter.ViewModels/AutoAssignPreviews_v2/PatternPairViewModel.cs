/*
 * Groups the three slot view models for one asset-and-previews pair, all built around the same
 * FileWithImagesPair object. Setting a new pair pushes it into each slot, then recomputes which
 * slots are shown. In the existing-pattern view mode fixed at construction, a slot is visible only
 * when its path in the pair is non-empty. A history entry can replace the current pair, and a
 * newly constructed pair is used when there is no entry.
 */
using Connecter.Components.AutoAssignPreviews;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.ViewModels.AutoAssignPreviews_v2
{
    internal class PatternPairViewModel : BaseViewModel
    {
        /// <summary>
        /// View mode captured once in the constructor; the visibility rules read this field, not
        /// PatternPairMode.
        /// </summary>
        private PatternPairMode mViewMode;
        private FileWithImagesPair mFilenameWithImagesPair;
        private PatternPairMode mPatternPairMode;

        public FileWithImagesPair FilenameWithImagesPair
        {
            get { return mFilenameWithImagesPair; }
            set
            {
                if (mFilenameWithImagesPair == value) return;
                mFilenameWithImagesPair = value;
                OnPropertyChanged("FilenameWithImagesPair");
                RefreshViews();
                RefreshVisibility();
            }
        }

        public PatternPairMode PatternPairMode
        {
            get { return mPatternPairMode; }
            private set
            {
                if (mPatternPairMode == value) return;
                mPatternPairMode = value;
                OnPropertyChanged("PatternPairMode");
                // Changing the mode re-runs RefreshVisibility, whose outcome depends on the
                // constructor's view mode rather than on this value.
                RefreshVisibility();
            }
        }

        public PatternPairEntryViewModel PatternPairEntryItemViewModel { get; private set; }

        public PatternPairEntryViewModel PatternPairEntryPreview1ViewModel { get; private set; }

        public PatternPairEntryViewModel PatternPairEntryPreview2ViewModel { get; private set; }

        public PatternPairViewModel(
            AutoAssignPreviewsViewModel_v2 autoAssignViewModel,
            IItemTypeSystem itemTypeSystem,
            IFileBrowserDialog fileBrowserDialog,
            PatternPairMode viewMode,
            FileWithImagesPair filenameWithImagesPair,
            IMessageDialog messageDialog)
        {
            // Every slot receives the same pair instance and view mode, so a path written by one
            // slot is in the pair the others read.
            PatternPairEntryItemViewModel = new PatternPairEntryViewModel(
                autoAssignViewModel,
                itemTypeSystem,
                fileBrowserDialog,
                viewMode,
                filenameWithImagesPair,
                PatternPairEntryType.Item,
                messageDialog);

            PatternPairEntryPreview1ViewModel = new PatternPairEntryViewModel(
                autoAssignViewModel,
                itemTypeSystem,
                fileBrowserDialog,
                viewMode,
                filenameWithImagesPair,
                PatternPairEntryType.Preview1,
                messageDialog);

            PatternPairEntryPreview2ViewModel = new PatternPairEntryViewModel(
                autoAssignViewModel,
                itemTypeSystem,
                fileBrowserDialog,
                viewMode,
                filenameWithImagesPair,
                PatternPairEntryType.Preview2,
                messageDialog);

            // The slots already hold this pair, so assigning it here runs RefreshViews and
            // RefreshVisibility. mViewMode is set first, so that run already hides the empty slots
            // of an existing pattern.
            mViewMode = viewMode;
            FilenameWithImagesPair = filenameWithImagesPair;
        }

        public void RefreshPatternPairMode(PatternPairMode patternPairMode)
        {
            PatternPairMode = patternPairMode;
        }

        public void RefreshHistoryEntry(PatternPairHistoryEntry patternPairHistoryEntry)
        {
            // A null entry replaces the current pair with a newly constructed one instead of
            // leaving the old paths in place.
            if (patternPairHistoryEntry != null)
                FilenameWithImagesPair = patternPairHistoryEntry.FilenameWithImagesPair;
            else
                FilenameWithImagesPair = new FileWithImagesPair();
        }

        /// <summary>
        /// Each slot re-reads its own field from the pair. A slot that already holds this instance
        /// skips the refresh.
        /// </summary>
        private void RefreshViews()
        {
            PatternPairEntryItemViewModel.Refresh(FilenameWithImagesPair);
            PatternPairEntryPreview1ViewModel.Refresh(FilenameWithImagesPair);
            PatternPairEntryPreview2ViewModel.Refresh(FilenameWithImagesPair);
        }

        private void RefreshVisibility()
        {
            // Outside the existing mode, visibility is left untouched, so each slot keeps the
            // value it already had, which starts as true.
            if (mViewMode == PatternPairMode.Existing)
            {
                PatternPairEntryItemViewModel.IsVisible = FilenameWithImagesPair.FilePath.IsNotNullOrEmpty();
                PatternPairEntryPreview1ViewModel.IsVisible =
                    FilenameWithImagesPair.ImageFilePath1.IsNotNullOrEmpty();
                PatternPairEntryPreview2ViewModel.IsVisible =
                    FilenameWithImagesPair.ImageFilePath2.IsNotNullOrEmpty();
            }
        }
    }
}
