/*
 * View model for a dialog that automatically assigns preview images to items. The user either
 * builds a new example pair (an asset plus one or two matching preview images) or picks one from a
 * saved history. Start checks permissions, the example pair, the file formats and the directory
 * mode, then builds match patterns from the example and records it in the history. It then
 * collects the repository paths and launches a background action. The history holds at most 20
 * entries and is written back to the settings provider after each change. The directory mode is
 * derived from where the preview images sit relative to the asset's folder, and is recomputed
 * whenever the mode, the history entry or the selected file changes.
 */
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.Common;
using Connecter.Components;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Components.FilenameAnalizer;
using Connecter.Composition;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.ViewModels.AutoAssignPreviews_v2
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("AutoAssignPreviewsViewModel_v2")]
    class AutoAssignPreviewsViewModel_v2 : CloseRequestViewModelBase
    {
        #region Constants

        /// <summary>
        /// Cap on saved history entries. When the history already holds this many, the oldest
        /// (first) entry is dropped before a new one is appended.
        /// </summary>
        private const int MAX_HISTORY_COUNT = 20;

        #endregion

        #region Fields

        /// <summary>
        /// Static, so it is shared by every instance and outlives each dialog; the NonShared policy
        /// creates a fresh instance per use. InitializeCurrentHistoryEntry uses this name to
        /// reselect the entry last used with Start.
        /// </summary>
        private static string mLastUsedHistoryEntryName;

        private readonly IMessageDialog mMessageDialog;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IItemPreviewsMatcher mItemPreviewsMatcher;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IPatternBuilderService mPatternBuilderService;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IRootRepositoriesContainer mRootRepositoriesContainer;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        private readonly IAutoAssignSettingsProvider mSettingsProvider;

        /// <summary>
        /// The editable example pair for New mode. The same instance is handed to
        /// PatternPairNewViewModel and, when saved, stored in a history entry.
        /// </summary>
        private FileWithImagesPair mPatternPairNew;
        private readonly ObservableCollectionEx<PatternPairHistoryEntry> mPatternPairHistory;
        private readonly ListCollectionView mPatternPairHistoryCollectionView;
        private PatternPairHistoryEntry mPatternPairHistoryEntry;
        private PatternPairMode mPatternPairMode; 

        private DelegateCommand mStartCommand;
        private DelegateCommand mDeleteCommand;

        #endregion

        #region Properties

        public ItemPreviewsMatchSettings_v2 Settings { get; set; }
        public ICollectionView PatternPairHistory { get { return mPatternPairHistoryCollectionView; } }

        /// <summary>
        /// Setting the same reference again does nothing. A new value raises a change notification
        /// and pushes the entry to the Existing child view, which also recomputes the directory
        /// mode.
        /// </summary>
        public PatternPairHistoryEntry PatternPairHistoryEntry
        {
            get { return mPatternPairHistoryEntry; }
            set
            {
                if (mPatternPairHistoryEntry == value)
                    return;

                mPatternPairHistoryEntry = value;

                OnPropertyChanged("PatternPairHistoryEntry");

                RefreshHistoryView();
            }
        }

        public bool IsPatternPairHistoryEmpty
        {
            get { return mPatternPairHistory.IsEmpty(); }
        }

        /// <summary>
        /// Unlike PatternPairHistoryEntry, this setter has no equality check, so every assignment
        /// refreshes both child views and the directory mode. Both child view models must therefore
        /// exist before the first assignment.
        /// </summary>
        public PatternPairMode PatternPairMode
        {
            get { return mPatternPairMode; }
            set
            {
                mPatternPairMode = value;
                OnPropertyChanged("PatternPairMode");
                OnPatternPairModeChanged();
            }
        }

        private void OnPatternPairModeChanged()
        {
            RefreshViewsPatternPairMode();
            RefreshSettingsDirectoryMode();
        }

        public PatternPairViewModel PatternPairNewViewModel { get; set; }
        public PatternPairViewModel PatternPairExistingViewModel { get; set; }
        
        #endregion

        #region Commands

        public ICommand StartCommand
        {
            get { return mStartCommand; }
        }

        private void StartAction()
        {
            try
            {
                // The permission check comes first, so a user without rights never reaches pattern
                // building or history changes.
                if(!mPermissionsManager.HasPermissionsFor(ItemPermissions.AddCustomPreviews))
                {
                    mMessageDialog.ShowErrorAsync("You don't have permissions to perform this action");
                    return;
                }

                // The source pair depends on the mode. New uses the editable pair only if it is
                // non-empty, and Existing uses the selected history entry's pair. If neither
                // applies, the value stays null and the next check shows the warning.
                FileWithImagesPair filenameWithImagesPair = null;
                if (PatternPairMode == PatternPairMode.New && mPatternPairNew.IsNotEmpty)
                {
                    filenameWithImagesPair = mPatternPairNew;
                }
                else if (PatternPairMode == PatternPairMode.Existing && PatternPairHistoryEntry.IsNotEmpty())
                {
                    filenameWithImagesPair = PatternPairHistoryEntry.FilenameWithImagesPair;
                }

                if (filenameWithImagesPair == null || filenameWithImagesPair.FilePath.IsNullOrEmpty() || !filenameWithImagesPair.HasAtLeasOneImage)
                {
                    mMessageDialog.ShowWarnAsync("Add an asset and one or two mathing previews.", "Got it");
                    return;
                }
                if (!Settings.ItemsFileFormats.Any())
                {
                    mMessageDialog.ShowWarnAsync("Select item formats first", "Got it");
                    return;
                }
                if (!Settings.ImagesFileFormats.Any())
                {
                    mMessageDialog.ShowWarnAsync("Select image formats first", "Got it");
                    return;
                }
                if (Settings.DirectoryMode == ItemPreviewMatchDirectoryMode.None)
                {
                    mMessageDialog.ShowErrorAsync("Invalid directory mode");
                    return;
                }

                // The current settings are handed to the provider before pattern building. Any
                // exception here is swallowed, so Start continues with the in-memory Settings.
                try
                {
                    mSettingsProvider.Settings = Settings;
                }
                catch (Exception)
                {

                }

                // On success BuildPatterns replaces Settings.MatchPatternPairs, which the
                // background action later receives through Settings.
                bool builtPatternSuccessfully = BuildPatterns(filenameWithImagesPair);
                if (!builtPatternSuccessfully)
                {
                    mMessageDialog.ShowWarnAsync("Cannot find a matching pattern.\nTry another asset and matching preview example. ", "Got it");
                    return;
                }

                // History changes only after patterns were built. Existing mode just remembers the
                // entry name for next time, while New mode appends the example as a new history
                // entry.
                if (PatternPairMode == PatternPairMode.Existing && PatternPairHistoryEntry != null)
                {
                    mLastUsedHistoryEntryName = PatternPairHistoryEntry.Name;
                }
                else if (PatternPairMode == PatternPairMode.New && mPatternPairNew.IsNotEmpty)
                {
                    AddNewEntryToHistory();
                }

                // An empty result blocks Start only in the selected-folder modes. With AllFolders
                // and no root repositories, the action still starts with an empty list.
                var repositories = GetRepositories();
                if (repositories.IsEmpty())
                {
                    if (Settings.RepositoryMode == UseRepositoriesOption.SelectedFolder || Settings.RepositoryMode == UseRepositoriesOption.SelectedFolderAndSubfodlers)
                    {
                        CloseWindow();
                        mMessageDialog.ShowWarnAsync("Select a folder first.", "Got it");
                        return;
                    }
                }

                // ExecuteAsync is not awaited, so the window closes right after the action is
                // launched.
                StartAssignAction(repositories);

                CloseWindow();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while starting tool");
                mMessageDialog.ShowErrorAsync("Unexpected error occured");
            }

        }

        /// <summary>
        /// Returns false both when the builder reports a status other than OK and when it throws;
        /// the exception is logged. The caller turns false into the "Cannot find a matching
        /// pattern" warning.
        /// </summary>
        private bool BuildPatterns(FileWithImagesPair filenameWithImagesPair)
        {
            try
            {
                var buildResult = mPatternBuilderService.Build(new FileWithImagesPair[] { filenameWithImagesPair });

                if (buildResult.Status == PatternBuilderServiceResultStatus.OK)
                {
                    Settings.MatchPatternPairs = buildResult.PatternPairs.Select(p => CreatePair(p)).ToArray();
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while building pattern");

                return false;
            }
        }

        /// <summary>
        /// Converts a builder result into the v2 pair by turning each temporary pattern into a
        /// token-sequence filter. The item pattern, the adjusted image pattern and every folder
        /// level's pattern are converted, and each folder level keeps its level number. The
        /// analyzer options are passed through unchanged.
        /// </summary>
        private PreviewsMatchPatternPair_v2 CreatePair(PreviewsMatchPatternPair pair)
        {
            var adjustedImagesMatchPattern = pair.AdjustedImagesTempPattern.CreateTokenSequenceFilter();
            var adjustedFolderTempPattern = pair.FolderLevelDataList.Select(d =>
            {
                return new AutoAssignFolderLevelData(d.Level,d.AdjustedFolderTempPattern.CreateTokenSequenceFilter());
            }).ToArray();
            return new PreviewsMatchPatternPair_v2(pair.ItemsMatchPattern.CreateTokenSequenceFilter(), adjustedImagesMatchPattern, adjustedFolderTempPattern, 
                pair.AutoAssignFilenameAnalizerOptions, pair.AutoAssignFilenameAnalizerOptionsForFolder);
        }
        
        /// <summary>
        /// AllFolders returns every root repository's path. Any other mode returns only the
        /// selected repository's path, or an empty sequence when nothing is selected.
        /// </summary>
        private IEnumerable<DirectoryPath> GetRepositories()
        {
            if (Settings.RepositoryMode == UseRepositoriesOption.AllFolders)
            {
                return mRootRepositoriesContainer.Select(r => r.DirectoryPath).ToArray();
            }

            if(mCurrentStateService.SelectedRepository != null)
            {
                return new DirectoryPath[] { mCurrentStateService.SelectedRepository.DirectoryPath };
            }
            
            return Enumerable.Empty<DirectoryPath>();
    }

        private void StartAssignAction(IEnumerable<DirectoryPath> repositoryPaths)
        {
            var processHandler = new AutoAssignPreviewsAction(mMessageDialog, mItemPreviewsMatcher, mPopupNotificationsQueue, mBackgroundProcessesManager, new AutoAssignPreviewsActionParams("Auto-assign Previews", Settings, repositoryPaths));
            processHandler.ExecuteAsync();
        }

        public ICommand DeleteCommand
        {
            get { return mDeleteCommand; }
        }

        /// <summary>
        /// The index is read before removal so that a neighbour can be picked afterwards. Trace
        /// with [A,B,C]: deleting A leaves [B,C], and 0 &lt; 1 selects B. Deleting B leaves [A,C],
        /// 1 &lt; 1 fails, so index 0 selects A. Deleting C leaves [A,B], and index 1 selects B.
        /// </summary>
        private void DeleteAction()
        {
            var index = mPatternPairHistory.IndexOf(PatternPairHistoryEntry);

            RemoveEntryFromHistory();

            // When the history becomes empty, the dialog falls back to New mode and the binding
            // for IsPatternPairHistoryEmpty is notified.
            if(mPatternPairHistory.IsEmpty())
            {
                PatternPairMode = PatternPairMode.New;
                RefreshIsPatternPairHistoryEmpty();
            }
            else if(mPatternPairHistory.Count == 1)
            {
                PatternPairHistoryEntry = mPatternPairHistory[0];
            }
            else if(index < mPatternPairHistory.Count - 1)
            {
                PatternPairHistoryEntry = mPatternPairHistory.ElementAt(index);
            }
            else if(index - 1 >= 0)
            {
                PatternPairHistoryEntry = mPatternPairHistory.ElementAt(index - 1);
            }

            // Names are position based, so after a removal the remaining entries are renumbered
            // from 1 and the history is saved again.
            RefreshHistoryEntryNames();
        }

        private void RefreshIsPatternPairHistoryEmpty()
        {
            OnPropertyChanged("IsPatternPairHistoryEmpty");
        }

        public DelegateCommand CancelCommand { get; private set; }
        private void CancelCommandAction()
        {
            RaiseCloseRequest();
        }

        #endregion

        /// <summary>
        /// The order of steps matters. The current history entry must be set before
        /// PatternPairExistingViewModel is built, because that view model is given the entry's
        /// pair. The mode must be set only after both child view models exist, because the
        /// PatternPairMode setter calls into both.
        /// </summary>
        [ImportingConstructor]
        public AutoAssignPreviewsViewModel_v2(IMessageDialog messageDialog, IItemTypeSystem itemTypeSystem, IFileBrowserDialog fileBrowserDialog,
            IPermissionsManager permissionsManager, IItemPreviewsMatcher itemPreviewsMatcher, ICurrentStateService currentStateService,
            IPatternBuilderService patternBuilderService, IPopupNotificationsQueue popupNotificationsQueue, IRootRepositoriesContainer  rootRepositoriesContainer,
            IComponentSettingsProvider componentSettingsProvider, IBackgroundProcessesManager backgroundProcessesManager, IAutoAssignSettingsProvider autoAssignSettingsProvider)
        {
            mMessageDialog = messageDialog;
            mPermissionsManager = permissionsManager;
            mItemPreviewsMatcher = itemPreviewsMatcher;
            mCurrentStateService = currentStateService;
            mPatternBuilderService = patternBuilderService;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mRootRepositoriesContainer = rootRepositoriesContainer;
            mBackgroundProcessesManager = backgroundProcessesManager;
            mSettingsProvider = autoAssignSettingsProvider;

            Settings = mSettingsProvider.Settings;

            // The persisted history is wrapped in an observable collection, and the collection
            // view exposed as PatternPairHistory is built over it.
            mPatternPairHistory = new ObservableCollectionEx<PatternPairHistoryEntry>(mSettingsProvider.PatternHistory);
            mPatternPairHistoryCollectionView = new ListCollectionView(mPatternPairHistory);

            mPatternPairNew = new FileWithImagesPair();

            // At this point PatternPairExistingViewModel is still null, so RefreshHistoryView,
            // which this triggers, skips its child refresh.
            InitializeCurrentHistoryEntry();

            PatternPairNewViewModel = new PatternPairViewModel(this, itemTypeSystem, fileBrowserDialog, PatternPairMode.New, mPatternPairNew, messageDialog);
            PatternPairExistingViewModel = new PatternPairViewModel(this, itemTypeSystem, fileBrowserDialog, PatternPairMode.Existing, PatternPairHistoryEntry.FilenameWithImagesPair, messageDialog);
            
            InitializePatternPairmode();

            mStartCommand = new DelegateCommand(StartAction);
            mDeleteCommand = new DelegateCommand(DeleteAction);
            this.CancelCommand = new DelegateCommand(this.CancelCommandAction);
        }

        /// <summary>
        /// An empty history gets a blank placeholder entry, so the Existing child view always has
        /// an entry to read. Otherwise the last-used name is matched case-insensitively, falling
        /// back to the last entry in the list, which is the most recently added.
        /// </summary>
        private void InitializeCurrentHistoryEntry()
        {
            if (mPatternPairHistoryCollectionView.IsEmpty)
            {
                PatternPairHistoryEntry = new PatternPairHistoryEntry();
                return;
            }
            
            PatternPairHistoryEntry entry = null;
            if (mLastUsedHistoryEntryName.IsNotNullOrEmpty())
            {
                entry = mPatternPairHistory.FirstOrDefault(e => StringMatcher.ExactMatchNoCase(e.Name, mLastUsedHistoryEntryName));
            }

            PatternPairHistoryEntry = entry == null ? mPatternPairHistory.Last() : entry;
        }
        
        /// <summary>
        /// Existing mode is the default whenever any history exists; otherwise the dialog starts in
        /// New mode.
        /// </summary>
        private void InitializePatternPairmode()
        {
            if (mPatternPairHistoryCollectionView.IsEmpty)
            {
                PatternPairMode = PatternPairMode.New;
                return;
            }

            PatternPairMode = PatternPairMode.Existing;
        }

        /// <summary>
        /// Called when the user picks a different file, so that the directory mode follows the new
        /// paths.
        /// </summary>
        internal void SelectedFileChanged()
        {
            RefreshSettingsDirectoryMode();
        }

        private void RefreshViewsPatternPairMode()
        {
            PatternPairNewViewModel.RefreshPatternPairMode(PatternPairMode);
            PatternPairExistingViewModel.RefreshPatternPairMode(PatternPairMode);
        }

        /// <summary>
        /// The null guard covers calls made during construction, before the Existing child view
        /// model is created.
        /// </summary>
        private void RefreshHistoryView()
        {
            if (PatternPairExistingViewModel != null)
            {
                PatternPairExistingViewModel.RefreshHistoryEntry(PatternPairHistoryEntry);
                RefreshSettingsDirectoryMode();
            }
        }

        /// <summary>
        /// Example: with 20 entries, the first is removed and the remaining 19 are renamed 1 to 19,
        /// so the new entry becomes 20. With 3 entries, the new entry is named 4. The entry holds
        /// the mPatternPairNew instance itself.
        /// </summary>
        private void AddNewEntryToHistory()
        {
            if (mPatternPairHistory.Count == MAX_HISTORY_COUNT)
            {
                mPatternPairHistory.RemoveFirst();
                RefreshHistoryEntryNames();
            }

            var entry = new PatternPairHistoryEntry
            {
                FilenameWithImagesPair = mPatternPairNew
            };

            entry.UpdateName(mPatternPairHistory.Count + 1);
            mPatternPairHistory.Add(entry);

            SaveHistory();
        }

        /// <summary>
        /// Removes the currently selected entry and persists at once. DeleteAction then chooses the
        /// next selection.
        /// </summary>
        private void RemoveEntryFromHistory()
        {
            mPatternPairHistory.Remove(PatternPairHistoryEntry);

            SaveHistory();
        }

        /// <summary>
        /// Names are 1-based positions; entry i gets the name for i + 1.
        /// </summary>
        private void RefreshHistoryEntryNames()
        {
            for (int i = 0; i < mPatternPairHistory.Count; i++)
            {
                mPatternPairHistory[i].UpdateName(i + 1);
            }

            SaveHistory();
        }

        /// <summary>
        /// The pair inspected is the one shown for the current mode. The pair needs an asset path
        /// and at least one image path, otherwise the mode falls to None, which StartAction rejects
        /// with "Invalid directory mode".
        /// </summary>
        private void RefreshSettingsDirectoryMode()
        {
            FileWithImagesPair fileWithImagesPair = null;
            switch (PatternPairMode)
            {
                case PatternPairMode.New:
                    fileWithImagesPair = PatternPairNewViewModel.FilenameWithImagesPair;
                    break;
                case PatternPairMode.Existing:
                    fileWithImagesPair = PatternPairExistingViewModel.FilenameWithImagesPair;
                    break;
            }

            if (fileWithImagesPair != null && fileWithImagesPair.IsNotEmpty && fileWithImagesPair.FilePath.IsNotNullOrEmpty())
            {
                if (fileWithImagesPair.ImageFilePath1.IsNotNullOrEmpty() || fileWithImagesPair.ImageFilePath2.IsNotNullOrEmpty())
                {
                    var fileDirectoryPath = fileWithImagesPair.FilePath.DirectoryPath;
                    // With both images present, the three-argument overload decides. With one
                    // image, only that image's folder is compared to the asset's folder.
                    if (fileWithImagesPair.ImageFilePath1.IsNotNullOrEmpty() && fileWithImagesPair.ImageFilePath2.IsNotNullOrEmpty())
                    {
                        Settings.DirectoryMode = GetDirectoryMode(fileDirectoryPath, fileWithImagesPair.ImageFilePath1.DirectoryPath, fileWithImagesPair.ImageFilePath2.DirectoryPath);
                        return;
                    }
                    else if (fileWithImagesPair.ImageFilePath1.IsNotNullOrEmpty())
                    {
                        Settings.DirectoryMode = GetDirectoryMode(fileDirectoryPath, fileWithImagesPair.ImageFilePath1.DirectoryPath);
                        return;
                    }
                    else if (fileWithImagesPair.ImageFilePath2.IsNotNullOrEmpty())
                    {
                        Settings.DirectoryMode = GetDirectoryMode(fileDirectoryPath, fileWithImagesPair.ImageFilePath2.DirectoryPath);
                        return;
                    }
                }
            }

            Settings.DirectoryMode = ItemPreviewMatchDirectoryMode.None;
        }

        /// <summary>
        /// The whole in-memory collection is handed back to the provider. Failures are logged and
        /// swallowed, so the dialog keeps working with unsaved history.
        /// </summary>
        private void SaveHistory()
        {
            try
            {
                mSettingsProvider.PatternHistory = mPatternPairHistory;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while saving history");
            }
        }

        /// <summary>
        /// Maps the image folder's position relative to the asset folder. A different hierarchy, or
        /// any unlisted position, yields None.
        /// </summary>
        private ItemPreviewMatchDirectoryMode GetDirectoryMode(DirectoryPath fileDirectoryPath, DirectoryPath imageDirectoryPath)
        {
            var relativePosition = fileDirectoryPath.GetRelativePositionOf(imageDirectoryPath);
            switch (relativePosition)
            {
                case RelativeDirectoryPosition.SameDirectory:
                    return ItemPreviewMatchDirectoryMode.SameDirectory;
                case RelativeDirectoryPosition.Subdirectory:
                    return ItemPreviewMatchDirectoryMode.Subdirectories;
                case RelativeDirectoryPosition.ParentDirectory:
                    return ItemPreviewMatchDirectoryMode.ParentDirectory;
                case RelativeDirectoryPosition.SameLevel:
                    return ItemPreviewMatchDirectoryMode.SameLevelDirectories;
                case RelativeDirectoryPosition.DifferentHierarchy:
                    return ItemPreviewMatchDirectoryMode.None;
                default:
                    return ItemPreviewMatchDirectoryMode.None;
            }
        }

        /// <summary>
        /// If both image folders share a parent, the first image alone decides. For example, an
        /// asset in root/a with images in root/a/x and root/a/y gives parents root/a and root/a,
        /// and x is a subdirectory, so the result is Subdirectories. Otherwise both images must
        /// agree on same directory, subdirectory or same level; any mix yields None.
        /// </summary>
        private ItemPreviewMatchDirectoryMode GetDirectoryMode(DirectoryPath fileDirectoryPath, DirectoryPath imageDirectoryPath1, DirectoryPath imageDirectoryPath2)
        {
            if (imageDirectoryPath1.Parent == imageDirectoryPath2.Parent)
            {
                return GetDirectoryMode(fileDirectoryPath, imageDirectoryPath1);
            }
            else if (fileDirectoryPath == imageDirectoryPath1 && fileDirectoryPath == imageDirectoryPath2)
            {
                return ItemPreviewMatchDirectoryMode.SameDirectory;
            }
            else if (fileDirectoryPath.IsParentOf(imageDirectoryPath1) && fileDirectoryPath.IsParentOf(imageDirectoryPath2))
            {
                return ItemPreviewMatchDirectoryMode.Subdirectories;
            }
            else if (fileDirectoryPath.Parent == imageDirectoryPath1.Parent && fileDirectoryPath.Parent == imageDirectoryPath2.Parent)
            {
                return ItemPreviewMatchDirectoryMode.SameLevelDirectories;
            }

            return ItemPreviewMatchDirectoryMode.None;
        }
    }
}
