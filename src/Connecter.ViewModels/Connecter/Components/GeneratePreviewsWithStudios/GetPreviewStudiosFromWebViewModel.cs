/*
 * Shows the preview studios available from the web and lets the user filter them by download
 * status. The constructor builds a download-status filter, registers it with the base class and
 * sets up a single BACK command that closes the window. Initialize and ReloadStudios both start
 * the same asynchronous load, which replaces the studio list with the fetched studios. Whenever
 * the base class refreshes its collection view, the studios text is recomputed so it matches what
 * is shown.
 */
using Connecter.Components.Lightbox;
using Connecter.Composition;
using Connecter.Services;
using Connecter.ViewModels;
using Connecter.Web;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("GetPreviewStudiosFromWebViewModel")]
    internal class GetPreviewStudiosFromWebViewModel : StudiosViewModelBase, IInitializableViewModel
    {
        /// <summary>
        /// Built from the same generation manager as the base class, so the filter and the list
        /// read download state from one source.
        /// </summary>
        public ByDownloadStatusStudioFilterViewModel ByDownloadStatusStudioFilterViewModel { get; private set; }

        [ImportingConstructor]
        public GetPreviewStudiosFromWebViewModel(IWebClient webClient, IFileSystem fileSystem, IDispatcherService dispatcher, IPopupNotificationsQueue popupNotificationsQueue, ILightboxPresenterService lightboxPresenterService, IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager)
            : base(webClient, fileSystem, dispatcher, popupNotificationsQueue, lightboxPresenterService, itemPreviewWithStudioGenerationManager)
        {
            ByDownloadStatusStudioFilterViewModel = new ByDownloadStatusStudioFilterViewModel(itemPreviewWithStudioGenerationManager);

            // Registering the filter with the base class is what makes it take part in filtering
            // the studios collection view.
            AddFilters(ByDownloadStatusStudioFilterViewModel);

            CommandGroups = new[]
            {
                new ViewModelCommandGroup(new ViewModelCommand(
                        "BACK",
                        () => CloseWindow(), 1) { IconConfiguration = new IconConfiguration("BackButtonIconGeometry", double.NaN, double.NaN, 0, 0) }),

            };

            RefreshCommands();
        }

        public void Initialize()
        {
            // The returned task is not awaited, so Initialize returns before the studios arrive;
            // exceptions are handled inside LoadStudiosAsync.
            LoadStudiosAsync();
        }

        protected override void ReloadStudios()
        {
            LoadStudiosAsync();
        }

        async Task LoadStudiosAsync()
        {
            IsLoading = true;

            try
            {
                IEnumerable<IPreviewRenderingStudio> studios = await ItemPreviewWithStudioGenerationManager.GetStudiosFromWebAsync(mCancellationToken);

                // A cancellation raised during the fetch stops here, before the list is cleared,
                // so the existing studios stay and IsLoading is still reset in finally.
                mCancellationToken.ThrowIfCancellationRequested();

                // Clearing before adding makes a reload replace the list rather than append
                // duplicates.
                mStudios.Clear();

                AddStudios(studios);

                RefreshStudiosText();
            }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                // Logging is pushed onto a thread-pool thread instead of running on the
                // continuation's context.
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

        protected override void OnStudiosCollectionViewRefreshed()
        {
            base.OnStudiosCollectionViewRefreshed();

            // The base refresh runs first, so the text is computed from the refreshed view.
            RefreshStudiosText();
        }
    }
}
