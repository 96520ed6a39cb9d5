using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using sybelio.IO;

using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Components.TagsExporter
{
    /// <summary>
    /// Performs an asynchronous tags export to a file action in three steps:
    ///	- Prompts user with a file browser to save a file where the tags should be exported to.
    ///	- Presents a loading dialog.
    ///	- Performs a <see cref="ExportTagsToFileAction"/>.</summary>
    internal class TagsExporter
    {
        #region Fields
        private const string DefaultXmlFileName	= "tags.xml";

        private readonly sybelio.IO.IFileSystem mFileSystem;

        private readonly IItemsManager mItemsManager;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        #endregion fields

        /// <summary>
        /// Initializes a new instance of the <see cref="TagsExporter"/> class.</summary>
        /// <param name="fileSystem">The <see cref="IFileSystem"/> which should be used by the <see cref="TagsExporter"/>.</param>
        /// <param name="itemsManager">The <see cref="IItemsManager"/> of the connected Teamwork Server.</param>
        /// <param name="fileBrowserDialog">The <see cref="IFileBrowserDialog"/> used to request the user to save a file where the tags should be exported to.</param>
        /// <param name="loadingDialogPresenterService">The <see cref="ILoadingDialogPresenterService"/> used 
        /// to present a loading dialog while the export action is performed.</param>
        public TagsExporter(sybelio.IO.IFileSystem fileSystem, IItemsManager itemsManager, 
            IFileBrowserDialog fileBrowserDialog, ILoadingDialogPresenterService loadingDialogPresenterService)
        {
            mFileSystem = fileSystem;
            
            mItemsManager = itemsManager;
            mFileBrowserDialog = fileBrowserDialog;
            mLoadingDialogPresenter = loadingDialogPresenterService;
        }

        /// <summary>
        /// Starts the export with a save-file prompt. The export only begins inside the callback
        /// given to the file browser, which receives the chosen path.
        /// </summary>
        public Task ExportTagsAsync(IEnumerable<ITag> topMostTags)
        {
            return mFileBrowserDialog.BrowseForFileAsync(StringUtil.ToFileName(DefaultXmlFileName), DialogFilesFilter.ForExtension(FileExtensions.XML), async filePath =>
            {
                await ExportTagsToFileAsync(filePath, topMostTags).ConfigureAwait(continueOnCapturedContext: false);
            });
        }

        private async Task ExportTagsToFileAsync(Connecter.IO.FilePath filePath, IEnumerable<ITag> topMostTags)
        {
            ILoadingDialog loadingDialog = await mLoadingDialogPresenter.CreateLoadingDialogAsync("Exporting Tags...")
                .ConfigureAwait(continueOnCapturedContext: false);
            var cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            // Not awaited, so the export below runs while the dialog is open. The token source is
            // handed over so the dialog's cancel button can cancel the export.
            loadingDialog.ShowDialogWithCancelButtonAsync(cancellationTokenSource);

            try
            {
                // The same token goes into the action, which is how a cancel request from the
                // dialog reaches the export.
                var exportTagsActionParams = new ExportTagsActionParams(filePath, topMostTags, cancellationToken);
                var exportTagsToFileAction = new ExportTagsToFileAction(mFileSystem,
                    mItemsManager, exportTagsActionParams, status => loadingDialog.UpdateLoadingMessageAsync(ExportTagsMessageProvider.GetProcessingStatusMessage(status)));
                
                await exportTagsToFileAction.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
                
                // Keeps the last progress message on screen for two seconds before the final
                // result replaces it.
                await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(continueOnCapturedContext: false);
                await loadingDialog.StopLoadingAsync(ExportTagsMessageProvider.GetFinishedMessage(exportTagsToFileAction.ProcessingStatus)).ConfigureAwait(continueOnCapturedContext: false);
            } catch (OperationCanceledException)
            {
                // The action has been canceled. Do nothing.
            }
            finally
            {
                // Runs on success, cancellation and any other exception, so the dialog is closed
                // on every path.
                loadingDialog.StopLoadingAsync();
            }
        }
    }
}
