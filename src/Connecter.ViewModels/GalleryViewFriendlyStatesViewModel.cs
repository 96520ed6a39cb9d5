/*
 * Decides which of three placeholder states the gallery shows: a missing repository folder, a web
 * product with no files, or files hidden by filters. Each flag is recomputed from the state
 * service, the current items view pipeline and the gallery's loading flag. This happens when
 * supply ends, when the pipeline finishes operations or changes its view-model stage, or when the
 * selected repository or web product changes. Commands reset filters, remove or relocate the
 * repository, start product matching, or hide or dismiss the missing-folder state.
 */
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using sybelio.ComponentModel;
using sybelio;

namespace Connecter.ViewModels
{
    
    internal class GalleryViewFriendlyStatesViewModel : BaseViewModel
    {
        private readonly GalleryViewModel mGalleryViewModel;
        private readonly IDispatcherService mDispatcher;
        private readonly ISettingsManager mSettingsManager;
        private readonly IMessageMediator mMessageMediator;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IItemsFiltersManager mItemsFiltersManager;
        private readonly IRepositoriesApplicationService mRepositoriesApplicationService;

        private ItemsViewPipeline mCurrentPipeline;

        /// <summary>
        /// Persistent opt-in for the missing-folder state. It stays false until the initialisation
        /// message loads it from settings, and the dismiss command clears it.
        /// </summary>
        private bool mIsMissingFolderFriendlyStateEnabled;
        private bool mShowMissingFolderFriendlyState;
        private bool mShowNoProductFilesFoundFriendlySate;
        private bool mShowFilteredFilesFriendlyState;

        private DelegateCommand mDismissMissingFolderFriendlyStateCommand;
        private DelegateCommand mHideMissingFolderFriendlyStateCommand;
        private DelegateCommand mMatchProductFilesCommand;
        private DelegateCommand mActivateFiltersCommand;
        private DelegateCommand mRemoveRepositoryCommand;

        public bool ShowMissingFolderFriendlyState
        {
            get
            {
                return mShowMissingFolderFriendlyState;
            }
            set
            {
                if (mShowMissingFolderFriendlyState == value)
                {
                    return;
                }

                mShowMissingFolderFriendlyState = value;
                OnPropertyChanged("ShowMissingFolderFriendlyState");
            }
        }

        public bool ShowNoProductFilesFoundFriendlySate
        {
            get
            {
                return mShowNoProductFilesFoundFriendlySate;
            }
            set
            {
                if (mShowNoProductFilesFoundFriendlySate == value)
                {
                    return;
                }

                mShowNoProductFilesFoundFriendlySate = value;
                OnPropertyChanged("ShowNoProductFilesFoundFriendlySate");
            }
        }

        public bool ShowFilteredFilesFriendlyState
        {
            get
            {
                return mShowFilteredFilesFriendlyState;
            }
            private set
            {
                if (mShowFilteredFilesFriendlyState == value)
                {
                    return;
                }

                mShowFilteredFilesFriendlyState = value;
                OnPropertyChanged("ShowFilteredFilesFriendlyState");
            }
        }

        public ICommand DismissMissingFolderFriendlyStateCommand
        {
            get
            {
                return mDismissMissingFolderFriendlyStateCommand;
            }
        }

        /// <summary>
        /// Dismiss both hides the state and disables it, so later refreshes keep it hidden and the
        /// choice is saved at shutdown. Hide only clears the current flag.
        /// </summary>
        private void DismissMissingFolderFriendlyStateAction()
        {
            mIsMissingFolderFriendlyStateEnabled = false;
            ShowMissingFolderFriendlyState = false;
        }

        public ICommand HideMissingFolderFriendlyStateCommand
        {
            get
            {
                return mHideMissingFolderFriendlyStateCommand;
            }

        }

        private void HideMissingFolderFriendlyStateAction()
        {
            ShowMissingFolderFriendlyState = false;
        }

        public ICommand MatchProductFilesCommand
        {
            get
            {
                return mMatchProductFilesCommand;
            }
        }

        /// <summary>
        /// Records the feature use, opens the files of the selected web product, then asks for
        /// matching to start; the two messages are sent in that order.
        /// </summary>
        private void MatchProductFilesCommandAction()
        {
            Analytics.TrackFeature(Analytics.Features.WebProducts_ShowDetailsWindow);
            mMessageMediator.SendMessage(new ShowWebProductFilesMessage(mCurrentStateService.SelectedWebProduct));
            mMessageMediator.SendMessage("StartMatchingWithPhysicalFilesMessage");
        }

        public ICommand ActivateFiltersCommand
        {
            get
            {
                return mActivateFiltersCommand;
            }
        }

        private void ActivateFiltersAction()
        {
            mItemsFiltersManager.ResetAllFilters();
        }

        public ICommand RemoveRepositoryCommand
        {
            get
            {
                return mRemoveRepositoryCommand;
            }
        }

        /// <summary>
        /// Removes the selected repository only when one is selected and CanRelocateRepository
        /// accepts it. The asynchronous removal is started without waiting for it to finish.
        /// </summary>
        private void RemoveRepositoryAction()
        {
            IRepository repository = mCurrentStateService.SelectedRepository;
            if (repository != null && mRepositoriesApplicationService.CanRelocateRepository(repository))
            {
                mRepositoriesApplicationService.RemoveRepositoryAsync(repository);
            }
        }

        public DelegateCommand RelocateRepositoryCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts relocating the selected repository, if there is one, without waiting for it to
        /// finish.
        /// </summary>
        private void RelocateRepositoryCommandAction()
        {
            IRepository repository = mCurrentStateService.SelectedRepository;
            if (repository != null)
            {
                mRepositoriesApplicationService.RelocateRepositoryAsync(repository);
            }
        }

        /// <summary>
        /// Takes every service from the owning gallery view model, then subscribes to the gallery's
        /// supply end, the state service's selection events, and the pipeline and lifecycle
        /// messages.
        /// </summary>
        public GalleryViewFriendlyStatesViewModel(GalleryViewModel galleryViewModel)
        {
            mGalleryViewModel = galleryViewModel;

            mDispatcher = mGalleryViewModel.Dispatcher;
            mSettingsManager = mGalleryViewModel.SettingsManager;
            mCurrentStateService = mGalleryViewModel.CurrentStateService;
            mMessageMediator = mGalleryViewModel.MessageMediator;
            mItemsFiltersManager = mGalleryViewModel.ItemsFiltersManager;
            mRepositoriesApplicationService = mGalleryViewModel.RepositoriesApplicationService;

            mGalleryViewModel.SupplyEnded += OnSupplyEndedEventHandler;

            mCurrentStateService.SelectedWebProductChanged += OnStateServiceSelectedWebProductChangedEventHandler;
            mCurrentStateService.SelectedRepositoryChanged += OnStateServiceSelectedRepositoryChangedEventHandler;

            mMatchProductFilesCommand = new DelegateCommand(MatchProductFilesCommandAction);
            mActivateFiltersCommand = new DelegateCommand(ActivateFiltersAction);
            mRemoveRepositoryCommand = new DelegateCommand(RemoveRepositoryAction);
            RelocateRepositoryCommand = new DelegateCommand(RelocateRepositoryCommandAction);
            mHideMissingFolderFriendlyStateCommand = new DelegateCommand(HideMissingFolderFriendlyStateAction);
            mDismissMissingFolderFriendlyStateCommand = new DelegateCommand(DismissMissingFolderFriendlyStateAction);

            mMessageMediator.RegisterHandler<ItemsViewPipeline>("ItemsViewPipelineChanged", OnItemsViewPipelineChangedMessageHandler);
            mMessageMediator.RegisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
            mMessageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnApplicationIsShuttingDownMessageHandler);
        }

        /// <summary>
        /// Shown only when a repository is selected, its folder is missing in the file system, and
        /// the state is still enabled.
        /// </summary>
        private void RefreshShowMissingFolderFriendlyState()
        {
            if (mCurrentStateService.SelectedRepository == null)
            {
                ShowMissingFolderFriendlyState = false;
            }
            else
            {
                ShowMissingFolderFriendlyState = mCurrentStateService.SelectedRepository.IsMissingInFS && mIsMissingFolderFriendlyStateEnabled;
            }
        }


        /// <summary>
        /// Leaves the flag untouched while there is no pipeline or the pipeline still has running
        /// operations, and forces it off while the gallery is loading. Otherwise it is on when
        /// items entered the first filtering stage but no view models came out: 10 items with
        /// filters removing all 10 shows it, while 0 items does not.
        /// </summary>
        private void RefreshShowFilteredFilesFriendlyState()
        {
            if (mCurrentPipeline != null && !mCurrentPipeline.HasRunningOperations)
            {
                if (mGalleryViewModel.IsLoading)
                {
                    ShowFilteredFilesFriendlyState = false;
                    return;
                }

                ShowFilteredFilesFriendlyState = mCurrentPipeline.FirstItemsFilteringStage.Count > 0 && mCurrentPipeline.ItemsToViewModelsStage.Items.Count == 0;
            }
        }

        /// <summary>
        /// Needs both a selected web product and a pipeline. It then shows only when the pipeline's
        /// items container and its view-model stage are both empty.
        /// </summary>
        private void RefreshShowNoProductFilesFoundFriendlySate()
        {
            if (mCurrentStateService.SelectedWebProduct == null || mCurrentPipeline == null)
            {
                ShowNoProductFilesFoundFriendlySate = false;
            }
            else
            {
                ShowNoProductFilesFoundFriendlySate = !mCurrentPipeline.ItemsContainer.Any() && !mCurrentPipeline.ItemsToViewModelsStage.Items.Any();
            }
        }

        /// <summary>
        /// Loads the stored setting; until this message arrives the missing-folder state stays
        /// hidden.
        /// </summary>
        private void OnApplicationFullyInitializedMessageHandler()
        {
            mIsMissingFolderFriendlyStateEnabled = mSettingsManager.ShowMissingFilesFriendlyState;
        }

        /// <summary>
        /// Saves the flag; a settings failure is logged and shutdown continues.
        /// </summary>
        private void OnApplicationIsShuttingDownMessageHandler()
        {
            try
            {
                mSettingsManager.ShowMissingFilesFriendlyState = mIsMissingFolderFriendlyStateEnabled;
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Error while saving settings");
            }
        }
        
        /// <summary>
        /// Clears the filtered state first so that a placeholder from the old pipeline is not
        /// carried over. It then moves the finish and items-changed subscriptions to the new
        /// pipeline.
        /// </summary>
        private void OnItemsViewPipelineChangedMessageHandler(ItemsViewPipeline pipeline)
        {
            ShowFilteredFilesFriendlyState = false;
            
            if (mCurrentPipeline != null)
            {
                mCurrentPipeline.OperationsFinished -= OnItemsViewPipelineOperationsFinishedEventHandler;
                mCurrentPipeline.ItemsToViewModelsStage.ItemsChanged -= OnItemsViewPipelineViewModelsStageItemsChangedEventHandler;
            }

            mCurrentPipeline = pipeline;

            if (mCurrentPipeline != null)
            {
                mCurrentPipeline.OperationsFinished += OnItemsViewPipelineOperationsFinishedEventHandler;
                mCurrentPipeline.ItemsToViewModelsStage.ItemsChanged += OnItemsViewPipelineViewModelsStageItemsChangedEventHandler;
            }
        }

        /// <summary>
        /// At the end of each supply, both pipeline-dependent states are re-evaluated.
        /// </summary>
        private void OnSupplyEndedEventHandler(object sender, EventArgs e)
        {
            RefreshShowFilteredFilesFriendlyState();
            RefreshShowNoProductFilesFoundFriendlySate();
        }

        /// <summary>
        /// Any property change of the selected repository re-evaluates the missing-folder flag,
        /// queued through the dispatcher.
        /// </summary>
        private void OnSelectedRepositoryPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            mDispatcher.BeginInvoke(() =>
            {
                RefreshShowMissingFolderFriendlyState();
            });
        }

        private void OnStateServiceSelectedWebProductChangedEventHandler(object sender, SelectedWebProductChangedEventArgs e)
        {
            RefreshShowNoProductFilesFoundFriendlySate();
        }

        /// <summary>
        /// Moves the property-change subscription from the previous repository to the new one, so
        /// only the selected repository can trigger refreshes.
        /// </summary>
        private void OnStateServiceSelectedRepositoryChangedEventHandler(object sender, SelectedRepositoryChangedEventArgs e)
        {
            IRepository oldRepository = e.OldValue;
            if (oldRepository != null)
            {
                oldRepository.PropertyChanged -= OnSelectedRepositoryPropertyChangedEventHandler;
            }

            IRepository newRepository = e.NewValue;
            if (newRepository != null)
            {
                newRepository.PropertyChanged += OnSelectedRepositoryPropertyChangedEventHandler;
            }

            RefreshShowMissingFolderFriendlyState();
        }

        /// <summary>
        /// Only the filtered state is refreshed here. The no-product-files state waits for supply
        /// end or a change in the view-model stage.
        /// </summary>
        private void OnItemsViewPipelineOperationsFinishedEventHandler(object sender, EventArgs e)
        {
            mDispatcher.BeginInvoke(() =>
            {
                // ensure that the pipeline didn't get replaced before the invoke was executed
                if (!ReferenceEquals(mCurrentPipeline, sender))
                {
                    return;
                }

                RefreshShowFilteredFilesFriendlyState();
            });
        }

        /// <summary>
        /// A change in the view-model stage re-evaluates both pipeline-dependent states at once,
        /// without going through the dispatcher.
        /// </summary>
        private void OnItemsViewPipelineViewModelsStageItemsChangedEventHandler(object sender, EventArgs e)
        {
            RefreshShowFilteredFilesFriendlyState();
            RefreshShowNoProductFilesFoundFriendlySate();
        }  
    }
   
}
