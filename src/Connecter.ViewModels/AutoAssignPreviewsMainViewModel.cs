/*
 * Backs the main auto-assign previews dialog by showing a shared IItemPreviewsMatchSettings object
 * as bindable labels and pattern preview lists, and by writing the chosen repository scope back
 * into that object when a search is run. The constructor fills every display property from the
 * settings and subscribes to their PropertyChanged event. Edits made in the details windows that
 * the settings commands open therefore come back through the handler, and OnDispose removes that
 * subscription. Running the search checks permission and repository state, hands the chosen
 * directories to an AutoAssignPreviewsAction, and then asks the view to close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Connecter.Composition;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;
using Connecter.Services;
using Connecter.ViewModels.AutoAssignPreviews_v2;
using Connecter.Model.BusinessObjects;
using System.Windows.Data;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Under the NonShared creation policy, each import builds a new instance, so each dialog holds
    /// its own subscription to the shared settings object.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("AutoAssignPreviewsMainViewModel")]
    internal class AutoAssignPreviewsMainViewModel : CloseRequestViewModelBase
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IItemPreviewsMatcher mItemPreviewsMatcher;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IItemPreviewsMatchSettings mMatchSettings;
        private readonly IRootRepositoriesContainer mRepositoriesContainer;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        private readonly IAutoAssignPreviewsPresenterService mAutoAssignPreviewsPresenterService;

        /// <summary>
        /// Holds the preview entries for the model file name pattern; the view binds to the
        /// ListCollectionView that wraps it rather than to the collection itself.
        /// </summary>
        private readonly ObservableCollectionEx<PatternEntryPreviewViewModel> mModelFilesMatchPatternEntriesPreviews;
        private readonly ListCollectionView mModelFilesMatchPatternEntriesPreviewsCollectionView;

        private string mModelFilesFormats;

        private readonly ObservableCollectionEx<PatternEntryPreviewViewModel> mImageFilesMatchPatternEntriesPreviews;
        private readonly ListCollectionView mImageFilesMatchPatternEntriesPreviewsCollectionView;

        private string mImageFilesFormats;

        /// <summary>
        /// The view-side scope choice, mapped to and from the components enum of the same name that
        /// the settings object stores.
        /// </summary>
        private AutoAssignPreviewsRepositoryMode mRepositoryMode;
        private bool mIsIncludeSubrepositoriesOptionEnabled;
        private bool mIsIncludeSubrepositoriesSelected;
        private string mImageFoldersMode;
        /// <summary>
        /// Starts true; OpenWindow sets it to false only for the duration of a details window call.
        /// </summary>
        private bool mShowWindow = true;

        // public properties
        public bool ShowWindow
        {
            get { return mShowWindow; }
            set
            {
                if (mShowWindow == value) { return; }
                mShowWindow = value;
                this.OnPropertyChanged(nameof(ShowWindow));
            }
        }

        public ICollectionView ModelFilesMatchPatternEntriesPreviews
        {
            get { return mModelFilesMatchPatternEntriesPreviewsCollectionView; }
        }

        public string ModelFilesFormats
        {
            get { return mModelFilesFormats; }
            set
            {
                // String.Equals treats two nulls as equal, so assigning null over null raises no
                // notification.
                if (String.Equals(mModelFilesFormats, value)) { return; }
                mModelFilesFormats = value;
                this.OnPropertyChanged(nameof(ModelFilesFormats));
            }
        }

        public ICollectionView ImageFilesMatchPatternEntriesPreviews
        {
            get { return mImageFilesMatchPatternEntriesPreviewsCollectionView; }
        }

        public string ImageFilesFormats
        {
            get { return mImageFilesFormats; }
            set
            {
                if (String.Equals(mImageFilesFormats, value)) { return; }
                mImageFilesFormats = value;
                OnPropertyChanged(nameof(ImageFilesFormats));
            }
        }

        public AutoAssignPreviewsRepositoryMode RepositoryMode
        {
            get { return mRepositoryMode; }
            set
            {
                if (mRepositoryMode == value) { return; }
                mRepositoryMode = value;
                // The subrepositories option applies only to a single selected folder. Disabling
                // it keeps IsIncludeSubrepositoriesSelected as it was, and the run action ignores
                // that value in AllFolders mode.
                IsIncludeSubrepositoriesOptionEnabled = mRepositoryMode == AutoAssignPreviewsRepositoryMode.SelectedFolder;
                OnPropertyChanged(nameof(RepositoryMode));
            }
        }

        public bool IsIncludeSubrepositoriesOptionEnabled
        {
            get { return mIsIncludeSubrepositoriesOptionEnabled; }
            set
            {
                if (mIsIncludeSubrepositoriesOptionEnabled.Equals(value)) { return; }
                mIsIncludeSubrepositoriesOptionEnabled = value;
                OnPropertyChanged(nameof(IsIncludeSubrepositoriesOptionEnabled));
            }
        }

        public bool IsIncludeSubrepositoriesSelected
        {
            get { return mIsIncludeSubrepositoriesSelected; }
            set
            {
                if (mIsIncludeSubrepositoriesSelected.Equals(value)) { return; }
                mIsIncludeSubrepositoriesSelected = value;
                OnPropertyChanged(nameof(IsIncludeSubrepositoriesSelected));
            }
        }

        public string ImageFoldersMode
        {
            get { return mImageFoldersMode; }
            set
            {
                if (String.Equals(mImageFoldersMode, value)) { return; }
                mImageFoldersMode = value;
                OnPropertyChanged(nameof(ImageFoldersMode));
            }
        }

        // commands
        private readonly DelegateCommand mShow3DFilesSettingsCommand;
        public ICommand Show3DFilesSettingsCommand { get { return mShow3DFilesSettingsCommand; } }
        private void Show3DFilesSettingsAction()
        {
            OpenWindow(AutoAssignPreviewsDetailsWindowMode.ModelFiles);
            // Recomputes the label after the details window returns, so the summary matches the
            // current counts even if no change notification arrived.
            Set3DFileFormats();
        }

        private readonly DelegateCommand mShowImagesSettingsCommand;
        public ICommand ShowImagesSettingsCommand { get { return mShowImagesSettingsCommand; } }
        private void ShowImagesSettingsAction()
        {
            OpenWindow(AutoAssignPreviewsDetailsWindowMode.ImageFiles);
            // Recomputes the image formats label after the details window returns, in the same way
            // as the model formats.
            SetImageFileFormats();
        }
        

        private readonly DelegateCommand mShowFoldersSettingsCommand;
        public ICommand ShowFoldersSettingsCommand { get { return mShowFoldersSettingsCommand;  } }
        private void ShowFoldersSettingsAction()
        {
            OpenWindow(AutoAssignPreviewsDetailsWindowMode.Folders);
        }

        private readonly DelegateCommand mShowItemPreviewsSettingsCommand;
        public ICommand ShowItemPreviewsSettingsCommand { get { return mShowItemPreviewsSettingsCommand; } }
        private void ShowItemPreviewsSettingsAction()
        {
            OpenWindow(AutoAssignPreviewsDetailsWindowMode.Previews);
        }

        private readonly DelegateCommand mRunFindItemPreviewsCommand;
        public ICommand RunFindItemPreviewsCommand { get { return mRunFindItemPreviewsCommand; } }
        private void RunFindItemPreviewsAction()
        {
            // Permission is checked first; if it fails, an error is shown and the settings and the
            // dialog stay unchanged.
            if (!mPermissionsManager.HasPermissionsFor(ItemPermissions.AddCustomPreviews))
            {
                mMessageDialog.ShowError("You don't have permissions to perform this action", "OK");
                return;
            }

            if (RepositoryMode == AutoAssignPreviewsRepositoryMode.SelectedFolder)
            {
                // The settings are written before the selected repository is checked, so they keep
                // SelectedFolder and the subrepositories choice even when the method stops because
                // no repository is selected.
                mMatchSettings.RepositoryMode = Connecter.Components.AutoAssignPreviews.AutoAssignPreviewsRepositoryMode.SelectedFolder;
                mMatchSettings.IncludeSubrepositories = IsIncludeSubrepositoriesSelected;
                var repository = mCurrentStateService.SelectedRepository;
                if (repository == null)
                {
                    mMessageDialog.ShowError("There is no selected repository", "OK");
                    return;
                }
            }
            else
            {
                if (!mRepositoriesContainer.Any())
                {
                    mMessageDialog.ShowError("There are no repositories added", "OK");
                    return;
                }
                
                mMatchSettings.RepositoryMode = Connecter.Components.AutoAssignPreviews.AutoAssignPreviewsRepositoryMode.AllFolders;
                mMatchSettings.IncludeSubrepositories = true; // root child repositories cannot be subrepositories anyway
            }

            // This second pass branches on the mode just stored in the settings. Each path through
            // the first pass either returned or set that mode, so it agrees with RepositoryMode
            // here.
            if (mMatchSettings.RepositoryMode == Connecter.Components.AutoAssignPreviews.AutoAssignPreviewsRepositoryMode.AllFolders)
            {
                // Takes one directory per root repository; the check above has already made sure
                // there is at least one.
                var directories = mRepositoriesContainer.Select(r => r.DirectoryPath).ToArray();
                if (directories.Any())
                {
                    FindItemPreviews(directories);
                }
            }
            else
            {
                var repository = mCurrentStateService.SelectedRepository;
                if (repository != null)
                {
                    // Passes only the selected repository's directory; whether subrepositories are
                    // searched is left to mMatchSettings.IncludeSubrepositories.
                    FindItemPreviews(new [] { repository.DirectoryPath });
                }
            }

            // Reached only when every check passed, after the action has been started.
            RaiseCloseRequest();
        }

        private void FindItemPreviews(IEnumerable<DirectoryPath> directories)
        {
            // Receives the shared settings instance together with the directory list and a fixed
            // title for the process.
            var action = new AutoAssignPreviewsAction(
                mMessageDialog, 
                mItemPreviewsMatcher, 
                mPopupNotificationsQueue, 
                mBackgroundProcessesManager, 
                new AutoAssignPreviewsActionParams(
                    "Auto-assign Previews (Legacy)",
                    mMatchSettings,
                    directories));
            
            // The call is not awaited, so control returns straight to RunFindItemPreviewsAction,
            // which then raises the close request.
            action.ExecuteAsync();
        }

        private readonly DelegateCommand mShowLearnMoreCommand;
        public ICommand ShowLearnMoreCommand { get { return mShowLearnMoreCommand; } }
        private void ShowLearnMoreAction()
        {
            // Opens a fixed external page through WindowsUtils.TryOpenUrl.
            WindowsUtils.TryOpenUrl("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID");
        }

        //constructor
        [ImportingConstructor]
        public AutoAssignPreviewsMainViewModel(
            IMessageDialog messageDialog,
            IPermissionsManager permissionsManager,
            IRootRepositoriesContainer repositoriesContainer, 
            IItemPreviewsMatchSettings matchSettings, 
            ICurrentStateService currentStateService,
            IAutoAssignPreviewsPresenterService autoAssignPreviewsService,
            IBackgroundProcessesManager backgroundProcessesManager,
            IPopupNotificationsQueue popupNotificationsQueue,
            IItemPreviewsMatcher itemPreviewsMatcher)
        {
            mMessageDialog = messageDialog;
            mMatchSettings = matchSettings;
            mPermissionsManager = permissionsManager;
            mCurrentStateService = currentStateService;
            mItemPreviewsMatcher = itemPreviewsMatcher;

            mRepositoriesContainer = repositoriesContainer;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mBackgroundProcessesManager = backgroundProcessesManager;
            mAutoAssignPreviewsPresenterService = autoAssignPreviewsService;

            // Both collections must exist before SetPropertiesFromMatchSettings runs at the end of
            // the constructor, because it fills them.
            mModelFilesMatchPatternEntriesPreviews = new ObservableCollectionEx<PatternEntryPreviewViewModel>();
            mModelFilesMatchPatternEntriesPreviewsCollectionView = new ListCollectionView(mModelFilesMatchPatternEntriesPreviews);

            mImageFilesMatchPatternEntriesPreviews = new ObservableCollectionEx<PatternEntryPreviewViewModel>();
            mImageFilesMatchPatternEntriesPreviewsCollectionView = new ListCollectionView(mImageFilesMatchPatternEntriesPreviews);

            // While subscribed, the settings object's event keeps this instance reachable, until
            // OnDispose detaches the handler.
            mMatchSettings.PropertyChanged += OnMatchSettingsPropertyChangedEventHandler;

            mShow3DFilesSettingsCommand = new DelegateCommand(Show3DFilesSettingsAction);
            mShowImagesSettingsCommand = new DelegateCommand(ShowImagesSettingsAction);
            mShowFoldersSettingsCommand = new DelegateCommand(ShowFoldersSettingsAction);
            mShowItemPreviewsSettingsCommand = new DelegateCommand(ShowItemPreviewsSettingsAction);
            
            mRunFindItemPreviewsCommand = new DelegateCommand(RunFindItemPreviewsAction);
            mShowLearnMoreCommand = new DelegateCommand(ShowLearnMoreAction);

            SetPropertiesFromMatchSettings();
        }

        private void SetPropertiesFromMatchSettings()
        {
            Set3DFilesMatchPattern();
            Set3DFileFormats();
            SetImageFilesMatchPattern();
            SetImageFileFormats();
            SetImageFoldersMode();

            // Maps the settings enum onto the view enum, and any value other than SelectedFolder
            // becomes AllFolders. If the mapped value equals the field's current value, the setter
            // returns early and IsIncludeSubrepositoriesOptionEnabled keeps its default of false.
            RepositoryMode = mMatchSettings.RepositoryMode == Connecter.Components.AutoAssignPreviews.AutoAssignPreviewsRepositoryMode.SelectedFolder ? 
                AutoAssignPreviewsRepositoryMode.SelectedFolder : 
                AutoAssignPreviewsRepositoryMode.AllFolders;
            IsIncludeSubrepositoriesSelected = mMatchSettings.IncludeSubrepositories;
        }

        /// <summary>
        /// Rebuilds the model file pattern preview from scratch, with one preview per pattern
        /// entry. A writable entry shows its value and a fixed entry shows its descriptor's display
        /// name. For example, a pattern with one writable entry holding "_img" and one fixed entry
        /// produces "_img", then the fixed entry's display name, then ".ext".
        /// </summary>
        private void Set3DFilesMatchPattern()
        {
            mModelFilesMatchPatternEntriesPreviews.Clear();
            foreach (IMatchPatternEntry entry in mMatchSettings.ItemsMatchPattern.PatternEntries)
            {
                var patternEntry = new PatternEntryPreviewViewModel(entry.Descriptor.IsEntryWritable ? entry.Value : entry.Descriptor.EntryDisplayName);
                mModelFilesMatchPatternEntriesPreviews.Add(patternEntry);
            }
            // A trailing extension placeholder with empty extra fields is appended, so the list is
            // always one entry longer than the pattern, and an empty pattern still shows ".ext".
            mModelFilesMatchPatternEntriesPreviews.Add(new PatternEntryPreviewViewModel(".ext", string.Empty, string.Empty));
        }

        private void Set3DFileFormats()
        {
            // Only the counts are compared, not which formats they are. For example, 5 active out
            // of 5 supported gives "all file formats", and 3 out of 5 gives "filtered file
            // formats".
            var currentActiveCount = mMatchSettings.ItemsFileFormats.Count();
            var currentSupportedCount = mMatchSettings.SupportedFileFormats.Count();

            ModelFilesFormats = (currentActiveCount == currentSupportedCount) ? "all file formats" : "filtered file formats";
        }

        /// <summary>
        /// Repeats the Set3DFilesMatchPattern rebuild for the image file pattern and its own
        /// collection, including the trailing ".ext" placeholder.
        /// </summary>
        private void SetImageFilesMatchPattern()
        {
            mImageFilesMatchPatternEntriesPreviews.Clear();
            foreach (IMatchPatternEntry entry in mMatchSettings.ImageFilesMatchPattern.PatternEntries)
            {
                var patternEntry = new PatternEntryPreviewViewModel(entry.Descriptor.IsEntryWritable ? entry.Value : entry.Descriptor.EntryDisplayName);
                mImageFilesMatchPatternEntriesPreviews.Add(patternEntry);
            }
            mImageFilesMatchPatternEntriesPreviews.Add(new PatternEntryPreviewViewModel(".ext", string.Empty, string.Empty));
        }

        private void SetImageFileFormats()
        {
            // Uses the same count comparison as Set3DFileFormats, applied to the image formats.
            var currentActiveCount = this.mMatchSettings.ImagesFileFormats.Count();
            var currentSupportedCount = this.mMatchSettings.SupportedImageFileFormats.Count();
            
            ImageFilesFormats = (currentActiveCount == currentSupportedCount) ? "all file formats" : "filtered file formats";
        }

        private void SetImageFoldersMode()
        {
            ItemPreviewMatchDirectoryMode directoryMode = this.mMatchSettings.DirectoryMode;
            // SameLevelDirectories and SameDirectory have their own labels, and any other
            // directory mode falls through to "a subfolder".
            ImageFoldersMode = (directoryMode == ItemPreviewMatchDirectoryMode.SameLevelDirectories) ? "a folder on the same level" :
                (directoryMode == ItemPreviewMatchDirectoryMode.SameDirectory) ? "the same folder" : 
                "a subfolder";
        }

        /// <summary>
        /// Hides the main window while a details window is shown. The finally block restores
        /// ShowWindow even if Show throws, so the main window is not left hidden.
        /// </summary>
        private void OpenWindow(AutoAssignPreviewsDetailsWindowMode mode)
        {
            ShowWindow = false;
            try
            {
                mAutoAssignPreviewsPresenterService.Show(mode);
            }
            finally
            {
                ShowWindow = true;
            }
        }

        private void OnMatchSettingsPropertyChangedEventHandler(object sender, PropertyChangedEventArgs args)
        {
            // Only five property names are handled. Changes to RepositoryMode or
            // IncludeSubrepositories on the settings object are not copied back into this view
            // model after construction.
            switch (args.PropertyName)
            {
                case nameof(IItemPreviewsMatchSettings.DirectoryMode):
                    {
                        SetImageFoldersMode();
                        break;

                    }
                case nameof(IItemPreviewsMatchSettings.ItemsMatchPattern):
                    {
                        Set3DFilesMatchPattern();
                        break;
                    }
                case nameof(IItemPreviewsMatchSettings.ImageFilesMatchPattern):
                    {
                        SetImageFilesMatchPattern();
                        break;
                    }
                case nameof(IItemPreviewsMatchSettings.ItemsFileFormats):
                    {
                        Set3DFileFormats();
                        break;
                    }
                case nameof(IItemPreviewsMatchSettings.ImagesFileFormats):
                    {
                        SetImageFileFormats();
                        break;
                    }
                default:
                    break;
            }
        }
        
        protected override void OnDispose()
        {
            base.OnDispose();
            // Detaches the settings handler so this instance no longer reacts to changes in the
            // shared settings object and is not kept reachable by it.
            mMatchSettings.PropertyChanged -= OnMatchSettingsPropertyChangedEventHandler;
        }
    }
}
