/*
 * Main view model for generating item previews with preview studios: it lists the local studios
 * and exposes commands to get, add, edit, remove and select studios and to start generation.
 * Initialize stores the target items, loads the saved settings and then starts an asynchronous
 * load of the local studios. After that, the manager's added, updated, removed and downloaded
 * events change the list incrementally on the dispatcher when the application is idle. A change of
 * library directory resets the filters and reloads everything. The friendly-state overlay shows an
 * empty-list hint or a failure message in place of the list. OnDispose detaches every manager
 * event that the constructor attached.
 */
using Connecter.Components.Lightbox;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.ViewModels;
using Connecter.Web;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("PreviewWithStudioGenerationViewModel")]
    internal class PreviewWithStudioGenerationViewModel : StudiosViewModelBase, IInitializableViewModel<IEnumerable<IBaseItem>>
    {
        #region Services

        internal IMessageDialog MessageDialog { get; private set; }

        internal ISettingsDialog SettingsDialog { get; private set; }

        internal ITextInputDialog TextInputDialog { get; private set; }

        internal IPermissionsManager PermissionsManager { get; private set; }

        internal IPreviewStudiosApplicationService PreviewStudiosApplicationService { get; private set; }

        internal IManageStudioTemplatesPresenterService ManageStudioTemplatesPresenterService { get; private set; }
        internal IGetPreviewStudiosFromWebWindowPresenterService GetPreviewStudiosFromWebWindowPresenterService { get; private set; }

        internal IItemPreviewWithStudioGenerationSettingsProvider ItemPreviewWithStudioGenerationSettingsProvider { get; private set; }

        internal IPreviewWithStudioGenerationActionsQueuePresenterService PreviewWithStudioGenerationActionsQueuePresenterService { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Defaults to an empty sequence so code that reads it before Initialize does not see null.
        /// </summary>
        internal IEnumerable<IBaseItem> Items = Enumerable.Empty<IBaseItem>();

        internal PreviewWithStudioGenerationSettings StudioGenerationSettings { get; private set; }

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        public SelectCommandsViewModel SelectCommandsViewModel { get; private set; }

        public StudioTemplatesViewModel TemplatesViewModel { get; private set; }

        #endregion

        #region Constructors

        [ImportingConstructor]
        public PreviewWithStudioGenerationViewModel(
            IWebClient webClient,
            IFileSystem fileSystem,
            IMessageDialog messageDialog,
            IDispatcherService dispatcher,
            ISettingsDialog settingsDialog,
            ITextInputDialog textInputDialog,
            IPermissionsManager permissionsManager,
            Connecter.IPopupNotificationsQueue popupNotificationsQueue,
            ILightboxPresenterService lightboxPresenterService,
            IPreviewStudiosApplicationService previewStudiosApplicationService,
            IManageStudioTemplatesPresenterService manageStudioTemplatesPresenterService,
            IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager,
            IGetPreviewStudiosFromWebWindowPresenterService getPreviewStudiosFromWebWindowPresenterService,
            IItemPreviewWithStudioGenerationSettingsProvider itemPreviewWithStudioGenerationSettingsProvider,
            IPreviewWithStudioGenerationActionsQueuePresenterService previewWithStudioGenerationActionsQueuePresenterService)
            : base(webClient, fileSystem, dispatcher, popupNotificationsQueue, lightboxPresenterService, itemPreviewWithStudioGenerationManager)
        {

            MessageDialog = messageDialog;
            SettingsDialog = settingsDialog;
            TextInputDialog = textInputDialog;
            PermissionsManager = permissionsManager;
            PreviewStudiosApplicationService = previewStudiosApplicationService;
            ManageStudioTemplatesPresenterService = manageStudioTemplatesPresenterService;
            GetPreviewStudiosFromWebWindowPresenterService = getPreviewStudiosFromWebWindowPresenterService;
            ItemPreviewWithStudioGenerationSettingsProvider = itemPreviewWithStudioGenerationSettingsProvider;
            PreviewWithStudioGenerationActionsQueuePresenterService = previewWithStudioGenerationActionsQueuePresenterService;

            FriendlyStateViewModel = new FriendlyStateViewModel();
            SelectCommandsViewModel = new SelectCommandsViewModel(this);
            TemplatesViewModel = new StudioTemplatesViewModel(this);

            // The templates view model doubles as a filter on the studios list.
            AddFilters(TemplatesViewModel);

            CommandGroups = new[]
            {
                new ViewModelCommandGroup(
                    new GeneratePreviewsCommand(this, 1)
                ),
                new ViewModelCommandGroup(
                    new GetStudiosCommand(this, 1),
                    new AddNewStudioCommand(this, 2),
                    new EditStudioCommand(this, 2),
                    new RemoveStudiosCommand(this, 2)
                ),
                new ViewModelCommandGroup(
                    new OpenActionsQueueCommand(PreviewWithStudioGenerationActionsQueuePresenterService, 1),
                    new ManageSettingsCommand(this, 2)
                ),
            };

            // Default settings; LoadSettings replaces them with the provider's values, and they
            // stay in place if that call throws.
            StudioGenerationSettings = new PreviewWithStudioGenerationSettings();

            // Commands are refreshed once here so their initial state matches the empty list.
            RefreshCommands();

            // Each subscription here is matched by an unsubscription in OnDispose; the manager
            // holds a reference to this view model until that runs.
            ItemPreviewWithStudioGenerationManager.StudiosAdded += OnStudiosAddedEventHandler;
            ItemPreviewWithStudioGenerationManager.StudiosUpdated += OnStudiosUpdatedEventHandler;
            ItemPreviewWithStudioGenerationManager.StudiosRemoved += OnStudiosRemovedEventHandler;
            ItemPreviewWithStudioGenerationManager.StudiosDownloaded += OnStudiosDownloadedEventHandler;
            ItemPreviewWithStudioGenerationManager.StudiosLibraryDirectoryChanged += OnStudiosLibraryDirectoryChanged;
        }

        #endregion

        #region Public API

        public void Initialize(IEnumerable<IBaseItem> items)
        {
            Items = items;
            // Settings are read before the studios load is started.
            LoadSettings();
            // Not awaited: the load runs on its own and handles its own exceptions.
            LoadStudiosAsync();
        }

        internal override void IsSelectedChanged(StudioViewModel studioViewModel)
        {
            // Commands are re-evaluated each time a studio's selection changes, so commands that
            // look at the selection see the new state.
            RefreshCommands();
        }

        #endregion

        #region Private Helpers

        private void LoadSettings()
        {
            try
            {
                StudioGenerationSettings = ItemPreviewWithStudioGenerationSettingsProvider.PreviewWithStudioGenerationSettings;
            }
            catch (Exception ex)
            {
                // The error is only logged, so the window still opens with whatever settings were
                // already held.
                Log.Error(ex, "Error while loading settings");
            }
        }

        async Task LoadStudiosAsync()
        {
            IsLoading = true;

            try
            {
                GetLocalStudiosResult result = await ItemPreviewWithStudioGenerationManager.GetLocalStudiosAsync(mCancellationToken);

                // Cancellation during the fetch leaves the current list untouched; the exception
                // is swallowed below and IsLoading is reset in finally.
                mCancellationToken.ThrowIfCancellationRequested();

                // The list is cleared before the result is inspected, so after a failure no stale
                // studios remain behind the failure message.
                ClearStudios();

                if (result.HasFailed)
                {
                    // On failure the studios text is not refreshed; only the overlay changes.
                    ShowFriendlyStateOnFailure(result.Status);
                }
                else
                {
                    // Hides any earlier failure message before the success path decides what to
                    // show.
                    FriendlyStateViewModel.Hide();

                    if (result.Studios.IsEmpty())
                    {
                        // An empty success shows the "GET STUDIOS / ADD NEW STUDIO" hint through
                        // the same check used after events.
                        RefreshFriendlyState();
                    }
                    else
                    {
                        AddStudios(result.Studios);
                    }

                    RefreshStudiosText();
                }
            }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                // Logging runs on a thread-pool thread instead of the continuation's context.
                Task.Run(() =>
                {
                    Log.Error(ex, "Error while loading studios");
                });
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Used after each incremental change, so command availability and the empty-list hint
        /// follow the current number of studios.
        /// </summary>
        private void Refresh()
        {
            RefreshCommands();
            RefreshFriendlyState();
        }

        private void RefreshFriendlyState()
        {
            // For example, removing the last studio makes this false, and the hint is shown again.
            if (mStudios.Any())
            {
                FriendlyStateViewModel.Hide();
            }
            else
            {
                FriendlyStateViewModel.Show("VersionControlSyncQueueIconGeometry", "No preview studios to show.\nClick on the \"GET STUDIOS\" or \"ADD NEW STUDIO\" buttons to get started.");
            }
        }

        private void ShowFriendlyStateOnFailure(StudiosActionStatus status)
        {
            // Fallback text for any status without its own case below.
            string message = "No preview studios to show.\nError!";

            switch (status)
            {
                // For example, StudiosDirectoryNotSet replaces the fallback with "Studios library
                // directory is not set!"; both known failures use the warning icon.
                case StudiosActionStatus.StudiosDirectoryNotSet:
                    message = "Studios library directory is not set!";
                    break;

                case StudiosActionStatus.StudiosDirectoryMissingFromFS:
                    message = "Preview studios folder is missing or not accessible!\nClick on the \"SETTINGS\" button to manage.";
                    break;
                default:
                    break;
            }

            FriendlyStateViewModel.Show("MessageDialogWarningIconGeometry", message);
        }

        #endregion

        #region ReloadStudios implementation

        protected override void ReloadStudios()
        {
            LoadStudiosAsync();
        }

        #endregion

        #region Event Handlers

        private void OnStudiosAddedEventHandler(object sender, sybelio.SingleValueEventArgs<IEnumerable<IPreviewRenderingStudio>> e)
        {
            // Work is deferred to application idle and tied to the shared cancellation token, so
            // the list is changed on the dispatcher and the queued work is tied to this view
            // model's cancellation.
            Dispatcher.OnApplicationIdle(() =>
                {
                    foreach (var studio in e.Value)
                    {
                        // Downloaded studios go through AddStudio in the same way as added ones.
                        AddStudio(studio);
                    }

                    Refresh();
                }, mCancellationToken);
        }

        private void OnStudiosUpdatedEventHandler(object sender, sybelio.SingleValueEventArgs<IEnumerable<IPreviewRenderingStudio>> e)
        {
            Dispatcher.OnApplicationIdle(() =>
                {
                    foreach (var studio in e.Value)
                    {
                        // Only the matching existing entries are refreshed; the list itself is not
                        // rebuilt.
                        RefreshStudio(studio);
                    }

                    Refresh();
                }, mCancellationToken);
        }

        private void OnStudiosRemovedEventHandler(object sender, sybelio.SingleValueEventArgs<IEnumerable<IPreviewRenderingStudio>> e)
        {
            Dispatcher.OnApplicationIdle(() =>
                {
                    foreach (var studio in e.Value)
                    {
                        RemoveStudio(studio);
                    }

                    Refresh();
                }, mCancellationToken);
        }

        private void OnStudiosDownloadedEventHandler(object sender, sybelio.SingleValueEventArgs<IEnumerable<IPreviewRenderingStudio>> e)
        {
            Dispatcher.OnApplicationIdle(() =>
                {
                    foreach (var studio in e.Value)
                    {
                        AddStudio(studio);
                    }

                    Refresh();
                }, mCancellationToken);
        }

        private void OnStudiosLibraryDirectoryChanged(object sender, sybelio.SingleValueEventArgs<DirectoryPath> e)
        {
            // Unlike the other handlers this uses BeginInvoke without the cancellation token.
            // Filters are reset before the reload so the new library is not filtered by old
            // criteria.
            Dispatcher.BeginInvoke(() =>
            {
                ResetFilters();

                ReloadStudios();
            });
        }

        #endregion

        #region IDisposable implementation

        protected override void OnDispose()
        {
            // The base cleanup runs first, then this class's own child view model and event
            // handlers.
            base.OnDispose();

            // Only SelectCommandsViewModel is disposed here; the other child view models created
            // in the constructor are not.
            SelectCommandsViewModel.Dispose();

            ItemPreviewWithStudioGenerationManager.StudiosAdded -= OnStudiosAddedEventHandler;
            ItemPreviewWithStudioGenerationManager.StudiosUpdated -= OnStudiosUpdatedEventHandler;
            ItemPreviewWithStudioGenerationManager.StudiosRemoved -= OnStudiosRemovedEventHandler;
            ItemPreviewWithStudioGenerationManager.StudiosDownloaded -= OnStudiosDownloadedEventHandler;
            ItemPreviewWithStudioGenerationManager.StudiosLibraryDirectoryChanged -= OnStudiosLibraryDirectoryChanged;
        }

        #endregion
    }
}
