/*
 * Creates the workspace-backup loading dialog, attaches a processing-time helper to it, then shows
 * it with a cancel button bound to the caller's token source and returns it.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.Services;

namespace Connecter.WorkspaceBackup
{
    internal static class ILoadingDialogPresenterServiceExtensions
    {
        public static async Task<ILoadingDialog> GetCreatingBackupDialog(
            this ILoadingDialogPresenterService presenter, CancellationTokenSource cancellationTokenSource)
        {
            var loadingDialog = await presenter.CreateLoadingDialogAsync("Creating workspace backup", false)
                .ConfigureAwait(false);

            var options = new LoadingDialogProcessingTimeHelperOptions
            {
                ShowHours = false
            };

            var estimatedProcessingTimeHelper = new LoadingDialogProcessingTimeHelper("Creating workspace backup",
                options);

            estimatedProcessingTimeHelper.AttachTo(loadingDialog);


            // Not awaited, so the dialog is returned while still showing; cancellation reaches the
            // caller through the passed token source.
            loadingDialog.ShowDialogWithCancelButtonAsync(cancellationTokenSource);

            return loadingDialog;
        }
    }
}
