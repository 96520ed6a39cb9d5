/*
 * Writes changed asset paths back into their containing max files through the assets manager,
 * optionally under a delayed loading dialog. Afterward, it reconciles the view models with the
 * outcomes on the dispatcher and shows one error dialog that summarizes all failures. The flow is
 * GetAllAssets, then UpdateAssetsInFilesAsync, then ProcessUpdateResults on the dispatcher, then
 * BuildUpdateFilesErrorMessage when anything failed. Exceptions are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ManageExternalFiles
{
    internal sealed class ExternalFilesUpdater : IExternalFilesUpdater
    {
        readonly IMessageDialog mMessageDialog;
        readonly IDispatcherService mDispatcher;
        readonly Messaging.IMessageMediator mMessageMediator;
        readonly IMaxAssetsManager mMaxAssetsManager;
        readonly ILoadingDialogPresenterService mLoadingDilogPresenterService;

        public ExternalFilesUpdater(
            IMessageDialog messageDialog, IDispatcherService dispatcher,
            Messaging.IMessageMediator messageMediator, IMaxAssetsManager maxAssetsManager,
            ILoadingDialogPresenterService loadingDilogPresenterService
            )
        {
            mMessageDialog = messageDialog;
            mDispatcher = dispatcher;
            mMessageMediator = messageMediator;
            mMaxAssetsManager = maxAssetsManager;
            mLoadingDilogPresenterService = loadingDilogPresenterService;
        }
        
        /// <summary>
        /// When showLoading is false, loadingDialog stays null, and every stop call is skipped.
        /// </summary>
        public async Task<IEnumerable<UpdateMaxAssetsResult>> UpdateAssetsInMaxFilesAsync(IEnumerable<ExternalFileViewModel> files, bool showLoading = true)
        {
            ILoadingDialog loadingDialog = null;
            if (showLoading)
            {
                // The dialog is requested with a two-second delay.
                loadingDialog = await mLoadingDilogPresenterService.ShowLoadingDialogWithDelayAsync("Updating files...", TimeSpan.FromSeconds(2), true).ConfigureAwait(false);
            }

            // Starts as an empty sequence, so the caller gets no results if the update call
            // throws.
            IEnumerable<UpdateMaxAssetsResult> results = Enumerable.Empty<UpdateMaxAssetsResult>();

            try
            {
                results = await mMaxAssetsManager.UpdateAssetsInFilesAsync(files.GetAllAssets()).ConfigureAwait(false);
                // Reconciliation changes view model state, so it is sent through the dispatcher
                // and does not run on the thread left by ConfigureAwait(false).
                var failedResults = await mDispatcher.SendWorkAsync(() => ProcessUpdateResults(results, files), DispatcherPriority.Normal).ConfigureAwait(false);

                // The loading dialog is stopped before the error dialog is shown, so the two are
                // not displayed together.
                if (showLoading)
                {
                    await loadingDialog.StopLoadingAsync().ConfigureAwait(false);
                }

                if (failedResults.Any())
                {
                    await mMessageDialog.ShowErrorWithContactSupportAsync(mMessageMediator, BuildUpdateFilesErrorMessage(results, failedResults)).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including in the dialogs, is logged and swallowed. The method
                // still returns whatever results were assigned.
                Log.Error(ex, "Error while updating assets");
            }
            finally
            {
                if (loadingDialog != null)
                {
                    // Stops the dialog on the exception path as well. This call is not awaited.
                    loadingDialog.StopLoadingAsync();
                }
            }

            return results;
        }

        /// <summary>
        /// Builds the text in fixed sections: a headline, success and failure counts for a partial
        /// failure, then one paragraph per cause that is present. Several cause paragraphs can
        /// appear together. For example, total 5 and failed 2 give "there is an issue updating some
        /// of the selected files.", then "Updated successfully: 3 files" and "Not updated: 2
        /// files".
        /// </summary>
        string BuildUpdateFilesErrorMessage(IEnumerable<UpdateMaxAssetsResult> results, IEnumerable<UpdateMaxAssetsResult> failedResults)
        {
            int total = results.Count();
            int failed = failedResults.Count();
            int notFound = failedResults.Count(r => r.Exception is FileNotFoundException);
            int wasModified = failedResults.Count(r => r.Exception is FileModifiedException);
            int inaccessible = failedResults.Count(r => r.Exception is UnauthorizedAccessException);

            var builder = new StringBuilder("Sorry... there is ");
            // "an issue" is used only when some, but not all, of several files failed. Otherwise
            // the text says "a problem".
            if (total > 1 && failed != total)
            {
                builder.Append("an issue");
            }
            else
            {
                builder.Append("a problem");
            }
            builder.Append(" updating ");
            if (total == 1)
            {
                builder.Append("the selected file.");
            }
            else if (failed == total)
            {
                builder.Append("the selected files.");
            }
            else
            {
                builder.Append("some of the selected files.");
                builder.Append("\n\n");
                int success = total - failed;
                builder.AppendFormat("Updated successfully: {0} file", success);
                if (success > 1)
                {
                    builder.Append("s");
                }
                builder.AppendLine();
                builder.AppendFormat("Not updated: {0} file", failed);
                if (failed > 1)
                {
                    builder.Append("s");
                }
            }
            if (notFound > 0)
            {
                builder.Append("\n\n");
                // The wording depends on whether every file was not found: "It is" for one file,
                // "They are" for several, and otherwise "Some files are".
                if (notFound == total)
                {
                    if (total == 1)
                    {
                        builder.Append("It is");
                    }
                    else
                    {
                        builder.Append("They are");
                    }
                }
                else
                {
                    builder.Append("Some files are");
                }
                builder.Append(" deleted or moved.");
            }

            if (wasModified > 0)
            {
                builder.Append("\n\n");
                if (wasModified == total)
                {
                    if (total == 1)
                    {
                        builder.Append("It is");
                    }
                    else
                    {
                        builder.Append("They are");
                    }
                }
                else
                {
                    builder.Append("Some files are");
                }
                builder.Append(" being modified by another process.");
            }

            if (inaccessible > 0)
            {
                builder.Append("\n\n");
                builder.Append("The reason is that you don't have permissions\nto update ");
                // A single file gets "the file" and "it's". Plural wording is used when all of
                // several files, or only some files, lacked permission.
                if (inaccessible == total)
                {
                    if (total == 1)
                    {
                        builder.Append("the file.\n\nCheck if it's");
                    }
                    else
                    {
                        builder.Append("these files.\n\nCheck if they are");
                    }
                }
                else
                {
                    builder.Append("some of these files.\n\nCheck if they are");
                }
                builder.Append(" Read-Only or your Account is\nwith restricted permissions.");
            }
            // Remaining IOExceptions, excluding the modified and not-found kinds, are reported as
            // possible locks. Here the subject is chosen by comparing failed with total, not by
            // counting these cases.
            if (failedResults.Any(r => r.Exception is IOException && !(r.Exception is FileModifiedException) && !(r.Exception is FileNotFoundException)))
            {
                builder.Append("\n\n");
                if (failed == total)
                {
                    if (total == 1)
                    {
                        builder.Append("It");
                    }
                    else
                    {
                        builder.Append("They");
                    }
                }
                else
                {
                    builder.Append("Some files");
                }
                builder.Append(" may be locked by another process.");
            }

            return builder.ToString();
        }
        
        /// <summary>
        /// For each failed result, restores every view model that references its asset group. A
        /// view model with one metadata item is resynced. One with several has each matching
        /// metadata item reset to the view model's file name and directory, then moved to its
        /// expand list. Afterward, every file is synced with its assets. Returns the failed results
        /// as an array.
        /// </summary>
        IEnumerable<UpdateMaxAssetsResult> ProcessUpdateResults(
            IEnumerable<UpdateMaxAssetsResult> results, IEnumerable<ExternalFileViewModel> files)
        {
            var failedResults = results.Where(r => !r.IsSuccessful).ToArray();
            if (failedResults.Length > 0)
            {
                // The lookup is built only when something failed.
                var dictionary = files.ToDictionary();
                foreach (var r in failedResults)
                {
                    // The indexer throws if a failed result's asset group is not among those
                    // referenced by the given view models.
                    var target = dictionary[r.MaxFileAssets];
                    foreach (var vm in target)
                    {
                        if (vm.AssetsMetadata.Count() == 1)
                        {
                            vm.SyncAssets();
                        }
                        else
                        {
                            foreach (var metadata in r.MaxFileAssets.AssetsMetadata)
                            {
                                if (vm.ContainsAssetMetadata(metadata))
                                {
                                    metadata.ChangeFileName(vm.FileName);
                                    metadata.ChangeDirectoryPath(vm.DirectoryFullPath);
                                    vm.MoveToExpandList(metadata);
                                }
                            }
                        }
                    }
                }

                // Logging runs on a thread-pool task that is not awaited, which keeps it off the
                // dispatcher.
                Task.Run(() =>
                {
                    foreach (var r in failedResults)
                    {
                        Log.Error(r.Exception, "Error while updating max file assets for {0}", r.MaxFileAssets.ContainigFilePath);
                    }
                });
            }
            // Runs for every file, whether or not any update failed.
            foreach (var file in files)
            {
                file.SyncWithAssets();
            }
            return failedResults;
        }
    }
}
