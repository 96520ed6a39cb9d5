/*
 * Drives a dialog that sets up and starts a cataloguing run over image items, and can undo the
 * last run. Each import gets a new instance, and its constructor builds the three commands,
 * records whether an undo is possible and loads the saved settings, creating defaults if none
 * load. Start saves the settings, checks that extensions are selected, picks repository paths from
 * the chosen mode, asks the dialog to close and then hands the work to CatalogueItemsAction.
 * Settings are saved again when the view model is disposed, so edits made before Cancel are kept.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ImageItemsCatalogger {
    [ExportViewModel("ImageItemsCataloggerViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ImageItemsCataloggerViewModel : CloseRequestViewModelBase {
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IImageItemsCatalogger mImageItemsCatalogger;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IRootRepositoriesContainer mRepositoriesContainer;
        private readonly IImageItemsCataloggerSettingsProvider mSettingsProvider;
        private readonly Extensibility.IBackgroundProcessesManager mBackgroundProcessesManager;

        /// <summary>
        /// The dialog edits this object in place; TryLoadSettings replaces it as a whole and
        /// TrySaveSettings hands the same instance back to the provider.
        /// </summary>
        public ImageItemsCataloggerSettings Settings { get; set; }
        /// <summary>
        /// Set once in the constructor from HasLastOperations and not refreshed afterwards, so a
        /// run or undo made while the dialog is open does not change it.
        /// </summary>
        public bool IsUndoLastOperationButtonVisible { get; private set; }

        private DelegateCommand mStartCommand;
        public ICommand StartCommand {
            get { return mStartCommand; }
        }

        /// <summary>
        /// Settings are saved before validation, so the user's choices persist even when a check
        /// below rejects the start and returns without closing the dialog.
        /// </summary>
        private void StartAction() {
            TrySaveSettings();

            if (!Settings.ImageExtensions.Extensions.Any()) {
                mMessageDialog.ShowError("Select extensions first", "OK");
                return;
            }

            // Both branches below replace this empty value before it is used.
            var repositoryPaths = System.Collections.Immutable.ImmutableArray<DirectoryPath>.Empty;

            // AllFolders takes the path of every root repository, so three roots give three paths;
            // the other mode uses only the selected repository.
            if (Settings.RepositoryMode == UseRepositoriesOption.AllFolders) {
                if (!mRepositoriesContainer.Any()) {
                    mMessageDialog.ShowInfo("There aren't any folders present");
                    return;
                }

                repositoryPaths = mRepositoriesContainer.Select(r => r.DirectoryPath).ToImmutableArray();
            } else {
                if (mCurrentStateService.SelectedRepository == null) {
                    mMessageDialog.ShowInfo("Select folder first");
                    return;
                }

                repositoryPaths = System.Collections.Immutable.ImmutableArray.Create(mCurrentStateService.SelectedRepository.DirectoryPath);
            }

            // The close request comes before the run starts; any feedback after that goes through
            // the services passed to CatalogueItemsAction.
            RaiseCloseRequest();

            CatalogueItems(repositoryPaths);
        }

        private void CatalogueItems(System.Collections.Immutable.ImmutableArray<DirectoryPath> repositoryPaths) {
            var actionParams = new CatalogueItemsActionParams(Settings, repositoryPaths);
            var asyncAction = new CatalogueItemsAction(mMessageDialog, mSettingsManager, mImageItemsCatalogger, mPopupNotificationsQueue, mBackgroundProcessesManager, actionParams);
            // The call is not awaited, so StartAction returns as soon as the run has been started.
            asyncAction.ExecuteAsync();
        }

        private DelegateCommand mUndoLastOperationCommand;
        public ICommand UndoLastOperationCommand {
            get { return mUndoLastOperationCommand; }
        }
        
        /// <summary>
        /// async void matches the DelegateCommand signature; every exception is caught inside, so
        /// none escapes to the command.
        /// </summary>
        private async void UndoLastOperationAction() {
            RaiseCloseRequest();
            
            try {
                this.mPopupNotificationsQueue.PushNotification("Tags imported from the last run are being removed now");
                // With ConfigureAwait(false), the notifications after this await may be pushed
                // from a thread-pool thread.
                await mImageItemsCatalogger.UndoLastOperationsAsync().ConfigureAwait(false);
                this.mPopupNotificationsQueue.PushNotification("Imported tags have been successfully removed");
            } catch (Exception ex) {
                Log.Error(ex, "Error while undoing operation");
                this.mPopupNotificationsQueue.PushNotification("Undo of imported tags failed");
            }
        }

        public DelegateCommand CancelCommand { get; private set; }

        private void CancelCommandAction() {
            RaiseCloseRequest();
        }

        [ImportingConstructor]
        public ImageItemsCataloggerViewModel(IItemTypeSystem itemTypeSystem, ISettingsManager settingsManager, IMessageDialog messageDialog, IImageFilesManager imageFilesManager, IImageItemsCatalogger itemsCatalogger, ICurrentStateService currentStateService, IComponentSettingsProvider settingsProvider, IRootRepositoriesContainer repositoriesContainer, ILoadingDialogPresenterService loadingDialogPresenter, IImageItemsCataloggerSettingsProvider imageItemsCataloggerSettingsProvider, IPopupNotificationsQueue popupNotificationsQueue, Extensibility.IBackgroundProcessesManager backgroundProcessesManager) {
            this.mItemTypeSystem = itemTypeSystem;
            this.mSettingsManager = settingsManager;
            this.mMessageDialog = messageDialog;
            this.mImageItemsCatalogger = itemsCatalogger;
            this.mCurrentStateService = currentStateService;
            this.mRepositoriesContainer = repositoriesContainer;
            this.mSettingsProvider = imageItemsCataloggerSettingsProvider;
            this.mPopupNotificationsQueue = popupNotificationsQueue;
            this.mBackgroundProcessesManager = backgroundProcessesManager;
            // The commands are built before the settings load, but they read Settings only when
            // they run.
            this.mStartCommand = new DelegateCommand(StartAction);
            this.mUndoLastOperationCommand = new DelegateCommand(UndoLastOperationAction);
            this.CancelCommand = new DelegateCommand(CancelCommandAction);

            this.IsUndoLastOperationButtonVisible = mImageItemsCatalogger.HasLastOperations;
            TryLoadSettings();
        }

        public void TrySaveSettings() {
            try {
                mSettingsProvider.Settings = Settings;
            } catch (Exception ex) {
                // Save failures are logged on a background task and swallowed, so the caller
                // always continues.
                Task.Run(() => {
                    Log.Error(ex, "Error while saving settings");
                });
            }
        }

        public void TryLoadSettings() {
            try {
                Settings = mSettingsProvider.Settings;
            } catch (Exception ex) {
                Task.Run(() => {
                    Log.Error(ex, "Error while getting settings");
                });
            }

            // Null covers both a thrown exception and a provider that returned null; the default
            // is built from the image item type.
            if (Settings == null) {
                Settings = new ImageItemsCataloggerSettings(mItemTypeSystem.ImageItemType);
            }
        }

        protected override void OnDispose() {
            base.OnDispose();
            TrySaveSettings();
        }

    }
}
