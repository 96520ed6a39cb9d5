/*
 * Coordinates the duplicate asset finder window. It owns the settings view model and its
 * persistence, validates before a search, then hands off to a process view model and afterwards to
 * a results view model. Both hand-offs go through view requests raised to listeners. Starting a
 * search checks the repository choice first and the settings second, and stops with a dialog at
 * the first group that has errors. The process view model calls ShowResults back when it stops
 * without cancellation. The class also tracks whether any format drop-down is open by listening to
 * every format view model, and on dispose it unhooks those handlers and saves the settings.
 */
using sybelio;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Connecter;
using Connecter.Components.DuplicateAssetsFinder;
using Connecter.Components.Lightbox;
using Connecter.Components.MultiImageViewer;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    /// <summary>
    /// NonShared gives each import its own instance, so every window keeps separate settings,
    /// process and results state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("DuplicateAssetsFinderMainViewModel")]
    internal class DuplicateAssetsFinderMainViewModel : BaseViewModel, IDuplicateAssetsFinderMainViewModel
    {
        private readonly IDuplicateAssetsFinder mFinder;
        private readonly IDispatcherService mDispatcherService;
        private readonly IRootRepositoriesContainer mRootRepositoriesContainer;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IMessageDialog mMessageDialog;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly ILightboxPresenterService mLightBoxPresenterService;
        private readonly IDeleteItemsApplicationService mDeleteItemsApplicationService;
        private readonly IMultiImageViewerPresenterService mMultiImageViewerPresenterService;
        private IDuplicateAssetsFinderResultsViewModel mResultsViewModel;
        private bool mHasFileFormatsDropDownOpened;

        /// <summary>
        /// SettingsViewModel
        /// </summary>
        public DuplicateAssetsFinderSettingsViewModel SettingsViewModel { get; set; }

        /// <summary>
        /// Holds the process view model created by the latest OpenProcessWindowCommand run.
        /// </summary>
        internal DuplicateAssetsFinderProcessViewModel ProcessViewModel { get; set; }

        internal IItemTypeSystem ItemTypeSystem
        {
            get;
            private set;
        }

        internal DuplicateAssetsFinderSettingsProvider SettingsProvider { get; private set; }

        public bool HasFileFormatsDropDownOpened
        {
            get { return mHasFileFormatsDropDownOpened; }
            set
            {
                if (mHasFileFormatsDropDownOpened == value)
                    return;

                mHasFileFormatsDropDownOpened = value;
                OnPropertyChanged("HasFileFormatsDropDownOpened");
            }
        }

        private bool mShowWindow = true;

        public bool ShowWindow
        {
            get { return mShowWindow; }
            set
            {
                if (mShowWindow == value)
                    return;

                mShowWindow = value;
                OnPropertyChanged("ShowWindow");
            }
        }

        private readonly ViewModelRequest<IDuplicateAssetsFinderProcessViewModel> mShowProcessRequest;
        /// <summary>
        /// Raising it hands the view model to whatever listens on the request; this class does not
        /// open windows itself.
        /// </summary>
        public IViewModelRequest<IDuplicateAssetsFinderProcessViewModel> ShowProcessRequest
        {
            get { return mShowProcessRequest; }
        }

        private readonly ViewModelRequest<IDuplicateAssetsFinderResultsViewModel> mShowResultsRequest;
        public IViewModelRequest<IDuplicateAssetsFinderResultsViewModel> ShowResultsRequest
        {
            get { return mShowResultsRequest; }
        }

        private DelegateCommand mOpenProcessWindowCommand;
        public ICommand OpenProcessWindowCommand
        {
            get { return mOpenProcessWindowCommand; }
        }

        [ImportingConstructor]
        public DuplicateAssetsFinderMainViewModel(IDispatcherService dispatcherService, IItemTypeSystem itemTypeSystem, IDuplicateAssetsFinder finder, ICurrentStateService currentStateService,
            IRootRepositoriesContainer RootRepositoriesContainer, IMessageDialog messageDialog, IPreviewsGenerator previewsGenerator,
            IComponentSettingsProvider settingsProvider, ILightboxPresenterService lightBoxPresenterService, IDeleteItemsApplicationService deleteItemsApplicationService,
            IMultiImageViewerPresenterService multiImageViewerPresenterService)
        {
            mFinder = finder;
            mDispatcherService = dispatcherService;
            ItemTypeSystem = itemTypeSystem;
            mRootRepositoriesContainer = RootRepositoriesContainer;
            mCurrentStateService = currentStateService;
            mMessageDialog = messageDialog;
            mPreviewsGenerator = previewsGenerator;
            mLightBoxPresenterService = lightBoxPresenterService;
            mDeleteItemsApplicationService = deleteItemsApplicationService;
            mMultiImageViewerPresenterService = multiImageViewerPresenterService;

            // Created before SettingsViewModel, so the provider already exists when
            // SettingsViewModel is built from this instance.
            SettingsProvider = new DuplicateAssetsFinderSettingsProvider(settingsProvider);
            SettingsViewModel = new DuplicateAssetsFinderSettingsViewModel(this);

            // Any property change on any format refreshes the drop-down flag; OnDispose walks the
            // same FileFormats collection to remove these handlers.
            foreach (var fileFormatVM in SettingsViewModel.FileFormats)
                fileFormatVM.PropertyChanged += OnFileFormatsVMPropertyChangedEventHandler;

            mOpenProcessWindowCommand = new DelegateCommand(OpenProcessWindowAction);

            mShowProcessRequest = new ViewModelRequest<IDuplicateAssetsFinderProcessViewModel>(this);
            mShowResultsRequest = new ViewModelRequest<IDuplicateAssetsFinderResultsViewModel>(this);
        }

        private void OpenProcessWindowAction()
        {
            // Repository problems show an error dialog and settings problems show a warning;
            // messages in one group are joined by new lines, and only the first failing group is
            // shown because each check returns early.
            var checkValidateRepositoriesResult = ValidateRepositories();
            if (checkValidateRepositoriesResult.HasErrors)
            {
                mMessageDialog.ShowError(string.Join(Environment.NewLine, checkValidateRepositoriesResult.Errors), "OK");
                return;
            }

            var settingsValidationResult = SettingsViewModel.Settings.ValidateSettings();
            if (settingsValidationResult.HasErrors)
            {
                mMessageDialog.ShowWarn(string.Join(Environment.NewLine, settingsValidationResult.Errors), "OK");
                return;
            }

            // A new process view model is built for each run, so each run gets its own stopwatch
            // and timer.
            ProcessViewModel = new DuplicateAssetsFinderProcessViewModel(this, SettingsViewModel.Settings, mFinder);
            ShowProcess(ProcessViewModel);
        }

        public void CloseOpenedFileFormatsDropdowns()
        {
            // Closes only the first open drop-down found; any others stay open.
            var fileFormatOpened = SettingsViewModel.FileFormats.FirstOrDefault(vm => vm.IsDropDownOpen);

            if (fileFormatOpened != null)
                fileFormatOpened.IsDropDownOpen = false;
        }

        internal void ShowProcess(IDuplicateAssetsFinderProcessViewModel processViewModel)
        {
            mShowProcessRequest.Raise(processViewModel);
        }

        internal void ShowResults(IEnumerable<DuplicateAssetsFinderResultsGroup> result, TimeSpan timeInterval)
        {
            // Results get the stored settings provider and the elapsed search time; each call
            // replaces the previous results view model held in mResultsViewModel.
            mResultsViewModel = new DuplicateAssetsFinderResultsViewModel(this, result, SettingsProvider, mDispatcherService, mPreviewsGenerator,
                mMultiImageViewerPresenterService, mLightBoxPresenterService, mDeleteItemsApplicationService, timeInterval);
            mShowResultsRequest.Raise(mResultsViewModel);
        }

        private ValidationResult ValidateRepositories()
        {
            var validationResult = new ValidationResult();

            // SelectedFolder mode needs a currently selected repository; every other mode needs at
            // least one root repository.
            if (SettingsViewModel.RepositoryMode == DuplicateAssetsFinderRepositoryMode.SelectedFolder)
            {
                IRepository currentRepo = mCurrentStateService.SelectedRepository;

                if (currentRepo == null)
                    validationResult.AddError("There is no selected repository");
            }
            else
            {
                if (!mRootRepositoriesContainer.Any())
                    validationResult.AddError("There are no repositories added");
            }

            return validationResult;
        }

        private void RefreshHasFileFormatsDropdownOpened()
        {
            // Recomputed over all formats after any property change, e.g. toggling IsChecked; the
            // setter raises no notification when the result is unchanged.
            HasFileFormatsDropDownOpened = SettingsViewModel.FileFormats.Any(s => s.IsDropDownOpen);
        }

        private void OnFileFormatsVMPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            RefreshHasFileFormatsDropdownOpened();
        }

        protected override void OnDispose()
        {
            // Handlers are removed and settings saved before SettingsViewModel.Dispose, so saving
            // works on an object that is not yet disposed.
            base.OnDispose();

            foreach (var fileFormatVM in SettingsViewModel.FileFormats)
                fileFormatVM.PropertyChanged -= OnFileFormatsVMPropertyChangedEventHandler;

            SettingsViewModel.SaveSettings();
            SettingsViewModel.Dispose();
        }
    }
}
